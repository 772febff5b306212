/*
 * Tests the directory and phone-contact invites in the older app build. The first test registers
 * enough accounts to need a second page. It then checks paging, search, a group's member list, a
 * profile and starting a chat with two picked members. Listed reads the row names from the screen
 * once the list has ended, and WaitForList polls it until the rows match. The second test writes
 * phone contacts into the data folder and checks the mail and text intents the app sends out.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Xunit;

namespace chat.Tests.OldVersion
{
    [Collection("Device")]
    public class OldDirectoryTests : OldVersionTest
    {
        [Fact]
        public void TheDirectoryPagesSearchesAndOpensAGroupsMembersToChatWithThePicked()
        {
            Post("register", new {firstName = "Bob", lastName = "Stone", email = "bob@acme.example", password = "secret123"});
            Post("register", new {firstName = "Carol", lastName = "Diaz", email = "carol@acme.example", password = "secret123"});
            Post("register", new {firstName = "Zed", lastName = "Out", email = "zed@other.example", password = "secret123"});
            // Accounts User10 to User28, 19 of them, push the directory past its first page.
            for (var i = 10; i < 29; i++)
            {
                Post("register", new {firstName = "User" + i, lastName = "Test", email = $"u{i}@acme.example", password = "secret123"});
            }
            // A notification from Bob to Carol under the group Sales is what puts Sales in the
            // directory, listing both of them.
            Admin("taltazo-notification", new {email = "bob@acme.example", to = new[] {"carol@acme.example"}, kind = "Standard", text = "Hi", group = "Sales"});
            SignUpAndIn("ann@acme.example");
            Host.Tap("ThreadsDirectoryButton");
            // 22 entries: the second page comes once the first one's loading row shows.
            WaitFor("No more results");
            // The expected order is the group, then the two named colleagues, then the numbered
            // accounts. Neither the other-domain account nor the signed-in user is listed.
            var all = new[] {"Sales", "Bob Stone", "Carol Diaz"}.Concat(Enumerable.Range(10, 19).Select(i => $"User{i} Test")).ToArray();
            Assert.Equal(all, Listed());

            Host.Tap("android:search_button");
            Host.TypeText("android:search_src_text", "car");
            WaitForList("Carol Diaz");
            // Clearing the search brings back the full list.
            Host.TypeText("android:search_src_text", "");
            WaitForList(all);
            Host.Tap("Sales");
            WaitForList("Bob Stone", "Carol Diaz");
            Host.Tap("directoryContactProfileInfo");
            WaitFor("Email: bob@acme.example");
            Host.PressDialogButton("positive");

            Host.Tap("Bob Stone");
            Host.Tap("Carol Diaz");
            Host.Tap("directory_startChatButton");
            // A new chat shows New chat until its first message is sent, and then takes the
            // members' names as its title.
            WaitFor("TextView #chat_titleText \"New chat\"");
            Host.TypeText("chat_messageEditText", "Hello");
            Host.Tap("chat_sendButton");
            WaitFor("TextView #chat_titleText \"Bob Stone, Carol Diaz\"");
        }

        [Fact]
        public void APhoneContactIsInvitedByEmailAndByText()
        {
            SignUpAndIn("ann@acme.example");
            // Written to the device's data folder as its phone contacts: one contact with an email
            // and a phone number, and one with a phone number only.
            File.WriteAllText(Path.Combine(Host.DataDir, "contacts.json"),
                "[{\"id\":\"1\",\"name\":\"Dana Park\",\"email\":\"dana@mail.example\",\"phone\":\"+15550102030\"},{\"id\":\"2\",\"name\":\"Eli Moss\",\"phone\":\"+15550104040\"}]");
            Host.Tap("ThreadsNewChatButton");
            WaitFor("\"Eli Moss\"");
            Host.SelectItem("chat_contactsListView", 0);
            Host.PressDialogButton("Send an Invite by Email");
            var mail = Host.ExternalIntents.Last();
            // The address goes in the email extra, not in the mailto data.
            Assert.Equal("mailto:", mail.Data.ToString());
            Assert.Equal(new[] {"dana@mail.example"}, mail.GetStringArrayExtra(Intent.ExtraEmail));
            Assert.StartsWith("Hi Dana Park,", mail.GetStringExtra(Intent.ExtraText));

            // Eli has no email: text only.
            Host.SelectItem("chat_contactsListView", 1);
            WaitFor("\"Send an Invite by Text\"");
            Assert.DoesNotContain("Send an Invite by Email", Host.DescribeScreen());
            Host.PressDialogButton("Send an Invite by Text");
            var text = Host.ExternalIntents.Last();
            Assert.Equal("sms:+15550104040", text.Data.ToString());
            Assert.StartsWith("Hi Eli Moss,", text.GetStringExtra("sms_body"));
        }

        /// <summary>The names of the directory's rows, once the list has ended.</summary>
        private string[] Listed()
        {
            var screen = WaitFor("No more results");
            // Captures the quoted name after each contact or group name view; repeated ids carry a
            // #n suffix.
            return Regex.Matches(screen, "directory_(?:contact|group)Name(?:#\\d+)? \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        }

        private void WaitForList(params string[] names)
        {
            // Polls for up to 15 seconds; each Listed call also waits for the end of the list, and
            // the failure message is the screen description.
            Assert.True(SpinWait.SpinUntil(() => Listed().SequenceEqual(names), 15000), Host.DescribeScreen());
        }
    }
}
