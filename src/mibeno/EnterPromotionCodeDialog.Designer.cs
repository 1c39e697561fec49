namespace mibeno
{
    partial class EnterPromotionCodeDialog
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
            this.intro = new System.Windows.Forms.Label();
            this.promotionCode = new System.Windows.Forms.TextBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // intro
            // 
            this.intro.Location = new System.Drawing.Point(12, 12);
            this.intro.Size = new System.Drawing.Size(300, 36);
            this.intro.Text = "Enter your promotional code.";
            // 
            // promotionCode
            // 
            this.promotionCode.Location = new System.Drawing.Point(12, 52);
            this.promotionCode.Name = "promotionCode";
            this.promotionCode.Size = new System.Drawing.Size(300, 20);
            // 
            // ok
            // 
            this.ok.Location = new System.Drawing.Point(156, 84);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 24);
            this.ok.Text = "OK";
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.Location = new System.Drawing.Point(237, 84);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 24);
            this.cancel.Text = "Cancel";
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // EnterPromotionCodeDialog
            // 
            this.AcceptButton = this.ok;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(324, 120);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.intro, this.promotionCode, this.ok, this.cancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterPromotionCodeDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Promotional Code";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label intro;
        private System.Windows.Forms.TextBox promotionCode;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
