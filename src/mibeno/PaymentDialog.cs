/*
 * Shows a borderless dialog, sized to the parent's browser area, that loads a payment page into an
 * embedded WebBrowser. On load it picks a receipt key name and beneficiary email by purchase type,
 * then either builds an ITELEBILL query string or fills a paypalExpress object and takes the page
 * address from appManager.expressCheckout. Key input in the dialog and its browser is passed on to
 * the parent. A one-shot timer, set in the designer to ten seconds, opens an SMS helper window for
 * ITELEBILL payments, and closing the dialog closes that helper.
 */
using System;
using System.Windows.Forms;

using ObteZo;

namespace mibeno
{
    /// <summary>
    /// The form that contains the paypal or sms links.
    /// </summary>
    public partial class PaymentDialog : Form
    {
        private PaymentType paymentType;
        private AppManager appManager;
        private MainForm parent;
        /// <summary>
        /// Stays null until the first timer tick of an ITELEBILL dialog; onClose relies on this
        /// null check.
        /// </summary>
        private SMSHelperDialog smsHelper;
        private PurchaseType purchaseType;

        /// <summary>
        /// Creates a new instance of PaymentDialog
        /// </summary>
        /// <param name="parent">The parent form</param>
        /// <param name="paymentType">What type of payment are we talking</param>
        /// <param name="purchaseType">What type of product are we purchasing?</param>
        public PaymentDialog(MainForm parent, PaymentType paymentType, PurchaseType purchaseType)
        {
            this.parent = parent;
            this.paymentType = paymentType;
            this.purchaseType = purchaseType;
            this.appManager = Mibeno.appManager;
            InitializeComponent();
            // Set after InitializeComponent, because the designer's ClientSize of 251 by 139 would
            // otherwise replace these sizes.
            this.Width = parent.getBrowserWidth();
            this.Height = parent.getBrowserHeight();
            // Now set the dimensions and positions for the close button
            button1.Left = (this.Width - button1.Width)/2;
            // The button sits 5 px above the bottom, and the top-docked browser ends 5 px above
            // the button; height 139 and button height 26 give Top 108 and browser height 103.
            button1.Top = this.Height - button1.Height - 5;
            payentBrowser.Height = button1.Top-5;
        }

        private void PaymentDialog_Load(object sender, EventArgs e)
        {
            string navigateURL;
            string purchaseReceipKey;
            string purchaseEmail;
            // A personal copy uses the user's own email as beneficiary; any other purchase type
            // uses the gift key and parent.giftEmail.
            if (purchaseType == PurchaseType.PERSONALCOPY) {
                purchaseReceipKey = "receipt_key";
                purchaseEmail = Options.getEmailAddress();
            }
            else {
                purchaseReceipKey = "gift_receipt_key";
                purchaseEmail = parent.giftEmail;
            }
            if (paymentType == PaymentType.ITELEBILL)
            {
                // The benefactor is always the user's own email, so the two addresses match only
                // for a personal copy.
                navigateURL = Mibeno.appManager.getitelebillURL("TEST") +
                    "&config[receipt]=" + Mibeno.appManager.readLocalXML(Mibeno.appManager._xmlURI, purchaseReceipKey) +
                    "&config[version]=" + Resources.appmanagerVersion + "&config[amount]=" +
                    parent.paymentAmmount + "&config[benefactor]=" + Options. getEmailAddress()
                    + "&config[beneficiary]=" + purchaseEmail + "&config[currency]=" +
                    parent.paymentCurrency + "&config[cc]=Mobilephone-SMS";
            }
            else
            {
                // Setup a variable so we can send this to PayPal            
                paypalExpress PaymentInfo = new paypalExpress();
                PaymentInfo.currencyCode = parent.paymentCurrency;
                PaymentInfo.paymentAmount = parent.paymentAmmount;
                PaymentInfo.paymentType = "Sale";
                // Carries the same receipt, version, amount, email and currency fields as the
                // ITELEBILL query, tagged cc=PayPal.
                PaymentInfo.returnURL = "http://www.shop.example/register/paypal_express.asp?receipt=" +
                    appManager.readLocalXML(Mibeno.appManager._xmlURI, purchaseReceipKey) +
                    "&version=" + Resources.appmanagerVersion + "&" + "amount=" + parent.paymentAmmount + "&benefactor=" + Options.getEmailAddress()
                     + "&beneficiary=" + purchaseEmail + "&currency=" + parent.paymentCurrency + "&cc=PayPal";
                PaymentInfo.cancelURL = "http://www.shop.example";
                navigateURL = appManager.expressCheckout(PaymentInfo, "TEST");
            }
            payentBrowser.Navigate(navigateURL);            
        }

        private void paymentBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        private void PaymentDialog_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keys typed in the form and keys pressed while the browser has focus both reach
            // parent.keyPressed, as a char here and as an int key value below.
            parent.keyPressed(e.KeyChar);
        }

        private void payentBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            parent.keyPressed(e.KeyValue);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Display the sms helper form if necessary.
            if (paymentType == PaymentType.ITELEBILL && smsHelper == null) {
                smsHelper = new SMSHelperDialog();
                smsHelper.Show(this);
                smsHelper.TopMost = true;
                smsHelper.Top = 5;
                // Pins the helper 5 px below the screen top and 5 px inside the dialog's right
                // edge.
                smsHelper.Left = this.Left + this.Width - smsHelper.Width - 5;
            }
            // We only want to call this event once.
            timer.Enabled = false;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void onClose(object sender, FormClosingEventArgs e)
        {
            // Close the sms helper form
            if (smsHelper != null) {
                smsHelper.Close();
            }
            // Stops the timer so a pending tick cannot open the helper after closing.
            timer.Enabled = false;
        }


    }
}
