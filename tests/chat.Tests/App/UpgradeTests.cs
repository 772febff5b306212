/*
 * Drives the upgrade screen of a trial account through the test billing store and checks the
 * licence the app ends up with. The constructor resets the store and signs the account in.
 * OpenUpgrade reaches the plan list from the home drawer. Approve must run before a buy for that
 * buy to succeed, and a buy with no approval leaves the trial in place. One test skips the screens
 * and sends the server a purchase the store never signed, expecting the server's refusal code.
 */
using CalraRen.API.Evdavan;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann on a trial buys a plan from the drawer's upgrade link. The store stand-in is unpaid
    /// unless the test approves; the server checks purchases against the store's key.
    /// </summary>
    [Collection("Device")]
    public class UpgradeTests : ServerTest
    {
        /// <summary>
        /// The server starts with the test store's public key, so only purchases the test store
        /// signs pass the server's check.
        /// </summary>
        public UpgradeTests() : base("--play-key", InAppBillingTestStore.PublicKey)
        {
            // The test store keeps its products and approvals across tests, so each test starts
            // from a reset store.
            InAppBillingTestStore.Reset();
            CreateAccount("ann@example.com", "correct horse 42");
            SignIn("ann@example.com", "correct horse 42");
        }

        private void OpenUpgrade()
        {
            Host.SelectMenuItem("home");
            WaitFor("days left in your trial");
            Host.Tap("all_uis_upgrade_button");
            WaitFor("\"Choose your storage plan\"");
        }

        private void Approve(string sku)
        {
            InAppBillingTestStore.AddProduct(ItemType.Subscription, sku, sku, "USD", 4_990_000);
            InAppBillingTestStore.ApprovePurchase(ItemType.Subscription, sku, "token-" + sku);
        }

        [Fact]
        public void ThePlansAreShownAndAnUnpaidBuyLeavesTheTrial()
        {
            // There is no Approve call here, so the store refuses the buy, the error shows and the
            // licence is still Trial.
            OpenUpgrade();
            Assert.Contains("\"$9.99\"", Host.DescribeScreen());
            Host.Tap("Family");
            Assert.Contains("\"$14.99\"", WaitFor("Share your plan"));
            Host.Tap("tvUpgrade");
            WaitFor("The purchase did not go through.");
            Assert.Equal(LicenseStatus.Trial, ChatApp.Instance.LicenseManager.License.Status);
        }

        [Fact]
        public void ABuyTheTestApprovesChangesTheLicenceLine()
        {
            // The approved sku is the one the default selection buys, as the Plus 100 GB licence
            // line at the end confirms.
            Approve("chat.plus.100gb");
            OpenUpgrade();
            Host.Tap("tvUpgrade");
            WaitFor("Thank you for your purchase!");
            Host.PressDialogButton("OK");
            Host.Back();
            Host.SelectMenuItem("home");
            WaitFor("#all_uis_license_status \"Plus 100 GB\"");
        }

        [Fact]
        public void APurchaseTheStoreHoldsIsRestored()
        {
            Approve("chat.family.1tb");
            var store = CrossInAppBilling.Current;
            store.ConnectAsync().Wait();
            // The buy is made against the store directly, before the app opens its upgrade screen,
            // so the app finds the purchase already held and restores it instead of buying.
            store.PurchaseAsync("chat.family.1tb", ItemType.Subscription, "-").Wait();
            OpenUpgrade();
            Host.Tap("tvUpgrade");
            WaitFor("Purchase Restored");
            Assert.True(ChatApp.Instance.LicenseManager.License.IsFamilyHead);
        }
    
        [Fact]
        public void TheServerRefusesAPurchaseTheStoreDidNotSign()
        {
            var data = "{\"orderId\":\"1\",\"productId\":\"chat.plus.1tb\",\"purchaseToken\":\"t\",\"purchaseState\":0}";
            var purchase = ChatApp.Instance.EvdavanApp.Command("purchase", new
            {
                authorization = ChatApp.Instance.AccountManager.CurrentAccount.Authorization, sku = "chat.plus.1tb", token = "t", data,
                signature = System.Convert.ToBase64String(new byte[256])
            });
            // The signature is 256 bytes the store never produced, so the server's check against
            // the store key fails and the command throws with code purchase_not_verified.
            Assert.Equal("purchase_not_verified", Assert.Throws<EvdavanException>(() => purchase.GetAwaiter().GetResult()).Code);
        }

        [Fact]
        public void AFamilyPlanHeadInvitesByEmail()
        {
            Approve("chat.family.100gb");
            OpenUpgrade();
            Host.Tap("Family");
            Host.Tap("tvUpgrade");
            WaitFor("Thank you for your purchase!");
            Host.PressDialogButton("OK");
            Host.Back();
            Host.SelectMenuItem("nav_account");
            WaitFor("Family Plan Invites");
            Host.Tap("Manage Emergency Access");
            // A new family head starts with 5 invites; inviting one address leaves 4 and lists
            // that address.
            WaitFor("#tvNoOfInvites \"5\"");
            Host.TypeText("tietInviteAdminEmail", "bob@example.com");
            Host.Tap("tvBtnInviteAdmin");
            var screen = WaitFor("#tvNoOfInvites \"4\"");
            Assert.Contains("\"bob@example.com\"", screen);
        }
    }
}
