/*
 * Drives the main window through Screen, which is built on an offline store and a set of photo
 * paths. Tests read page elements, the scripts run and Mode from it, and send clicks and keys to
 * it. Options.inActivityTime decides when idle time returns the window to the slideshow. Tests
 * shorten or lengthen it as they need, so each instance saves the value when constructed and puts
 * it back in Dispose. Dialogs intercepts modal forms and records what they showed. Turn, Blue and
 * Ink read pixels from files and from printed output, and KeptPage captures a print job into a
 * bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace mibeno.Tests
{
    /// <summary>The main window: slideshow, utility screen and the photo buttons.</summary>
    public class SlideshowTests : IDisposable
    {
        const string Offline = "http://127.0.0.1:1/offline";
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets
        /// the value back.
        /// </summary>
        readonly int inactivity = Options.inActivityTime;

        public void Dispose()
        {
            Options.inActivityTime = inactivity;
        }

        [Fact]
        public void SlideshowFadesThroughThePhotosAndLoops()
        {
            using (Screen screen = new Screen(Offline, "Pictures/IMG_0001.jpg", "Pictures/IMG_0002.jpg"))
            {
                List<string> shown = new List<string>();
                Screen.WaitFor(() =>
                {
                    string name = screen.Element("imagepath").InnerText;
                    // Only changes of name are added, because the same photo is seen on many
                    // polls. With two photos, four entries alternating between them show the
                    // slideshow looping.
                    if (shown.Count == 0 || shown[shown.Count - 1] != name) shown.Add(name);
                    return shown.Count >= 4;
                }, 20000);
                Assert.Equal(new[] { "IMG_0001", "IMG_0002", "IMG_0001", "IMG_0002" }, shown.ToArray());
                Assert.Equal("SLIDESHOW", screen.Mode);
                // At least one fadeOut script call is expected to carry 200 among its arguments.
                Assert.Contains("200", screen.Scripts("fadeOut"));
            }
        }

        [Fact]
        public void SlideshowGoesOnPastAPhotoRemovedFromDisk()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg", "Pictures/IMG_0002.jpg"))
            {
                screen.Click("next");
                // After one step forward, PhotoPath is the second photo. Stepping back makes that
                // deleted file the next one the slideshow reaches.
                string removed = screen.PhotoPath;
                screen.Click("prev");
                File.Delete(removed);
                // The count taken here lets the wait below notice the first new fadeIn after the
                // deletion.
                int fadeIns = screen.Scripts("fadeIn").Length;
                // Back in the slideshow, the next step is the removed photo, then the one left.
                Options.inActivityTime = 300;
                Assert.True(Screen.WaitFor(() => screen.Scripts("fadeIn").Length > fadeIns, 10000));
                Assert.Equal("SLIDESHOW", screen.Mode);
                // The photo shown must still exist, so the missing file was stepped over rather
                // than stopping the show.
                Assert.True(File.Exists(screen.PhotoPath));
            }
        }

        [Fact]
        public void AClickOrAKeyShowsTheUtilityScreenAndIdleTimeReturnsToTheSlideshow()
        {
            using (Screen screen = new Screen(Offline, "Pictures/IMG_0001.jpg"))
            {
                Options.inActivityTime = 60000;
                // A mouse down on the browser control reaches the page as its document's mouse down.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(screen.Browser, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 600, 400, 0) });
                Assert.True(Screen.WaitFor(() => screen.Mode == "UTILITY", 3000));
                Assert.True(screen.Visible("buttonBar"));
                Assert.True(screen.Visible("logo"));
                Assert.True(screen.Visible("nameBox"));

                // Idle time of 300 ms lets the window fall back to the slideshow well inside the
                // 5000 ms wait.
                Options.inActivityTime = 300;
                Assert.True(Screen.WaitFor(() => screen.Mode == "SLIDESHOW", 5000));
                Assert.False(screen.Visible("buttonBar"));
                Assert.False(screen.Visible("logo"));
                Assert.False(screen.Visible("nameBox"));

                Options.inActivityTime = 60000;
                // A key switches modes at once, so the check below needs no wait.
                screen.Key(Keys.Space);
                Assert.Equal("UTILITY", screen.Mode);
                Assert.True(screen.Visible("buttonBar"));
            }
        }

        [Fact]
        public void EscAndTheExitButtonCloseTheProgram()
        {
            using (Screen screen = new Screen(Offline, "Pictures/IMG_0001.jpg"))
            {
                screen.Key(Keys.Escape);
                // Esc closes the window from the slideshow, and the exit button closes it from the
                // utility screen.
                Assert.True(screen.Form.IsDisposed);
            }
            using (Screen screen = Utility("Pictures/IMG_0001.jpg"))
            {
                screen.Click("exit");
                Assert.True(screen.Form.IsDisposed);
            }
        }

        [Fact]
        public void NextAndPreviousStepThroughThePhotosByButtonAndArrowKey()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg", "Pictures/IMG_0002.jpg", "Pictures/IMG_0003.jpg", "Pictures/IMG_0004.jpg"))
            {
                string first = screen.PhotoPath;
                screen.Click("next");
                string second = screen.PhotoPath;
                Assert.NotEqual(first, second);
                // The imagepath element shows the file name without its extension.
                Assert.Equal(Path.GetFileNameWithoutExtension(second), screen.Element("imagepath").InnerText);
                screen.Click("prev");
                Assert.Equal(first, screen.PhotoPath);
                Assert.Equal(Path.GetFileNameWithoutExtension(first), screen.Element("imagepath").InnerText);
                screen.Key(Keys.Right);
                Assert.Equal(second, screen.PhotoPath);
                screen.Key(Keys.Left);
                Assert.Equal(first, screen.PhotoPath);
                screen.Click("next");
                Assert.Equal(second, screen.PhotoPath);
                // With idle time at 60000, button steps leave the window on the utility screen.
                Assert.Equal("UTILITY", screen.Mode);
            }
        }

        [Fact]
        public void RotateButtonsTurnTheFileOnDiskBothWays()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg"))
            {
                string path = screen.PhotoPath;
                // IMG_0001 starts as 400x300 with its blue half on the left. A clockwise turn puts
                // blue on top and swaps the size. An anticlockwise turn undoes that, and a second
                // one puts blue at the bottom.
                Assert.Equal("400x300, blue left", Turn(path));
                screen.Click("rotateCW");
                Assert.Equal("300x400, blue top", Turn(path));
                // The page's image element must also take the new, taller shape.
                Assert.True(int.Parse(screen.Element("image").GetAttribute("height")) > int.Parse(screen.Element("image").GetAttribute("width")));
                screen.Click("rotateACW");
                Assert.Equal("400x300, blue left", Turn(path));
                screen.Click("rotateACW");
                Assert.Equal("300x400, blue bottom", Turn(path));
            }
        }

        [Fact]
        public void DeleteAsksFirstThenTheFileGoesAndTheNextPhotoShows()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg", "Pictures/IMG_0002.jpg", "Pictures/IMG_0003.jpg"))
            {
                string path = screen.PhotoPath;
                DialogResult answer = DialogResult.Cancel;
                // The handler reads answer when each form opens, so changing answer later changes
                // the reply. The Delete key is met with Cancel, and the delete button with OK.
                using (Dialogs dialogs = new Dialogs(form => { form.DialogResult = answer; return true; }))
                {
                    screen.Key(Keys.Delete);
                    Assert.True(File.Exists(path));
                    Assert.Equal(path, screen.PhotoPath);

                    answer = DialogResult.OK;
                    screen.Click("delete");
                    string question = "Are you sure you want to move this image to the recycling bin?";
                    // Both routes ask the same question, once each.
                    Assert.Equal(new[] { question, question }, dialogs.Seen.ToArray());
                }
                Assert.False(File.Exists(path));
                Assert.DoesNotContain(path, Directory.GetFiles(Path.GetDirectoryName(path)));
                Assert.NotEqual(path, screen.PhotoPath);
                Assert.True(File.Exists(screen.PhotoPath));
                Assert.Equal(Path.GetFileNameWithoutExtension(screen.PhotoPath), screen.Element("imagepath").InnerText);
            }
        }

        [Fact]
        public void BlockStopsTheFolderShowingAndSavesTheBlockedList()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg", "Pictures/IMG_0002.jpg", "Desktop/IMG_0003.jpg"))
            {
                // The list is saved in a folder of this test's, not beside the shared build.
                string appPath = Options.appPath;
                // Both the appPath value and the folder are put back in finally, even when an
                // assertion fails.
                Options.appPath = Path.Combine(Path.GetTempPath(), "app" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(Options.appPath);
                try
                {
                    string pictures = Path.Combine(Photos.Home, "Pictures");
                    Assert.StartsWith(pictures, screen.PhotoPath);
                    screen.Click("block");
                    // Once Pictures is blocked, the Desktop photo is the only one left. Each next
                    // click is expected to land back on it.
                    for (int i = 0; i < 4; i++)
                    {
                        Assert.StartsWith(Path.Combine(Photos.Home, "Desktop"), screen.PhotoPath);
                        screen.Click("next");
                    }
                    string saved = File.ReadAllText(Path.Combine(Options.appPath, "blockedfolders.xml"));
                    // The saved list holds the blocked folder with a trailing '/'.
                    Assert.Contains("<folder>" + pictures + "/</folder>", saved);
                }
                finally
                {
                    Directory.Delete(Options.appPath, true);
                    Options.appPath = appPath;
                }
            }
        }

        [Fact]
        public void PrintDrawsThePhotoCentredOnThePage()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg"))
            {
                KeptPage page = new KeptPage();
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    // Mono's print dialog is a form that knows the PrintDialog print_click made.
                    PrintDialog print = (PrintDialog)form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    print.Document.PrintController = page;
                    return Dialogs.Ok(form);
                }))
                {
                    screen.Click("print");
                    Assert.Equal(new[] { "Print" }, dialogs.Seen.ToArray());
                }
                // The 400x300 photo keeps its size in the middle of the 827x1169 page.
                Assert.Equal(new Rectangle(213, 434, 400, 300), Ink(page.Image));
            }
        }

        [Fact]
        public void LogoSettingsTermsAndPrivacyOpenTheirDialogs()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg"))
            {
                List<string> opened = new List<string>();
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    // Each form is recorded by type name and title, then closed with Cancel.
                    opened.Add(form.GetType().Name + ": " + form.Text);
                    form.DialogResult = DialogResult.Cancel;
                    return true;
                }))
                {
                    foreach (string id in new[] { "logo", "options", "terms", "privacy" })
                    {
                        screen.Click(id);
                    }
                }
                Assert.Equal(new[]
                {
                    "AboutBox: About Mibeno", "OptionsDialog: Mibeno Settings",
                    "TermsDialog: Mibeno Payment Terms and Conditions", "TermsDialog: Mibeno Privacy Policy"
                }, opened.ToArray());
                // Closing the dialogs leaves the window on the utility screen.
                Assert.Equal("UTILITY", screen.Mode);
            }
        }

        [Fact]
        public void TypingALetterOnThePhotoOpensTheRenameBoxSeededWithIt()
        {
            using (Screen screen = Utility("Pictures/IMG_0001.jpg", "Pictures/IMG_0002.jpg"))
            {
                string path = screen.PhotoPath;
                Assert.Equal(Path.GetFileNameWithoutExtension(path), screen.Element("nameControl").GetAttribute("value"));
                screen.Key(Keys.K);
                Assert.Equal("K", screen.Element("nameControl").GetAttribute("value"));
                // The rename box is expected to take the focus through exactly one focusNameBox
                // call.
                Assert.Single(screen.Scripts("focusNameBox"));
                // While the box has the focus, arrow keys move the caret, not the photo.
                screen.Key(Keys.Right);
                Assert.Equal(path, screen.PhotoPath);
                Assert.Equal("K", screen.Element("nameControl").GetAttribute("value"));
            }
        }

        /// <summary>The main window on these photos, on its utility screen, idle time long.</summary>
        static Screen Utility(params string[] photos)
        {
            Screen screen = new Screen(Offline, photos);
            // Idle time is set long before the key so the screen can't time back to the slideshow.
            // The Pump gives the page time to update before Mode is checked.
            Options.inActivityTime = 60000;
            screen.Key(Keys.Space);
            Desktop.Pump(300);
            Assert.Equal("UTILITY", screen.Mode);
            return screen;
        }

        /// <summary>The image's size on disk and the side its blue half is on.</summary>
        static string Turn(string path)
        {
            using (Bitmap image = new Bitmap(path))
            {
                int w = image.Width, h = image.Height;
                // The image is sampled at quarter points along each axis. A left/right difference
                // is checked first, then top/bottom, otherwise "none". For 400x300 with blue on
                // the left, (100,150) is blue and (300,150) is not, giving "left".
                bool left = Blue(image, w / 4, h / 2), right = Blue(image, 3 * w / 4, h / 2);
                bool top = Blue(image, w / 2, h / 4), bottom = Blue(image, w / 2, 3 * h / 4);
                string side = left != right ? (left ? "left" : "right") : top != bottom ? (top ? "top" : "bottom") : "none";
                return w + "x" + h + ", blue " + side;
            }
        }

        static bool Blue(Bitmap image, int x, int y)
        {
            // A blue channel above 100 counts as blue, whatever the other channels hold.
            return image.GetPixel(x, y).B > 100;
        }

        /// <summary>The bounds of what is not white on the image.</summary>
        static Rectangle Ink(Bitmap image)
        {
            // The bounds start inverted. right stays -1 when no pixel is found, which gives
            // Rectangle.Empty.
            int left = image.Width, top = image.Height, right = -1, bottom = -1;
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Color c = image.GetPixel(x, y);
                    // A pixel is ink when any channel is below 200, so near-white noise is
                    // ignored.
                    if (c.R < 200 || c.G < 200 || c.B < 200)
                    {
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    }
                }
            }
            // right and bottom are inclusive pixel indices, hence +1. Ink on x 213..612 gives
            // width 400.
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        /// <summary>
        /// Keeps the printed page as an A4 image, 827x1169 as Mono gives the page's bounds. Mono's
        /// print loop needs an installed printer for the paper size, so this controller prints the
        /// one page itself, with the document's own page settings, and then ends the job.
        /// </summary>
        sealed class KeptPage : PrintController
        {
            /// <summary>
            /// Null until OnStartPrint runs.
            /// </summary>
            public Bitmap Image;

            public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
            {
                Image = new Bitmap(827, 1169);
                using (Graphics g = Graphics.FromImage(Image))
                {
                    g.Clear(Color.White);
                    // The margin bounds leave 100 pixels on every side: 100+627 = 727 = 827-100,
                    // and 100+969 = 1069 = 1169-100. OnPrintPage is protected and is called by
                    // reflection, so the document's PrintPage handlers draw into g.
                    PrintPageEventArgs page = new PrintPageEventArgs(g, new Rectangle(100, 100, 627, 969), new Rectangle(0, 0, 827, 1169), document.DefaultPageSettings);
                    typeof(PrintDocument).GetMethod("OnPrintPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(document, new object[] { page });
                }
                // Cancelling stops the print loop after this one page.
                e.Cancel = true;
            }
        }
    }
}
