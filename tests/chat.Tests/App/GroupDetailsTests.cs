/*
 * Drives group chats and contact profiles through the app's screens against the in-process server.
 * xUnit builds a new instance for each test, so each constructor run creates three accounts
 * through the app core, makes Ann a contact of Bob and of Cy, and signs Ann in. StartGroup then
 * picks both contacts and confirms, leaving the new conversation open. Tests switch members by
 * logging out and calling SignIn, then check what the other side sees. Each step waits on screen
 * text with WaitFor, because the server's answers arrive in the background.
 */
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann has Bob and Cy for contacts; Ann is signed in.
    /// </summary>
    [Collection("Device")]
    public class GroupDetailsTests : ServerTest
    {
        private const string Password = "correct horse 42";
        /// <summary>
        /// The text that DescribeScreen begins with while a conversation is in front; it serves as
        /// the wait target after any chat is opened.
        /// </summary>
        private const string Conversation = "activity chat.Droid.App.Conversation.ConversationActivity";

        public GroupDetailsTests()
        {
            // Bob and Cy get phones of their own because CreateAccount verifies each phone with
            // the last code the server sent to that number.
            var ann = CreateAccount("ann@example.com", Password);
            MakeContacts(ann, CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed"));
            MakeContacts(ann, CreateAccount("cy@example.com", Password, "+15550003333", "Cy Moss"));
            // SignIn selects the last entry of the accounts spinner when the sign-in screen lists
            // one, which opens the email field, and then types the email and the password.
            SignIn("ann@example.com", Password);
        }

        /// <summary>
        /// Ann starts a group with Bob and Cy from the Chat tab's button.
        /// </summary>
        private void StartGroup()
        {
            Host.Tap("new_fab_main");
            // The contact list is filled from the server, so the test waits for Cy's row before
            // tapping names in it.
            WaitFor("\"Cy Moss\"");
            Host.Tap("Start a Group Chat");
            Host.Tap("Bob Reed");
            Host.Tap("Cy Moss");
            // Waits until the selection count reads 2, so that both taps have taken effect before
            // Done creates the group.
            WaitFor("#android:text1 \"2\"");
            Host.SelectMenuItem("miDone");
            WaitFor(Conversation);
        }

        [Fact]
        public void AMemberRemovedOnTheGroupDetailsNoLongerHasTheConversation()
        {
            StartGroup();
            // The group's row on the Chat tab shows, with a picture of its own.
            Host.Back();
            // The row's label joins the members' names in this order, and the tap finds the row by
            // that text.
            Host.Tap("Bob Reed, Cy Moss");
            WaitFor(Conversation);
            Host.SelectMenuItem("action_details");
            // Waiting for Bob's row and then checking for Cy's confirms that both members are
            // listed.
            Assert.Contains("\"Cy Moss\"", WaitFor("\"Bob Reed\""));
            Assert.Contains("People in Group", Host.DescribeScreen());

            // Bob's row comes first.
            Host.Tap("ivMore");
            // After Remove, the screen returned once Cy's row shows again is the refreshed list,
            // and it must no longer name Bob.
            Host.PressDialogButton("Remove");
            Assert.DoesNotContain("Bob Reed", WaitFor("\"Cy Moss\""));

            // The two Backs leave the details and then the conversation, so the drawer's logout
            // item can be reached.
            Host.Back();
            Host.Back();
            Host.SelectMenuItem("nav_logout");
            SignIn("bob@example.com", Password);
            // Ann still appears on the second page, and the first page shows only the empty-chat
            // prompt, so Bob has lost the group but not the contact.
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Ann Lee\"");
            Host.SelectItem("vpMainContent", 0);
            WaitFor("Start a conversation.");
        }

        [Fact]
        public void TheProfileOfAMemberWhoIsNoContactOpensFromTheGroupDetails()
        {
            StartGroup();
            Host.Back();
            Host.SelectMenuItem("nav_logout");
            SignIn("cy@example.com", Password);
            // For Cy, the group row is labelled with the names of the other two members.
            Host.Tap("Bob Reed, Ann Lee");
            WaitFor(Conversation);
            Host.SelectMenuItem("action_details");
            WaitFor("\"Bob Reed\"");
            // Cy invites Bob, whose row then has its menu (it comes first).
            Host.Tap("tvInvite");
            // The test waits for the invite to be confirmed before it opens the row's menu.
            WaitFor("Invite Sent");
            Host.Tap("ivMore");
            Host.PressDialogButton("View Profile");
            // The profile that opens must show Bob's email.
            Assert.Contains("\"bob@example.com\"", WaitFor("ViewProfileActivity"));
        }

        [Fact]
        public void RetractOnAProfileTakesBackMyMessagesToThatContact()
        {
            // No group is started here: the conversation is opened from Bob's entry on the second
            // page.
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Bob Reed\"");
            Host.Tap("Bob Reed");
            WaitFor(Conversation);
            Host.TypeText("et_message", "Hello Bob");
            Host.Tap("iv_send");
            // Waiting for the sent text ensures there is a message to retract before the details
            // are opened.
            WaitFor("\"Hello Bob\"");

            Host.SelectMenuItem("action_details");
            // In a one-to-one conversation, details opens the contact's profile rather than the
            // group details.
            WaitFor("ViewProfileActivity");
            Host.SelectMenuItem("action_retract_messages");
            Host.Back();
            Host.TypeText("et_message", "Bye");
            Host.Tap("iv_send");
            // Sending another message and waiting for it returns a refreshed conversation, in
            // which the first message must be gone.
            Assert.DoesNotContain("Hello Bob", WaitFor("\"Bye\""));
        }
    }
}
