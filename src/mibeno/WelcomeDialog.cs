/*
 * Gates the end of setup on agreement: the OK button follows the agree box, and each of the three
 * links opens its document modally over this window through one shared helper.
 */
using System;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// Last step of the install: the user must agree to the privacy policy and the terms before OK
    /// is possible.
    /// </summary>
    public partial class WelcomeDialog : Form
    {
        public WelcomeDialog()
        {
            InitializeComponent();
            agree.Text = Resources.agreeToTerms;
        }

        private void agree_CheckedChanged(object sender, EventArgs e)
        {
            // OK follows the box both ways, so unticking it turns OK off again.
            ok.Enabled = agree.Checked;
        }

        private void showTerms(TermType termType)
        {
            // A form shown with ShowDialog is only hidden when closed, so the using block disposes
            // it.
            using (TermsDialog termsDialog = new TermsDialog(termType))
            {
                termsDialog.ShowDialog(this);
            }
        }

        private void privacyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            showTerms(TermType.PRIVACY);
        }

        private void usageLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            showTerms(TermType.USAGETERMS);
        }

        private void paymentLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            showTerms(TermType.PAYMENTTERMS);
        }
    }
}
