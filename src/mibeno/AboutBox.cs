using System;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// Name, version, maker and the image credit, opened from the logo.
    /// </summary>
    public partial class AboutBox : Form
    {
        public AboutBox(MainForm parent)
        {
            InitializeComponent();
            product.Text = Resources.messageBoxTitle;
            version.Text = "Version " + Resources.mibenoVersion;
            maker.Text = Resources.ralrarel;
            credit.Text = Resources.logo.Replace("<br>", "");
            if (parent != null)
            {
                TopMost = parent.TopMost;
            }
        }
    }
}
