using System.IO;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann and Bob have accounts on this device; Ann is signed in.
    /// </summary>
    [Collection("Device")]
    public class ContactsTests : ServerTest
    {
        private const string Password = "correct horse 42";

        public ContactsTests()
        {
            CreateAccount("ann@example.com", Password);
            CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed");
            SignIn("ann@example.com", Password);
        }

        private void OpenContacts()
        {
            // Page 1 of vpMainContent is the Contacts tab; waiting for the pager to report that
            // page keeps the taps that follow from landing on the previous tab.
            Host.SelectItem("vpMainContent", 1);
            WaitFor("ViewPager #vpMainContent page=1");
        }

        /// <summary>
        /// The Contacts tab's button, then Create Contact, the fields and the check.
        /// </summary>
        private void CreateContact(string name, string email)
        {
            OpenContacts();
            Host.Tap("new_fab_main");
            // The floating button only opens a menu, so Create Contact must show before it can be
            // tapped.
            WaitFor("Create Contact");
            Host.Tap("Create Contact");
            WaitFor("etEmail");
            Host.TypeText("etName", name);
            Host.TypeText("etEmail", email);
            // There is no wait after the check: callers wait for the new row or for the error text
            // themselves.
            Host.Tap("fabInvite");
        }

        /// <summary>
        /// Bob signs in and opens his invitations.
        /// </summary>
        private void OpenBobsInvitations()
        {
            // Switching users means signing out and in again; the invited account then finds the
            // entry under Invitations on its own Contacts tab.
            Host.SelectMenuItem("nav_logout");
            SignIn("bob@example.com", Password);
            OpenContacts();
            WaitFor("\"Invitations\"");
            Host.Tap("Invitations");
            WaitFor("\"Ann Lee\"");
        }

        [Fact]
        public void AnAcceptedInvitationMakesTheTwoUsersContactsOfEachOther()
        {
            CreateContact("Bobby", "bob@example.com");
            // A freshly created contact whose address belongs to an account shows Invited at once.
            Assert.Contains("TextView #status_message \"Invited\"", WaitFor("\"Bobby\""));

            OpenBobsInvitations();
            Host.Tap("Ann Lee");
            Host.PressDialogButton("Accept");
            // Accepting empties the invitee's list; Back then shows the inviter as Accepted on the
            // invitee's side.
            WaitFor("No invitations.");
            Host.Back();
            Assert.Contains("TextView #status_message \"Accepted\"", WaitFor("\"Ann Lee\""));

            // Signing back in as the inviter confirms that the acceptance reached the other side
            // as well.
            Host.SelectMenuItem("nav_logout");
            SignIn("ann@example.com", Password);
            OpenContacts();
            WaitFor("TextView #status_message \"Accepted\"");
        }

        [Fact]
        public void TheInviterSeesTheInvitationSentAndADeclinedOneLeavesTheList()
        {
            CreateContact("Bobby", "bob@example.com");
            WaitFor("\"Bobby\"");
            OpenBobsInvitations();
            Host.Back();
            // The invitee now invites an address with no account, so the Invitations screen has
            // both a sent and a received entry.
            CreateContact("Cara", "cara@example.com");
            WaitFor("\"Cara\"");
            Host.Tap("Invitations");
            // Page 1 of vpContent lists invitations sent and page 0 those received; declining the
            // received one leaves no invitations.
            Host.SelectItem("vpContent", 1);
            WaitFor("\"cara@example.com\"");
            Host.SelectItem("vpContent", 0);
            WaitFor("\"Ann Lee\"");
            Host.Tap("Ann Lee");
            Host.PressDialogButton("Decline");
            WaitFor("No invitations.");
        }

        [Fact]
        public void AContactIsEditedAndDeletedFromItsProfile()
        {
            CreateContact("Bobby", "bob@example.com");
            WaitFor("\"Bobby\"");
            Host.Tap("iv_more");
            Host.PressDialogButton("View Profile");
            WaitFor("ViewProfileActivity");
            Host.SelectMenuItem("action_edit_contact");
            WaitFor("etName");
            Host.TypeText("etName", "Robert");
            // After the name is typed, this menu item is chosen, and Back returns to the list,
            // which must now show the new name.
            Host.SelectMenuItem("inviteContactAction");
            Host.Back();
            WaitFor("\"Robert\"");

            Host.Tap("iv_more");
            Host.PressDialogButton("Delete Contact");
            Host.PressDialogButton("Yes");
            // With its only contact deleted, the list falls back to its empty-state text.
            WaitFor("Invite some friends.");
        }

        [Fact]
        public void AContactWithAMalformedEmailIsRefusedWithItsMessage()
        {
            CreateContact("Bobby", "bob@");
            WaitFor("\"Please enter a valid email address.\"");
        }

        [Fact]
        public void AContactOfThePhoneBookIsInvited()
        {
            // A one-entry phone book is written into DeviceDir before the tab opens, so the new
            // button lists that entry.
            File.WriteAllText(Path.Combine(DeviceDir, "contacts.json"),
                "[{\"id\": \"7\", \"name\": \"Cara Diaz\", \"email\": \"cara@example.com\", \"phone\": \"+15550007777\"}]");
            OpenContacts();
            Host.Tap("new_fab_main");
            WaitFor("\"Cara Diaz\"");
            Host.Tap("Cara Diaz");
            Host.Tap("fabContactSendInvite");
            Host.PressDialogButton("Send");
            // An address with no account ends up Pending, not Invited as in the first test.
            Assert.Contains("TextView #status_message \"Pending\"", WaitFor("\"Cara Diaz\""));
        }
    }
}
