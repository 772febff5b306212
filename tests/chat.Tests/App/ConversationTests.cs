using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann and Bob are contacts of each other; Ann is signed in.
    /// </summary>
    [Collection("Device")]
    public class ConversationTests : ServerTest
    {
        private const string Password = "correct horse 42";

        public ConversationTests()
        {
            var ann = CreateAccount("ann@example.com", Password);
            var bob = CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed");
            MakeContacts(ann, bob);
            SignIn("ann@example.com", Password);
        }

        /// <summary>
        /// The contact's row on the Contacts tab opens the conversation with them.
        /// </summary>
        private void OpenConversationWith(string name)
        {
            Host.SelectItem("vpMainContent", 1);
            WaitFor($"\"{name}\"");
            Host.Tap(name);
            WaitFor("activity chat.Droid.App.Conversation.ConversationActivity");
        }

        private void Send(string text)
        {
            Host.TypeText("et_message", text);
            Host.Tap("iv_send");
        }

        private void SwitchTo(string email)
        {
            Host.Back();
            Host.SelectMenuItem("nav_logout");
            SignIn(email, Password);
        }

        [Fact]
        public void ATextSentIsReadOnTheOtherSide()
        {
            OpenConversationWith("Bob Reed");
            Send("Hello Bob");
            WaitFor("\"Hello Bob\"");

            SwitchTo("bob@example.com");
            WaitFor("\"Hello Bob\"");
            Host.Tap("Hello Bob");
            Assert.Contains("\"Hello Bob\"", WaitFor("ConversationActivity"));
            Send("Hi Ann");
            WaitFor("\"Hi Ann\"");
        }
    }
}
