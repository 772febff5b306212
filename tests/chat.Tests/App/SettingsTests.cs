/*
 * Tests the Settings and Help screens opened from the drawer, with Ann signed in by the
 * constructor. OpenSettings returns the screen text once the settings list shows. TapRow opens a
 * row by its position, so the numbers used in the tests follow the order of the rows. SignInAgain
 * and RebootToPassword restart the phone on the same data folder, which checks what was saved.
 * Codes for the email and phone changes are read from the server's Outbox through LastCode.
 */
using System.Linq;
using Android.Content;
using CalraRen.Chat;
using Server;
using Xunit;
using Microsoft.Extensions.DependencyInjection;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann, signed in, opens Settings or Help from the drawer.
    /// </summary>
    [Collection("Device")]
    public class SettingsTests : ServerTest
    {
        private const string Password = "correct horse 42";

        public SettingsTests()
        {
            CreateAccount("ann@example.com", Password);
            SignIn("ann@example.com", Password);
        }

        private string OpenSettings()
        {
            // Selecting "home" opens the drawer. The wait on the Auto Logout label confirms that
            // settings are loaded, and the text is returned so callers can assert on it.
            Host.SelectMenuItem("home");
            Host.SelectMenuItem("nav_settings");
            return WaitFor("\"Auto Logout\"");
        }

        /// <summary>
        /// Taps the button of the settings row at the index.
        /// </summary>
        private void TapRow(int index, string expected)
        {
            OpenSettings();
            Host.SelectItem("rv_settings", index);
            WaitFor(expected);
        }

        private void SignInAgain(string email, string password)
        {
            // Reboot without a folder restarts on the current DeviceDir, so the stored account and
            // settings survive the restart.
            Reboot();
            SignIn(email, password);
        }

        /// <summary>
        /// After a restart, the sign-in screen with the email typed in.
        /// </summary>
        private void RebootToPassword()
        {
            Reboot();
            // Index 1 is the last of the two spinner entries, the same one SignIn picks, and it
            // brings up the email field.
            Host.SelectItem("sAccounts", 1);
            Step("Welcome Back", ("etEmail", "ann@example.com"));
        }

        [Fact]
        public void AutoLogoutAndSoundAreKeptForTheNextSignIn()
        {
            OpenSettings();
            // The third auto-logout choice is expected back as "5 minutes" after the restart. The
            // single tap must leave the switch unchecked.
            Host.SelectItem("spinner", 2);
            Host.Tap("Switch");
            SignInAgain("ann@example.com", Password);
            var screen = OpenSettings();
            Assert.Contains("selected=2 \"5 minutes\"", screen);
            Assert.Contains("Switch #Switch unchecked", screen);
        }

        [Fact]
        public void AThemeIsPreviewedCancelRevertsItAndOkKeepsIt()
        {
            TapRow(0, "gv_themes_dialog");
            // Picking the second theme previews Night immediately, before any button is pressed.
            Host.SelectItem("gv_themes_dialog", 1);
            Assert.Equal("Night", ChatApp.Instance.ThemeManager.CurrentTheme.Name);
            // Cancel must restore Classic.
            Host.PressDialogButton("negative");
            Assert.Equal("Classic", ChatApp.Instance.ThemeManager.CurrentTheme.Name);

            // The settings screen is still open, so its Select button reopens the theme dialog.
            Host.Tap("Select");
            Host.SelectItem("gv_themes_dialog", 1);
            Host.PressDialogButton("positive");
            // Night must still be in use after a restart and a new sign-in.
            SignInAgain("ann@example.com", Password);
            Assert.Equal("Night", ChatApp.Instance.ThemeManager.CurrentTheme.Name);
        }

        [Fact]
        public void ANewMasterPasswordSignsInAndTheOldOneNoLonger()
        {
            TapRow(4, "etCurrentMasterPassword");
            // A wrong current password must be refused while the new-password fields are filled
            // in.
            Host.TypeText("etCurrentMasterPassword", "wrong");
            Host.TypeText("etNewMasterPassword", "new secret 7");
            Host.TypeText("etConfirmMasterPassword", "new secret 7");
            Host.Tap("tvNextStep");
            WaitFor("The master password is not correct.");
            Host.PressDialogButton("positive");

            // Only the current-password field is retyped, so the new-password fields must have
            // kept their text after the error dialog.
            Host.TypeText("etCurrentMasterPassword", Password);
            Host.Tap("tvNextStep");
            WaitFor("\"Auto Logout\"");

            RebootToPassword();
            // After the restart the old password must be refused and the new one must sign in.
            Step("The master password is not correct.", ("etPassword", Password));
            Host.PressDialogButton("positive");
            Step("activity chat.Droid.App.Main.MainActivity", ("etPassword", "new secret 7"));
        }

        [Fact]
        public void ANewSecurityQuestionIsAskedWhenThePasswordIsForgotten()
        {
            TapRow(5, "etCreateSecurityQuestion");
            Host.TypeText("etCurrentMasterPassword", Password);
            Host.TypeText("etCreateSecurityQuestion", "First car?");
            Host.TypeText("etSecurityAnswer", "Saab");
            Host.TypeText("etConfirmSecurityAnswer", "Saab");
            Host.Tap("btnSave");
            WaitFor("\"Auto Logout\"");

            // Forgot Password must now ask the question saved through the settings.
            RebootToPassword();
            Host.Tap("tvForgotPassword");
            WaitFor("\"First car?\"");
        }

        [Fact]
        public void ANewEmailTakesTheCodeSentToItAndSignsIn()
        {
            // Uploading 100 zero bytes before the change lets the test check afterwards that
            // storage usage moved with the account.
            ChatApp.Instance.ExternalStorage.Upload("photo", new byte[100]).Wait();
            TapRow(6, "input_new_email");
            Host.TypeText("input_master_password", Password);
            Host.TypeText("input_new_email", "ann@mail.example");
            Host.TypeText("input_new_email_2", "ann@mail.example");
            Host.Tap("btn_submit_email_change");
            WaitFor("Enter the security code sent to ann@mail.example");
            // The code is looked up under the new address, which is where the server sends it.
            Host.TypeText("et_input_dialog", LastCode("ann@mail.example"));
            Host.PressDialogButton("positive");
            // The change ends on the sign-in screen, showing the new email.
            Assert.Contains("\"ann@mail.example\"", WaitFor("activity chat.Droid.App.Login.LoginActivity"));

            SignInAgain("ann@mail.example", Password);
            Assert.Contains("\"ann@mail.example\"", OpenSettings());
            // The usage from before the change, 100 B, must carry over to the account under its
            // new email.
            Assert.Equal("100 B", ChatApp.Instance.LicenseManager.License.UsedStorageString);
        }

        [Fact]
        public void ANewPhoneTakesTheCodeTextedToIt()
        {
            TapRow(7, "et_chm_new_phonenumber");
            // After a region is picked, the local number with its leading zero and spaces is
            // looked up in international form, which the app builds from the region and the
            // number.
            Host.SelectItem("sp_chm_region", 2);
            Host.TypeText("et_chm_new_phonenumber", "07700 900123");
            Host.Tap("ll_next");
            WaitFor("et_chm_code");
            Host.TypeText("et_chm_code", LastCode("+447700900123"));
            Host.Tap("ll_next");
            // The settings screen must show the new number.
            Assert.Contains("\"+447700900123\"", WaitFor("\"Auto Logout\""));
        }

        [Fact]
        public void HelpOffersPrivacySupportMailAndSendsTheDebugLogOnALongPress()
        {
            Host.SelectMenuItem("home");
            Host.SelectMenuItem("nav_help");
            WaitFor("\"Support\"");
            Host.Tap("Privacy Policy");
            Assert.Contains("\"Privacy Policy\"", WaitFor("activity chat.Droid.App.Help.XmlParser.XmlParserActivity"));
            // A second wait for a line of the policy's body shows that the page content itself is
            // displayed, not only its title.
            WaitFor("We do not sell your data.");
            Host.Back();

            Host.Tap("Support");
            // Support hands a send intent to an outside app. The host records it, and the last
            // send intent must address only the support mailbox.
            var mail = Host.ExternalIntents.Last(i => i.Action == Intent.ActionSend);
            Assert.Equal(new[] {"support@messenger.example"}, mail.GetStringArrayExtra(Intent.ExtraEmail));
            Host.LongTap("Support");
            Host.PressDialogButton("positive");
            var outbox = Server.Services.GetRequiredService<Outbox>();
            // After the debug log is confirmed, the loop polls the Outbox up to 50 times at 100 ms
            // until a message to the support address arrives.
            for (var i = 0; i < 50 && !outbox.Messages.Any(m => m.Address == "support@messenger.example"); i++)
            {
                Host.Wait(100);
            }
            Assert.Contains(outbox.Messages, m => m.Address == "support@messenger.example");
        }
    }
}
