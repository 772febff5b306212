/*
 * Tests conversations, group info, away replies and polls in the older app build. Other users'
 * actions go straight to the server through Call, and Chat returns the id of a chat made that way.
 * A second phone is simulated by NewDevice, which moves to a fresh data folder. Reboot with a
 * saved folder returns to the first phone. Photo writes the picture that the pickers receive.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using SkiaSharp;
using Xunit;

namespace chat.Tests.OldVersion
{
    /// <summary>
    /// Conversations, chats, group info and notifications between users of the other version; what another user does
    /// that the test does not watch goes to the server directly (Call), and a second phone is a second data folder.
    /// </summary>
    [Collection("Device")]
    public class OldChatTests : OldVersionTest
    {
        [Fact]
        public void APrivateGroupHasARowOfItsOwnALongPressDeletesItAndATapOpensAChat()
        {
            // Register returns the token and the id; the sender needs a token, and the recipients
            // need only ids.
            var (bob, _) = Register("bob@acme.example", "Bob");
            var (_, cara) = Register("cara@acme.example", "Cara");
            var (_, ann) = Register("ann@acme.example", "Ann");
            // Bob starts a one-to-one chat and a three-member group. The group's message is sent
            // last, so the group heads the list.
            Call(bob, "send", new {groupId = Chat(bob, ann), kind = "Text", text = "Hi Ann"});
            Call(bob, "send", new {groupId = Chat(bob, ann, cara), kind = "Text", text = "Team lunch?"});
            LogIn("ann@acme.example", "secret123", "\"Team lunch?\"");
            // The Private group label sits right under the group's title and appears only once, so
            // the one-to-one row has none.
            Assert.Matches("ThreadTitle \"Cara Diaz, Bob Diaz\"\\s+TextView \"Private group\"", Host.DescribeScreen());
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Host.DescribeScreen(), "Private group"));

            // The third argument makes this a long press, which opens the context menu.
            Host.SelectItem("threadViews_listView", 0, true);
            WaitFor("context menu \"Conversation\": menu_delete \"Delete\"");
            Host.SelectMenuItem("menu_delete");
            // The reboot shows the deletion persisted, with only the one-to-one chat left.
            Reboot();
            WaitFor("\"Hi Ann\"");
            Assert.DoesNotContain("Team lunch?", Host.DescribeScreen());

            Host.SelectItem("threadViews_listView", 0);
            WaitFor("TextView #chat_titleText \"Bob Diaz\"");
            WaitFor("TextView #messageTextContent \"Hi Ann\"");
        }

        [Fact]
        public void TwoUsersExchangeTextsAPictureAndAnAudioMessageAndReadThem()
        {
            Register("bob@acme.example", "Bob");
            Register("ann@acme.example", "Ann");
            LogIn("ann@acme.example", "secret123", "activity Chat.Droid.Views.ThreadsView");
            // Kept so Ann's phone can be restarted after Bob's turn on a new data folder.
            var annsPhone = DeviceDir;
            Host.Tap("ThreadsNewChatButton");
            WaitFor("TextView #contact_name \"Bob Diaz\"");
            Host.SelectItem("chat_contactsListView", 0);
            Host.TypeText("chat_messageEditText", "Hello Bob");
            Host.Tap("chat_sendButton");
            WaitFor("TextView #awayMessageView \"Hello Bob\"");
            Host.Tap("chat_attachButton");
            Host.PressDialogButton("Choose from Library");
            Host.Pick(Photo());
            WaitFor("MvxImageView #chatImage image");

            NewDevice();
            LogIn("bob@acme.example", "secret123", "ThreadLastMessage \"Picture\"");
            Host.SelectItem("threadViews_listView", 0);
            WaitFor("TextView #messageTextContent \"Hello Bob\"");
            WaitFor("MvxImageView #chatImage image");
            Host.TypeText("chat_messageEditText", "Hi Ann");
            Host.Tap("chat_sendButton");
            // Holding record for 1.2 seconds sends an audio message shown as 0:01.
            Host.Hold("chat_recordButton", 1200);
            WaitFor("TextView #messageTextContent#2 \"0:01\"");

            Reboot(annsPhone);
            Host.SelectItem("threadViews_listView", 0);
            WaitFor("TextView #messageTextContent \"Hi Ann\"");
            WaitFor("TextView #messageTextContent#2 \"0:01\"");
            // A tap on Ann's picture shows its receipt: Bob has read it.
            Host.SelectItem("chat_messagesListView", 2);
            WaitFor("TextView #receivedInformationView \"Read ");
            Host.Tap("audioButtonPlay");
            Assert.NotEmpty(Host.Phone.Playing);
            // Played to its end, it plays again at the next tap.
            Host.Wait(2000);
            Assert.Empty(Host.Phone.Playing);
            Host.Tap("audioButtonPlay");
            Host.Wait(300);
            Assert.NotEmpty(Host.Phone.Playing);
        }

        [Fact]
        public void AGroupChatShowsItsSendersAndGroupInfoListsTheMembersAndSavesTheGroupsNameAndPicture()
        {
            var (bob, _) = Register("bob@acme.example", "Bob");
            var (_, cara) = Register("cara@acme.example", "Cara");
            var (_, ann) = Register("ann@acme.example", "Ann");
            var group = Chat(bob, ann, cara);
            Call(bob, "send", new {groupId = group, kind = "Text", text = "Team lunch?"});
            LogIn("ann@acme.example", "secret123", "ThreadTitle \"Cara Diaz, Bob Diaz\"");
            Host.SelectItem("threadViews_listView", 0);
            WaitFor("TextView #senderInformationView \"Bob Diaz\"");
            Host.Tap("chat_groupInfoButton");
            WaitFor("TextView #groupinfo_contactName \"Cara Diaz\"");
            WaitFor("TextView #groupinfo_contactName#2 \"Bob Diaz\"");
            Host.Tap("groupinfo_photoChooserButton");
            Host.PressDialogButton("Choose from Library");
            Host.Pick(Photo());
            WaitFor("MvxImageView #groupinfo_groupImage image");
            Host.TypeText("groupinfo_groupName", "Lunch crew");
            Host.SelectMenuItem("home");
            WaitFor("TextView #chat_titleText \"Lunch crew\"");

            // Read back from the server to prove the name and picture were saved and not just
            // shown.
            var saved = Call(bob, "group", new {groupId = group});
            Assert.Equal("Lunch crew", (string)saved["title"]);
            Assert.NotNull((string)saved["picture"]);
        }

        [Fact]
        public void AnAwayReplyShowsAfterTheColleagueItNamesChangesName()
        {
            var (bob, bobId) = Register("bob@acme.example", "Bob");
            var (cara, caraId) = Register("cara@acme.example", "Cara");
            var (ann, _) = Register("ann@acme.example", "Ann");
            // The away window runs from an hour before now to an hour after, so it is active when
            // Ann's message arrives, and it names Cara for escalation.
            Call(bob, "saveAway", new {enabled = true, text = "Out today.", start = System.DateTime.Now.AddHours(-1), end = System.DateTime.Now.AddHours(1), escalate = true, escalationUserId = caraId});
            Call(ann, "send", new {groupId = Chat(ann, bobId), kind = "Text", text = "Hi Bob"});
            // Cara is renamed after the away message was saved, and the reply is still expected
            // with the earlier name.
            Call(cara, "saveProfile", new {firstName = "Cara", lastName = "Ruiz"});
            LogIn("ann@acme.example", "secret123", "ThreadTitle \"Bob Diaz\"");
            Host.SelectItem("threadViews_listView", 0);
            WaitFor("\"Out today. For urgent matters, contact Cara Diaz.\"");
        }

        [Fact]
        public void APollAnsweredReachesItsSender()
        {
            Register("bob@acme.example", "Bob");
            Register("ann@acme.example", "Ann");
            // The server sends the poll as a notification from one account to the other.
            Admin("taltazo-notification", new {email = "bob@acme.example", to = new[] {"ann@acme.example"}, kind = "Polling", text = "Lunch on Friday?", options = new[] {"Yes", "No"}});
            LogIn("ann@acme.example", "secret123", "ThreadTitle \"Notifications\"");
            Host.SelectItem("threadViews_listView", 0);
            WaitFor("\"Lunch on Friday?\"");
            Host.Tap("No");
            Host.Tap("confirmNotificationButton");
            // An answered option stays checked and is disabled.
            WaitFor("\"No\" checked disabled");

            NewDevice();
            LogIn("bob@acme.example", "secret123", "ThreadTitle \"Notifications\"");
            Host.SelectItem("threadViews_listView", 0);
            // The sender sees the answer next to the name of the person who gave it.
            WaitFor("· Ann Diaz: No\"");
        }

        /// <summary>The user's chat with the others: its id.</summary>
        private int Chat(string token, params int[] userIds) => (int)Call(token, "chat", new {userIds})["id"];

        /// <summary>
        /// Writes a teal 64 by 48 PNG into the current device folder, overwriting any earlier
        /// photo.png, and returns its path.
        /// </summary>
        private string Photo()
        {
            var path = Path.Combine(DeviceDir, "photo.png");
            using (var bitmap = new SKBitmap(64, 48))
            {
                bitmap.Erase(SKColors.Teal);
                using var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
                File.WriteAllBytes(path, png.ToArray());
            }
            return path;
        }
    }
}
