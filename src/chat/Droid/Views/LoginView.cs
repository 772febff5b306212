/*
 * Runs the login screen as a full-screen portrait activity in single-instance launch mode, bound
 * to LoginViewModel. The view model's screen type sets the email field's hint, and its InProgress
 * flag drives a loading animation. One button opens an environment picker that passes the chosen
 * environment id to SwitchEnvironmentCommand. Another uploads a log through the view model and
 * shows the returned token on the button. OnResume asks PermissionHelper for the contacts-read
 * check once per activity instance.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Cirrious.MvvmCross.Droid.Views;
using Chat.Core.ViewModels;
using Android.Views.Animations;
using Cirrious.MvvmCross.Binding.BindingContext;
using Chat.Droid.Converters;
using Chat.Core.Model;
using Chat.Core.Resources;
using Chat.Droid.Helpers;
using Chat.Core.Helpers;

namespace Chat.Droid.Views
{
	[Activity(Name="com.velvoro.LoginView", 
        LaunchMode = Android.Content.PM.LaunchMode.SingleInstance,
		Label="@string/app_name", 
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class LoginView : BaseActivity 
	{
        #region Variables

        private View _activityIndicator;
        /// <summary>
        /// The dialog is built once in OnCreate and reused. The change-environment button shows it,
        /// and picking an item hides it.
        /// </summary>
        AlertDialog _envChangeDialog;
        /// <summary>
        /// Guards OnResume so the permission check runs only on the first resume of this instance,
        /// not on every return to the screen.
        /// </summary>
        private bool _isRequested;

        #endregion


        #region Properties

        protected override bool IsFullScreen
        {
            get { return true; }
        }

        LoginViewModel CurrentViewModel
        {
            get { return this.TypedViewModel<LoginViewModel>(); }
        }

        #endregion


        #region Overrides
        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.LoginView);

            _activityIndicator = base.FindViewById<View>(Resource.Id.LoadingIndicatorView);

            var environmentBuilder = new AlertDialog.Builder(this);
            environmentBuilder.SetTitle("Select Environment");
            // The choices are the environment ids, in EnvironmentList order.
            var envList = Environments.EnvironmentList.Select(a => a.Id).ToArray();
            // With no saved id, "prod" is looked up instead. If the id is not in the list, IndexOf
            // gives -1 and no item starts checked.
            var selectedIndex = Array.IndexOf(envList, Settings.EnvironmentId ?? "prod");
            environmentBuilder.SetSingleChoiceItems(envList, selectedIndex, (s, arg) =>
            {
                var env = envList[arg.Which];
                // The command decides whether the switch is allowed. The dialog is hidden either
                // way.
                if (CurrentViewModel.SwitchEnvironmentCommand.CanExecute(env))
                    CurrentViewModel.SwitchEnvironmentCommand.Execute(env);
                // Hide keeps the dialog object, so later button clicks can Show it again without
                // rebuilding it.
                _envChangeDialog.Hide();
            });
            _envChangeDialog = environmentBuilder.Create();
            
            base.FindViewById<Button>(Resource.Id.changeEnvButton).Click += (sender, e) =>
            {
                _envChangeDialog.Show();
            };

            // The button is disabled while the upload is awaited, so a second upload cannot start
            // meanwhile. Its label changes only when a non-empty token comes back, and it is then
            // re-enabled.
            base.FindViewById<Button>(Resource.Id.uploadLogButton).Click += async (sender, e) =>
            {
                (sender as Button).Enabled = false;
                await CurrentViewModel.UploadLog();
                if(!string.IsNullOrEmpty(CurrentViewModel.LogToken))
                    (sender as Button).Text = LocalizedResources.Settings_LogView_Label + " " + CurrentViewModel.LogToken;
                (sender as Button).Enabled = true;
            };

            var set = this.CreateBindingSet<LoginView, LoginViewModel>();
            // OneWay binding: screen type changes flow into CurrentLoginScreen, whose getter only
            // ever returns None.
            set.Bind(this)
               .For(v => v.CurrentLoginScreen)
               .To(vm => vm.ScreenType).OneWay();
            
            set.Bind(this)
               .For(v => v.LoadingIndicator)
               .To(vm => vm.InProgress);
            
            set.Apply();
		}


        protected override void OnResume ()
        {
            base.OnResume();

            if (!_isRequested)
            {
                _isRequested = true;
                PermissionHelper.CheckReadContactsPermissions(true);
            }
        }

        #endregion

        #region Properties


        /// <summary>
        /// True starts the right_to_left animation on the indicator view and false clears it. The
        /// getter always returns false, so only the setter matters to the binding.
        /// </summary>
        public bool LoadingIndicator
        {
            get { return false; }

            set
            {
                if (value)
                {
                    var anim = AnimationUtils.LoadAnimation(this, Resource.Animation.right_to_left);
                    _activityIndicator.StartAnimation(anim);
                }
                else
                    _activityIndicator.ClearAnimation();
            }
        }


        public LoginScreenType CurrentLoginScreen
        {
            get { return LoginScreenType.None; }

            set
            {             
                // The hint comes from the LoginPlaceholderValue converter. It receives the screen
                // type as the value and the SSO organization name as the parameter.
                var signIn = (FindViewById(Resource.Id.UserEmailText) as EditText);
                signIn.Hint = (string) ConvertersHolder.LoginPlaceholderValue.Convert(value, null, this.CurrentViewModel.SsoOrganizationName, null);
            }
        }

        #endregion
    }
}
