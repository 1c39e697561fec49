namespace mibeno
{
    partial class OptionsDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.transitionLabel = new System.Windows.Forms.Label();
            this.transitionTime = new System.Windows.Forms.NumericUpDown();
            this.inactivityLabel = new System.Windows.Forms.Label();
            this.inactivityTime = new System.Windows.Forms.NumericUpDown();
            this.shuffle = new System.Windows.Forms.CheckBox();
            this.unnamedOnly = new System.Windows.Forms.CheckBox();
            this.blockedLabel = new System.Windows.Forms.Label();
            this.blockedFolders = new System.Windows.Forms.CheckedListBox();
            this.addFolder = new System.Windows.Forms.Button();
            this.emailLabel = new System.Windows.Forms.Label();
            this.emailAddress = new System.Windows.Forms.TextBox();
            this.emailNote = new System.Windows.Forms.Label();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.transitionTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.inactivityTime)).BeginInit();
            this.SuspendLayout();
            // 
            // transitionLabel
            // 
            this.transitionLabel.Location = new System.Drawing.Point(12, 14);
            this.transitionLabel.Size = new System.Drawing.Size(200, 20);
            this.transitionLabel.Text = "Transition time (seconds)";
            // 
            // transitionTime
            // 
            this.transitionTime.Location = new System.Drawing.Point(220, 12);
            this.transitionTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.transitionTime.Maximum = new decimal(new int[] { 300, 0, 0, 0 });
            this.transitionTime.Name = "transitionTime";
            this.transitionTime.Size = new System.Drawing.Size(60, 20);
            // 
            // inactivityLabel
            // 
            this.inactivityLabel.Location = new System.Drawing.Point(12, 42);
            this.inactivityLabel.Size = new System.Drawing.Size(200, 20);
            this.inactivityLabel.Text = "Inactivity time (seconds)";
            // 
            // inactivityTime
            // 
            this.inactivityTime.Location = new System.Drawing.Point(220, 40);
            this.inactivityTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.inactivityTime.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.inactivityTime.Name = "inactivityTime";
            this.inactivityTime.Size = new System.Drawing.Size(60, 20);
            // 
            // shuffle
            // 
            this.shuffle.Location = new System.Drawing.Point(12, 68);
            this.shuffle.Name = "shuffle";
            this.shuffle.Size = new System.Drawing.Size(268, 20);
            this.shuffle.Text = "Shuffle photos";
            // 
            // unnamedOnly
            // 
            this.unnamedOnly.Location = new System.Drawing.Point(12, 92);
            this.unnamedOnly.Name = "unnamedOnly";
            this.unnamedOnly.Size = new System.Drawing.Size(268, 20);
            this.unnamedOnly.Text = "Show unnamed images only";
            // 
            // blockedLabel
            // 
            this.blockedLabel.Location = new System.Drawing.Point(12, 120);
            this.blockedLabel.Size = new System.Drawing.Size(268, 20);
            this.blockedLabel.Text = "Blocked folders and drives";
            // 
            // blockedFolders
            // 
            this.blockedFolders.Location = new System.Drawing.Point(12, 142);
            this.blockedFolders.Name = "blockedFolders";
            this.blockedFolders.Size = new System.Drawing.Size(360, 94);
            // 
            // addFolder
            // 
            this.addFolder.Location = new System.Drawing.Point(12, 242);
            this.addFolder.Name = "addFolder";
            this.addFolder.Size = new System.Drawing.Size(120, 24);
            this.addFolder.Text = "Block a folder...";
            this.addFolder.Click += new System.EventHandler(this.addFolder_Click);
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(12, 278);
            this.emailLabel.Size = new System.Drawing.Size(100, 20);
            // 
            // emailAddress
            // 
            this.emailAddress.Location = new System.Drawing.Point(120, 276);
            this.emailAddress.Name = "emailAddress";
            this.emailAddress.Size = new System.Drawing.Size(252, 20);
            // 
            // emailNote
            // 
            this.emailNote.Location = new System.Drawing.Point(12, 302);
            this.emailNote.Size = new System.Drawing.Size(360, 60);
            // 
            // ok
            // 
            this.ok.Location = new System.Drawing.Point(216, 370);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 24);
            this.ok.Text = "OK";
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(297, 370);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 24);
            this.cancel.Text = "Cancel";
            // 
            // OptionsDialog
            // 
            this.AcceptButton = this.ok;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(384, 406);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.transitionLabel, this.transitionTime, this.inactivityLabel, this.inactivityTime,
                this.shuffle, this.unnamedOnly, this.blockedLabel, this.blockedFolders, this.addFolder,
                this.emailLabel, this.emailAddress, this.emailNote, this.ok, this.cancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mibeno Settings";
            ((System.ComponentModel.ISupportInitialize)(this.transitionTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.inactivityTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label transitionLabel;
        private System.Windows.Forms.NumericUpDown transitionTime;
        private System.Windows.Forms.Label inactivityLabel;
        private System.Windows.Forms.NumericUpDown inactivityTime;
        private System.Windows.Forms.CheckBox shuffle;
        private System.Windows.Forms.CheckBox unnamedOnly;
        private System.Windows.Forms.Label blockedLabel;
        private System.Windows.Forms.CheckedListBox blockedFolders;
        private System.Windows.Forms.Button addFolder;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.TextBox emailAddress;
        private System.Windows.Forms.Label emailNote;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
