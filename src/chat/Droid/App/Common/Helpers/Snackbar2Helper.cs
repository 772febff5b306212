/*
 * Restyles a Snackbar after creation: margins on its view, a background drawable tinted with the
 * current theme's menu foreground color, and an elevation of 6.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;

namespace chat.Droid.App.Common.Helpers
{
    public class Snackbar2Helper
    {
        public static void ConfigSnackbar(Context context, Snackbar snackbar, int bottomMargin)
        {
            AddMargins(snackbar, bottomMargin);
            SetRoundBordersBg(context, snackbar);
            ViewCompat.SetElevation(snackbar.View, 6);            
        }

        private static void AddMargins(BaseTransientBottomBar snackbar, int bottomMargin)
        {
            // The cast assumes the parent gives the snackbar view MarginLayoutParams; otherwise it
            // throws InvalidCastException. The side and top margins are 12 raw pixels, not dp.
            var lp = (ViewGroup.MarginLayoutParams)snackbar.View.LayoutParameters;
            lp.SetMargins(12, 12, 12, bottomMargin);
            // Reassigning the layout parameters makes the view pick up the new margins at the next
            // layout.
            snackbar.View.LayoutParameters = lp;
        }
        
        private static void SetRoundBordersBg(Context context, BaseTransientBottomBar snackbar)
        {
            var background = context.GetDrawable(Resource.Drawable.background_snackbar);
            background.SetColorFilter(ApplicationUtilities.GetInstance(context).CurrentTheme.MenuForegroundColor.GetColor(), PorterDuff.Mode.SrcAtop);
            snackbar.View.Background = background;
        }
    }
}
