/*
 * Drives the main screen after a password sign-in, checking the tabs, the drawer, stealth mode,
 * pull-to-refresh and the screen each drawer item opens. Assertions read the text screen
 * description, so the expected strings include widget ids, labels and the line breaks that end
 * entries. One theory holds the server's store lock during the first sync after sign-in. This
 * controls whether that sync ends before or after the app returns from the background.
 */
using System;
using System.Threading;
using CalraRen.Chat;
using Server;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann signed in on the main screen.
    /// </summary>
    [Collection("Device")]
    public class MainScreenTests : ServerTest
    {
        public MainScreenTests()
        {
            CreateAccount("ann@example.com", "correct horse 42");
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            // The step waits for the main activity itself, so no verification screen comes between
            // the password and the main screen here.
            Step("activity chat.Droid.App.Main.MainActivity", ("etPassword", "correct horse 42"));
        }

        [Fact]
        public void TheMainScreenShowsTheTabsAndTheUsersNameInTheDrawer()
        {
            var screen = WaitFor("TextView \"ENCRYPTION ON\"");
            Assert.Contains("TextView #android:text1 \"Chat\"", screen);
            Assert.Contains("TextView #android:text1#2 \"Contacts\"", screen);
            Assert.Contains("TextView #android:text1#3 \"Gallery\"", screen);
            Host.SelectMenuItem("home");
            Assert.Contains("EditText #all_uis_full_name \"Ann Lee\"", WaitFor("drawer-open"));
        }

        [Fact]
        public void PullToRefreshBringsAChangeOnTheServerToTheDrawer()
        {
            var account = ChatApp.Instance.AccountManager.CurrentAccount;
            // The profile changes on the server only. The drawer can show the new name and status
            // only after the pull refreshes.
            ChatApp.Instance.EvdavanApp.Command("setProfile", new {authorization = account.Authorization, fullName = "Ann Brook", status = "On leave"}).Wait();
            Host.PullToRefresh("swlConversations");
            Host.SelectMenuItem("home");
            Assert.Contains("On leave", WaitFor("EditText #all_uis_full_name \"Ann Brook\""));
        }

        [Fact]
        public void PullToRefreshWithTheServerDownLeavesTheAppRunning()
        {
            // With the server stopped, the refresh cannot reach it. After two seconds the main
            // screen must still be showing.
            Server.StopAsync().Wait();
            Host.PullToRefresh("swlConversations");
            Host.Wait(2000);
            WaitFor("TextView \"ENCRYPTION ON\"");
        }

        [Fact]
        public void StealthModeTurnsOnAndOff()
        {
            Assert.Contains("menu_stealth_mode \"Stealth Mode\" icon=new_ghost_off", Host.DescribeScreen());
            Host.SelectMenuItem("menu_stealth_mode");
            // The trailing newline keeps "new_ghost" from matching the off icon new_ghost_off,
            // which shares its prefix.
            Assert.Contains("menu_stealth_mode \"Stealth Mode\" icon=new_ghost\n", WaitFor("icon=new_ghost\n"));
            Host.SelectMenuItem("menu_stealth_mode");
            WaitFor("icon=new_ghost_off");
        }

        [Theory]
        [InlineData("nav_edit_vault", "\"Get the Vault\"")]
        [InlineData("nav_dna", "\"Two-Factor Authentication\"")]
        [InlineData("nav_settings", "\"Auto Logout\"")]
        [InlineData("nav_account", "activity chat.Droid.App.EditProfile.ProfileActivity")]
        [InlineData("nav_help", "\"Support\"")]
        [InlineData("nav_privacy", "\"Privacy Policy\"")]
        public void EachDrawerItemOpensItsScreen(string item, string expected)
        {
            Host.SelectMenuItem(item);
            WaitFor(expected);
        }

        [Fact]
        public void RateOpensTheStorePage()
        {
            Host.SelectMenuItem("nav_rate");
            // ExternalIntents[^1] is the newest intent the host recorded, so it is the one the
            // rate item launched.
            Assert.Equal("market://details?id=com.calraren.chat", Host.ExternalIntents[^1].Data.ToString());
        }

        [Fact]
        public void HelpsPrivacyItemOpensThePrivacyPage()
        {
            Host.SelectMenuItem("nav_help");
            WaitFor("\"Privacy Policy\"");
            Host.Tap("Privacy Policy");
            Assert.Contains("TextView #android:text1 \"Privacy Policy\"", WaitFor("XmlParserActivity"));
        }

        /// <summary>
        /// The server holds the first sync after sign-in while the main screen goes to the
        /// background; back in front, before or after the sync ended, the screen shows no progress
        /// once it ended.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheMainScreenBackInFrontShowsNoProgressOnceTheFirstSyncEnded(bool endedInBackground)
        {
            // Signs out first, so the next sign-in starts a first sync that the test can hold.
            Host.SelectMenuItem("nav_logout");
            WaitFor("Welcome Back");
            // Reads the server's store and its Gate object by reflection. Server work that locks
            // Gate stalls while another thread holds it.
            var store = Server.Services.GetService(typeof(ServerProgram).Assembly.GetType("Server.Store"));
            var gate = store.GetType().GetField("Gate").GetValue(store);
            var (held, release) = (new ManualResetEventSlim(), new ManualResetEventSlim());
            using var login = ChatApp.Instance.AccountManager.WhenLogin.Subscribe(_ =>
            {
                // A separate thread takes the lock and keeps it until release is set. held.Wait
                // lets the login continue only once the lock is really held.
                new Thread(() => { lock (gate) { held.Set(); release.Wait(); } }).Start();
                held.Wait();
            });
            try
            {
                // The progress overlay shows while the held sync runs, and Home then sends the app
                // to the background.
                Step("ProgressOverlay #main_progress_overlay", ("etPassword", "correct horse 42"));
                Host.Home();
                if (!endedInBackground)
                {
                    Host.BringToFront();
                }
            }
            finally
            {
                // This sits in finally so the thread gives up Gate even when a step throws.
                // Otherwise the server would stay stalled for later tests.
                release.Set();
            }
            // Polls up to 100 times at 100 ms, about ten seconds, for the sync status to reach
            // Enforcements, which the test takes as the sync's end.
            for (var i = 0; i < 100 && ChatApp.Instance.Sync.SyncStatus != SyncStatus.Enforcements; i++)
            {
                Host.Wait(100);
            }
            if (endedInBackground)
            {
                Host.BringToFront();
            }
            // Once the sync has ended, the returned screen must lack the overlay, whichever order
            // the theory chose.
            Assert.DoesNotContain("main_progress_overlay", WaitFor("TextView \"ENCRYPTION ON\""));
        }

        [Fact]
        public void LogOutGoesBackToThePasswordStepWithTheAccountListed()
        {
            Host.SelectMenuItem("nav_logout");
            // The account spinner selects the signed-out account at index 0, out of two entries.
            Assert.Contains("Spinner #sAccounts selected=0 \"ann@example.com\" of 2", WaitFor("Welcome Back"));
            Assert.Null(ChatApp.Instance.AccountManager.CurrentAccount);
        }
    }
}
