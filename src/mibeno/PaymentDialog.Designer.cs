namespace mibeno
{
    partial class PaymentDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PaymentDialog));
            this.payentBrowser = new System.Windows.Forms.WebBrowser();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // payentBrowser
            // 
            this.payentBrowser.Dock = System.Windows.Forms.DockStyle.Top;
            this.payentBrowser.IsWebBrowserContextMenuEnabled = false;
            this.payentBrowser.Location = new System.Drawing.Point(0, 0);
            this.payentBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.payentBrowser.Name = "payentBrowser";
            this.payentBrowser.ScrollBarsEnabled = false;
            this.payentBrowser.Size = new System.Drawing.Size(251, 103);
            this.payentBrowser.TabIndex = 0;
            this.payentBrowser.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.payentBrowser_PreviewKeyDown);
            this.payentBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.paymentBrowser_DocumentCompleted);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 10000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.Gray;
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Location = new System.Drawing.Point(90, 109);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(61, 26);
            this.button1.TabIndex = 1;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // PaymentDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(251, 139);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.payentBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PaymentDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.PaymentDialog_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PaymentDialog_KeyPress);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.onClose);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.WebBrowser payentBrowser;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Button button1;
    }
}
