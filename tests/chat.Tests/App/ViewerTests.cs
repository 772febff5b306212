/*
 * Checks the photo viewer opened from a conversation: saving a photo to the gallery, sending from
 * the gallery, and forwarding. The constructor makes the two accounts contacts, signs one in,
 * opens the conversation and sends one photo, so each test starts with one photo message on
 * screen. SendPhoto writes a blank PNG into the device folder and sends it through the attach
 * picker. The tests then read the app's storage to check what the viewer saved.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalraRen.Chat;
using SkiaSharp;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann and Bob are contacts of each other; Ann is signed in and has sent Bob a photo from her device.
    /// </summary>
    [Collection("Device")]
    public class ViewerTests : ServerTest
    {
        private const string Password = "correct horse 42";

        public ViewerTests()
        {
            var ann = CreateAccount("ann@example.com", Password);
            var bob = CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed");
            MakeContacts(ann, bob);
            SignIn("ann@example.com", Password);
            // The contact's row is reached on page 1 of the main pager.
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Bob Reed\"");
            Host.Tap("Bob Reed");
            WaitFor("activity chat.Droid.App.Conversation.ConversationActivity");
            SendPhoto("beach.png");
            WaitFor("SKCanvasView #skcvAnimation");
        }

        private void SendPhoto(string name)
        {
            var path = Path.Combine(DeviceDir, name);
            using (var bitmap = new SKBitmap(64, 48))
            using (var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
            {
                File.WriteAllBytes(path, png.ToArray());
            }
            Host.Tap("iv_attach");
            Host.Tap("tv_attach_device");
            Host.Pick(path);
            Host.Tap("iv_send");
        }

        [Fact]
        public void TheViewerSavesThePageSwipedTo()
        {
            SendPhoto("hill.png");
            // The second photo's view carries the suffix #2 in the screen description, and the
            // viewer opens on that photo.
            WaitFor("#skcvAnimation#2");
            Host.Tap("skcvAnimation#2");
            WaitFor("action_save \"Save\"");
            // Swiping from the second photo reaches the first, so the gallery item saved must
            // point at the oldest message.
            Host.Swipe("rvSlider", false);
            Host.SelectMenuItem("action_save");
            WaitFor("menu: action_favorite");
            var conversation = Assert.Single(ChatApp.Instance.Sync.Storage.GetAllConversations());
            var first = ChatApp.Instance.Sync.Storage.GetConversation(conversation.Id, true).Messages.OrderBy(x => x.Created).First();
            Assert.Equal(first.Id, Assert.Single(ChatApp.Instance.Sync.Storage.GetAllGalleryItems()).OrigMsgId);
        }

        [Fact]
        public void APhotoOpenedFromItsMessageIsSavedToTheGalleryAndSentFromThere()
        {
            Host.Tap("skcvAnimation");
            WaitFor("action_save \"Save\"");
            Host.SelectMenuItem("action_save");
            WaitFor("menu: action_favorite");
            var item = Assert.Single(ChatApp.Instance.Sync.Storage.GetAllGalleryItems());
            Assert.Equal("image/png", item.MediaType);

            Host.Back();
            Host.Tap("iv_attach");
            WaitFor("#cbTickSelect");
            // The first attachment offered is the gallery item just saved.
            Host.SelectItem("rv_attachments", 0);
            Host.Wait(500);
            Host.Back();
            WaitFor("#rv_to_be_sent");
            Host.Tap("iv_send");
            // The conversation holds two photo views: the original and the one sent from the
            // gallery.
            Assert.Equal(2, Regex.Matches(WaitFor("\n        [1]\n"), "#skcvAnimation").Count);
        }

        [Fact]
        public void AForwardedPhotoGoesOutAgainToTheContactChosen()
        {
            Host.Tap("skcvAnimation");
            WaitFor("action_forward");
            Host.SelectMenuItem("action_forward");
            WaitFor("\"Select Contact\"");
            Host.Tap("Bob Reed");
            Assert.Equal(2, Regex.Matches(WaitFor("ConversationActivity"), "#skcvAnimation").Count);

            // Three Backs return to the main screen before signing out.
            Host.Back();
            Host.Back();
            Host.Back();
            Host.SelectMenuItem("nav_logout");
            SignIn("bob@example.com", Password);
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Ann Lee\"");
            Host.Tap("Ann Lee");
            // The other side sees both the first photo and the forwarded one.
            Assert.Equal(2, Regex.Matches(WaitFor("#skcvAnimation"), "#skcvAnimation").Count);
        }
    }
}
