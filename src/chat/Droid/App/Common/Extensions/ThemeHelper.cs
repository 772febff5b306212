/*
 * Extension methods that turn the app's ITheme and ThemeColor values into Android drawables and
 * colours and apply them to views. GetBackgroundDrawable picks the theme's background in priority
 * order and falls back to a solid colour. The colour helpers convert between ThemeColor and
 * Android Color, and most other methods here use them.
 */
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.Framework;
using CalraRen.Chat.Model;
using ImageView = Android.Widget.ImageView;

namespace chat.Droid.App.Common.Extensions
{
	internal static class ThemeHelper
	{
		public static void ApplyBackgroundImage(this View view, Context context, ITheme theme)
		{
			// The drawable is built even when view is null; it is just not applied.
			var drawable = GetBackgroundDrawable(theme, context);

			if (view != null)
			{
				view.Background = drawable;
			}
		}


		public static Drawable GetBackgroundDrawable(this ITheme theme, Context context)
		{
			// Interfaces can't overload ==, so this is a reference comparison with the one blue
			// login theme instance, checked before any type-based case.
			if (theme == ApplicationUtilities.GetInstance(context).BlueLoginTheme)
			{
				var gradientDrawable = new GradientDrawable();
				var colors = new[]
				{
					Color.Argb(255, 27, 120, 224).ToArgb(),
					Color.Argb(255, 000, 072, 153).ToArgb()
				};
				gradientDrawable.SetColors(colors);
				gradientDrawable.SetOrientation(GradientDrawable.Orientation.TlBr);

				return gradientDrawable;
			}

			if (theme is GradientTheme gradientTheme)
			{
				var colors = gradientTheme.GradientColors
					.Select(x => x.GetColor().ToArgb())
					.ToArray();

				return new GradientDrawable(GradientDrawable.Orientation.TlBr, colors);
			}

			if (theme is ImageTheme imageTheme)
			{
				if (imageTheme.BackgroundImage != null && imageTheme.BackgroundImage.IsAvailable)
				{
					// Without a context the landscape image is used. If the chosen file is
					// missing, the code falls through to the solid colour below.
					var filePath = (context != null && context.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
						? theme.BackgroundImage.Portrait
						: theme.BackgroundImage.Landscape;

					if (File.Exists(filePath))
					{
						return GetDrawable(filePath);
					}
				}
			}

			// A null theme falls back to ProgressColor(1f).
			var complimentaryColor = theme?.ComplimentaryColor ?? ThemeColorExtensions.ProgressColor(1f);
			return new ColorDrawable(complimentaryColor.GetColor());
		}

		public static void ApplyForegroundColors(this ViewGroup parentView, Color color, bool skipImages = false)
		{
			for (var i = 0; i < parentView.ChildCount; i++)
			{
				var childView = parentView.GetChildAt(i);
				// TextView comes before ViewGroup, and EditText is handled inside the TextView
				// case, so the most specific match wins.
				switch (childView)
				{
					case TextView textView:
						textView.SetTextColor(color);

						switch (textView)
						{
							case EditText editText:
								// Mutate keeps the tint off drawables shared with other views.
								editText.Background?.Mutate().SetColorFilter(color, PorterDuff.Mode.SrcAtop);
								editText.SetHintTextColor(color);
								break;
						}

						break;
					case ViewGroup viewGroup:
						// Nested groups are walked recursively with the same skipImages setting.
						viewGroup.ApplyForegroundColors(color, skipImages);
						break;
					case ImageView imageView:
						if (skipImages)
							break;

						imageView.Drawable?.Mutate().SetColorFilter(color, PorterDuff.Mode.SrcAtop);

						break;
					default:
						// Any other view has only its background tinted.
						childView.Background?.Mutate().SetColorFilter(color, PorterDuff.Mode.SrcAtop);
						break;
				}
			}
		}

		public static void ApplyTabTheme(this TabLayout tl)
		{
			var theme = ApplicationUtilities.GetInstance(tl.Context).CurrentTheme;

			tl.SetBackgroundColor(theme.NavigationBackgroundColor.GetColor());

			var textColor = theme.NavigationForegroundColor.GetColor();
			// Unselected tabs use the navigation foreground colour at alpha 128, about half
			// opacity; the selected tab uses it fully opaque.
			tl.SetTabTextColors(System.Drawing.Color.FromArgb(128, textColor.R, textColor.G, textColor.B).ToArgb(), (int)textColor);

			tl.SetSelectedTabIndicatorColor((int)theme.ActionBackgroundColor.GetColor());
		}

		public static Color GetColor(this ThemeColor themeColor, byte alpha = 0)
		{
			// An alpha of 0 means "keep the theme's own alpha", so this parameter can't ask for
			// full transparency. An alpha of 128 makes the colour about half transparent.
			return new Color(themeColor.R, themeColor.G, themeColor.B, alpha != 0 ? alpha : themeColor.A);
		}

		public static ThemeColor ToThemeColor(this Color color)
		{
			return new ThemeColor(color.R, color.G, color.B, color.A);
		}

		public static Drawable GetDrawable(string path)
		{
			return Drawable.CreateFromPath(path);
		}
	}
}
