namespace mibeno
{
    partial class AboutBox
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
            this.product = new System.Windows.Forms.Label();
            this.version = new System.Windows.Forms.Label();
            this.maker = new System.Windows.Forms.Label();
            this.credit = new System.Windows.Forms.Label();
            this.ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // product
            // 
            this.product.Location = new System.Drawing.Point(12, 12);
            this.product.Size = new System.Drawing.Size(300, 20);
            // 
            // version
            // 
            this.version.Location = new System.Drawing.Point(12, 36);
            this.version.Size = new System.Drawing.Size(300, 20);
            // 
            // maker
            // 
            this.maker.Location = new System.Drawing.Point(12, 60);
            this.maker.Size = new System.Drawing.Size(300, 20);
            // 
            // credit
            // 
            this.credit.Location = new System.Drawing.Point(12, 84);
            this.credit.Size = new System.Drawing.Size(300, 40);
            // 
            // ok
            // 
            this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok.Location = new System.Drawing.Point(237, 132);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 24);
            this.ok.Text = "OK";
            // 
            // AboutBox
            // 
            this.AcceptButton = this.ok;
            this.CancelButton = this.ok;
            this.ClientSize = new System.Drawing.Size(324, 168);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.product, this.version, this.maker, this.credit, this.ok });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About Mibeno";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label product;
        private System.Windows.Forms.Label version;
        private System.Windows.Forms.Label maker;
        private System.Windows.Forms.Label credit;
        private System.Windows.Forms.Button ok;
    }
}
