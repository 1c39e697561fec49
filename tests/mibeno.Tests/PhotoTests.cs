/*
 * Checks Photo's path-only helpers and scaleImage: which file names count as camera-style, how a
 * path splits into folder, name and extension, and how a bitmap is fitted into a box.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace mibeno.Tests
{
    public class PhotoTests
    {
        /// <summary>
        /// A digit block after the prefix, optionally ending in one letter or a (1) copy mark,
        /// counts as unnamed. Two letters, a space, a plain word, a single digit or a second
        /// underscore do not.
        /// </summary>
        [Theory]
        [InlineData("IMG_1234", true)]
        [InlineData("DSC01234", true)]
        [InlineData("P1010001(1)", true)]
        [InlineData("IMG_12a", true)]
        [InlineData("IMG_12ab", false)]
        [InlineData("IMG 1234", false)]
        [InlineData("Holiday", false)]
        [InlineData("IMG_1", false)]
        [InlineData("IMG_12_34", false)]
        public void UnnamedMeansCameraStyleName(string name, bool unnamed)
        {
            Photo photo = new Photo(Path.Combine(Path.GetTempPath(), "pics", name + ".jpg"));
            Assert.Equal(unnamed, photo.isUnamed());
        }

        [Fact]
        public void FolderNameAndExtensionSplitOnTheHostSeparator()
        {
            string folder = Path.Combine(Path.GetTempPath(), "my pics") + Path.DirectorySeparatorChar;
            // The name holds two dots, and only the last one is expected to start the extension;
            // the folder keeps its trailing separator.
            Photo photo = new Photo(folder + "beach.day.jpg");
            Assert.Equal(folder, photo.getFolder());
            Assert.Equal("beach.day", photo.getFilename());
            Assert.Equal(".jpg", photo.getExt());
        }

        [Fact]
        public void ScalingFitsTheLargerRatioAndOnlyGrowsWhenAsked()
        {
            using (Bitmap big = new Bitmap(400, 300))
            using (Bitmap small = new Bitmap(40, 30))
            {
                // For 400x300 into 80x80, the width ratio 5 beats the height ratio 3.75, giving
                // 80x60. The 40x30 image stays 40x30 unless growing is allowed, and then it
                // doubles to 80x60.
                Assert.Equal(new Rectangle(0, 0, 80, 60), Photo.scaleImage(big, 80, 80, false));
                Assert.Equal(new Rectangle(0, 0, 40, 30), Photo.scaleImage(small, 80, 80, false));
                Assert.Equal(new Rectangle(0, 0, 80, 60), Photo.scaleImage(small, 80, 80, true));
            }
        }
    }
}
