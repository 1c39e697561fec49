/*
 * Takes a promotional code and passes it to Mibeno.appManager.claimPromotion, turning away an
 * empty code without calling it. Only the exact reply "Promotion code claimed" counts as success:
 * the licence code is then read from the local XML, shown to the user, and the dialog closes with
 * OK. Any other reply leaves the dialog open. Cancel shows a notice and closes with Cancel.
 */
using System;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// Asks for a promotional code and claims it from the server. In install mode it is offered to
    /// a new trial before the welcome dialog.
    /// </summary>
    public partial class EnterPromotionCodeDialog : Form
    {
        public EnterPromotionCodeDialog(bool installMode)
        {
            InitializeComponent();
            // Install mode changes only the intro text; the behaviour is the same.
            if (installMode)
            {
                intro.Text = "Thank you for installing Mibeno. If you have a promotional code, enter it now.";
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            string code = promotionCode.Text.Trim();
            // A code of only spaces trims to empty and gets the same invalid-code message as a
            // rejected one.
            if (code.Length == 0)
            {
                TopMostMessageBox.Show(Resources.invalidPromotionalCode, Resources.messageBoxTitle);
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            string result = Mibeno.appManager.claimPromotion(code);
            Cursor.Current = Cursors.Default;
            // The match is exact and case-sensitive, so any other server wording is treated as
            // failure.
            if (result == "Promotion code claimed")
            {
                string licenceCode = Mibeno.appManager.readLocalXML(Mibeno.appManager._xmlURI, "licence_code");
                TopMostMessageBox.Show(String.Format(Resources.successPromotionalCode, licenceCode), Resources.messageBoxTitle);
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // The dialog stays open so the user can correct the code and retry.
                TopMostMessageBox.Show(Resources.invalidPromotionalCode, Resources.messageBoxTitle);
            }
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            TopMostMessageBox.Show(Resources.cancelledPromotionalCode, Resources.messageBoxTitle);
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
