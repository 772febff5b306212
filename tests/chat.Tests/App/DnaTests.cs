/*
 * Runs the security screens end to end against the in-process server, with one account made before
 * each test. Each test drives the app through Host, waits for screen text, and reads the codes the
 * server sent from its Outbox through LastCode. Authenticator codes are computed locally by Totp,
 * which follows the same RFC 6238 steps as the server's Totp.Code, so the test and the server
 * agree on the current step. The "Device" collection runs these tests one at a time.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Server;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Security ("DNA"): fingerprint sign-in, two-factor set-up, iterations, debug preferences and enforcements.
    /// </summary>
    [Collection("Device")]
    public class DnaTests : ServerTest
    {
        private const string Email = "ann@example.com";
        private const string Password = "correct horse 42";

        private readonly CalraRen.Chat.Model.Account ann;

        public DnaTests()
        {
            // xUnit builds a new instance for each test, so every test starts after this sign-up,
            // with the phone checked and the security question set.
            ann = CreateAccount(Email, Password);
        }

        [Fact]
        public void AFingerprintSignsInOnceTurnedOnAndAnotherFingerDoesNot()
        {
            Host.Dispose();
            // Boots the same data folder again with a fingerprint reader, so the app finds the
            // saved account and first asks for the master password.
            Host = global::Device.Device.Boot(DeviceDir, fingerprint: true);
            WaitFor("\"Master Password Required\"");
            Host.PressDialogButton("OK");
            SignIn(Email, Password);
            Host.SelectMenuItem("nav_dna");
            WaitFor("switchView");
            Host.Tap("switchView");
            Assert.Equal("ok", global::Device.Device.Run(Host, "finger bad"));
            WaitFor("Fingerprint sign-in stays off.");
            Host.PressDialogButton("OK");
            Host.SelectMenuItem("nav_home");
            Host.SelectMenuItem("nav_dna");
            Assert.Contains("Switch #switchView unchecked", WaitFor("switchView"));
            Host.Tap("switchView");
            Assert.Equal("ok", global::Device.Device.Run(Host, "finger ok"));
            Host.SelectMenuItem("nav_logout");
            WaitFor("ivFingerprint");
            // After sign-out, a bad finger must leave no one signed in, which the null
            // CurrentAccount check confirms before the matching finger signs in.
            Assert.Equal("ok", global::Device.Device.Run(Host, "finger bad"));
            WaitFor("ivFingerprint");
            Assert.Null(CalraRen.Chat.ChatApp.Instance.AccountManager.CurrentAccount);
            Assert.Equal("ok", global::Device.Device.Run(Host, "finger ok"));
            WaitFor("activity chat.Droid.App.Main.MainActivity");
        }

        [Fact]
        public void AnAuthenticatorAppBecomesTheSecondFactor()
        {
            OpenTwoFactorScreen();
            WaitFor("two_factor_first_option_switch");
            Host.Tap("two_factor_first_option_switch");
            Host.SelectItem("spinner_otp_choice", 1);
            Host.Tap("two_factor_body_btn");
            Host.PressDialogButton("OK");
            // The secret is read from the otpauth URI on screen, in the base32 alphabet A-Z and
            // 2-7.
            var secret = Regex.Match(WaitFor("otpauth://totp/"), "secret=([A-Z2-7]+)").Groups[1].Value;
            // Picks a code that is not the current one: "000000", or "111111" when "000000"
            // happens to be the current code.
            Host.TypeText("verify_code", "000000" == Totp(secret) ? "111111" : "000000");
            Host.Tap("two_factor_body_btn");
            WaitFor("The code is not correct.");
            Host.PressDialogButton("OK");
            Host.TypeText("verify_code", Totp(secret));
            Host.Tap("two_factor_body_btn");
            WaitFor("Backup Codes");
            Host.PressDialogButton("OK");
            Host.SelectMenuItem("nav_logout");
            WaitFor("etPassword");
            // With the authenticator as second factor, the password step leads to a screen naming
            // the authenticator app, and the current code then completes sign-in.
            Step("authenticator app", ("etPassword", Password));
            Step("activity chat.Droid.App.Main.MainActivity", ("etVerificationCode", Totp(secret)));
        }

        [Fact]
        public void AnRsaTokenBecomesTheSecondFactorAfterATextMessageWasStarted()
        {
            OpenTwoFactorScreen();
            WaitFor("two_factor_first_option_switch");
            Host.Tap("two_factor_first_option_switch");
            Host.TypeText("phone_number", "+15550002222");
            Host.Tap("two_factor_body_btn");
            Host.PressDialogButton("OK");
            // A text-message set-up is started first; choosing the RSA item sends a new init,
            // which replaces the set-up stored for this session.
            WaitFor("#verify_code ");
            Host.SelectItem("spinner_otp_choice", 2);
            Host.Tap("two_factor_body_btn");
            var outbox = Server.Services.GetRequiredService<Outbox>();
            // Counting the messages before OK lets the loop wait up to 50 × 100 ms for the RSA
            // code to arrive.
            var sent = outbox.Messages.Count;
            Host.PressDialogButton("OK");
            for (var i = 0; i < 50 && outbox.Messages.Count == sent; i++)
            {
                Host.Wait(100);
            }
            // The RSA code goes to the address given as rsaUser, which here is the account's
            // email.
            Host.TypeText("verify_code_2", LastCode(Email));
            Host.Tap("two_factor_body_btn");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
        }

        [Fact]
        public void ATextMessageBecomesTheSecondFactor()
        {
            OpenTwoFactorScreen();
            SetUpTextMessage("+15550002222");
            Host.SelectMenuItem("nav_logout");
            WaitFor("etPassword");
            Step("Enter the code sent to your phone by text message.", ("etPassword", Password));
            Step("activity chat.Droid.App.Main.MainActivity", ("etVerificationCode", LastCode("+15550002222")));
        }

        [Fact]
        public void TheTwoFactorScreenClosesWithoutACrashWhenItsProcessEndedAndNoOneIsSignedIn()
        {
            OpenTwoFactorScreen();
            WaitFor("two_factor_first_option_switch");
            // Ends the process but keeps its task, so the reboot restores the two-factor screen
            // with no one signed in; it must close cleanly and leave no activity.
            var kept = Host.EndProcessKeepingTask();
            Host.Dispose();
            Host = global::Device.Device.Boot(DeviceDir, keptTask: kept);
            Host.BringToFront();
            WaitFor("(no activity)");
        }

        [Fact]
        public void AnOrganisationThatRequiresTwoFactorHasItSetUpAfterSignIn()
        {
            // Joining the organisation takes the code the invite emailed; only after the "yes"
            // reply does the policy's member list include Ann.
            Admin("enterprise-invite", new {email = Email, domain = "acme.example", companyName = "Acme"});
            CalraRen.Chat.ChatApp.Instance.EvdavanApp.Command("respondEnterpriseInvite",
                new {authorization = ann.Authorization, domain = "acme.example", code = LastCode(Email), response = "yes"}).Wait();
            Admin("policy", new {domain = "acme.example", requireTwoFactor = true});
            Step("Welcome Back", ("etEmail", Email));
            // The policy asks for two factors while the account has none, so sign-in stops for
            // set-up; once the text message is saved, the main screen follows.
            Step("Your organization requires two-factor authentication.", ("etPassword", Password));
            Host.PressDialogButton("OK");
            SetUpTextMessage("+15550002222");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
        }

        [Fact]
        public void AnOrganisationThatRequiresANewPasswordHasItChangedAfterSignIn()
        {
            Admin("enterprise-invite", new {email = Email, domain = "acme.example", companyName = "Acme"});
            CalraRen.Chat.ChatApp.Instance.EvdavanApp.Command("respondEnterpriseInvite",
                new {authorization = ann.Authorization, domain = "acme.example", code = LastCode(Email), response = "yes"}).Wait();
            // The demand stores Ann's current verifier hash and is due only while that hash is
            // unchanged, so a new password ends it.
            Admin("policy", new {domain = "acme.example", requirePasswordChange = true});
            Step("Welcome Back", ("etEmail", Email));
            Step("ResetMasterPasswordActivity", ("etPassword", Password));
            Host.TypeText("etNewMasterPassword", "new secret 7");
            Host.TypeText("etConfirmMasterPassword", "new secret 7");
            Host.Tap("tvNextStep");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
            Host.SelectMenuItem("nav_logout");
            // Signing in with the new password reaches the main screen instead of the reset
            // screen, because the verifier changed.
            SignIn(Email, "new secret 7");
        }

        /// <summary>
        /// Signs in and opens the two-factor screen from the drawer's DNA.
        /// </summary>
        private void OpenTwoFactorScreen()
        {
            SignIn(Email, Password);
            Host.SelectMenuItem("nav_dna");
            WaitFor("twoFacButton");
            Host.Tap("twoFacButton");
        }

        /// <summary>
        /// On the two-factor screen: text messages to that phone, with the code that came.
        /// </summary>
        private void SetUpTextMessage(string phone)
        {
            WaitFor("two_factor_first_option_switch");
            Host.Tap("two_factor_first_option_switch");
            Host.TypeText("phone_number", phone);
            Host.Tap("two_factor_body_btn");
            Host.PressDialogButton("OK");
            WaitFor("verify_code");
            Host.TypeText("verify_code", LastCode(phone));
            Host.Tap("two_factor_body_btn");
            WaitFor("Backup Codes");
            Host.PressDialogButton("OK");
        }

        [Fact]
        public void AnIterationPresetRewrapsTheKeyForTheNextSignIn()
        {
            SignIn(Email, Password);
            Assert.Equal("ok", global::Device.Device.Run(Host, "intent AdvancedSettingsActivity"));
            WaitFor("radioIteration1000");
            // The preset rewraps the same data key with 1000 rounds; lookupAccount then reports
            // the new count, and the next sign-in must derive the key with it.
            Host.Tap("radioIteration1000");
            Host.Tap("tv_save");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
            var found = CalraRen.Chat.ChatApp.Instance.EvdavanApp.Command("lookupAccount", new {email = Email}).Result;
            Assert.Equal(1000, found.Value<int>("iterations"));
            Host.SelectMenuItem("nav_logout");
            WaitFor("etPassword");
            Step("activity chat.Droid.App.Main.MainActivity", ("etPassword", Password));
        }

        [Fact]
        public void TheDebugPreferencesOpen()
        {
            Assert.Equal("ok", global::Device.Device.Run(Host, "intent DebugSettings"));
            WaitFor("Verbose log");
        }

        /// <summary>
        /// The authenticator app's code now (RFC 6238: HMAC-SHA1 of the 30-second step, 6 digits).
        /// </summary>
        private static string Totp(string base32)
        {
            // Each base32 character gives 5 bits; 32 characters give 160 bits, so 20 key bytes.
            // Leftover bits short of a byte are dropped.
            var bits = string.Concat(base32.Select(c => Convert.ToString("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c), 2).PadLeft(5, '0')));
            var key = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
            // The step count is reversed into big-endian order, which RFC 6238 uses for its
            // counter; this assumes a little-endian machine.
            var step = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30).Reverse().ToArray();
            var hash = HMACSHA1.HashData(key, step);
            // The low 4 bits of the last byte choose an offset from 0 to 15, and the four bytes
            // from there form the number.
            var offset = hash[^1] & 0x0f;
            // The top bit is cleared, and the result modulo one million is padded to six digits:
            // 1234567 gives "234567" and 42 gives "000042".
            return ((((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3]) % 1000000).ToString("D6");
        }
    }
}
