/*
 * Runs the program as separate processes on the X display for one check and as an in-process main
 * window for the other. In the first, a fresh store, one photo, the screen-saver setting and the
 * registry's appPath are all written before either process starts. The second start with /s must
 * exit with code 0 while only one main window stays visible. In the second, a click on the slide
 * opens the save dialog, and a helper thread renames the photo through it.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace mibeno.Tests
{
    /// <summary>The program's own windows on the X display: single instance and the save dialog.</summary>
    public class DesktopTests
    {
        [Fact]
        public void SecondScreenSaverStartOpensNoSecondMainWindow()
        {
            Stores.New("http://127.0.0.1:1/offline");
            // The store's folder is passed on as windir and SystemRoot by Desktop.Start, so the
            // started process is pointed at the folder of the store this test just made.
            string windir = Path.GetDirectoryName(Mibeno.appManager._xmlURI);
            Photos.Clear();
            Photos.Make("Pictures/IMG_0001.jpg");
            Options.setMibenoActiveScreenSaver();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\RalraRel\\Mibeno\\"))
            {
                key.SetValue("appPath", Desktop.BinFolder + Path.DirectorySeparatorChar);
            }

            Process first = Desktop.Start(windir, "/s");
            try
            {
                // Focus blocks until the first instance's main window is visible, so the second
                // start cannot begin before the first one's window exists.
                Desktop.Focus("mibenoMainWindow");
                Process second = Desktop.Start(windir, "/s");
                Assert.True(second.WaitForExit(20000));
                Assert.Equal(0, second.ExitCode);
                // xdotool prints one window id per line, so a single line means exactly one
                // visible window with that exact title.
                Assert.Single(Desktop.Xdotool("search --onlyvisible --name '^mibenoMainWindow$'").Split('\n'));

                // Escape sent to the focused main window is expected to end the first process
                // within 20 s.
                Desktop.Keys("mibenoMainWindow", "Escape");
                Assert.True(first.WaitForExit(20000));
            }
            finally
            {
                // The first process is killed only if it is still running, so a failed assertion
                // does not leave a screen saver open for later tests.
                if (!first.HasExited) first.Kill();
            }
        }

        [Fact]
        public void ClickingThePhotoRenamesItThroughTheSaveDialog()
        {
            using (Screen screen = new Screen("http://127.0.0.1:1/offline", "Pictures/IMG_0001.jpg"))
            {
                string old = screen.PhotoPath;
                // The save dialog is modal on this thread and blocks the Click below, so the
                // typing runs on another thread; Keys first waits for the dialog's window by
                // title, then selects the whole name before typing.
                Thread user = new Thread(() =>
                {
                    Desktop.Keys("Rename Image To", "ctrl+a");
                    Desktop.Xdotool("type --delay 20 'Sunset at sea.jpg'");
                    Desktop.Xdotool("key Return");
                });
                user.Start();
                screen.Click("slideShow");
                user.Join();

                string renamed = Path.Combine(Path.GetDirectoryName(old), "Sunset at sea.jpg");
                Assert.True(File.Exists(renamed));
                Assert.False(File.Exists(old));
                // The page shows the new name without its extension, and the store counts one
                // rename.
                Assert.Equal("Sunset at sea", screen.Element("imagepath").InnerText);
                Assert.Equal("1", screen.Store.readLocalXML(screen.Store._xmlURI, "number_of_renames"));
            }
        }
    }
}
