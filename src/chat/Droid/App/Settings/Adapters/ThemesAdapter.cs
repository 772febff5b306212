/*
 * Draws one square grid cell per theme, previewing the theme's navigation colour and background
 * and marking the current theme with a check icon. Cells are reused through convertView, and every
 * property is set again on each bind.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using AColor = Android.Graphics.Color;

namespace chat.Droid.App.Settings.Adapters
{
    class ThemesAdapter : BaseAdapter<ITheme>
    {
        Activity context;
        ITheme[] themes;

        public ThemesAdapter(Activity context, ITheme[] themes)
        {
            this.context = context;
            this.themes = themes;
        }

        public override ITheme this[int position] => themes[position];

        public override int Count => themes.Length;

        /// <summary>
        /// The position doubles as the item id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if(view == null)
            {
                view = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.theme_settings_item, null);
            }

            var theme = this[position];
            // The parent is treated as a GridView, and each cell is made as tall as a column is
            // wide, so cells are square.
            view.SetMinimumHeight((parent as GridView).ColumnWidth);

            var shape = new GradientDrawable();
            shape.SetColor((int)new AColor(theme.NavigationBackgroundColor.R, theme.NavigationBackgroundColor.G, theme.NavigationBackgroundColor.B));
            // The top strip is filled with the theme's navigation background colour and has a 4px
            // black border.
            shape.SetStroke(4, Android.Graphics.Color.Black);

            view.FindViewById<RelativeLayout>(Resource.Id.rlTop).Background = shape;

            view.FindViewById<RelativeLayout>(Resource.Id.rlActiveArea).LayoutParameters.Height = (parent as GridView).ColumnWidth;

            Drawable background = theme.GetBackgroundDrawable(context);

            // The thumbnail file replaces the theme's own background drawable only when the theme
            // has a background image and the file exists on disk.
            if (theme.BackgroundImage != null && System.IO.File.Exists(theme.BackgroundImage.Thumbnail))
            {
                background = ThemeHelper.GetDrawable(theme.BackgroundImage.Thumbnail);
            }

            view.FindViewById<RelativeLayout>(Resource.Id.rlActiveArea).Background = background;

            view.FindViewById<ImageView>(Resource.Id.ivSelected).SetColorFilter(new AColor(theme.NavigationForegroundColor.R, theme.NavigationForegroundColor.G, theme.NavigationForegroundColor.B));
            // Themes are matched by Name, so every theme whose name equals the current theme's
            // name shows the check icon.
            view.FindViewById<ImageView>(Resource.Id.ivSelected).Visibility = theme.Name == ChatApp.Instance.ThemeManager.CurrentTheme.Name ? ViewStates.Visible : ViewStates.Gone;

            return view;
        }
    }
}
