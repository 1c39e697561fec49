using System;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// Shown modeless while a photo is uploaded; the main window reports the percentage.
    /// </summary>
    public partial class ProgressDialog : Form
    {
        public ProgressDialog(MainForm parent)
        {
            InitializeComponent();
            if (parent != null)
            {
                TopMost = parent.TopMost;
            }
        }

        public void setProgress(int percent)
        {
            progressBar.Value = Math.Max(0, Math.Min(100, percent));
        }
    }
}
