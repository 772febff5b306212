using System.Linq;
using Xunit;

namespace chat.Tests.OldVersion
{
    /// <summary>
    /// The other version of the program (MvvmCross), booted on the device with --old-version.
    /// </summary>
    [Collection("Device")]
    public class OldStartTests : chat.Tests.App.DeviceTest
    {
        protected override bool OldVersion => true;

        [Fact]
        public void TheSplashLeadsToTheLoginScreen()
        {
            var screen = WaitFor("activity Chat.Droid.Views.LoginView");
            Assert.Contains("EditText #UserEmailText", screen);
            Assert.Contains("Button #LoginButton \"Sign In\"", screen);
            Assert.DoesNotContain(Host.Activities, a => a is Chat.Droid.Views.SplashView);
        }
    }
}
