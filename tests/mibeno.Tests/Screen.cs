/*
 * Builds the program's main window inside the test process on a fresh store and photo set. It
 * gives tests access to the window's private fields, its page elements and the script calls the
 * page made. Options, blocked folders and the picture list are set up before MainForm is created.
 * The window counts as ready only once the page shows a photo name. Click and Key pump messages
 * for 100 ms afterwards, so handlers and timers run before the next assertion.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObteZo;
using Xunit;

namespace mibeno.Tests
{
    /// <summary>
    /// The main window in this process, as Mibeno.Main starts it for /debug, on a fresh store
    /// and the photos given, with its page in the browser engine stand-in.
    /// </summary>
    sealed class Screen : IDisposable
    {
        public readonly MainForm Form;
        public readonly AppManager Store;
        public readonly WebBrowser Browser;

        public Screen(string serviceUrl, params string[] photos)
        {
            Store = Stores.New(serviceUrl);
            Photos.Clear();
            foreach (string photo in photos)
            {
                Photos.Make(photo);
            }
            Options.loadFromStorage(Store, true);
            Photos.KeepScanAtHome();
            Options.setTransitionTime(1);
            Options.shuffle = false;
            // loadFromStorage comes first; the settings after it make the scan stay at home, keep
            // order and show named photos too.
            Options.displayUnamedImagesOnly = false;
            Photos.Revive();
            // Script calls recorded by earlier windows are cleared, so Scripts returns only this
            // window's calls.
            Mono.WebKit.WebBrowser.ClearScriptCalls();
            Form = new MainForm(true);
            // The window is also set as the program's static main form, which Dispose sets back to
            // null.
            Mibeno.mainForm = Form;
            Browser = (WebBrowser)Field("browser");
            Form.Show();
            // The test fails if, within 10 s, the browser is not visible or the imagepath element
            // is still empty.
            Assert.True(WaitFor(() => Browser.Visible && Element("imagepath").InnerText.Length > 0, 10000));
        }

        object Field(string name)
        {
            // Reads a private instance field of MainForm by reflection; an unknown name makes
            // GetField return null, and the call throws.
            return typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public string Mode
        {
            get { return Field("mode").ToString(); }
        }

        /// <summary>The photo on screen, or null when the slide says there is none.</summary>
        public string PhotoPath
        {
            get { return PictureList.isNoImage() ? null : ((Photo)Field("photo")).getPath(); }
        }

        public HtmlElement Element(string id)
        {
            return Browser.Document.GetElementById(id);
        }

        public bool Visible(string id)
        {
            // Visibility is read from the inline style text, so it matches only the exact form
            // visibility:visible with no space.
            return Element(id).Style.Contains("visibility:visible");
        }

        public void Click(string id)
        {
            Element(id).RaiseEvent("onclick");
            Desktop.Pump(100);
        }

        public void Key(Keys key)
        {
            Form.keyPressed((int)key);
            Desktop.Pump(100);
        }

        public string[] Scripts(string name)
        {
            return Mono.WebKit.WebBrowser.ScriptCalls.Where(c => c.Name == name).Select(c => c.Arguments).ToArray();
        }

        /// <summary>Pumps messages until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                // The condition is checked before each 50 ms pump and once more after time runs
                // out, so a change during the last pump still counts.
                if (condition()) return true;
                Desktop.Pump(50);
            }
            return condition();
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
            {
                // The window is closed only if it is still open, since a test may already have
                // ended it; the 200 ms pump then lets closing handlers run.
                Form.Close();
            }
            Desktop.Pump(200);
            Mibeno.mainForm = null;
        }
    }
}
