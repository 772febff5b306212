/*
 * Builds a row of tappable text options, like a segmented control, inside the activity's
 * llCustomSegmentedControl layout, one option per name/action pair. The constructor adds one
 * TextView per pair, then sizes the children and paints the starting selection. A tap on an option
 * first repaints every child through SetSelected, then runs that option's action.
 * SetSelectionWidths gives each child an equal share of the screen width and later centres the
 * row, once the layout has been measured.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using chat.Droid.Framework;
using CalraRen.Chat.Model;

namespace chat.Droid.App.Common.Extensions
{
	public class CustomSegmentedControlExtensions
	{
		Activity activity;
		LinearLayout llCustomSegmentedControl;
        /// <summary>
        /// Recomputed on every read: 5 dp in pixels, used as the rounded corner radius on the outer
        /// edges of the first and last options.
        /// </summary>
        float radius => ApplicationUtilities.ConvertDpToPixels(5);

        /// <summary>
        /// Nothing keeps the new instance in a variable; the click handlers keep it alive, because
        /// they call its SetSelected.
        /// </summary>
        public static void Init(List<Tuple<string, Action>> actionsWithNames, Activity activity, int defaultSelectedIdx)
		{
			new CustomSegmentedControlExtensions(actionsWithNames, activity, defaultSelectedIdx);
		}

		CustomSegmentedControlExtensions(List<Tuple<string, Action>> actionsWithNames, Activity activity, int defaultSelectedIdx)
		{
			this.activity = activity;
			llCustomSegmentedControl = activity.FindViewById<LinearLayout>(Resource.Id.llCustomSegmentedControl);

			var selectedViewId = 0;

			for (var i = 0; i < actionsWithNames.Count; i++)
			{
				// Declared inside the loop, so each click handler captures its own option's id and
				// not the last one generated.
				var viewId = View.GenerateViewId();

				// Add the TextView header
				var tvOption = new TextView(activity);
				llCustomSegmentedControl.AddView(tvOption);
				tvOption.Id = viewId;

				var (name, action) = actionsWithNames[i];
				tvOption.Text = name;
				tvOption.Click += (sender, e) =>
				{
					// Repainting comes before the action, so the action already sees the new
					// selection on screen.
					SetSelected(viewId);
					action.Invoke();
				};
				tvOption.Gravity = Android.Views.GravityFlags.Center;

				// If provided, set the current selected view
				if (i == defaultSelectedIdx)
				{
					// If defaultSelectedIdx matches no index, selectedViewId stays 0 and
					// SetSelected is called with 0.
					selectedViewId = viewId;
				}
			}

			SetSelectionWidths();
			SetSelected(selectedViewId);
		}

		void SetSelectionWidths()
		{
			// Divide the total width by the number options, ensure that the first 
			// and last views cover the rounded corners
			var middleBorder = ApplicationUtilities.ConvertDpToPixels(1);
			var llPadding = ApplicationUtilities.ConvertDpToPixels(8);
			// Integer arithmetic, so the division happens first. If llPadding were 24 px and there
			// were 3 children, this gives 24 / 3 * 2 = 16.
			var borderWidths = llPadding / llCustomSegmentedControl.ChildCount * 2;

			for (var i = 0; i < llCustomSegmentedControl.ChildCount; i++)
			{
				var view = llCustomSegmentedControl.GetChildAt(i);
				if (!(view.LayoutParameters is LinearLayout.LayoutParams layoutParams))
					continue;
				if (i != 0)
				{
					// Moves child i left by i times 1 dp, so neighbouring 1 dp strokes overlap and
					// draw as one line.
					view.TranslationX -= middleBorder * i;
				}
				// With a 1080 px wide screen, 3 children and borderWidths 16, each child gets 360
				// - 16 = 344 px.
				layoutParams.Width = (activity.Resources.DisplayMetrics.WidthPixels / llCustomSegmentedControl.ChildCount) - borderWidths;
			}

			var lastOption = llCustomSegmentedControl.GetChildAt(llCustomSegmentedControl.ChildCount - 1);

			// Posted so it runs after layout, when GetLocationOnScreen and Width give the laid-out
			// position of the last option.
			lastOption.Post(() =>
			{
				var layoutParams = lastOption.LayoutParameters as LinearLayout.LayoutParams;
				if (layoutParams != null)
				{
					int[] locationOnScreen = new int[2];
					lastOption.GetLocationOnScreen(locationOnScreen);
					var rightMostx = locationOnScreen[0] + lastOption.Width;
					var remainder = activity.Resources.DisplayMetrics.WidthPixels - llPadding - rightMostx;

					// Half of the space left at the right goes on each side, which centres the
					// row. Example: rightMostx 1000, screen 1080, llPadding 24 gives remainder 56
					// and padding 24 + 28 = 52.
					var padding = llPadding + (remainder / 2);
					llCustomSegmentedControl.SetPaddingRelative(padding, llPadding, padding, llPadding);
				}
			});
		}

		void SetSelected(int viewId)
		{
			for (var i = 0; i < llCustomSegmentedControl.ChildCount; i++)
			{
				var child = llCustomSegmentedControl.GetChildAt(i);

				// Each child gets its own mutated copy of the drawable, so setting the stroke,
				// fill and corners on one child doesn't change the others.
				var background = ContextCompat.GetDrawable(activity, Resource.Drawable.custom_segmented_control_background).Mutate();

				if (background is GradientDrawable gradientDrawable)
				{
					gradientDrawable.SetStroke(ApplicationUtilities.ConvertDpToPixels(1), ApplicationUtilities.GetInstance(child.Context)
						.CurrentTheme.TextColor.GetColor());

					if (viewId == child.Id)
					{
						// Only the selected child is filled, using the theme text colour; the
						// others keep the fill from the drawable resource.
						gradientDrawable.SetColor((int) ApplicationUtilities.GetInstance(child.Context)
							.CurrentTheme.TextColor.GetColor());
					}

					if (i == 0)
					{
						// The radii come as x/y pairs for top-left, top-right, bottom-right and
						// bottom-left. Only the left corners are rounded here. With a single
						// option only this branch runs.
						gradientDrawable.SetCornerRadii(new[] {radius, radius, 0, 0, 0, 0, radius, radius});
                    }
					else if (i == llCustomSegmentedControl.ChildCount - 1)
					{
						gradientDrawable.SetCornerRadii(new[] { 0, 0, radius, radius, radius, radius, 0, 0 });
                    }
					else
					{
						gradientDrawable.SetCornerRadius(0);
					}
				}

				if (child is TextView textView)
				{
					// The selected option's text takes the complementary colour so it stays
					// readable on the filled background.
					textView.SetTextColor(viewId == child.Id
						? ApplicationUtilities.GetInstance(child.Context).CurrentTheme.ComplimentaryColor.GetColor()
						: ApplicationUtilities.GetInstance(child.Context).CurrentTheme.TextColor.GetColor());
				}

				child.Background = background;
			}
		}
	}
}
