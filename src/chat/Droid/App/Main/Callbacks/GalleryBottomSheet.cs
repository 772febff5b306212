/*
 * Swaps a chevron image between down and up as a bottom sheet changes state, and logs when the
 * slide offset lands exactly on the hidden, collapsed or expanded positions.
 */
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using Java.Lang;
namespace chat.Droid.App.Main.Callbacks
{
    class GalleryBottomSheet : BottomSheetBehavior.BottomSheetCallback
    {
        private static readonly Logger Log = new Logger(typeof(GalleryBottomSheet));

        private readonly ImageView iv;
        public GalleryBottomSheet(ImageView ivChevron)
        {
            iv = ivChevron;
        }
        public override void OnSlide(View bottomSheet, float slideOffset)
        {
            // Exact float comparisons mean only the end positions -1, 0 and 1 are logged; every
            // offset in between passes silently.
            if (slideOffset == -1f)
            {
                Log.Debug("hiding");
            }
            else if (slideOffset == 0f)
            {
                Log.Debug("collapsing");
            }
            else if (slideOffset == 1f)
            {
                Log.Debug("expanding");
            }
        }

        public override void OnStateChanged(View bottomSheet, int newState)
        {
            // Any state other than hidden, including collapsed, dragging and settling, shows the
            // up chevron.
            if (newState == BottomSheetBehavior.StateHidden)
            {
                iv.SetImageResource(Resource.Drawable.chevron_down);
            }
            else
            {
                iv.SetImageResource(Resource.Drawable.chevron_up);
            }

            // The tint is taken from the theme at each state change, so a theme switch is
            // reflected the next time the sheet moves.
            iv.SetColorFilter(ApplicationUtilities.GetInstance(bottomSheet.Context).CurrentTheme.TextColor.GetColor());
        }
    }
}
