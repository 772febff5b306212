/*
 * Queues popups on the server with Admin, then signs in and follows the screens they bring up.
 * Organisation invites are either accepted with the emailed code and checked through the licence
 * status, or declined and checked against the server's remaining invites.
 */
using CalraRen.Chat;
using System.Reactive.Linq;
using CalraRen.Chat.Model;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// The popups the server queues for Ann, shown when she signs in.
    /// </summary>
    [Collection("Device")]
    public class PopupTests : ServerTest
    {
        private const string Password = "correct horse 42";

        public PopupTests()
        {
            CreateAccount("ann@example.com", Password);
        }

        [Fact]
        public void TheInviteFriendsPromptLeadsToThePhoneBook()
        {
            // The popup is queued before sign-in, so the prompt appears straight after the
            // password step.
            Admin("popup", new {email = "ann@example.com", kind = "inviteFriends"});
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("InvitePromptActivity", ("etPassword", Password));
            Host.Tap("tvInvite");
            WaitFor("activity chat.Droid.App.Main.InviteContactsActivity");
        }

        [Fact]
        public void APopupQueuedAfterSignInShowsAfterHomeAndBack()
        {
            SignIn("ann@example.com", Password);
            Admin("popup", new {email = "ann@example.com", kind = "inviteFriends"});
            // Syncs by hand so the app holds the popup before it goes to the background and
            // returns.
            ChatApp.Instance.Sync.Sync().Wait();
            Host.Home();
            Host.BringToFront();
            WaitFor("InvitePromptActivity");
        }

        [Fact]
        public void JoiningAnOrganisationWithItsCodeChangesTheLicence()
        {
            Admin("enterprise-invite", new {email = "ann@example.com", domain = "acme.example", companyName = "Acme"});
            SignIn("ann@example.com", Password);
            WaitFor("\"You've Been Invited to Join Acme.\"");
            Host.Tap("tv_accept");
            WaitFor("\"Join Acme\"");
            // A wrong code is refused and leaves the licence on trial. The code last sent to the
            // account's email then moves it to paid.
            Host.TypeText("etVerificationCode", "000000");
            Host.Tap("Join");
            Assert.Equal(LicenseStatus.Trial, ChatApp.Instance.LicenseManager.License.Status);
            Host.TypeText("etVerificationCode", LastCode("ann@example.com"));
            Host.Tap("Join");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
            Assert.Equal(LicenseStatus.Paid, ChatApp.Instance.LicenseManager.License.Status);

            // Ann's second phone does not ask again.
            NewDevice();
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("Verification", ("etPassword", Password));
            // The second device lands on the empty conversation list. After a second's wait, the
            // join screen must still be absent.
            Step("\"Start a conversation.\"", ("etVerificationCode", LastCode("+15550001111")));
            Host.Wait(1000);
            Assert.DoesNotContain("Join Acme", Host.DescribeScreen());
        }

        [Fact]
        public void AnOrganisationInviteShowingAtHomeShowsAfterBack()
        {
            Admin("enterprise-invite", new {email = "ann@example.com", domain = "acme.example", companyName = "Acme"});
            SignIn("ann@example.com", Password);
            WaitFor("\"You've Been Invited to Join Acme.\"");
            Host.Home();
            Host.BringToFront();
            // Bringing the app back shows the invite again instead of dropping it.
            WaitFor("\"You've Been Invited to Join Acme.\"");
        }

        [Fact]
        public void ADeclinedOrganisationInviteIsAnswered()
        {
            Admin("enterprise-invite", new {email = "ann@example.com", domain = "acme.example", companyName = "Acme"});
            SignIn("ann@example.com", Password);
            WaitFor("\"You've Been Invited to Join Acme.\"");
            Host.Tap("tv_decline");
            // Asked for the account's pending invites, the server returns an empty list once the
            // decline has been sent.
            var invites = ChatApp.Instance.EvdavanApp.Command("enterpriseInvites",
                new {authorization = ChatApp.Instance.AccountManager.CurrentAccount.Authorization}).Result;
            Assert.Empty(invites["invites"]);
        }
    }
}
