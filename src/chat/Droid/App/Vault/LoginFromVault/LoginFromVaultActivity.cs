/*
 * Android entry point for the two intent actions in its filter. OnCreate builds the presenter and
 * its helpers, and the presenter decides between answering with a public key and logging in with
 * the supplied credentials. The activity serves as the view: a progress overlay, a two-factor
 * fragment when login needs a code, and a jump to MainActivity on success. The LoginVM passed to
 * ShowTwoFactor is kept so the Next button can drive the next step.
 */
using System;
using Android.App;
using Android.OS;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Views;
using chat.Droid.App.Login.Fragments;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;
using Stream = System.IO.Stream;
using CalraRen.Chat;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;
using chat.Droid.App.Main;
using EvdavanCrypto = CalraRen.Chat.Crypto.EvdavanCrypto;
using chat.Droid.App.Vault.Data;

namespace chat.Droid.App.Vault.LoginFromVault
{
    [Activity(Theme = "@style/DraneNexTheme.VaultLogin",
        WindowSoftInputMode = SoftInput.AdjustResize)]
    [IntentFilter(new[]
        {
            "evdavan.vault.login_to_chat.action", 
            "evdavan.vault.request_chat_public_key.action"
        }, 
        Categories = new[] { "android.intent.category.DEFAULT" // for when we use startActivity
        })]
    public class LoginFromVaultActivity : AppCompatActivity, LoginFromVaultContract.IView
    {
        private const string TwoFactorFragmentTag = "two_factor_fragment";
        
        private static readonly Logger Log = new Logger(typeof(LoginFromVaultActivity));

        private LoginFromVaultContract.IPresenter presenter;
        private LoginFromVaultContract.IVaultInteractor vaultInteractor;
        private LoginVM loginVM;
        
        private ProgressOverlay progressOverlay;
        private LinearLayout viewContainer;
        private LinearLayout bottomBarContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.LoginFromVaultLayout);

            InitView();

            Log.Debug("OnCreate: action = " + Intent.Action);
            Log.Debug($"OnCreate: callingActivity = {CallingActivity}");
            Log.Debug("OnCreate: callingPackage = " + CallingPackage);

            var appValidator = new AppValidator(ApplicationContext);
            vaultInteractor = new LoginFromVaultInteractor(this);
            var keyPairStorageProvider = new KeyPairStorageProvider(ApplicationContext);
            var evdavanLoginInteractor = new EvdavanLoginInteractor();

            // CallingPackage and CallingActivity are only filled in when the activity was started
            // for a result; VerifyVaultAppUseCase compares CallingPackage against the expected
            // vault package.
            var callingAppInfo = new CallingAppInfo(CallingPackage, CallingActivity);
            // The presenter's constructor registers itself with the interactor through
            // SetPresenter, so the interactor has to exist before this line runs.
            presenter = new LoginFromVaultPresenter(vaultInteractor, this, appValidator, keyPairStorageProvider,
                evdavanLoginInteractor, callingAppInfo);
        }

        private void InitView()
        {
            viewContainer = FindViewById<LinearLayout>(Resource.Id.login_from_vault_content_container);
            viewContainer.ApplyBackgroundImage( this, ApplicationUtilities.GetInstance(this).BlueLoginTheme );

            bottomBarContainer = FindViewById<LinearLayout>(Resource.Id.bottom_bar_view);

            Stream stream = typeof(ImageCache).Assembly.GetManifestResourceStream("DraneNexStaticLogo.png");
            FindViewById<ImageView>(Resource.Id.imageViewLogo).SetImageBitmap(BitmapFactory.DecodeStream(stream));

            FindViewById<TextView>(Resource.Id.textVerificationCode).Text = "verification_code".Tr();

            progressOverlay = FindViewById<ProgressOverlay>(Resource.Id.loginFromVaultProgressOverlay);

            var bottomBarNextButton = FindViewById<TextView>(Resource.Id.bottomBarNextButton);
            bottomBarNextButton.Click += (sender, args) =>
            {
                // The fragment is looked up by tag because ShowTwoFactor is what adds it; until
                // then a click does nothing.
                var twoFactorFragment = (TwoFactor)SupportFragmentManager.FindFragmentByTag(TwoFactorFragmentTag);
                if (loginVM != null && twoFactorFragment != null)
                {
                    ShowProgress();
                    // CommitEdit is called before loginVM.Next, so the step advances only after
                    // the fragment has committed its edit.
                    twoFactorFragment.CommitEdit();
                    loginVM.Next();
                }
            };
        }

        // Start runs on every resume until a two-factor step is pending, so the pending
        // two-factor flow is kept when this activity is returned to.
        protected override void OnResume()
        {
            base.OnResume();
            Log.Debug("OnResume: ");
            if (loginVM == null)
            {
                presenter.Start();
            }
        }

        public void ShowProgress()
        {
            progressOverlay.Show(true);
        }

        public void HideProgress()
        {
            progressOverlay.Show(false);
        }

        public void ShowTwoFactor(LoginVM loginVM)
        {
            Log.Debug("ShowTwoFactor: ");
            // Keeping loginVM stops OnResume from calling presenter.Start again, and it enables
            // the Next button handler.
            this.loginVM = loginVM;

            viewContainer.Visibility = ViewStates.Visible;
            bottomBarContainer.Visibility = ViewStates.Visible;

            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.login_from_vault_fragment_container, new TwoFactor()
                {
                    Vm = loginVM.State as ILoginTwoFactor
                }, TwoFactorFragmentTag)
                .Commit();
        }

        public void LaunchMainActivity()
        {
            Log.Debug("LaunchMainActivity: ");
            
            var intent = new Intent(this, typeof(MainActivity));
            // NewTask with ClearTop starts MainActivity and clears any activities above an
            // existing instance of it; Finish then closes this activity so Back does not return
            // here.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            Finish();
        }
    }
}
