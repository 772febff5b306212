/*
 * Toolbar helpers for AppCompat activities. SetupToolbar installs the layout's toolbar as the
 * support action bar, hides the built-in title and adds its own TextView title inside rlTitleView,
 * then applies the current theme and sets the app bar shadow. RemoveToolbarTitle instead hides
 * both the built-in and the custom title. SetTheme colours the toolbar, its navigation icon and
 * the custom title. GetSearchView wires a menu's search item to the activity's searchable
 * configuration.
 */
using System;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using TextView = Android.Widget.TextView;
using SearchView = Android.Widget.SearchView;

namespace chat.Droid.App.Common.Extensions
{
	public static class ToolbarExtensions
	{
		static readonly Logger Log = new Logger(typeof(ToolbarExtensions));

		public static Android.Support.V7.Widget.Toolbar SetupToolbar(this AppCompatActivity appCompatActivity, string title, int navigationIcon = -1, bool showToolbar = true)
		{
			var toolbar = appCompatActivity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			toolbar.SetTitleTextAppearance(appCompatActivity, Resource.Style.ToolbarStyleOverride);
			// Any negative navigationIcon, including the default -1, means the back drawable is
			// used.
			toolbar.SetNavigationIcon(navigationIcon > -1 ? navigationIcon : Resource.Drawable.back);

			appCompatActivity.SetSupportActionBar(toolbar);
			appCompatActivity.SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
			// The built-in title is hidden, so only the custom title added below shows.
			appCompatActivity.SupportActionBar?.SetDisplayShowTitleEnabled(false);

			var padding = appCompatActivity.Resources.GetDimension(Resource.Dimension.default_padding);

			var rlTitleView = toolbar.FindViewById<RelativeLayout>(Resource.Id.rlTitleView);

			// Create the title node dynamically
			var inflater = LayoutInflater.From(appCompatActivity);
			var tvTitle = inflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null).FindViewById<TextView>(global::Android.Resource.Id.Text1);
			tvTitle.Text = title;
			// The text size is the default_padding dimension, applied in raw pixels.
			tvTitle.SetTextSize(ComplexUnitType.Px, padding);

			rlTitleView.AddView(tvTitle);

			// This needs tvTitle to be added to rlTitleView first, so that its LayoutParameters
			// are RelativeLayout.LayoutParams.
			CorrectTitleAlignment(tvTitle, appCompatActivity);

			if (ApplicationUtilities.GetInstance(appCompatActivity).CurrentTheme != null)
			{
				toolbar.SetTheme(ApplicationUtilities.GetInstance(appCompatActivity).CurrentTheme);
			}

			if (showToolbar)
			{
				ShowToolbarShadow(appCompatActivity);
			}
			else
			{
				RemoveToolbarShadow(appCompatActivity);
			}

			return toolbar;
		}

		public static void SetToolbarTitle(this AppCompatActivity appCompatActivity, string title)
		{
			// The search covers the whole activity by the Android Text1 id, so it finds the title
			// SetupToolbar added only if no other view with that id is found first.
			var tvTitle = appCompatActivity.FindViewById<TextView>(global::Android.Resource.Id.Text1);
			tvTitle.Text = title;
		}

		public static void ShowToolbarShadow(this Activity activity)
		{
			var appBar = activity.FindViewById<AppBarLayout>(Resource.Id.appbar);
			var sla = new StateListAnimator();
			// An empty state set matches every state, so this animator applies in all states.
			sla.AddState(new int[] { }, ObjectAnimator.OfFloat(activity, "elevation", 10f));
			appBar.StateListAnimator = sla;
		}

		public static void RemoveToolbarShadow(this Activity activity)
		{
			var appBar = activity.FindViewById<AppBarLayout>(Resource.Id.appbar);
			// The animator is cleared before the elevation is set to 0, so no state animator
			// applies an elevation again.
			appBar.StateListAnimator = null;
			appBar.Elevation = 0;
		}

