/*
 * Covers the search screen and the contact pickers with a signed-in account linked to two others.
 * Messages sent, or shared from another app, are looked up by their text, and tapping a result
 * opens the conversation. Phone-book entries come from a contacts.json file written to the device
 * folder. The picker tests check that after one contact is chosen, a search for another shows it
 * without marking it as chosen.
 */
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann has Bob and Cara for contacts; Ann is signed in.
    /// </summary>
    [Collection("Device")]
    public class SearchTests : ServerTest
    {
        private const string Password = "correct horse 42";
        /// <summary>
        /// The description line of the conversation screen, waited for after each action that
        /// should open it.
        /// </summary>
        private const string Conversation = "activity chat.Droid.App.Conversation.ConversationActivity";

        public SearchTests()
        {
            var ann = CreateAccount("ann@example.com", Password);
            MakeContacts(ann, CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed"));
            MakeContacts(ann, CreateAccount("cara@example.com", Password, "+15550003333", "Cara Diaz"));
            SignIn("ann@example.com", Password);
        }

        [Fact]
        public void AMessageSentIsFoundAndItsResultOpensTheConversation()
        {
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Bob Reed\"");
            Host.Tap("Bob Reed");
            WaitFor(Conversation);
            Host.TypeText("et_message", "Meet at the harbor");
            Host.Tap("iv_send");
            WaitFor("\"Meet at the harbor\"");
            // Back returns to the main screen, where the search menu item is opened.
            Host.Back();

            Host.SelectMenuItem("menu_search_action");
            WaitFor("SearchActivity");
            Host.TypeText("android:search_src_text", "harbor");
            WaitFor("\"Messages\"");
            // Tapping the message result must reopen the conversation with that contact, with the
            // message in its list.
            Host.Tap("Meet at the harbor");
            var screen = WaitFor(Conversation);
            Assert.Contains("\"Bob Reed\"", screen);
            Assert.Contains("#chat_message_view \"Meet at the harbor\"", screen);
        }

        [Fact]
        public void AMessageSharedFromAnotherAppDuringASearchIsFoundInItsNewConversation()
        {
            Host.SelectMenuItem("menu_search_action");
            WaitFor("SearchActivity");
            // Sends a plain-text share intent while the search screen is open. The app answers
            // with its contact list.
            global::Device.Device.Run(Host, "intent android.intent.action.SEND type=text/plain android.intent.extra.TEXT=\"Meet at the harbor\"");
            WaitFor("\"Bob Reed\"");
            Host.Tap("Bob Reed");
            WaitFor("\"Share to Bob Reed?\"");
            Host.PressDialogButton("Share");
            // After the share is confirmed, the app returns to the search screen, where the new
            // message must be found.
            WaitFor("activity chat.Droid.App.Common.SharedScreens.SearchActivity");
            Host.TypeText("android:search_src_text", "harbor");
            Assert.Contains("\"Meet at the harbor\"", WaitFor("\"Messages\""));
        }

        [Fact]
        public void APhoneContactsResultOpensTheConversationWithThatContact()
        {
            // A phone-book entry whose name differs from the account's, but whose email and phone
            // match it.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DeviceDir, "contacts.json"),
                "[{\"id\": \"7\", \"name\": \"Bobby Reed\", \"email\": \"bob@example.com\", \"phone\": \"+15550002222\"}]");
            Host.SelectMenuItem("menu_search_action");
            WaitFor("SearchActivity");
            Host.TypeText("android:search_src_text", "Bobby");
            Host.Tap("Bobby Reed");
            // The conversation is titled with the account's own name, not the phone-book name.
            Assert.Contains("#android:text1 \"Bob Reed\"", WaitFor(Conversation));
        }

        [Fact]
        public void TwoContactsChosenFromTheChatButtonStartAGroupConversation()
        {
            Host.Tap("new_fab_main");
            WaitFor("\"Cara Diaz\"");
            Host.Tap("Start a Group Chat");
            Host.Tap("Bob Reed");
            Host.Tap("Cara Diaz");
            // The title counts the chosen contacts, 2 here, before Done creates the group.
            WaitFor("#android:text1 \"2\"");
            Host.SelectMenuItem("miDone");
            Assert.Contains("#android:text1 \"Bob Reed, Cara Diaz\"", WaitFor(Conversation));
        }

        [Fact]
        public void AContactFoundAfterAnotherWasChosenIsNotShownChosen()
        {
            Host.Tap("new_fab_main");
            WaitFor("\"Cara Diaz\"");
            Host.Tap("Start a Group Chat");
            Host.Tap("Cara Diaz");
            // With one contact chosen, a search for the other must list only that one.
            WaitFor("#android:text1 \"1\"");
            Host.Tap("android:search_button");
            Host.TypeText("android:search_src_text", "Bob");
            Host.Wait(1000);
            var screen = WaitFor("\"Bob Reed\"");
            Assert.DoesNotContain("Cara Diaz", screen);
            // The newline right after the avatar id means the row's avatar carries no chosen mark.
            Assert.Contains("ImageView #imgItemAvatar\n", screen);
        }

        [Fact]
        public void APhoneContactFoundAfterAnotherWasChosenIsNotShownChosen()
        {
            // Two phone-book entries that match the two linked accounts by email.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DeviceDir, "contacts.json"),
                "[{\"id\": \"7\", \"name\": \"Bobby Reed\", \"email\": \"bob@example.com\"}, {\"id\": \"8\", \"name\": \"Cara D\", \"email\": \"cara@example.com\"}]");
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Cara Diaz\"");
            Host.Tap("new_fab_main");
            WaitFor("InviteContactsActivity");
            Host.SelectMenuItem("search");
            Host.TypeText("android:search_src_text", "Bobby");
            WaitFor("#tvContactName \"Bobby Reed\"");
            Host.Tap("Bobby Reed");
            WaitFor("#tvContactName \"Bobby Reed\" selected");
            Host.TypeText("android:search_src_text", "Cara D");
            var screen = WaitFor("#tvContactName \"Cara D\"");
            // The found entry's item avatar ends its line with nothing after it, so the entry is
            // not shown as chosen.
            Assert.Contains("ImageView #imgAvatar image\n          ImageView #imgItemAvatar\n", screen);
        }
    }
}
