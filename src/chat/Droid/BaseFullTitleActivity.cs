/*
 * Gives activities a helper that swaps in a custom action bar layout whose back icon toggles a
 * full title view between shown and hidden. It also turns on the up affordance and sets a fixed
 * back title.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Chat.Droid.Views;
using System;
using Chat.Droid;
using Chat.Core.ViewModels;

namespace Chat.Droid
{
	public class BaseFullTitleActivity : BaseActivity
    {
        private const string BackButtonDefaultText = "Back ";

        protected TextView AddFullTitleExpandedOnClick(int titleId)
        {
            ActionBar.SetCustomView(Resource.Layout.ActionBarFullTitle);

            TextView actionBarJustIconView = ActionBar.CustomView.FindViewById(Resource.Id.actionBarBackIcon) as TextView;
            actionBarJustIconView.Click += (object sender, EventArgs e) =>
            {
                TextView fullTitle = FindViewById(titleId) as TextView;
                // Any state other than Gone, Invisible included, switches to Gone; the view is
                // looked up on each click, so titleId must exist in the current layout.
                if (fullTitle.Visibility == ViewStates.Gone)
                {
                    fullTitle.Visibility = ViewStates.Visible;
                }
                else
                {
                    fullTitle.Visibility = ViewStates.Gone;
                }
            };

            ActionBar.Title = BackButtonDefaultText;
            ActionBar.SetDisplayShowCustomEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            return actionBarJustIconView;
        }
    }
}
