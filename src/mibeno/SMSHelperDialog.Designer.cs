namespace mibeno
{
    partial class SMSHelperDialog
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
            this.help = new System.Windows.Forms.Label();
            this.ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // help
            // 
            this.help.Location = new System.Drawing.Point(12, 12);
            this.help.Size = new System.Drawing.Size(236, 110);
            this.help.Text = "To pay by SMS:\r\n1. Enter your mobile phone number in the payment page.\r\n" +
                "2. Send the text message shown to the number shown.\r\n" +
                "3. Enter the code you receive by reply in the payment page.\r\n" +
                "Mibeno is unlocked as soon as the payment arrives.";
            // 
            // ok
            // 
            this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok.Location = new System.Drawing.Point(173, 128);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 24);
            this.ok.Text = "OK";
            this.ok.Click += new System.EventHandler(delegate { this.Close(); });
            // 
            // SMSHelperDialog
            // 
            this.ClientSize = new System.Drawing.Size(260, 164);
            this.Controls.Add(this.help);
            this.Controls.Add(this.ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SMSHelperDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Paying by SMS";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label help;
        private System.Windows.Forms.Button ok;
    }
}
