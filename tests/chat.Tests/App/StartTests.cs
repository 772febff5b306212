/*
 * Checks the app's first screen and its email step with no server: DeviceTest's defaults clear the
 * server-address variables. UpdateGateTests starts the server with a minimum version above the
 * app's and checks the update prompt it causes.
 */
using Xunit;

namespace chat.Tests.App
{
    [Collection("Device")]
    public class StartTests : DeviceTest
    {
        [Fact]
        public void TheAppStartsOnTheEmailStep()
        {
            // The screen is read right after boot, with no wait.
            var screen = Host.DescribeScreen();
            Assert.Empty(Host.Crashes);
            Assert.StartsWith("activity chat.Droid.App.Login.LoginActivity", screen);
            Assert.Contains("TextView #tvScreenTitle \"Welcome\"", screen);
            Assert.Contains("TextInputLayout #til_email hint=\"Enter Your Email Address\"", screen);
            Assert.Contains("TextInputEditText #etEmail", screen);
            Assert.Contains("TextView #tvNext \"Next\"", screen);
        }

        [Theory]
        [InlineData("")]
        [InlineData("bob@@example")]
        public void NextWithAMalformedEmailShowsTheMessage(string email)
        {
            // Both malformed inputs must be refused at once, with a dialog and without a wait.
            Host.TypeText("etEmail", email);
            Host.Tap("tvNext");

            var screen = Host.DescribeScreen();
            Assert.Contains("dialog AlertDialog", screen);
            Assert.Contains("\"Please enter a valid email address.\"", screen);
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void NextWithAnEmailAndNoServerShowsThatTheServerCantBeReached()
        {
            Host.TypeText("etEmail", "bob@example.com");
            Host.Tap("tvNext");
            // The 200 ms pause gives the failed request time to show its dialog.
            Host.Wait(200);

            Assert.Contains("\"The server can't be reached. Please check your connection and try again.\"", Host.DescribeScreen());
            Host.PressDialogButton("positive");
            Assert.DoesNotContain("dialog AlertDialog", Host.DescribeScreen());
        }

        [Fact]
        public void TheLogoTappedFiveTimesShowsTheVersion()
        {
            for (var i = 0; i < 5; i++)
            {
                Host.Tap("skcvLogo");
            }
            // Five taps on the logo must show the package version.
            Assert.Contains("Package version: 1.0.0, version code: 10000", Host.DescribeScreen());
        }
    }

    [Collection("Device")]
    public class UpdateGateTests : ServerTest
    {
        /// <summary>
        /// A minimum of 9.0 is above the app's 1.0.0, so the server tells the app to update.
        /// </summary>
        public UpdateGateTests() : base("--min-version", "9.0")
        {
        }

        [Fact]
        public void AnAppBelowTheServersMinimumVersionAsksForTheUpdate()
        {
            // The prompt must appear on its own at start, with no input.
            WaitFor("\"Please update DraneNex to the latest version.\"");
            Host.PressDialogButton("Update the app");
            // [^1] takes the last intent handed to an outside app, which must open the app's store
            // page.
            Assert.Contains("market://details?id=com.gallarel.android_apps.evdavan", Host.ExternalIntents[^1].Data.ToString());
        }
    }
}