		public static void CorrectTitleAlignment(this TextView textView, AppCompatActivity appCompatActivity)
		{
			var layoutParams = textView.LayoutParameters as RelativeLayout.LayoutParams;
			// Moves the title up by 5 dp.
			layoutParams.TopMargin = -ApplicationUtilities.ConvertDpToPixels(5);
			textView.LayoutParameters = layoutParams;
		}

		public static void SetTheme(this Android.Support.V7.Widget.Toolbar toolbar, ITheme theme)
		{
			toolbar.SetBackgroundColor(theme.NavigationBackgroundColor.GetColor());
			toolbar.SetTitleTextColor(theme.NavigationForegroundColor.GetColor());
			// NavigationIcon must already be set; SetupToolbar always sets one.
			toolbar.NavigationIcon.Mutate().SetColorFilter(theme.NavigationForegroundColor.GetColor(), PorterDuff.Mode.SrcAtop);

			// The custom title takes its colour from the current theme's TextColor, not from the
			// theme passed in.
			toolbar.FindViewById<RelativeLayout>(Resource.Id.rlTitleView)
				?.FindViewById<TextView>(global::Android.Resource.Id.Text1)
				?.SetTextColor(ApplicationUtilities.GetInstance(toolbar.Context).CurrentTheme.TextColor.GetColor());
		}

		public static Android.Support.V7.Widget.Toolbar RemoveToolbarTitle(this AppCompatActivity appCompatActivity)
		{
			var toolbar = appCompatActivity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

			toolbar.SetBackgroundColor(Color.White);
			toolbar.SetContentInsetsAbsolute(0, 0);
			// A non-empty title makes the Toolbar create its internal title TextView, which
			// GetToolbarTitleView then finds by this text and hides.
			toolbar.Title = "dummy";

			// Remove Title
			var tvTitle = toolbar.GetToolbarTitleView(appCompatActivity);
			if (tvTitle != null)
			{
				tvTitle.Visibility = ViewStates.Gone;
			}

			appCompatActivity.SetSupportActionBar(toolbar);
			appCompatActivity.SupportActionBar?.SetDisplayHomeAsUpEnabled(true);

			// Remove Title
			var rlTitleView = toolbar.FindViewById<RelativeLayout>(Resource.Id.rlTitleView);
			rlTitleView.Visibility = ViewStates.Gone;

			if (ApplicationUtilities.GetInstance(appCompatActivity).CurrentTheme != null)
			{
				toolbar.SetTheme(ApplicationUtilities.GetInstance(appCompatActivity).CurrentTheme);
			}

			return toolbar;
		}

		static TextView GetToolbarTitleView(this Android.Support.V7.Widget.Toolbar toolbar, AppCompatActivity activity)
		{
			var supportActionBar = activity.SupportActionBar;

			string title = null;
			if (supportActionBar != null)
			{
				title = supportActionBar.Title;
			}
			// The action bar's title is used first and the toolbar's own title is the fallback.
			// With neither, there is nothing to match, so null is returned.
			title = string.IsNullOrEmpty(title) ? toolbar.Title : title;

			if (string.IsNullOrEmpty(title))
				return null;

			for (var i = 0; i < toolbar.ChildCount; ++i)
			{
				var child = toolbar.GetChildAt(i);

				if (!(child is TextView))
					continue;

				var textView = (TextView) child;
				var text = textView.Text;

				if (!string.IsNullOrEmpty(text) && title.Equals(text))
				{
					// Only a TextView with no id (-1) is taken, so app views that happen to show
					// the same text are skipped.
					if (textView.Id == -1)
						return textView;
				}
			}
			return null;
		}

		public static SearchView GetSearchView(this Context context, IMenu menu, int id)
		{
			var searchManager = SearchManager.FromContext(context);
			var searchMenuItem = menu.FindItem(id);
			// Returns null when the menu has no item with this id.
			if (searchMenuItem == null)
				return null;
			var searchView = MenuItemCompat.GetActionView(searchMenuItem).JavaCast<SearchView>();
			// The cast means context must be an Activity.
			searchView.SetSearchableInfo(searchManager.GetSearchableInfo(((Activity) context).ComponentName));

			return searchView;
		}
	}
}
