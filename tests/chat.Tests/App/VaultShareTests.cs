/*
 * Tests how the app works with the vault companion app. The tests cover the store prompt when the
 * vault is missing, sign-in through the vault with and without a second factor, refusal of a
 * caller under another package name, and content shared from another app while signed out. The
 * constructor puts the vault's signature in an environment variable before any test signs in, and
 * makes the two accounts contacts. ShareWhileSignedOut signs out, delivers a share intent and
 * signs in to the share screen. It then sends to the contact, relaunches the app and signs in
 * again, so the caller lands back on the contact list.
 */
using System;
using Device;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann and Bob are contacts of each other; Ann uses this device and is signed out. The app trusts the stand-in
    /// vault's signature.
    /// </summary>
    [Collection("Device")]
    public class VaultShareTests : ServerTest
    {
        private const string Password = "correct horse 42";

        public VaultShareTests()
        {
            // This is set before the app checks any vault, so the signature of an installed Vault
            // is the one accepted.
            Environment.SetEnvironmentVariable("DRANENEX_VAULT_SIGNATURE", Vault.Signature);
            var ann = CreateAccount("ann@example.com", Password);
            MakeContacts(ann, CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed"));
        }

        [Fact]
        public void TheVaultItemOffersTheStoreUntilTheVaultIsInstalledThenSignsItIn()
        {
            SignIn("ann@example.com", Password);
            Host.SelectMenuItem("nav_edit_vault");
            WaitFor("\"Get the Vault\"");
            // button2 declines the offer; after the vault is installed, the same menu item signs
            // straight in.
            Host.Tap("button2");

            Host.Install(new Vault());
            Host.SelectMenuItem("nav_edit_vault");
            WaitFor("com.gallarel.android_apps.evdavan: opened, signed in as ann@example.com");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
        }

        [Fact]
        public void TheVaultSignsInWithTheSecondFactorTheAccountAsksFor()
        {
            Admin("second-factor", new {email = "ann@example.com", method = "sms"});
            var vault = new Vault();
            Host.Install(vault);
            vault.Login("ann@example.com", Password);
            WaitFor("LoginFromVaultActivity");
            // The code is the last one texted to that number after the vault's login asked for it.
            Host.TypeText("etVerificationCode", LastCode("+15550001111"));
            Host.Tap("bottomBarNextButton");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
            WaitFor("com.gallarel.android_apps.evdavan: login to the app: Ok");
        }

        [Fact]
        public void TheVaultsSecondFactorStepStaysWhileTheUserReadsTheCodeInAnotherApp()
        {
            Admin("second-factor", new {email = "ann@example.com", method = "sms"});
            var vault = new Vault();
            Host.Install(vault);
            vault.Login("ann@example.com", Password);
            WaitFor("etVerificationCode");
            var code = LastCode("+15550001111");
            // Going home and coming back before typing checks that the verification step keeps its
            // state while the app is in the background.
            Host.Home();
            Host.BringToFront();
            Host.Wait(1000);
            Host.TypeText("etVerificationCode", code);
            Host.Tap("bottomBarNextButton");
            WaitFor("com.gallarel.android_apps.evdavan: login to the app: Ok");
        }

        [Fact]
        public void AnotherAppCallingAsTheVaultIsRefused()
        {
            Host.Install(new Vault());
            // This is the same vault under another package name, and the genuine vault is
            // installed too, so the refusal comes from the caller's identity and not from a
            // missing vault.
            var impostor = new Vault("com.example.impostor");
            Host.Install(impostor);
            impostor.Login("ann@example.com", Password);
            WaitFor("com.example.impostor: the app refused the key request (Canceled)");
            // The refused request left no account signed in.
            Assert.Null(CalraRen.Chat.ChatApp.Instance.AccountManager.CurrentAccount);
        }

        /// <summary>
        /// Another app shares to the app while Ann is signed out; she signs in and picks Bob.
        /// </summary>
        private void ShareWhileSignedOut(string intent)
        {
            Host.SelectMenuItem("nav_logout");
            WaitFor("Welcome Back");
            Device.Device.Run(Host, "intent " + intent);
            // Bob signed up on this phone too, maybe in the second of Ann's sign-in: she picks her account.
            SignIn("ann@example.com", Password, "ShareActivity");
            WaitFor("\"Bob Reed\"");
            Host.Tap("Bob Reed");
            WaitFor("\"Share to Bob Reed?\"");
            Host.PressDialogButton("Share");
            // The share screen finishes with no activity left, so the app is relaunched to check
            // the result.
            WaitFor("(no activity)");
            Device.Device.Run(Host, "intent LaunchActivity");
            SignIn("ann@example.com", Password);
            WaitFor("\"Bob Reed\"");
        }

        [Fact]
        public void TextAndAPictureSharedWhileSignedOutReachTheConversation()
        {
            SignIn("ann@example.com", Password);
            ShareWhileSignedOut("android.intent.action.SEND type=text/plain android.intent.extra.TEXT=\"Look at this\"");
            Host.Tap("Bob Reed");
            WaitFor("\"Look at this\"");
            Host.Back();

            var photo = System.IO.Path.Combine(DeviceDir, "beach.png");
            using (var bitmap = new SkiaSharp.SKBitmap(64, 48))
            {
                // A blank 64 by 48 PNG is written where the device can read it, then shared as a
                // stream.
                System.IO.File.WriteAllBytes(photo, SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray());
            }
            ShareWhileSignedOut("android.intent.action.SEND type=image/png android.intent.extra.STREAM=" + photo);
            Host.Tap("Bob Reed");
            // The earlier text and the picture's view are both in the same conversation.
            Assert.Contains("\"Look at this\"", WaitFor("SKCanvasView #skcvAnimation"));
        }
    }
}
