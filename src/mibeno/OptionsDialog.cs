/*
 * Copies the slideshow timing, shuffle, unnamed-only, blocked-folder and email settings from
 * Options into the controls. Folders the user adds join the list. On OK the email is checked and
 * everything is written back. Times are shown in seconds, while inActivityTime is kept in
 * milliseconds. The blocked-folder list is rebuilt as a whole under a lock, and listeners are
 * notified afterwards.
 */
using System;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// The settings dialog: slideshow timing, shuffle, unnamed images only, the blocked folders and
    /// drives, and the user's email address.
    /// </summary>
    public partial class OptionsDialog : Form
    {
        public OptionsDialog()
        {
            InitializeComponent();
            // Clamped to the control's 1–300 range because NumericUpDown throws when Value is set
            // outside it; a stored 0 shows as 1.
            transitionTime.Value = Math.Max(transitionTime.Minimum, Math.Min(transitionTime.Maximum, Options.getTransitionTime()));
            // Milliseconds to seconds by integer division, then clamped to 1–3600; 90500 ms shows
            // as 90.
            inactivityTime.Value = Math.Max(inactivityTime.Minimum, Math.Min(inactivityTime.Maximum, Options.inActivityTime / 1000));
            shuffle.Checked = Options.shuffle;
            unnamedOnly.Checked = Options.displayUnamedImagesOnly;
            foreach (BlockableFolder bf in Options.getBlockedFolders())
            {
                blockedFolders.Items.Add(bf.getFriendlyName(), bf.blocked);
            }
            emailAddress.Text = Options.getEmailAddress();
            emailLabel.Text = Resources.email;
            emailNote.Text = Resources.emailUnverified;
            // The unverified note is hidden once the address is verified.
            emailNote.Visible = !Options.isEmailVerified();
        }

        private void addFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            if (folderDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            // A picked folder is added only after the user confirms, and is added ticked.
            if (TopMostMessageBox.Show(Resources.confirmBlock, Resources.messageBoxTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                blockedFolders.Items.Add(folderDialog.SelectedPath, true);
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            string email = emailAddress.Text.Trim();
            // An empty address is allowed; a non-empty invalid one stops here, before any setting
            // is saved.
            if (email.Length > 0 && !helper.isEmail(email))
            {
                TopMostMessageBox.Show(Resources.emailError, Resources.messageBoxTitle);
                return;
            }
            Options.setTransitionTime((int)transitionTime.Value);
            // Seconds back to milliseconds; 90 becomes 90000.
            Options.inActivityTime = (int)inactivityTime.Value * 1000;
            Options.shuffle = shuffle.Checked;
            Options.displayUnamedImagesOnly = unnamedOnly.Checked;
            Options.saveToStorage();

            // Locking the shared list keeps other code that locks the same list from seeing it
            // half rebuilt.
            lock (Options.getBlockedFolders())
            {
                Options.getBlockedFolders().Clear();
                for (int i = 0; i < blockedFolders.Items.Count; i++)
                {
                    // Each entry is rebuilt from the item's text, with its tick as the blocked
                    // state.
                    Options.getBlockedFolders().Add(new BlockableFolder((string)blockedFolders.Items[i], blockedFolders.GetItemChecked(i)));
                }
            }
            Options.BlockedFoldersChangedNotify();

            // The unverified warning appears only when setEmailAddress returns true.
            if (email.Length > 0 && Options.setEmailAddress(email))
            {
                TopMostMessageBox.Show(Resources.emailUnverified, Resources.important);
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
