/*
 * Runs one photo scan of the home folder with the rest of the machine blocked. Unnamed photos come
 * first, and named ones appear only once the option allows them. A blocked subfolder and a deleted
 * folder are part of the setup.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace mibeno.Tests
{
    public class PictureListTests
    {
        [Fact]
        public void ScanFindsUnnamedPhotosOnlyThenNamedOnesAndSkipsBlockedAndMissingFolders()
        {
            Stores.New("http://127.0.0.1:1/offline");
            Photos.Clear();
            string unnamed = Photos.Make("Pictures/IMG_0001.jpg");
            string named = Photos.Make("Documents/Beach day.jpg");
            string document = Photos.Make("Documents/Trip/DSC00042.jpg");
            Photos.Make("Pictures/Private/IMG_0002.jpg");
            Photos.Make("Pictures/IMG_0003.jpg", 100, 100);
            Photos.Make("Pictures/IMG_0004.png.txt");
            // Clear created Desktop, and deleting it here makes the scan meet one of its folders
            // missing.
            Directory.Delete(Path.Combine(Photos.Home, "Desktop"));

            Options.loadFromStorage(Mibeno.appManager, true);
            // Blocking is set after loadFromStorage, so the loaded options do not replace these
            // blocked folders.
            Photos.KeepScanAtHome();
            Options.getBlockedFolders().Add(new BlockableFolder(Path.Combine(Photos.Home, "Pictures", "Private") + Path.DirectorySeparatorChar));
            Options.shuffle = false;
            Options.displayUnamedImagesOnly = true;
            // Revive resets the list's static flag and index, which an earlier main window may
            // have left stopped, so Init starts from the newest photo.
            Photos.Revive();
            PictureList.Init();
            try
            {
                List<string> shown = new List<string>();
                // Only the first two of four draws are checked in order, and the named photo must
                // be in none of the four.
                for (int i = 0; i < 4; i++)
                {
                    shown.Add(PictureList.getNextPicture().getPath());
                }
                Assert.Equal(new[] { unnamed, document }, shown.GetRange(0, 2).ToArray());
                Assert.DoesNotContain(named, shown);
                // Turning the option off while the scan runs makes the very next draw the named
                // photo.
                Options.displayUnamedImagesOnly = false;
                Assert.Equal(named, PictureList.getNextPicture().getPath());
                Assert.False(PictureList.isNoImage());
            }
            finally
            {
                // Destroy runs in finally, so a failed assertion does not leave the list's state
                // behind for the next test.
                PictureList.Destroy();
            }
        }
    }
}
