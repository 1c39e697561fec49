namespace mibeno
{
    partial class WelcomeDialog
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
            this.welcome = new System.Windows.Forms.Label();
            this.privacyLink = new System.Windows.Forms.LinkLabel();
            this.usageLink = new System.Windows.Forms.LinkLabel();
            this.paymentLink = new System.Windows.Forms.LinkLabel();
            this.agree = new System.Windows.Forms.CheckBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // welcome
            // 
            this.welcome.Location = new System.Drawing.Point(12, 12);
            this.welcome.Size = new System.Drawing.Size(360, 60);
            this.welcome.Text = "Welcome to the Mibeno Screensaver. It shows the photos on this computer and lets you " +
                "rename, rotate, print, delete and email them.";
            // 
            // privacyLink
            // 
            this.privacyLink.Location = new System.Drawing.Point(12, 80);
            this.privacyLink.Name = "privacyLink";
            this.privacyLink.Size = new System.Drawing.Size(110, 20);
            this.privacyLink.Text = "Privacy Policy";
            this.privacyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.privacyLink_LinkClicked);
            // 
            // usageLink
            // 
            this.usageLink.Location = new System.Drawing.Point(128, 80);
            this.usageLink.Name = "usageLink";
            this.usageLink.Size = new System.Drawing.Size(100, 20);
            this.usageLink.Text = "Terms of Use";
            this.usageLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.usageLink_LinkClicked);
            // 
            // paymentLink
            // 
            this.paymentLink.Location = new System.Drawing.Point(234, 80);
            this.paymentLink.Name = "paymentLink";
            this.paymentLink.Size = new System.Drawing.Size(138, 20);
            this.paymentLink.Text = "Payment Terms";
            this.paymentLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.paymentLink_LinkClicked);
            // 
            // agree
            // 
            this.agree.Location = new System.Drawing.Point(12, 108);
            this.agree.Name = "agree";
            this.agree.Size = new System.Drawing.Size(360, 36);
            this.agree.CheckedChanged += new System.EventHandler(this.agree_CheckedChanged);
            // 
            // ok
            // 
            this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok.Enabled = false;
            this.ok.Location = new System.Drawing.Point(216, 152);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 24);
            this.ok.Text = "OK";
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(297, 152);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 24);
            this.cancel.Text = "Cancel";
            // 
            // WelcomeDialog
            // 
            this.AcceptButton = this.ok;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(384, 188);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.welcome, this.privacyLink, this.usageLink, this.paymentLink, this.agree, this.ok, this.cancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WelcomeDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Welcome to Mibeno";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label welcome;
        private System.Windows.Forms.LinkLabel privacyLink;
        private System.Windows.Forms.LinkLabel usageLink;
        private System.Windows.Forms.LinkLabel paymentLink;
        private System.Windows.Forms.CheckBox agree;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
