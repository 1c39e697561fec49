/*
 * Opens the promotional-code dialog against a local webmailer service and answers it three times:
 * an empty code, a code the service refuses, then cancel. Dialogs records the dialog's title and
 * each message box in the order they appear.
 */
using System.Windows.Forms;
using ObteZo;
using Xunit;

namespace mibeno.Tests
{
    public class PromotionTests
    {
        [Fact]
        public void EmptyCodeIsRefusedAndAClaimedCodeIsRefusedByTheLicenceServer()
        {
            using (Webmailer service = new Webmailer())
            {
                AppManager store = Stores.New(Webmailer.Url);
                string[] codes = { "", "SPRING-2026" };
                int tries = 0;
                // Each time the code dialog is found, tries picks the next code and the OK button,
                // or cancel once the codes run out. Returning false until the third round keeps
                // the form out of the done list, so the same dialog is answered again after each
                // message box closes.
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    if (form is EnterPromotionCodeDialog)
                    {
                        Button button = Dialogs.Find<Button>(form, tries < codes.Length ? "ok" : "cancel");
                        if (tries < codes.Length)
                        {
                            Dialogs.Find<TextBox>(form, "promotionCode").Text = codes[tries];
                        }
                        tries++;
                        button.PerformClick();
                        return tries > codes.Length;
                    }
                    return Dialogs.Ok(form);
                }))
                {
                    new EnterPromotionCodeDialog(false).ShowDialog();
                    // Four entries: the dialog's own title, one refusal per code and the cancel
                    // notice.
                    Assert.Equal(new[] { "Promotional Code", Resources.invalidPromotionalCode, Resources.invalidPromotionalCode, Resources.cancelledPromotionalCode }, dialogs.Seen.ToArray());
                }
                // The refused code is still written to the store, and the licence stays Trial.
                Assert.Equal("SPRING-2026", store.readLocalXML(store._xmlURI, "promotion_code"));
                Assert.Equal("Trial", store.readLocalXML(store._xmlURI, "licence_type"));
            }
        }
    }
}
