/*
 * Fills Android spinners with string choices through a custom adapter, and applies text color and
 * scaling. The color and scale are static fields read by every StyleAdapter when it draws a row,
 * so they are shared by all spinners and the latest setting wins. SpinnerChoices resets both, so
 * ApplySpinnerTextColor and ScaleTextAccordingly take effect only when called after it.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using Java.Lang;
using Newtonsoft.Json;
using System.Reactive.Subjects;

namespace chat.Droid.Framework
{
    internal static class SpinnerHelper
    {
        static readonly Logger Log = new Logger(typeof(SpinnerHelper));

        internal static Subject<int> whenSpinnerSelectionChanged = new Subject<int>();

        /// <summary>
        /// When set, overrides the theme color in every adapter's rows.
        /// </summary>
        internal static Color? Color;

        /// <summary>
        /// Zero means no text rescaling; otherwise it holds the spinner's horizontal scale.
        /// </summary>
        internal static float ScaledFactor;

        public static void SpinnerChoices<T>(this Context context, Spinner spinner, T[] choices, System.Func<T, string> choiceSelector, ITheme theme = null, bool shouldCustomizeSpinnerItem = false, bool hideFirstItem = false, int selectedPaddingStart = 0)
        {
            Color = null;
            ScaledFactor = 0;
            var choiceStr = new List<string>(choices.Select(choiceSelector));
            // Choices are mapped to strings once; later changes to the array are not reflected.
            var adapter = new StyleAdapter(context, 2131427502, choiceStr, theme, shouldCustomizeSpinnerItem, hideFirstItem, selectedPaddingStart);
 
            spinner.Adapter = adapter;
            adapter.NotifyDataSetChanged();
        }

        public static void ApplySpinnerColor(this Spinner spinner, Color color)
        {
            // A fresh drawable is made from the background's constant state, tinted with SrcAtop,
            // and set as the new background.
            var drawable = spinner.Background.GetConstantState().NewDrawable();
            drawable.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
            spinner.Background = drawable;
        }

        public static void ApplySpinnerTextColor(this Spinner spinner, Color color)
        {
            Color = color;
        }

        public static void ScaleTextAccordingly(this Spinner spinner)
        {
            ScaledFactor = spinner.ScaleX;
        }
    }

    internal class StyleAdapter : ArrayAdapter<string>
    {
        static readonly Logger Log = new Logger(typeof(StyleAdapter));

        private readonly Context context;
        private readonly IList<string> objects;
        private readonly int resLayout;
        private readonly ITheme currentTheme;
        private readonly bool shouldCustomizeSpinnerItem;
        private readonly bool hideFirstItem;
        private readonly int selectedPaddingStart;

        public StyleAdapter(
            Context context,
            int resourceLayout,
            IList<string> objects,
            ITheme theme,
            bool shouldCustomizeSpinnerItem,
            bool hideFirstItem,
            int selectedPaddingStart
        )
            : base(context, resourceLayout, objects)
        {
            this.context = context;
            this.objects = objects;
            resLayout = resourceLayout;
            currentTheme = theme;
            this.shouldCustomizeSpinnerItem = shouldCustomizeSpinnerItem;
            this.hideFirstItem = hideFirstItem;
            this.selectedPaddingStart = selectedPaddingStart;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = convertView as TextView;
            if (v == null)
            {
                v = LayoutInflater.FromContext(context).Inflate(resLayout, parent, false) as TextView;
            }
            // Padding start is given in dp and converted to pixels; the other sides are zero.
            v.SetPaddingRelative(ApplicationUtilities.ConvertDpToPixels(selectedPaddingStart), 0, 0, 0);
            v.Text = objects[position];
            if (currentTheme != null)
            {
                // The theme color is applied first, so a color set through ApplySpinnerTextColor
                // wins.
                v.SetTextColor(currentTheme.TextColor.GetColor());
            }
            if (SpinnerHelper.Color != null)
            {
                v.SetTextColor((Color)SpinnerHelper.Color);
            }
            if (SpinnerHelper.ScaledFactor != 0)
            {
                // TextSize reads in pixels; its dp value divided by the spinner's scale is written
                // back, so a spinner scaled by 2 shows text at half size, offsetting the scale.
                v.TextSize = ApplicationUtilities.ConvertPixelsToDp(context, (int)v.TextSize) / SpinnerHelper.ScaledFactor;
                v.SetLayerType(LayerType.Software, null);
            }
            return v;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            // A hidden first entry becomes an empty plain view; when that view is later recycled,
            // the TextView cast yields null and a new row is inflated.
            if(hideFirstItem && position == 0)
            {
                return new View(parent.Context);
            }
            var v = convertView as TextView;
            if (v == null)
            {
                v = LayoutInflater.FromContext(context).Inflate(resLayout, parent, false) as TextView;
            }
            if (shouldCustomizeSpinnerItem)
            {
                v.SetMinHeight(ApplicationUtilities.ConvertDpToPixels(48));
                v.Gravity = GravityFlags.CenterVertical;

                if (SpinnerHelper.Color != null)
                {
                    v.SetTextColor((Color)SpinnerHelper.Color);
                }
                var padding = ApplicationUtilities.ConvertDpToPixels(24);
                // Vertical padding is three quarters of the 24 dp side padding. The first row gets
                // 1.5 times that on top and the last row 1.5 times at the bottom, so with 48 px
                // sides the rows get 36 px, and 54 px at the outer edges.
                var vertPadding = (int)(padding * 0.75);
                // With only one item, just the first-row branch applies.
                if (position == 0)
                {
                    v.SetPadding(padding, (int)(vertPadding * 1.5), padding, vertPadding);
                }
                else if (position == objects.Count - 1)
                {
                    v.SetPadding(padding, vertPadding, padding, (int) (vertPadding * 1.5));
                }
                else
                {
                    v.SetPadding(padding, vertPadding, padding, vertPadding);
                }
            }
            v.Text = objects[position];
            return v;
        }
    }
}
