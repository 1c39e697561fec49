/*
 * Drives the service jobs end to end. Each test starts a local Webmailer service, then a Screen
 * main window against it, then often a Dialogs answerer. Disposal runs in reverse: the answerer's
 * timer stops first, then the window closes, then the service. Most tests first mark the user's
 * address verified through Verify, and the payment tests use up the trial through Expire to reach
 * the expired popup. Results are checked in the store's XML through Read and Write and in the
 * mails, uploads and pages the service and browser recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObteZo;
using Xunit;

namespace mibeno.Tests
{
    /// <summary>
    /// The jobs that talk to the webmailer service, driven through the main window: email
    /// verification, emailing the photo, recommending, the trial's points and the purchases.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// One camera-named photo under the home folder and the user's address; mails are expected
        /// to come from this address and to carry it at the start of their subject.
        /// </summary>
        const string Photo = "Pictures/IMG_0001.jpg";
        const string Me = "me@example.com";

        [Fact]
        public void AddressSetInSettingsIsVerifiedByTheTimerOnceItsLinkIsOpened()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            using (Dialogs dialogs = new Dialogs(form =>
            {
                // Every other dialog or message box is answered OK, and the settings dialog gets
                // the address typed in before its OK button is pressed.
                if (!(form is OptionsDialog)) return Dialogs.Ok(form);
                Dialogs.Find<TextBox>(form, "emailAddress").Text = Me;
                Dialogs.Find<Button>(form, "ok").PerformClick();
                return true;
            }))
            {
                try
                {
                    // No address yet: the popup offers a new address or cancel.
                    screen.Click("email");
                    Assert.True(screen.Visible("unverifiedEmailDiv"));
                    Assert.Contains("Enter New", screen.Element("emailvericiationbutton1").InnerText);
                    screen.Click("emailvericiationbutton1");
                    // The settings dialog's title is recorded first, then the unverified notice.
                    // The service holds one verify mail to the new address, and the window is back
                    // in UTILITY mode.
                    Assert.Equal(new[] { "Mibeno Settings", Resources.emailUnverified }, dialogs.Seen.ToArray());
                    Assert.StartsWith("To: " + Me, Assert.Single(service.Mails("verify")));
                    Assert.Equal("UTILITY", screen.Mode);

                    // Until the link is opened, email, recommend and gift offer resend, new address, cancel.
                    foreach (string job in new[] { "email", "recommend", "gift" })
                    {
                        screen.Click(job);
                        Assert.True(screen.Visible("unverifiedEmailDiv"), job);
                        Assert.Equal(Me, screen.Element("unverifiedemail").InnerText);
                        Assert.Contains("Resend", screen.Element("emailvericiationbutton1").InnerText);
                        Assert.Contains("Enter New", screen.Element("emailvericiationbutton2").InnerText);
                        // The third button cancels the popup, leaving UTILITY mode for each job.
                        screen.Click("emailvericiationbutton3");
                        Assert.Equal("UTILITY", screen.Mode);
                    }
                    // Resend.
                    screen.Click("email");
                    screen.Click("emailvericiationbutton1");
                    // Resend adds a second verify mail to the same address.
                    Assert.Equal(2, service.Mails("verify").Length);

                    screen.Click("email");
                    // While the address is unverified, the email panel stays hidden for 2 s. Once
                    // the link is opened at the service, a later timer pass shows it and switches
                    // to EMAILPIC without another click.
                    Assert.False(Screen.WaitFor(() => screen.Visible("emailDiv"), 2000));
                    service.OpenVerificationLink();
                    Assert.True(Screen.WaitFor(() => screen.Visible("emailDiv"), 5000));
                    Assert.False(screen.Visible("unverifiedEmailDiv"));
                    Assert.Equal("EMAILPIC", screen.Mode);
                    Assert.Equal("Verified", Read(screen, "emailveificationstate"));
                }
                finally
                {
                    // The settings dialog saved the test's blocked folders beside the program.
                    File.Delete(Path.Combine(Options.appPath, "blockedfolders.xml"));
                }
            }
        }

        [Fact]
        public void EmailThePhotoUploadsItAndMailsEachRecipient()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            using (Dialogs dialogs = new Dialogs(form =>
            {
                // Every contact in the address book is checked and OK pressed; everything else is
                // answered OK.
                if (!(form is AddressBook)) return Dialogs.Ok(form);
                CheckedListBox contacts = Dialogs.Find<CheckedListBox>(form, "contacts");
                for (int i = 0; i < contacts.Items.Count; i++)
                {
                    contacts.SetItemChecked(i, true);
                }
                Dialogs.Find<Button>(form, "ok").PerformClick();
                return true;
            }))
            {
                Verify(service);
                screen.Click("email");
                Assert.True(screen.Visible("emailDiv"));
                screen.Click("addressbook");
                // The page got one setAddresses call whose argument lists both contacts, quoted
                // and in order.
                Assert.Contains("\"friend@example.com\",\"family@example.com\"", Assert.Single(screen.Scripts("setAddresses")));

                HtmlElement addresses = screen.Element("addresses");
                // One bad address blocks the whole send: the message names it, and nothing is
                // uploaded or mailed.
                addresses.InnerText = "friend@example.com, family@example.com nobody@";
                screen.Click("confirmemail");
                Assert.Equal("The address 'nobody@' is not a valid email address", dialogs.Seen.Last());
                Assert.Empty(service.Uploads());
                Assert.Empty(service.Mails("photo"));

                addresses.InnerText = "friend@example.com, family@example.com";
                screen.Element("personalnote").InnerText += " Fish & chips <3";
                bool progress = false;
                // A 10 ms timer watches for a visible progress dialog while Click pumps. The
                // dialog must have appeared during the send and be gone afterwards.
                using (Timer watch = new Timer())
                {
                    watch.Interval = 10;
                    watch.Tick += delegate { progress |= Application.OpenForms.OfType<ProgressDialog>().Any(f => f.Visible); };
                    watch.Start();
                    screen.Click("confirmemail");
                }
                Assert.True(progress);
                Assert.False(Application.OpenForms.OfType<ProgressDialog>().Any());

                string uploaded = Assert.Single(service.Uploads());
                string upload = Path.GetFileName(uploaded);
                // The uploaded file's name ends in an underscore and the photo's name, and its
                // bytes equal the original's.
                Assert.EndsWith("_IMG_0001.jpg", upload);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Photos.Home, Photo)), File.ReadAllBytes(uploaded));
                string[] mails = service.Mails("photo");
                Assert.Equal(2, mails.Length);
                // One mail per recipient, in list order, from the user, with the subject starting
                // with the user's address.
                Assert.StartsWith("To: friend@example.com\nFrom: " + Me + "\nSubject: " + Me + " " + Resources.emailPicSubject, mails[0]);
                Assert.StartsWith("To: family@example.com", mails[1]);
                Assert.All(mails, mail => Assert.Contains("Image: " + upload, mail));
                Assert.All(mails, mail => Assert.Contains(Resources.emailPersonalNote + " Fish & chips <3", mail));
                // After sending, the address field is emptied and the window returns to UTILITY.
                Assert.Equal("", addresses.InnerText);
                Assert.Equal("UTILITY", screen.Mode);
            }
        }

        [Fact]
        public void RecommendIsOfferedAtPointsRecommendAndMailsEachFriend()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            using (Dialogs dialogs = new Dialogs(Dialogs.Ok))
            {
                Verify(service);
                // The counter is set to 28, so the two rotations below make 29 and then 30. The
                // first leaves UTILITY mode. The second opens the recommend popup and stores 30 as
                // lastrecommendpoints.
                screen.Store.updateUsageCounter("Rotations", 28);
                screen.Key(Keys.Space);
                screen.Click("rotateCW");
                Assert.Equal("UTILITY", screen.Mode);
                screen.Click("rotateCW");
                Assert.Equal("RECOMMEND", screen.Mode);
                Assert.True(screen.Visible("recommendDiv"));
                Assert.Equal("30", Read(screen, "lastrecommendpoints"));

                screen.Click("confirmrecommend");
                Assert.True(screen.Visible("emailDiv"));
                Assert.Equal(Resources.recommendTitle, screen.Element("emailtext").InnerText);
                // Semicolons separate the addresses here, where the photo mail used commas.
                screen.Element("addresses").InnerText = "friend@example.com;family@example.com";
                screen.Click("confirmemail");

                string[] mails = service.Mails("friend");
                Assert.Equal(2, mails.Length);
                Assert.StartsWith("To: friend@example.com\nFrom: " + Me + "\nSubject: " + Me + " " + Resources.emailSubject, mails[0]);
                Assert.StartsWith("To: family@example.com", mails[1]);
                Assert.All(mails, mail => Assert.Contains(Resources.recommendPersonalNote, mail));
                // One recommendation is counted for the whole send, and no message box is shown.
                Assert.Equal("1", Read(screen, "number_of_recommend"));
                Assert.Equal("UTILITY", screen.Mode);
                Assert.Empty(dialogs.Seen);
            }
        }

        [Fact]
        public void PastPointsBuyTheExpiredPopupReplacesRotateRenameDeleteAndPrint()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            using (Dialogs dialogs = new Dialogs(Dialogs.Ok))
            {
                AppManager store = screen.Store;
                // A fresh store polled the limits ten days ago, so the next count polls them again
                // (then not for a day): the service's 100 replaces the local 40.
                store.updateLocalXML(store._xmlURI, "points_buy", "40");
                // Setting the counter returns its new value as a string, and the poll's stamp must
                // fall within the last minute.
                Assert.Equal("99", store.updateUsageCounter("Rotations", 99));
                Assert.Equal("100", Read(screen, "points_buy"));
                Assert.True(DateTime.Parse(Read(screen, "last_server_poll")) > DateTime.Now.AddMinutes(-1));

                screen.Key(Keys.Space);
                screen.Click("rotateCW");
                // The rotation that reaches 100 still runs, as the final count of 100 shows, but
                // it turns the licence Trial Expired.
                Assert.NotEqual("EXPIRED", screen.Mode);
                Assert.Equal("Trial Expired", Read(screen, "licence_type"));

                // Each further rotate, rename by slide click, delete and print opens the expired
                // popup instead, and no thanks returns to UTILITY. The photo is not deleted, and
                // no message box appears.
                foreach (string job in new[] { "rotateCW", "slideShow", "delete", "print" })
                {
                    screen.Click(job);
                    Assert.Equal("EXPIRED", screen.Mode);
                    Assert.True(screen.Visible("expiredDiv"), job);
                    screen.Click("nothanks");
                    Assert.Equal("UTILITY", screen.Mode);
                }
                Assert.Empty(dialogs.Seen);
                Assert.True(File.Exists(Path.Combine(Photos.Home, Photo)));
                Assert.Equal("100", Read(screen, "number_of_rotations"));
            }
        }

        [Fact]
        public void CardFormRefusesIncompleteAndNonLuhnFormsAndSendsACompleteOne()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            {
                // The exchange with the service just before each message box.
                string sent = null, received = null;
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    // These are captured at each message box, so after the block they hold the
                    // exchange behind the last one.
                    sent = screen.Store.lastXMLSent;
                    received = screen.Store.lastXMLreceived;
                    return Dialogs.Ok(form);
                }))
                {
                    Verify(service);
                    Expire(screen);
                    screen.Click("yesplease");
                    Assert.True(screen.Visible("paymentOptions"));
                    Assert.Equal("$19.95", screen.Element("cost").InnerText);

                    screen.Click("creditcard");
                    Assert.True(screen.Visible("creditcardDiv"));
                    Assert.Equal("$19.95", screen.Element("cccost").InnerText);
                    Assert.Equal("US", screen.Element("countryCode").GetAttribute("value"));
                    string[] fields = { "firstName", "Ada", "lastName", "Lovelace", "creditCardNumber", "4111111111111112",
                        "expDateMonth", "12", "expDateYear", "2030", "cvv2Number", "123", "address1", "1 Main Street",
                        "city", "Springfield", "state", "IL", "zip", "62701" };
                    // Fields are set in name and value pairs. The first card number differs from a
                    // Luhn-valid one only in its last digit, so it fails Luhn.
                    for (int i = 0; i < fields.Length; i += 2)
                    {
                        screen.Element(fields[i]).SetAttribute("value", fields[i + 1]);
                    }
                    // Without a card type the form is incomplete. With Visa chosen, the Luhn
                    // failure gives the card error, and no receipt key is stored yet.
                    screen.Click("authorizecreditcard");
                    screen.Element("creditCardType").InnerHtml = "<option value=\"Visa\" selected>Visa</option>";
                    screen.Click("authorizecreditcard");
                    Assert.Equal(new[] { Resources.formIncomplete, Resources.creditcardError }, dialogs.Seen.ToArray());
                    Assert.Equal("", Read(screen, "receipt_key"));

                    // A Luhn-valid number reaches the service, which declines it. That gives a
                    // third message box, a receipt key starting RK, and a request carrying the
                    // card type, name, amount and currency.
                    screen.Element("creditCardNumber").SetAttribute("value", "4111111111111111");
                    screen.Click("authorizecreditcard");
                    Assert.Equal(3, dialogs.Seen.Count);
                    Assert.StartsWith("Unable to process your card right now.", dialogs.Seen.Last());
                }
                Assert.StartsWith("RK", Read(screen, "receipt_key"));
                Assert.Contains("<type>Creditcard</type>", sent);
                Assert.Contains("<receipt_key>" + Read(screen, "receipt_key") + "</receipt_key>", sent);
                Assert.Contains("<card_lastName>Lovelace</card_lastName>", sent);
                Assert.Contains("<card_amount>19.95</card_amount>", sent);
                Assert.Contains("<card_currencyCode>USD</card_currencyCode>", sent);
                Assert.Contains("<message>Creditcard declined</message>", received);
                // The purchase type is stored as a personal copy, while the licence stays expired.
                Assert.Equal("PERSONALCOPY", Read(screen, "checkpaymentspurchasetype"));
                Assert.Equal("Trial Expired", Read(screen, "licence_type"));
            }
        }

        [Fact]
        public void PayPalPaymentMarkedPaidWhileTheDialogIsOpenEndsInSuccess()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            {
                List<string> pages = new List<string>();
                // Pay records the payment page, backdates the payment start, marks it paid, and
                // then waits for the program to close the dialog.
                using (Dialogs dialogs = new Dialogs(form => Pay(form, pages, delegate
                {
                    // Long past the 15 minutes: the open dialog alone keeps the timer polling.
                    Write(screen, "paymentinitiated", Convert.ToString(DateTime.Now.AddMinutes(-20)));
                    service.MarkPaid(false);
                })))
                {
                    Verify(service);
                    Expire(screen);
                    screen.Click("yesplease");
                    screen.Click("paypal");
                    // By the time Click returns, the modal payment dialog has closed and the
                    // window shows success.
                    Assert.Equal("PAYMENTSUCCESS", screen.Mode);
                }
                string page = Assert.Single(pages);
                // The page's query carries test mode, amount and currency, with the receipt key
                // URL-encoded inside it.
                Assert.StartsWith("http://127.0.0.1:18765/pay/paypal?mode=TEST&amount=19.95&currency=USD", page);
                Assert.Contains("receipt%3D" + Read(screen, "receipt_key"), page);
                Assert.True(screen.Visible("paymentSuccessDiv"));
                Assert.Equal("Licenced", Read(screen, "licence_type"));
                Assert.StartsWith("MBN-", Read(screen, "licence_code"));
                Assert.Equal("PayPal", Read(screen, "last_payment_method"));
                // On success the licence code, payment method and licence are stored, and
                // paymentinitiated is emptied.
                Assert.Equal("", Read(screen, "paymentinitiated"));
            }
        }

        [Fact]
        public void SmsOpensItsHelperAfterTenSecondsAndTheTimerPollsForFifteenMinutes()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            {
                List<string> pages = new List<string>();
                Stopwatch clock = new Stopwatch();
                double helperAfter = 0;
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    // The payment dialog is left open by returning false. The first tick that
                    // finds the SMS helper visible records the elapsed time and presses button1 in
                    // the same call. Without a helper, the button is pressed after 25 s anyway, so
                    // the range check fails instead of the test hanging.
                    if (!(form is PaymentDialog)) return Dialogs.Ok(form);
                    if (pages.Count == 0)
                    {
                        pages.Add(Mono.WebKit.WebBrowser.LastNavigatedUrl);
                    }
                    if (Application.OpenForms.OfType<SMSHelperDialog>().Any(f => f.Visible))
                    {
                        helperAfter = clock.Elapsed.TotalSeconds;
                    }
                    if (helperAfter == 0 && clock.Elapsed.TotalSeconds < 25) return false;
                    Dialogs.Find<Button>(form, "button1").PerformClick();
                    return true;
                }))
                {
                    Verify(service);
                    Expire(screen);
                    screen.Click("yesplease");
                    clock.Start();
                    screen.Click("sms");
                }
                // The helper must appear between 10 and 15 s after the click and be gone once the
                // dialog has closed.
                Assert.InRange(helperAfter, 10, 15);
                Assert.False(Application.OpenForms.OfType<SMSHelperDialog>().Any());
                string page = Assert.Single(pages);
                // The SMS page carries the receipt key, amount and currency as unencoded
                // config[...] query parameters.
                Assert.StartsWith("http://127.0.0.1:18765/pay/sms?mode=TEST&config[receipt]=" + Read(screen, "receipt_key") + "&", page);
                Assert.Contains("&config[amount]=19.95&", page);
                Assert.Contains("&config[currency]=USD&", page);
                Assert.Equal("Trial Expired", Read(screen, "licence_type"));

                // Closed unpaid: the timer polls only within 15 minutes of the start.
                Write(screen, "paymentinitiated", Convert.ToString(DateTime.Now.AddMinutes(-16)));
                // The service is marked paid, but with a start 16 minutes back nothing changes
                // within 4 s. Backdated to 14 minutes instead, a later poll finds the payment.
                service.MarkPaid(false);
                Assert.False(Screen.WaitFor(() => screen.Mode == "PAYMENTSUCCESS", 4000));
                Write(screen, "paymentinitiated", Convert.ToString(DateTime.Now.AddMinutes(-14)));
                Assert.True(Screen.WaitFor(() => screen.Mode == "PAYMENTSUCCESS", 5000));
                Assert.True(screen.Visible("paymentSuccessDiv"));
                Assert.Equal("Licenced", Read(screen, "licence_type"));
            }
        }

        [Fact]
        public void GiftNeedsMatchingValidAddressesAndMailsThePromotionOncePaid()
        {
            using (Webmailer service = new Webmailer())
            using (Screen screen = new Screen(Webmailer.Url, Photo))
            {
                List<string> pages = new List<string>();
                using (Dialogs dialogs = new Dialogs(form => Pay(form, pages, delegate { service.MarkPaid(true); })))
                {
                    Verify(service);
                    screen.Click("gift");
                    Assert.True(screen.Visible("giftDiv"));
                    Assert.Equal("$19.95", screen.Element("giftCost").InnerText);
                    // Three pairs: mismatched addresses, matching but invalid ones, then a valid
                    // matching pair. The first two each raise one message box, and only the last
                    // reaches the payment options.
                    string[] tries = { "pal@example.com", "pal@example.org", "pal@example", "pal@example", "pal@example.com", "pal@example.com" };
                    for (int i = 0; i < tries.Length; i += 2)
                    {
                        screen.Element("giftemail").SetAttribute("value", tries[i]);
                        screen.Element("giftemailconfirm").SetAttribute("value", tries[i + 1]);
                        screen.Element("personalnotegift").InnerText = "Enjoy it, pal";
                        screen.Click("continuegift");
                    }
                    Assert.Equal(new[] { Resources.emailMatchError, Resources.emailError }, dialogs.Seen.ToArray());
                    Assert.True(screen.Visible("paymentOptions"));
                    Assert.Empty(service.Mails("gift"));

                    screen.Click("paypal");
                }
                // The beneficiary's address is URL-encoded in the payment page.
                Assert.Contains("beneficiary%3Dpal%40example.com", Assert.Single(pages));
                Assert.Equal("PAYMENTSUCCESS", screen.Mode);
                string mail = Assert.Single(service.Mails("gift"));
                // The gift mail goes to the beneficiary from the user, with the note and a
                // reference starting GK, while the buyer's own licence stays Trial.
                Assert.StartsWith("To: pal@example.com\nFrom: " + Me + "\nSubject: " + Me + " wants you to have a Mibeno Screensaver.", mail);
                Assert.Contains("Enjoy it, pal", mail);
                Assert.Contains("Gift reference: " + Read(screen, "gift_receipt_key"), mail);
                Assert.StartsWith("GK", Read(screen, "gift_receipt_key"));
                Assert.Equal("Trial", Read(screen, "licence_type"));
            }
        }

        /// <summary>Sets the user's address and opens its verification link, as a user who has verified it.</summary>
        static void Verify(Webmailer service)
        {
            // The address must be accepted, and once the service's link is opened the check must
            // report it verified.
            Assert.True(Options.setEmailAddress(Me));
            service.OpenVerificationLink();
            Assert.True(Options.checkEmailVerified());
        }

        /// <summary>Uses up the trial's points, then tries to rotate: the expired popup.</summary>
        static void Expire(Screen screen)
        {
            // Setting the counter to 100 uses up the trial, so the next rotate shows the expired
            // popup instead of rotating.
            screen.Store.updateUsageCounter("Rotations", 100);
            screen.Click("rotateCW");
            Assert.True(screen.Visible("expiredDiv"));
        }

        /// <summary>
        /// Answers the payment dialog: notes the page it opened, runs paid once, then waits for the
        /// program to close it (closing it itself after 15 s, so that a broken poll fails, not hangs).
        /// </summary>
        static bool Pay(Form form, List<string> pages, Action paid)
        {
            // Message boxes get OK; the rest handles only the payment dialog.
            if (!(form is PaymentDialog)) return Dialogs.Ok(form);
            if (pages.Count == 0)
            {
                pages.Add(Mono.WebKit.WebBrowser.LastNavigatedUrl);
                // The deadline is kept on the form's Tag and read back on later ticks. Returning
                // false keeps the dialog in Dialogs' checks until the program closes it or 15 s
                // pass.
                form.Tag = DateTime.Now.AddSeconds(15);
                paid();
            }
            else if (DateTime.Now > (DateTime)form.Tag)
            {
                form.Close();
                return true;
            }
            return false;
        }

        static string Read(Screen screen, string node)
        {
            // Reads a node of the window's store XML as a string.
            return screen.Store.readLocalXML(screen.Store._xmlURI, node);
        }

        static void Write(Screen screen, string node, string value)
        {
            // Writes go through createXMLnode. paymentinitiated gets a DateTime that
            // Convert.ToString formats in the current culture.
            screen.Store.createXMLnode(screen.Store._xmlURI, node, value);
        }
    }
}
