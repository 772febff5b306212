/*
 * Shows the forgot-password screen full screen in portrait. It binds a loading animation to the
 * view model's InProgress flag and sizes the RegContent block from the screen height. OnCreate
 * must call SetContentView before the FindViewById lookups. The indicator view must be cached
 * before the binding is applied, because the LoadingIndicator setter uses that field.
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

namespace Chat.Droid.Views
{
    [Activity(Name="com.velvoro.ForgotPasswordView", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Label="@string/app_name")]			
    public class ForgotPasswordView : BaseActivity 
    {
        #region Variables
        /// <summary>
        /// Height in dp of one text field. Two of these are subtracted from half the screen height
        /// when sizing RegContent.
        /// </summary>
        const int TextEditHeightInDP = 35;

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

        ForgotPasswordViewModel CurrentViewModel
        {
            get { return this.TypedViewModel<ForgotPasswordViewModel>(); }
        }
        #endregion

        #region Overrides
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            SetContentView (Resource.Layout.ForgotPasswordView);

            _activityIndicator = base.FindViewById<View>(Resource.Id.LoadingIndicatorView);

            var set = this.CreateBindingSet<ForgotPasswordView, ForgotPasswordViewModel>();

            set.Bind(this)
                .For(v => v.LoadingIndicator)
                .To(vm => vm.InProgress);

            set.Apply();

            var title = base.FindViewById<LinearLayout>(Resource.Id.RegContent);

            var displayParameters = Resources.DisplayMetrics;

            // This holds the screen height in pixels, not the width.
            var displayWidth = this.Resources.DisplayMetrics.HeightPixels;

            // Width is the full screen width. Height is half the screen height minus two field
            // heights in pixels. For example, 1920 px high at density 3.0 gives 960 -
            // (int)(2*35*3.0) = 960 - 210 = 750 px.
            var controllerButtons = new LinearLayout.LayoutParams(displayParameters.WidthPixels, displayWidth/2 - (int)(2 * TextEditHeightInDP * this.Resources.DisplayMetrics.Density));

            title.LayoutParameters = controllerButtons;         
        }
        #endregion

        #region Properties

        /// <summary>
        /// This is the target of the InProgress binding. True starts the right_to_left animation on
        /// the indicator view and false clears it. The getter always returns false, so the
        /// indicator is driven only through the setter.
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
