/*
 * Shows the registration screen full screen in portrait and binds its loading animation to
 * RegistrationViewModel.InProgress. It then shrinks the RegContent block to fit the screen height
 * and restyles the terms checkbox with a platform drawable. The sizing and checkbox lookups depend
 * on SetContentView having run first.
 */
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
	[Activity(Name="com.velvoro.RegistrationView", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Label="@string/app_name")]			
	public class RegistrationView : BaseActivity 
	{
        #region Variables

        /// <summary>
        /// The text edit height in dp.
        /// </summary>
        const int TextEditHeightInDP = 51;

        private View _activityIndicator;
        #endregion


        #region Properties

        protected override bool IsFullScreen
        {
            get
            {
                return true;
            }
        }

        RegistrationViewModel CurrentViewModel
        {
            get { return this.TypedViewModel<RegistrationViewModel>(); }
        }

        #endregion

        #region Overrides
        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.RegistrationView);

            // The indicator view is cached before the binding is applied, because the
            // LoadingIndicator setter uses this field.
            _activityIndicator = base.FindViewById<View>(Resource.Id.LoadingIndicatorView);

            var set = this.CreateBindingSet<RegistrationView, RegistrationViewModel>();

            set.Bind(this)
                .For(v => v.LoadingIndicator)
                .To(vm => vm.InProgress);

            set.Apply();

            var mainLayout = base.FindViewById<LinearLayout>(Resource.Id.RegContent);

            // This holds the screen height in pixels, not the width.
            var displayWidth = this.Resources.DisplayMetrics.HeightPixels;

            // Only Height is changed on the layout's existing parameters, so its width setting
            // stays as declared. For example, 1920 px at density 2.0 gives 960 - (int)(2*51*2.0) =
            // 960 - 204 = 756 px.
            mainLayout.LayoutParameters.Height = displayWidth / 2 - (int)(2 * TextEditHeightInDP * this.Resources.DisplayMetrics.Density);

            var checkbox = base.FindViewById<CheckBox>(Resource.Id.CheckBoxTerm);

            // Looks up the drawable by name in the android package at run time. GetIdentifier
            // returns 0 when no resource with that name exists.
            var resId = (Android.App.Application.Context.Resources.GetIdentifier(
				                "btn_check_holo_dark", "drawable", "android"));

            checkbox.SetButtonDrawable(resId);
        }
            
        #endregion

        #region Properties

        /// <summary>
        /// This is bound to InProgress. True starts the right_to_left animation on the indicator
        /// and false clears it. Reads always return false.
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

        #endregion
    }
}
