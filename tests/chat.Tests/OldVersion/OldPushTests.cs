/*
 * Drives two accounts against the in-process server. The constructor registers a sender and the
 * device user, opens a chat between them with the sender's session token, and signs the device
 * user in on the login screen. Each test then acts as the sender through server commands and
 * watches what the device shows or stores. One test covers a notification raised while the app is
 * at home and the tap that opens the chat; the other covers a picture sent from the device and a
 * video sent from the server side, both through the file route.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Server;
using Xunit;

namespace chat.Tests.OldVersion
{
    /// <summary>
    /// Bob, played through the server's routes, writes to Ann, whose phone is the device: the push that the server
    /// queues for her phone, and the files that go up and come down through the app's transfer service.
    /// </summary>
    [Collection("Device")]
    public class OldPushTests : OldVersionTest
    {
        /// <summary>
        /// Session token and user id of the sender; the token is the bearer of every Call in these
        /// tests.
        /// </summary>
        private readonly (string Token, int Id) bob;
        private readonly int chat;

        public OldPushTests()
        {
            bob = Register("bob@acme.example", "Bob");
            chat = (int)Call(bob.Token, "chat", new {userIds = new[] {Register("ann@acme.example", "Ann").Id}})["id"];
            // The expected text is the conversation row's title, so LogIn returns only once the
            // chat made above is listed.
            LogIn("ann@acme.example", "secret123", "ThreadTitle \"Bob Diaz\"");
        }

        [Fact]
        public void AMessageWhileAwayComesAsAChatPushWhoseTapOpensTheChat()
        {
            // Going home first means the chat is not on screen when the message arrives, so it has
            // to show as a notification.
            Host.Home();
            Call(bob.Token, "send", new {groupId = chat, kind = "Text", text = "Are you there?"});
            WaitFor("notification [0] Taltazo: Bob Diaz: Are you there?");
            Assert.Equal("chat", Host.Notifications.Values.Single().ChannelId);

            Host.OpenNotificationAt(0);
            WaitFor("activity Chat.Droid.Views.ChatView");
            WaitFor("TextView #messageTextContent \"Are you there?\"");
        }

        [Fact]
        public void APictureGoesUpAndAFileComesDownThroughTheTransferService()
        {
            var picture = Path.Combine(DeviceDir, "photo.png");
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Taltazo", "Resources", "drawable", "play_blue.png"), picture);
            Host.SelectItem("threadViews_listView", 0);
            Host.Tap("chat_attachButton");
            Host.PressDialogButton("Choose from Library");
            Host.Pick(picture);
            WaitFor("MvxImageView #chatImage image");
            // The file field of the first message in the answer is the name the file route serves
            // the uploaded picture under.
            var sent = (string)Call(bob.Token, "messages", new {groupId = chat})["messages"][0]["file"];
            using var http = new HttpClient();
            Assert.NotEmpty(http.GetByteArrayAsync(ServerProgram.Address(Server) + "/taltazo/file/" + sent).Result);

            // The upload command hands out a key; the bytes are PUT under that key before the send
            // that refers to it.
            var key = (string)Call(bob.Token, "upload", new { })["key"];
            http.PutAsync(ServerProgram.Address(Server) + "/taltazo/file/" + key, new ByteArrayContent(new byte[] {1, 2, 3})).Result.EnsureSuccessStatusCode();
            Call(bob.Token, "send", new {groupId = chat, kind = "Video", file = key, fileName = "clip.mp4"});
            // Polls up to 100 rounds of Host.Wait(100) for the app to save the download, named by
            // the key plus the extension of fileName.
            for (var i = 0; i < 100 && !File.Exists(Path.Combine(DeviceDir, "files", "chat", key + ".mp4")); i++)
            {
                Host.Wait(100);
            }
            Assert.Equal(new byte[] {1, 2, 3}, File.ReadAllBytes(Path.Combine(DeviceDir, "files", "chat", key + ".mp4")));
        }
    }
}
