namespace mibeno
{
    partial class AddressBook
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
            this.contacts = new System.Windows.Forms.CheckedListBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // contacts
            // 
            this.contacts.CheckOnClick = true;
            this.contacts.Location = new System.Drawing.Point(12, 12);
            this.contacts.Name = "contacts";
            this.contacts.Size = new System.Drawing.Size(300, 184);
            // 
            // ok
            // 
            this.ok.Location = new System.Drawing.Point(156, 204);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 24);
            this.ok.Text = "OK";
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(237, 204);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 24);
            this.cancel.Text = "Cancel";
            // 
            // AddressBook
            // 
            this.AcceptButton = this.ok;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(324, 240);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.contacts, this.ok, this.cancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddressBook";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Addresses";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.CheckedListBox contacts;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
