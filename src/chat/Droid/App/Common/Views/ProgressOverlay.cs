// The app's progress overlay view (missing from the first commit; written from its callers).
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace chat.Droid.App.Common.Views
{
    /// <summary>
    /// A spinner over the screen's content that takes the taps meant for it while shown. It starts
    /// hidden; Show(true) shows it and Show(false) hides it.
    /// </summary>
    public class ProgressOverlay : FrameLayout
    {
        public ProgressOverlay(Context context) : base(context)
        {
            Initialize();
        }

        public ProgressOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            var progressBar = new ProgressBar(Context) { Indeterminate = true };
            AddView(progressBar, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent, GravityFlags.Center));
            Clickable = true;
            Visibility = ViewStates.Gone;
        }

        public void Show(bool show)
        {
            Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
