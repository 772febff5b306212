/*
 * Checks the notifications the server pushes to a phone whose app is in the background or not
 * running, and which screen opening each one leads to. In the first test, the first phone's folder
 * is kept so that phone can be rebooted after a second device has signed in as the other account.
 * The last test replaces the push token through a device intent and checks that later pushes still
 * arrive.
 */
using CalraRen.Chat;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann and Bob are contacts of each other; the server pushes to the phones they signed in on.
    /// </summary>
    [Collection("Device")]
    public class PushTests : ServerTest
    {
        private const string Password = "correct horse 42";

        public PushTests()
        {
            var ann = CreateAccount("ann@example.com", Password);
            MakeContacts(ann, CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed"));
        }

        private void Send(string text)
        {
            Host.TypeText("et_message", text);
            Host.Tap("iv_send");
            WaitFor($"\"{text}\"");
        }

        [Fact]
        public void AMessageWhileAwayComesAsANotificationThatOpensItsConversation()
        {
            // Keeps the folder of the phone the first account signs in on, so Reboot can restart
            // that phone after NewDevice.
            var bobsPhone = DeviceDir;
            SignIn("bob@example.com", Password);
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Ann Lee\"");
            Host.Tap("Ann Lee");
            Send("Hi Ann");

            NewDevice();
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("Verification", ("etPassword", Password));
            // Signing in on the second phone shows the received message in the conversation list,
            // and tapping it opens the conversation to reply.
            Step("\"Hi Ann\"", ("etVerificationCode", LastCode("+15550001111")));
            Host.Tap("Hi Ann");
            WaitFor("ConversationActivity");
            Send("Hello Bob");

            // With the first phone rebooted, the reply arrives only as a notification. Running
            // "notification 0" opens it, and the sign-in then ends in the conversation.
            Reboot(bobsPhone);
            WaitFor("notification [0] DraneNex: You have a new message.");
            Assert.Equal("ok", global::Device.Device.Run(Host, "notification 0"));
            SignIn("bob@example.com", Password, "activity chat.Droid.App.Conversation.ConversationActivity");
            WaitFor("\"Hello Bob\"");
        }

        [Fact]
        public void AnInvitationAcceptedWhileAwayComesAsANotificationThatOpensTheNewConversation()
        {
            var cara = CreateAccount("cara@example.com", Password, "+15550003333", "Cara Diaz");
            SignIn("bob@example.com", Password);
            Host.Home();
            // The contact link is made on the server while the app is in the background, so the
            // app learns of it through a push.
            MakeContacts(ChatApp.Instance.AccountManager.CurrentAccount, cara);
            WaitFor("notification [0] DraneNex: cara@example.com accepted your invitation.");
            Host.Wait(1000);
            Host.OpenNotificationAt(0);
            Assert.Contains("\"Cara Diaz\"", WaitFor("activity chat.Droid.App.Conversation.ConversationActivity"));
        }

        [Fact]
        public void OfTwoInvitationsAcceptedWhileAwayTheLaterOpensItsOwnConversation()
        {
            var cara = CreateAccount("cara@example.com", Password, "+15550003333", "Cara Diaz");
            var dan = CreateAccount("dan@example.com", Password, "+15550004444", "Dan Moss");
            SignIn("bob@example.com", Password);
            Host.Home();
            MakeContacts(ChatApp.Instance.AccountManager.CurrentAccount, cara);
            WaitFor("notification [0] DraneNex: cara@example.com accepted your invitation.");
            MakeContacts(ChatApp.Instance.AccountManager.CurrentAccount, dan);
            WaitFor("notification [1] DraneNex: dan@example.com accepted your invitation.");
            Host.Wait(1000);
            // Index 1 is the later of the two notifications. It must open the conversation with
            // the second contact, not the first.
            Host.OpenNotificationAt(1);
            Assert.Contains("\"Dan Moss\"", WaitFor("activity chat.Droid.App.Conversation.ConversationActivity"));
        }

        [Fact]
        public void ADeletedTokenIsReplacedOnTheServerAndPushesReachTheNewOne()
        {
            var cara = CreateAccount("cara@example.com", Password, "+15550003333", "Cara Diaz");
            SignIn("bob@example.com", Password);
            var first = ChatApp.Instance.PushInformation.Token;
            Host.Home();
            // The device intent deletes the push token. The loop then polls for up to ten seconds
            // for the app to hold a different one.
            Assert.Equal("ok", global::Device.Device.Run(Host, "intent com.calraren.chat.DeleteTokenService"));
            for (var i = 0; i < 100 && ChatApp.Instance.PushInformation.Token == first; i++)
            {
                Host.Wait(100);
            }
            Assert.NotEqual(first, ChatApp.Instance.PushInformation.Token);
            Host.Wait(1000);

            // The invite is sent a second after the token changed, and its push must still reach
            // the phone and open the invitations screen.
            ChatApp.Instance.EvdavanApp.Command("invite", new {authorization = cara.Authorization, email = "bob@example.com"}).Wait();
            WaitFor("notification [0] DraneNex: cara@example.com sent you an invitation.");
            Host.OpenNotificationAt(0);
            WaitFor("activity chat.Droid.App.Invitations.InvitationsActivity");
        }
    }
}
