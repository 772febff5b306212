/*
 * Exercises account screens of the older app build against the test server. The tests cover
 * profile editing with phone validation, the away message with an escalation contact and a time
 * frame check, the help page and log upload from the hidden status options, and a passcode
 * demanded by device management. Each test registers or signs up through the server first, then
 * drives the device. Saved values are checked by reopening the screen or, for the log, by reading
 * the server's outbox.
 */
using System.Linq;
using Server;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace chat.Tests.OldVersion
{
    [Collection("Device")]
    public class OldAccountTests : OldVersionTest
    {
        [Fact]
        public void TheProfileIsSavedOnceItIsValid()
        {
            SignUpAndIn("ann@acme.example");
            Host.Tap("ThreadsProfileButton");
            WaitFor("\"ann@acme.example\"");
            Host.TypeText("etProfileViewLastName", "Stone");
            // An invalid phone number makes Back show an error instead of leaving, so the profile
            // is not saved yet.
            Host.TypeText("etProfileViewPhone", "call me");
            Host.Back();
            WaitFor("The phone number is not valid.");
            Host.PressDialogButton("positive");
            Host.TypeText("etProfileViewPhone", "+1 555 010 2222");
            Host.Back();
            // With a valid phone number, Back leaves to the threads view; reopening the profile
            // then shows the saved values.
            WaitFor("activity Chat.Droid.Views.ThreadsView");
            Host.Tap("ThreadsProfileButton");
            WaitFor("EditText #etProfileViewLastName \"Stone\"");
            WaitFor("\"+1 555 010 2222\"");
        }

        [Fact]
        public void TheAwayMessageIsSavedWithItsEscalationButNotWhenItEndsAsItStarts()
        {
            // The second account exists so the escalation list has a contact to pick.
            Post("register", new {firstName = "Bob", lastName = "Ray", email = "bob@acme.example", password = "secret123"});
            SignUpAndIn("ann@acme.example");
            Host.Tap("ThreadsAwayButton");
            Host.Tap("popupOptionsEscalate");
            WaitFor("\"Bob Ray\"");
            Host.SelectItem("lvPopupOptionsEscalationContacts", 0);
            Host.Tap("popupOptionsCheck");
            Host.TypeText("tvPopupOptionsHeadline", "Out until Monday");
            // Daily from the hour it starts to that same hour.
            Host.Tap("rlPopupOptionsTimeframe");
            Host.PressDialogButton("Daily");
            Host.Back();
            WaitFor("The away message has to end after it starts.");
            Host.PressDialogButton("positive");
            Host.Tap("rlPopupOptionsTimeframe");
            // A date range passes the check that the end comes after the start, so Back now saves
            // and leaves.
            Host.PressDialogButton("Date range");
            Host.Back();
            WaitFor("activity Chat.Droid.Views.ThreadsView");
            Host.Tap("ThreadsAwayButton");
            WaitFor("\"Out until Monday\"");
            WaitFor("TextView #tvPopupOptionsEscalationContact \"Bob Ray\"");
        }

        [Fact]
        public void HelpOpensItsPageAndTheStatusUploadsTheLog()
        {
            SignUpAndIn("ann@acme.example");
            Host.Tap("ThreadsHelpButton");
            Host.Tap("Help & About");
            // The page path has & percent-encoded as %26.
            WaitFor("url=" + ServerProgram.Address(Server) + "/taltazo/page/help%26about");
            Host.Wait(500);
            Assert.Equal("Help & About", Host.TopActivity.ActionBar.Title);
            Host.Back();
            // The version, tapped often enough, shows the hidden options.
            for (var i = 0; i < 7; i++)
            {
                Host.Tap("Version");
            }
            Host.Tap("Connection Status");
            Host.Tap("btn_postlog");
            // The token is the word characters after the label. It must be non-empty, and the
            // outbox must hold a support mail containing the status view's log line.
            var token = System.Text.RegularExpressions.Regex.Match(WaitFor("Log token: "), "Log token: (\\w+)").Groups[1].Value;
            Assert.Contains(Server.Services.GetRequiredService<Outbox>().Messages, m => m.Address == "support@taltazo.example" && m.Code.Contains("Showing ViewModel StatusViewModel"));
            Assert.NotEmpty(token);
        }

        [Fact]
        public void APasscodeTheOrganisationDemandsIsSetUpThenAskedAtTheNextStart()
        {
            // The device management's app configuration demands a passcode.
            Host.ApplicationRestrictions.PutInt("passcode_timeout", 5);
            Post("register", new {firstName = "Ann", lastName = "Lee", email = "ann@acme.example", password = "secret123"});
            LogIn("ann@acme.example", "secret123", "Your organization requires a passcode.");
            Host.PressDialogButton("positive");
            // A passcode the organisation demands cannot be cancelled.
            Assert.DoesNotContain("passcode_cancelButton", Host.DescribeScreen());
            EnterPasscode("1234", "Confirm the passcode");
            // The first entry sets the passcode and the second confirms it.
            EnterPasscode("1234", "activity Chat.Droid.Views.ThreadsView");
            Reboot();
            WaitFor("Enter your passcode");
            // A wrong passcode keeps the prompt open and starts an animation on its root view.
            EnterPasscode("4321", "Enter your passcode");
            Assert.NotNull(Host.FindView("viewPasscodeRoot").Animation);
            EnterPasscode("1234", "activity Chat.Droid.Views.ThreadsView");
        }

        /// <summary>
        /// Types, submits and waits for whatever screen text is expected next, so a failed entry
        /// and a passing one use the same helper.
        /// </summary>
        private void EnterPasscode(string passcode, string expected)
        {
            Host.TypeText("passcode_editText", passcode);
            Host.Tap("passcode_submitButton");
            WaitFor(expected);
        }
    }
}
