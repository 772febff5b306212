/*
 * UI tests of conversations between two accounts that the constructor makes contacts of each
 * other, with the first signed in. Helpers open a conversation from the Contacts tab, type and
 * send a text, and switch users by going back, signing out and signing in. Most tests act on one
 * side and then switch to check the other. Some reach into ChatApp.Instance to read stored
 * conversations, or to run and observe sync directly, when the screen alone cannot show the
 * result. Pictures counts skcvAnimation views only in the screen text before the message toolbar.
 */
using System.Reactive.Linq;
using CalraRen.Chat;
using CalraRen.Chat.Crypto;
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

        /// <summary>
        /// Kept so that tests can add further contacts for the signed-in account.
        /// </summary>
        private readonly CalraRen.Chat.Model.Account ann;

        public ConversationTests()
        {
            ann = CreateAccount("ann@example.com", Password);
            var bob = CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed");
            // Contacts are linked directly, without going through the invitation screens.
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
            // Send does not wait; callers wait for the sent text or check that it is absent.
            Host.Tap("iv_send");
        }

        private void SwitchTo(string email)
        {
            // Back first leaves the open screen before the logout menu item is selected.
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

        [Fact]
        public void ATextLeftUnsentIsTheDraftOnTheChatTab()
        {
            OpenConversationWith("Bob Reed");
            // The text is typed but not sent; after leaving, the Chat tab (page 0) must show it
            // marked Draft, and reopening must put it back into et_message.
            Host.TypeText("et_message", "See you at six");
            Host.Back();
            Host.SelectItem("vpMainContent", 0);
            Assert.Contains("\"Draft\"", WaitFor("\"See you at six\""));
            Host.Tap("Bob Reed");
            Assert.Contains("EditText #et_message \"See you at six\"", WaitFor("ConversationActivity"));
        }

        /// <summary>
        /// A small picture in the device's folder, for the picker to hand over.
        /// </summary>
        private string Photo()
        {
            // A 64 by 48 teal PNG is written into DeviceDir, so Host.Pick can hand over its path.
            var path = System.IO.Path.Combine(DeviceDir, "beach.png");
            using (var bitmap = new SkiaSharp.SKBitmap(64, 48))
            {
                bitmap.Erase(SkiaSharp.SKColors.Teal);
                using (var data = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                {
                    System.IO.File.WriteAllBytes(path, data.ToArray());
                }
            }
            return path;
        }

        [Fact]
        public void APhotoPickedOnTheDeviceIsSeenAndZoomedOnTheOtherSide()
        {
            OpenConversationWith("Bob Reed");
            Host.Tap("iv_attach");
            Host.Tap("tv_attach_device");
            Host.Pick(Photo());
            Host.Tap("iv_send");
            // A sent picture appears in the message list as an SKCanvasView with id skcvAnimation.
            WaitFor("SKCanvasView #skcvAnimation");

            SwitchTo("bob@example.com");
            OpenConversationWith("Ann Lee");
            WaitFor("SKCanvasView #skcvAnimation");
            Host.SelectItem("rv_messages", 0, true);
            WaitFor("ExpandedImageActivity \"ExpandedImageActivity\"");
            WaitFor("ScaleImageView image");
        }

        [Fact]
        public void AStickerAndAGifReachTheOtherSide()
        {
            OpenConversationWith("Bob Reed");
            Host.Tap("iv_attach");
            Host.Tap("tv_attach_stickers");
            Host.SelectItem("rv_attachments", 0);
            // Waiting for iv_attach confirms the sticker picker has closed before the GIF picker
            // opens.
            WaitFor("#iv_attach");
            Host.Tap("iv_attach");
            Host.Tap("tv_attach_gifs");
            WaitFor("#et_gif_search");
            Host.SelectItem("rv_attachments", 1);
            // Waits until the screen text lists an item at [1], a second row, then expects exactly
            // two pictures among the messages.
            Assert.Equal(2, Pictures(WaitFor("\n        [1]\n")));

            SwitchTo("bob@example.com");
            OpenConversationWith("Ann Lee");
            Assert.Equal(2, Pictures(WaitFor("#tv_timestamp")));
        }

        [Fact]
        public void AGifSearchedByNameIsSent()
        {
            OpenConversationWith("Bob Reed");
            Host.Tap("iv_attach");
            Host.Tap("tv_attach_gifs");
            // Waits for an eighth GIF entry ([7]) so the unfiltered list has loaded before the
            // search is typed.
            WaitFor("          [7]\n");
            Host.TypeText("et_gif_search", "dance");
            // Polls up to 50 times, 100 ms apart (about 5 s), while a second entry still shows, so
            // the filtered list is at most one entry; a timeout is not a failure here.
            for (var i = 0; i < 50 && Host.DescribeScreen().Contains("          [1]\n"); i++)
            {
                Host.Wait(100);
            }
            Host.SelectItem("rv_attachments", 0);
            WaitFor("#tv_timestamp");
            var conversation = Assert.Single(ChatApp.Instance.Sync.Storage.GetAllConversations());
            // The GIF travels as a message whose text ends with its path, and it is the only
            // message in the only conversation.
            Assert.EndsWith("/gif/dance.gif", Assert.Single(ChatApp.Instance.Sync.Storage.GetConversation(conversation.Id, true).Messages).Text);
        }

        /// <summary>
        /// The pictures (photos, stickers, GIFs) that the messages list shows.
        /// </summary>
        private static int Pictures(string screen) =>
            System.Text.RegularExpressions.Regex.Matches(screen.Substring(0, screen.IndexOf("#rl_message_toolbars")), "#skcvAnimation").Count;

        [Fact]
        public void AMessageOnATimerGoesOnBothSides()
        {
            OpenConversationWith("Bob Reed");
            Host.Tap("iv_timer");
            // One tap on the timer selects 1 min.
            WaitFor("#timer_selected_text \"1 min\"");
            Send("Burn after reading");
            WaitFor("\"Burn after reading\"");

            SwitchTo("bob@example.com");
            // The receiver first sees a placeholder row; tapping it shows the text.
            Host.Tap("Sent a self destruct message");
            WaitFor("\"Burn after reading\"");
            // 61 s is one second past the timer, after which the text must be gone; the sender's
            // row must also vanish within 1.5 s.
            Host.Wait(61000);
            Assert.DoesNotContain("Burn after reading", Host.DescribeScreen());
            SwitchTo("ann@example.com");
            Host.Wait(1500);
            Assert.DoesNotContain("self destruct", Host.DescribeScreen());
        }

        [Fact]
        public void TheDetailOfASentMessageShowsWhoReadIt()
        {
            OpenConversationWith("Bob Reed");
            Send("Did you read this?");
            WaitFor("\"Did you read this?\"");
            Host.SelectItem("rv_messages", 0, true);
            // Before the other side opens the conversation, the detail reads Not read yet; after
            // it does, tv_sd_info begins with Read.
            Assert.Contains("\"Not read yet\"", WaitFor("MessageDetailActivity"));
            Host.Back();

            SwitchTo("bob@example.com");
            OpenConversationWith("Ann Lee");
            WaitFor("\"Did you read this?\"");
            SwitchTo("ann@example.com");
            OpenConversationWith("Bob Reed");
            Host.SelectItem("rv_messages", 0, true);
            WaitFor("#tv_sd_info \"Read ");
        }

        [Fact]
        public void AnEmptyMessageIsNotSent()
        {
            OpenConversationWith("Bob Reed");
            Send("");
            // No tv_timestamp means no message row was added.
            Assert.DoesNotContain("#tv_timestamp", WaitFor("ConversationActivity"));
        }

        [Fact]
        public void AddedPeopleGetTheConversation()
        {
            // The third account is linked only to the signed-in one; waiting for its row shows the
            // app has it before people are added.
            MakeContacts(ann, CreateAccount("cara@example.com", Password, "+15550003333", "Cara Diaz"));
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Cara Diaz\"");
            OpenConversationWith("Bob Reed");
            Send("Welcome");
            Host.SelectMenuItem("action_add_people");
            Host.Tap("Cara Diaz");
            Host.SelectMenuItem("miDone");
            // After adding, the title lists both other members, and the third user finds the
            // conversation under the other two names.
            WaitFor("\"Bob Reed, Cara Diaz\"");

            SwitchTo("cara@example.com");
            Host.Tap("Bob Reed, Ann Lee");
            Send("Hi all");
            SwitchTo("bob@example.com");
            WaitFor("\"Hi all\"");
        }

        [Fact]
        public void ARetractedMessageGoesAndALeftConversationIsGone()
        {
            OpenConversationWith("Bob Reed");
            Send("Oops, wrong chat");
            WaitFor("\"Oops, wrong chat\"");
            Host.SelectMenuItem("action_retract_messages");
            Send("Hello again");
            Assert.DoesNotContain("Oops", WaitFor("\"Hello again\""));

            SwitchTo("bob@example.com");
            Host.Tap("Hello again");
            Assert.DoesNotContain("Oops", WaitFor("\"Hello again\""));
            Host.SelectMenuItem("action_leave");
            // Leaving takes the conversation, and its last text, off the main list.
            Assert.DoesNotContain("Hello again", WaitFor("MainActivity"));
        }

        /// <summary>
        /// The periodic sync lands while the finger is on the group's row: the row still stands for
        /// the group.
        /// </summary>
        [Fact]
        public void ALongPressThatSpansASyncLeavesItsOwnConversation()
        {
            MakeContacts(ann, CreateAccount("cara@example.com", Password, "+15550003333", "Cara Diaz"));
            // A sync first, so storage knows the new contact before its id is looked up by
            // HashSha256 of the email.
            ChatApp.Instance.Sync.Sync().Wait();
            string Id(string email) => ChatApp.Instance.Sync.Storage.GetContactIdByEmailHash(EvdavanCrypto.HashSha256(email));
            ChatApp.Instance.ContactsManager.GetConversationFor(Id("bob@example.com"), Id("cara@example.com"));
            // The group conversation is made before the one-to-one one, with a short wait between
            // them; the assertion then checks that the group row sits at index 1, the row pressed
            // below.
            Host.Wait(100);
            var single = ChatApp.Instance.ContactsManager.GetConversationFor(Id("bob@example.com"));
            ChatApp.Instance.Sync.Sync().Wait();
            var screen = WaitFor("\"Bob Reed, Cara Diaz\"");
            Assert.True(screen.IndexOf("[1]") < screen.IndexOf("Cara Diaz"), screen);

            // Skip(1) passes over the first status emitted, so the press comes while the next sync
            // is running.
            ChatApp.Instance.Sync.WhenSyncStatus.Skip(1).FirstAsync(x => x == SyncStatus.Syncing).Wait();
            Host.SelectItem("rvConversations", 1, true);
            Host.PressDialogButton("Leave Group");
            // Only the one-to-one conversation remains, by the id captured earlier, so leaving
            // acted on the group the finger was on.
            Assert.Equal(single, Assert.Single(ChatApp.Instance.Sync.Storage.GetAllConversations()).Id);
        }
    }
}
