/*
 * Screen that signs the vault app in with the chat account, acting as the view for
 * LoginToVaultPresenter. OnCreate builds the validator, the VaultInteractor and the presenter;
 * OnResume asks the presenter to start; activity results go to the interactor, which hands vault
 * replies back to the presenter. The presenter calls back here to show errors, open the vault or
 * the store, and finish.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using chat.Droid.App.Common;
using CalraRen.Chat;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using Dialog = Android.App.Dialog;

namespace chat.Droid.App.Vault.LoginToVault
{
    /// <summary>
    /// SingleTask keeps at most one instance of this screen; a new launch reuses it rather than
    /// stacking another.
    /// </summary>
    [Activity(
        Theme = "@style/DraneNexTheme.VaultLogin",
        LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class LoginToVaultActivity : EvdavanBaseActivity, LoginToVaultContract.IView
    {
        public const string VaultLoginAction = "evdavan.chat.login_to_vault.action";
        public const string VaultRequestPublicKeyAction = "evdavan.chat.request_vault_public_key.action";

        private static readonly Logger Log = new Logger(typeof(LoginToVaultActivity));
        private LoginToVaultContract.IPresenter presenter;
        private LoginToVaultContract.IVaultInteractor vaultInteractor;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // If finishing has already begun, the interactor and presenter are not created.
            if (IsFinishing)
            {
                return;
            }

            CreatePresenter();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, including the return from a vault activity; the presenter
            // itself makes sure the key request is sent only once.
            presenter.Start();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // The interactor gets the first look and claims only its two vault request codes; any
            // other result goes to the base class.
            if (!vaultInteractor.ResponseReceivedFromVault(requestCode, resultCode, data))
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        private void CreatePresenter()
        {
            Log.Debug("CreatePresenter: ");

            var appValidator = new AppValidator(ApplicationContext);
            // The interactor must exist before the presenter, whose constructor registers itself
            // with it through SetPresenter.
            vaultInteractor = new VaultInteractor(this);
            presenter = new LoginToVaultPresenter(this, vaultInteractor, appValidator);
        }

        public void DisplayError(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
        }

        public void Quit()
        {
            Log.Debug("Quit: ");

            Finish();
        }

        public void LaunchPlayStoreForVault()
        {
            Log.Debug("LaunchPlayStoreForVault: ");
            var dialog = Framework.DialogHelper.YesNoCustomDialog(
                this,
                CalraRen.Chat.TranslationExtensions.Tr("website_personal_00"),
                CalraRen.Chat.TranslationExtensions.Tr("website_personal_01"),
                CalraRen.Chat.TranslationExtensions.Tr("header.getkeeper"),
                CalraRen.Chat.TranslationExtensions.Tr("ChatNotNowUpper"),
                "polyBackground.png",
                "evdavanLogoWhite.png",
                () =>
                {
                    // The market scheme opens the Play Store app; the https address is the
                    // fallback when no app handles that scheme.
                    var marketUri = "market://details?id=" + GetVaultPackageName();
                    var playStoreUri = "https://play.google.com/store/apps/details?id=" + GetVaultPackageName();

                    try
                    {
                        StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(marketUri)));
                    }
                    catch (ActivityNotFoundException e)
                    {
                        Log.Error(e);

                        // if Google Play is not installed
                        StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(playStoreUri)));
                    }
                },
                null);

            // Dismissing the dialog for any reason, including after the positive action, finishes
            // the screen.
            dialog.DismissEvent += (sender, args) => { Quit(); };
            dialog.Show();
        }

        public void LaunchVaultApp()
        {
            // Null when the package cannot be found or has no launch activity, in which case
            // nothing is started.
            var launchIntent = PackageManager.GetLaunchIntentForPackage(GetVaultPackageName());
            if (launchIntent != null)
            {
                launchIntent.AddCategory(Intent.CategoryLauncher);
                launchIntent.SetFlags(ActivityFlags.NewTask);
                StartActivity(launchIntent);
            }
        }

        private string GetVaultPackageName()
        {
            return "com.gallarel.android_apps.evdavan";
        }
    }
}
