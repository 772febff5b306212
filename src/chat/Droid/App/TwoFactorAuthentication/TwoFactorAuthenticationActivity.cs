/*
 * Hosts the two-factor authentication fragment in a toolbar screen. A view model key from the
 * intent is passed to the fragment on first creation, and that object is removed from
 * ApplicationUtilities when the activity finishes. When opened through enforcement, the
 * enforcement dialog is shown on first creation, and leaving through the toolbar's home button
 * logs the user out.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.TwoFactorAuthentication.Fragments;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;

namespace chat.Droid.App.TwoFactorAuthentication
{
    [Activity(Label = "TwoFactorAuthenticationActivity", Theme = "@style/DraneNexTheme", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class TwoFactorAuthenticationActivity : EvdavanBaseActivity
    {
        TwoFactorAuthenticationBodyFragment twoFactorAuthenticationBody;
        string vmKey;
        const string FragmentKey = "FragmentKey";
        bool calledByEnforcement = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // If finishing was already requested during base creation, layout and fragment setup
            // are skipped.
            if (IsFinishing)
                return;

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_2facontainer);
            this.SetupToolbar("security_two_factor_title".Tr(), showToolbar: true);

            twoFactorAuthenticationBody = SupportFragmentManager.FindFragmentByTag(FragmentKey) as TwoFactorAuthenticationBodyFragment;
            vmKey = Intent.GetStringExtra("2FaVmKey");
            calledByEnforcement = Intent.GetBooleanExtra("CalledByEnforcements", false);
            // A fragment already restored by tag is reused, so its arguments and the enforcement
            // dialog are only set up on first creation.
            if (twoFactorAuthenticationBody == null)
            {
                twoFactorAuthenticationBody = new TwoFactorAuthenticationBodyFragment();
                var args = new Bundle();
                args.PutString("2FaVmKey", vmKey);
                twoFactorAuthenticationBody.Arguments = args;

                if (calledByEnforcement)
                {
                    ChatApp.Instance.EnterpriseManager.DisplayEnforcementDialog();
                }
            }
            // The tag lets a recreated activity find this same fragment by FragmentKey instead of
            // building a new one.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragmentContainer, twoFactorAuthenticationBody, FragmentKey).Commit();
        }
        public override void Finish()
        {
            base.Finish();
            ApplicationUtilities.GetInstance(this).RemoveObject(vmKey);
            // RetainInstance is cleared so the fragment is not kept alive past the activity's end.
            twoFactorAuthenticationBody?.RetainInstance = false;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                if (calledByEnforcement)
                {
                    // Under enforcement, backing out of setup also ends the session before the
                    // screen closes. True is returned, so the base handler is not run.
                    ChatApp.Instance.AccountManager.Logout();
                }
                this.OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
