/*
 * Covers sign-up and sign-in flows against the in-process server. ServerTest always starts that
 * server through DeviceTest. Its Admin method posts JSON to the server's admin routes to set up
 * what a test needs before it drives the app. SignUpTests start with no account. The SignInTests
 * constructor creates one through the app core on the first phone, and each test either continues
 * on that phone or moves to NewDevice, where sign-in also asks for a phone code.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Android.Views.InputMethods;
using CalraRen.Chat;
using Server;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// A device with the backend replacement in process.
    /// </summary>
    public abstract class ServerTest : DeviceTest
    {
        /// <summary>
        /// Extra arguments follow the loopback URL and data-folder arguments on the server's
        /// command line.
        /// </summary>
        protected ServerTest(params string[] serverArgs) : base(true, serverArgs)
        {
        }

        /// <summary>
        /// One of the stand-in server's own controls.
        /// </summary>
        protected void Admin(string name, object body)
        {
            using var http = new HttpClient();
            // Blocking on Result and calling EnsureSuccessStatusCode make any non-success status
            // throw, which fails the test at setup.
            http.PostAsJsonAsync(ServerProgram.Address(Server) + "/admin/" + name, body).Result.EnsureSuccessStatusCode();
        }
    }

    [Collection("Device")]
    public class SignUpTests : ServerTest
    {

        [Fact]
        public void ANewEmailSignsUpThroughEveryStepToTheMainScreen()
        {
            // The email has no account, so the first Next leads to sign-up.
            Step("Super Fast Signup", ("etEmail", "ann@example.com"));
            Step("Verification", ("etFullName", "Ann Lee"), ("etMasterPassword", "correct horse 42"), ("etPhoneNumber", "555 000 1234"));
            // The local number typed above is looked up in international form with its country
            // code.
            Step("Security Question", ("etVerificationCode", LastCode("+15550001234")));
            // The confirmation differs in case from the answer and must still be accepted.
            Step("activity chat.Droid.App.Main.MainActivity", ("etCreateSecurityQuestion", "First pet?"), ("etSecurityAnswer", "Rex"),
                ("etConfirmSecurityAnswer", "rex"));
            WaitFor("\"Start a conversation.\"");
        }

        [Fact]
        public void ANewMemberOfAnOrganisationSignsUpThroughItsSingleSignOnPage()
        {
            Admin("enterprise", new {domain = "acme.example", email = "eve@acme.example"});

            Host.Tap("tvEnterpriseLogin");
            // The domain is typed in a different case from the one registered, and the step must
            // still reach the full-name field.
            Step("etFullName", ("etEnterpriseDomain", "Acme.Example"));
            Step("Security Question", ("etFullName", "Eve Stone"));
            Step("activity chat.Droid.App.Main.MainActivity", ("etCreateSecurityQuestion", "City?"), ("etSecurityAnswer", "Oslo"),
                ("etConfirmSecurityAnswer", "Oslo"));
            // The account that was created must be marked as a single sign-on user.
            Assert.True(ChatApp.Instance.AccountManager.CurrentAccount.IsSsoUser);
        }

        [Fact]
        public void TheTermsOpenWithTheirTitleAndPage()
        {
            Step("Super Fast Signup", ("etEmail", "ann@example.com"));
            // TapLink taps the "Terms of Use" span inside that text view.
            Host.TapLink("tvTermsPrivacy", "Terms of Use");
            var screen = WaitFor("activity chat.Droid.App.Help.XmlParser.XmlParserActivity");
            Assert.Contains("\"Terms of Use\"", screen);
            WaitFor("master password");
        }
    }

    /// <summary>
    /// A server with the account ann@example.com, made on the first device.
    /// </summary>
    [Collection("Device")]
    public class SignInTests : ServerTest
    {
        private const string Password = "correct horse 42";
        private const string Phone = "+15550001111";

        public SignInTests()
        {
            // The phone is passed explicitly so that LastCode(Phone) finds the codes sent to this
            // account.
            CreateAccount("ann@example.com", Password, Phone);
        }

        [Fact]
        public void AnAccountSignsInOnASecondDeviceWithItsPasswordAndTheCodeSentToItsPhone()
        {
            // A fresh data folder makes the account's phone unknown to the device, so a phone code
            // is asked for after the password.
            NewDevice();
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("Verification", ("etPassword", Password));
            // The all-zero code must be refused with the error dialog.
            Step("Enter the code sent to your phone by text message.", ("etVerificationCode", "000000"));
            Assert.Contains("The code is not correct.", Host.DescribeScreen());
            Host.PressDialogButton("positive");
            Step("activity chat.Droid.App.Main.MainActivity", ("etVerificationCode", LastCode(Phone)));
        }

        [Fact]
        public void AKeyboardActionWithoutAKeyEventOnEachStepIsIgnored()
        {
            NewDevice();
            // Each action without a key event must leave its step in place, so the Step after it
            // still starts from the same field.
            Host.PressImeAction("etEmail", ImeAction.ImeNull);
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Host.PressImeAction("etPassword", ImeAction.ImeNull);
            Step("Verification", ("etPassword", Password));
            Host.PressImeAction("etVerificationCode", ImeAction.ImeNull);
            Step("activity chat.Droid.App.Main.MainActivity", ("etVerificationCode", LastCode(Phone)));
        }

        [Fact]
        public void BackFromThePasswordStepKeepsTheEmail()
        {
            NewDevice();
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            // Back from the password step must show the email field with the email still filled
            // in. Step with no fields then taps Next again.
            Host.Back();
            WaitFor("#etEmail \"ann@example.com\"");
            Step("Welcome Back");
        }

        [Fact]
        public void AWrongPasswordOffersToResetIt()
        {
            // On the phone where the account was created, no phone code is needed; a wrong
            // password shows a dialog that leads to the security question.
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("The master password is not correct.", ("etPassword", "wrong"));
            Host.PressDialogButton("Forgot Password?");
            WaitFor("\"First pet?\"");
        }

        [Fact]
        public void ForgotPasswordSetsANewPasswordThatSignsIn()
        {
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Host.Tap("tvForgotPassword");
            // The answer has spaces around it and is in upper case, and it must still be accepted.
            Step("etConfirmPassword", ("etAnswer", " REX "));
            Step("activity chat.Droid.App.Main.MainActivity", ("etPassword", "new secret 7"), ("etConfirmPassword", "new secret 7"));

            NewDevice();
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            // On a new phone, the old password must now be refused.
            Step("The master password is not correct.", ("etPassword", Password));
        }

        [Fact]
        public void APushSecondFactorLetsInOnceTheServerApprovesIt()
        {
            Admin("second-factor", new {email = "ann@example.com", method = "duo"});
            NewDevice();
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("txDuoPush", ("etPassword", Password));
            Host.Tap("txDuoPush");
            // Next before the server approves the push must show the not-yet-approved dialog.
            // After approval, Next must let the user in.
            Step("The push has not been approved yet.");
            Host.PressDialogButton("positive");
            Admin("approve-push", new {email = "ann@example.com"});
            Step("activity chat.Droid.App.Main.MainActivity");
        }

        [Fact]
        public void TheStartOffersTheDevicesAccountsAndAddingAnother()
        {
            Reboot();
            // After a restart the spinner holds two entries, with Ann's account selected; the
            // other entry opens the email field.
            Assert.Contains("Spinner #sAccounts selected=0 \"ann@example.com\" of 2", WaitFor("Welcome Back"));
            Host.SelectItem("sAccounts", 1);
            WaitFor("TextInputEditText #etEmail");
        }

        [Fact]
        public void AfterALongerPauseThanTheAutoLogoutTimeTheUserSignsInAgain()
        {
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("activity chat.Droid.App.Main.MainActivity", ("etPassword", Password));
            // The duration is given in ticks: 1 s is 10,000,000 ticks, and the 1.5 s wait in the
            // background is longer than that.
            ChatApp.Instance.Sync.Storage.SetAutoLogoutDuration(TimeSpan.FromSeconds(1).Ticks);
            Host.Home();
            Host.Wait(1500);
            Host.BringToFront();
            WaitFor("activity chat.Droid.App.Login.LoginActivity");
            Assert.Contains("Welcome Back", Host.DescribeScreen());
        }
    }
}
