/*
 * Hosts the profile editing screen. It creates or restores a ProfileVm, places a ProfileContent
 * fragment in fragment_container, and ignores back navigation while a save is running. The view
 * model survives recreation by being stored through ApplicationUtilities.SaveObject, with the
 * returned key kept in the bundle. SetupProfileVm runs before the fragment is added, because on
 * first creation ProfileContent takes ProfileVM from this activity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.EditProfile.Fragments;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;

namespace chat.Droid.App.EditProfile
{
    [Activity(Label = "ProfileActivity", Theme = "@style/DraneNexTheme")]
    public class ProfileActivity : EvdavanBaseActivity
    {
        internal ProfileVm ProfileVM { get; private set; }
        public byte[] AvatarBytes { get; set; }
        /// <summary>
        /// Set by ProfileContent when Save is chosen; while it is true, OnBackPressed does nothing.
        /// </summary>
        public bool IsSaving;

        ProfileContent profileContent;

        const string ProfileContentTag = "ProfileContent";
        const string ProfileVmGuidKey = "ProfileVmGuid";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // If the activity is already finishing after base setup, no layout or view model is
            // created.
            if (IsFinishing)
            {
                return;
            }
            SetContentView(Resource.Layout.edit_profile_activity);
            this.SetupToolbar(TranslationExtensions.Tr("Account"), -1, true);
            SetupProfileVm(savedInstanceState);
            SetupProfileContent();
        }

        void SetupProfileVm(Bundle savedInstanceState)
        {
            if (savedInstanceState == null)
            {
                ProfileVM = new ProfileVm(
                   ChatApp.Instance.AccountManager,
                   ChatApp.Instance.EvdavanApp,
                   ChatApp.Instance.Sync.Storage,
                   ChatApp.Instance.Platform,
                   DialogHelper.StandardErrorObserver);
            }
            else
            {
                ProfileVM = ApplicationUtilities.GetInstance(this).RetrieveObject<ProfileVm>(savedInstanceState.GetString(ProfileVmGuidKey), keep: true);
            }
        }

        void SetupProfileContent()
        {
            // The fragment manager's existing ProfileContent is reused if one was restored;
            // otherwise a new one is made. Replace then puts it in the container either way.
            profileContent =
                    SupportFragmentManager.Fragments.FirstOrDefault(f => f is ProfileContent) as ProfileContent ??
                        new ProfileContent();

            var transaction = SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.fragment_container, profileContent);
            transaction.Commit();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            var guid = ApplicationUtilities.GetInstance(this).SaveObject(ProfileVM);
            outState.PutString(ProfileVmGuidKey, guid.ToString());
            // Stores a reference to the fragment in the bundle under ProfileContentTag.
            SupportFragmentManager.PutFragment(outState, ProfileContentTag, profileContent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's Up button is routed through OnBackPressed, so it is blocked during a
            // save as well.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            if (IsSaving)
                return;

            base.OnBackPressed();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results are passed to the in-app billing plugin only when a purchase was started, as
            // recorded by the PurchaseClicked flag.
            if (ApplicationUtilities.GetInstance(this).PurchaseClicked)
            {
                Plugin.InAppBilling.InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
            }
        }
    }
}
