using Android.App;
using Android.OS;
using Android.Runtime;

namespace Chat.Droid.Views
{
    /// <summary>
    /// Splash screen view
    /// </summary>
    public class SplashView : BaseActivity
    {
        /// <summary>
        /// Full screen so the base activity requests no title bar; this is the one activity that
        /// may be created before the app is initialized.
        /// </summary>
        protected override bool IsFullScreen { get { return true; } }

        /// <summary>
        /// On view created
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SplashView);
        }
    }
}
