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

        public DnaTests()
        {
            CreateAccount(Email, Password);
        }

        [Fact]
        public void AFingerprintSignsInOnceTurnedOnAndAnotherFingerDoesNot()
        {
            Host.Dispose();
            Host = global::Device.Device.Boot(DeviceDir, fingerprint: true);
            WaitFor("\"Master Password Required\"");
            Host.PressDialogButton("OK");
            SignIn(Email, Password);
            Host.SelectMenuItem("nav_dna");
            WaitFor("switchView");
            Host.Tap("switchView");
            Assert.Equal("ok", global::Device.Device.Run(Host, "finger ok"));
            Host.SelectMenuItem("nav_logout");
            WaitFor("ivFingerprint");
            Assert.Equal("ok", global::Device.Device.Run(Host, "finger bad"));
            WaitFor("ivFingerprint");
            Assert.Null(CalraRen.Chat.ChatApp.Instance.AccountManager.CurrentAccount);
            Assert.Equal("ok", global::Device.Device.Run(Host, "finger ok"));
            WaitFor("activity chat.Droid.App.Main.MainActivity");
        }
    }
}
