/*
 * Runs the settings dialog with no main window set and checks what it stores. A Dialogs handler
 * fills in the OptionsDialog's fields, including an email address that isn't valid, and presses
 * OK. If the form is still visible, it clears the address and presses OK again. Any other form,
 * such as the error message, is answered by Dialogs.Ok. The test then reads the saved values from
 * the registry and reloads them through Options.loadFromStorage. Last, it checks that a
 * blocked-folders file that can't be parsed falls back to three defaults.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace mibeno.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsDialogSavesWithoutAMainWindow()
        {
            Stores.New("http://127.0.0.1:1/offline");
            Options.loadFromStorage(Mibeno.appManager, true);
            // With no main window, saving must not depend on one being open.
            Mibeno.mainForm = null;
            // File.Delete does not throw when the file is absent, so this works on a first run
            // too.
            File.Delete(Path.Combine(Options.appPath, "blockedfolders.xml"));
            using (Dialogs dialogs = new Dialogs(form =>
            {
                if (!(form is OptionsDialog)) return Dialogs.Ok(form);
                Dialogs.Find<NumericUpDown>(form, "transitionTime").Value = 10;
                Dialogs.Find<NumericUpDown>(form, "inactivityTime").Value = 7;
                Dialogs.Find<CheckBox>(form, "shuffle").Checked = false;
                Dialogs.Find<CheckBox>(form, "unnamedOnly").Checked = false;
                Dialogs.Find<CheckedListBox>(form, "blockedFolders").SetItemChecked(0, false);
                Dialogs.Find<TextBox>(form, "emailAddress").Text = "not an address";
                // The first OK carries the bad address and is expected to raise
                // Resources.emailError, which the assertion below checks through dialogs.Seen. The
                // form stays visible, so the second OK is made with an empty address.
                Dialogs.Find<Button>(form, "ok").PerformClick();
                if (form.Visible)
                {
                    Dialogs.Find<TextBox>(form, "emailAddress").Text = "";
                    Dialogs.Find<Button>(form, "ok").PerformClick();
                }
                return true;
            }))
            {
                Assert.Equal(DialogResult.OK, new OptionsDialog().ShowDialog());
                Assert.Contains(Resources.emailError, dialogs.Seen);
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\RalraRel\\Mibeno\\"))
            {
                // Seconds entered in the dialog are stored in milliseconds, so 10 becomes 10000
                // and 7 becomes 7000. Unchecked boxes are stored as 0. Some value names differ
                // from the control names, e.g. "inActivityTime" and "displayUnamedImagesOnly".
                Assert.Equal(10000, key.GetValue("transitionTime"));
                Assert.Equal(7000, key.GetValue("inActivityTime"));
                Assert.Equal(0, key.GetValue("shuffle"));
                Assert.Equal(0, key.GetValue("displayUnamedImagesOnly"));
            }
            Options.loadFromStorage(Mibeno.appManager, true);
            // The first folder, unchecked in the dialog, is now unblocked, while the second keeps
            // its block.
            Assert.False(Options.getBlockedFolders()[0].blocked);
            Assert.True(Options.getBlockedFolders()[1].blocked);
            Assert.Equal(10, Options.getTransitionTime());

            // A blocked-folders file that can't be read gives the default blocks.
            File.WriteAllText(Path.Combine(Options.appPath, "blockedfolders.xml"), "<ArrayOfBlockableFolder><broken");
            Options.loadFromStorage(Mibeno.appManager, true);
            Assert.Equal(3, Options.getBlockedFolders().Count);
            Assert.True(Options.getBlockedFolders()[0].blocked);
            File.Delete(Path.Combine(Options.appPath, "blockedfolders.xml"));
        }
    }
}
