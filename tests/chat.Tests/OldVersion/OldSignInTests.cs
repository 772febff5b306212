/*
 * Exercises the device app's sign-in paths against the in-process server. These are registration
 * gated by the terms box, a refused then accepted password, a password reset by mail link both
 * before and during a session, and organisation sign-in with and without a directory password.
 * Accounts are made straight through server routes where the form is not the subject. LogIn types
 * the credentials and waits for whichever screen text each case expects.
 */
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace chat.Tests.OldVersion
{
    [Collection("Device")]
    public class OldSignInTests : OldVersionTest
    {
        [Fact]
        public void ANewUserSignsUpOnceTheTermsAreAccepted()
        {
            WaitFor("activity Chat.Droid.Views.LoginView");
            Host.Tap("RegistrationLink");
            WaitFor("RegistrationView");
            Host.TypeText("RegFirstNameText", "Ann");
            Host.TypeText("RegLastNameText", "Lee");
            Host.TypeText("RegEmailText", "ann@acme.example");
            Host.TypeText("RegPasswordText", "secret123");
            Host.TypeText("RegConfirmPasswordText", "secret123");
            Host.Tap("RegisterButton");
            // The first tap on Register comes with the terms box unticked, so this dialog appears
            // instead of an account; only after it is dismissed and the box ticked does the second
            // tap reach the threads screen.
            WaitFor("Accept the terms to create an account.");
            Host.PressDialogButton("positive");
            Host.Tap("CheckBoxTerm");
            Host.Tap("RegisterButton");
            WaitFor("activity Chat.Droid.Views.ThreadsView");
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheRightOneSignsIn()
        {
            Post("register", new {firstName = "Ann", lastName = "Lee", email = "ann@acme.example", password = "secret123"});
            // The password differs from the registered one only in its last character; the error
            // dialog has to be dismissed before LogIn can type again.
            LogIn("ann@acme.example", "secret124", "The email or password is wrong.");
            Host.PressDialogButton("positive");
            LogIn("ann@acme.example", "secret123", "activity Chat.Droid.Views.ThreadsView");
        }

        [Fact]
        public void AResetMailSetsANewPasswordAndEndsTheSessionsOfThePhones()
        {
            Post("register", new {firstName = "Ann", lastName = "Lee", email = "ann@acme.example", password = "secret123"});
            WaitFor("activity Chat.Droid.Views.LoginView");
            Host.Tap("ForgotPasswordLink");
            WaitFor("ForgotPasswordView");
            Host.TypeText("ForgotEmailText", "ann@acme.example");
            Host.Tap("ResetPasswordButton");
            WaitFor("a mail with a link to set a new password is on its way");
            Host.PressDialogButton("positive");
            // SetPassword uses the link of the last mail to this address, so it has to come after
            // a reset request, whether the app or Post made it.
            SetPassword("ann@acme.example", "newsecret1");
            LogIn("ann@acme.example", "newsecret1", "activity Chat.Droid.Views.ThreadsView");

            // A reset while signed in: the server tells the phone over the live link.
            Post("resetPassword", new {email = "ann@acme.example"});
            SetPassword("ann@acme.example", "newsecret2");
            WaitFor("activity Chat.Droid.Views.LoginView");
        }

        [Fact]
        public void AnOrganisationSignsItsMemberInOnItsPage()
        {
            // Admin sets up an organisation for the mail domain with this member; typing that
            // email and tapping SsoButton reaches the threads screen with no password typed.
            Admin("enterprise", new {domain = "acme.example", email = "eve@acme.example"});
            WaitFor("activity Chat.Droid.Views.LoginView");
            Host.TypeText("UserEmailText", "eve@acme.example");
            Host.Tap("SsoButton");
            WaitFor("activity Chat.Droid.Views.ThreadsView");
            Host.Tap("ThreadsProfileButton");
            WaitFor("\"eve@acme.example\"");

            // Help's hidden environment switch signs out; the login screen offers the organisation again.
            Host.Back();
            Host.Tap("ThreadsHelpButton");
            // Version is tapped seven times before Environment can be tapped, as the hidden switch
            // needs.
            for (var i = 0; i < 7; i++)
            {
                Host.Tap("Version");
            }
            Host.Tap("Environment");
            Host.PressDialogButton("Staging");
            Host.PressDialogButton("OK");
            // An empty email field with the organisation's hint shows both that the session ended
            // and that the organisation is offered again.
            WaitFor("EditText #UserEmailText \"\" hint=\"acme.example email\"");
        }

        [Fact]
        public void ADirectoryPasswordRefused()
        {
            // Here the organisation carries a directory password, so the typed password decides
            // whether SsoButton signs in.
            Admin("enterprise", new {domain = "acme.example", email = "eve@acme.example", directoryPassword = "dirsecret1"});
            WaitFor("activity Chat.Droid.Views.LoginView");
            Host.TypeText("UserEmailText", "eve@acme.example");
            Host.TypeText("LoginPasswordText", "dirsecret2");
            Host.Tap("SsoButton");
            WaitFor("Wrong email or password.");
            Host.PressDialogButton("positive");
            Host.TypeText("LoginPasswordText", "dirsecret1");
            Host.Tap("SsoButton");
            WaitFor("activity Chat.Droid.Views.ThreadsView");

            // The profile is eve's; it loads after the conversations, so no request of this phone is
            // left open when the test ends (its failure would show on the next test's phone).
            Host.Tap("ThreadsProfileButton");
            WaitFor("\"eve@acme.example\"");
        }

        /// <summary>
        /// Follows the link of the reset mail and sets the password on its page.
        /// </summary>
        private void SetPassword(string email, string password)
        {
            using var http = new HttpClient();
            // LastCode gives the link of the last mail sent to this address; posting the form to
            // it sets the password, and the page text confirms it.
            var page = http.PostAsync(LastCode(email), new FormUrlEncodedContent(new Dictionary<string, string> {["password"] = password})).Result;
            Assert.Contains("Your password is set", page.Content.ReadAsStringAsync().Result);
        }
    }
}
