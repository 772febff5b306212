/*
 * Edits the user's profile: the phone and name fields get input validation, and a button opens a
 * chooser for taking a new picture with the camera or picking an existing one. If the camera
 * permission is granted later, the camera command is run again from the permission callback. Back
 * and Up both go through SaveChanges, which saves only changed, valid data while a network
 * connection exists, and otherwise either just leaves or explains why saving is not possible.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using Android.Widget;
using Chat.Core.ViewModels;
using Chat.Droid.Helpers;
using Chat.Droid.Services;
using System;

namespace Chat.Droid.Views
{
	public class ProfileView : BaseActivity
    {
        public new ProfileViewModel TypedViewModel
        {
            get
            {
                return TypedViewModel<ProfileViewModel>();
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.ActionBar);

            SetContentView(Resource.Layout.ProfileView);

            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            var etPhone = FindViewById<EditText>(Resource.Id.etProfileViewPhone);
            TextInputValidationHelper.InitPhoneValidation(etPhone);

			var etFirstName = FindViewById<EditText>(Resource.Id.etProfileViewFirstName);
			TextInputValidationHelper.InitTextValidation(etFirstName);

			var etLastName = FindViewById<EditText>(Resource.Id.etProfileViewLastName);
			TextInputValidationHelper.InitTextValidation(etLastName);

			var btnPictureChoose = FindViewById<ImageButton>(Resource.Id.btnPictureChoose);
            btnPictureChoose.Click += ProfileView_Click;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
            // Only a result for this request code with the first permission granted retries the
            // camera; denials and other codes are ignored.
            const int CameraRequestId = 111;
            if (requestCode == CameraRequestId && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
            {
                if (TypedViewModel.ChooseProfilePictureFromCameraCommand.CanExecute(null))
                {
                    // The command may rely on a current activity context, so this activity is
                    // registered as the context when none is set.
                    if (ActivityContext.Current == null)
                        ActivityContext.ResetContext(this);

                    TypedViewModel.ChooseProfilePictureFromCameraCommand.Execute(null);
                }
            }
        }

        void ProfileView_Click(object sender, EventArgs e)
        {
            var dialog = PictureChooseHelper.CreateDialog(this, OnDialogItemClicked, false, false);
            dialog.Show();
        }

        void OnDialogItemClicked(object sender, DialogClickEventArgs e)
        {
            var viewmodel = TypedViewModel<ProfileViewModel>();
            // Index 0 is the camera and index 1 the existing picture, matching the order of the
            // chooser dialog's items; other indexes do nothing.
            switch (e.Which)
            {
                case 0:
                    if (viewmodel.ChooseProfilePictureFromCameraCommand.CanExecute(null))
                    {
                        viewmodel.ChooseProfilePictureFromCameraCommand.Execute(null);
                    }
                    break;

                case 1:
                    if (viewmodel.ChooseProfilePicture.CanExecute(null))
                    {
                        viewmodel.ChooseProfilePicture.Execute(null);
                    }
                    break;
            }
        }

        void SaveChanges()
        {
            var viewModel = TypedViewModel<ProfileViewModel>();
            if (viewModel != null)
            {
                if (!viewModel.IsProfileChanged)
                {
                    viewModel.NavigateBack.Execute(null);
                    return;
                }
                // Saving needs both valid data and a network connection; if either is missing, the
                // user sees the reason and stays on the screen.
                if (viewModel.ProfileIsValid && viewModel.HasNetworkConnection)
                {
                    viewModel.SaveProfileCommand.Execute(true);
                    viewModel.NavigateBack.Execute(null);
                }
                else
                {
                    viewModel.ShowWhyCannotSaveProfileCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Back does not call the base method, so the activity closes only through NavigateBack
        /// when SaveChanges allows it.
        /// </summary>
        public override void OnBackPressed()
        {
            SaveChanges();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            BaseActivityHelper.HideSoftKeyboard(this);
            // Only the Up button triggers saving; other menu items return false so they are left
            // to other handling.
            if (item.ItemId == 16908332 /*android.R.id.home*/)
            {
                SaveChanges();
                return true;
            }
            else
                return false;
        }
    }
}
