using System;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// Shown beside the SMS payment page: how to finish paying by SMS.
    /// </summary>
    public partial class SMSHelperDialog : Form
    {
        public SMSHelperDialog()
        {
            InitializeComponent();
        }
    }
}
