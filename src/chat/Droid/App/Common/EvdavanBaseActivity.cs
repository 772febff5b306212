// The app's base activity for the screens that need a signed-in account (missing from the first commit; written from its callers).
using System;
using System.Reactive.Linq;
using System.Threading;
using Android.OS;
using Android.Support.V7.App;
using CalraRen.Chat;
using CalraRen.Chat.Model;

namespace chat.Droid.App.Common
{
    /// <summary>
    /// Base of the screens that open after sign-in. It finishes itself when no account is signed
    /// in, and at logout, when the first screen of the task opens the sign-in screen. It keeps the
    /// stealth-mode state that blurred rows read, and guards against launching the next screen
    /// twice. The toolbar is set up by ToolbarExtensions.
    /// </summary>
    public class EvdavanBaseActivity : AppCompatActivity
    {
        /// <summary>
        /// One message for every screen, so rows blurred by stealth mode look the same on each
        /// screen. MainActivity toggles IsOn and posts it through the messenger.
        /// </summary>
        private static readonly StealthModeMessage SharedStealthModeMessage = new StealthModeMessage();

        private IDisposable stealthModeSubscription;
        private IDisposable logoutSubscription;

        public StealthModeMessage StealthModeMessage => SharedStealthModeMessage;

        /// <summary>
        /// Called on the UI thread each time the messenger reports a stealth-mode change while
        /// this screen is started.
        /// </summary>
        public Action StealthModeChanged { get; set; }

        /// <summary>
        /// Set by a caller just before it starts the next screen, so a second tap is dropped;
        /// cleared when this screen resumes.
        /// </summary>
        public bool NextActivityLaunching { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Subclasses check IsFinishing right after this call and skip their setup.
            if (ChatApp.Instance.AccountManager.CurrentAccount == null)
            {
                Finish();
                return;
            }
            logoutSubscription = ChatApp.Instance.AccountManager.WhenLogout
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    if (IsTaskRoot)
                    {
                        StartActivity(typeof(Login.LoginActivity));
                    }
                    Finish();
                });
        }

        protected override void OnDestroy()
        {
            logoutSubscription?.Dispose();
            base.OnDestroy();
        }

        protected override void OnStart()
        {
            base.OnStart();

            stealthModeSubscription?.Dispose();
            stealthModeSubscription = ChatApp.Instance.Messenger.WhenStealthMode
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ => StealthModeChanged?.Invoke());
        }

        protected override void OnResume()
        {
            base.OnResume();
            NextActivityLaunching = false;
            ChatApp.Instance.Sync.InFront = true;
        }

        protected override void OnPause()
        {
            ChatApp.Instance.Sync.InFront = false;
            base.OnPause();
        }

        protected override void OnStop()
        {
            stealthModeSubscription?.Dispose();
            stealthModeSubscription = null;
            base.OnStop();
        }
    }
}
