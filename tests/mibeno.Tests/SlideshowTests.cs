using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace mibeno.Tests
{
    /// <summary>The main window: slideshow, utility screen and the photo buttons.</summary>
    public class SlideshowTests
    {
        const string Offline = "http://127.0.0.1:1/offline";

        [Fact]
        public void SlideshowFadesThroughThePhotosAndLoops()
        {
            using (Screen screen = new Screen(Offline, "Pictures/IMG_0001.jpg", "Pictures/IMG_0002.jpg"))
            {
                List<string> shown = new List<string>();
                Screen.WaitFor(() =>
                {
                    string name = screen.Element("imagepath").InnerText;
                    if (shown.Count == 0 || shown[shown.Count - 1] != name) shown.Add(name);
                    return shown.Count >= 4;
                }, 20000);
                Assert.Equal(new[] { "IMG_0001", "IMG_0002", "IMG_0001", "IMG_0002" }, shown.ToArray());
                Assert.Equal("SLIDESHOW", screen.Mode);
                Assert.Contains("200", screen.Scripts("fadeOut"));
            }
        }
    }
}
