/*
 * Renders a small line-based markdown subset into a vertical LinearLayout, replacing any previous
 * children. Each line becomes one view: "# " gives a centered title, "* " gives a row with a
 * tinted check icon and text, "[label](action)" gives a tappable button that passes the action
 * text to the handler, and any other non-empty line gives a centered plain label. Colors and font
 * sizes are fixed in the static constructor; margins come from the common_size_micro dimension
 * resource.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using chat.Droid.Framework;
using Color = Android.Graphics.Color;

namespace chat.Droid.App.Common.Helpers
{
    public static class InlineHelper
    {
        static readonly System.Text.RegularExpressions.Regex ButtonPattern;
        static readonly Color TitleColor;
        static readonly float TitleFontSize;
        static readonly Color TextColor;
        static readonly float TextFontSize;
        static readonly Color ButtonTextColor;
        static readonly float ButtonFontSize;

        static InlineHelper()
        {
            // Both captures are greedy. Example: "[Upgrade] (open:pro)" gives group 1 "Upgrade"
            // and group 2 "open:pro"; the \s* allows spaces between the bracket and the
            // parenthesis.
            ButtonPattern = new System.Text.RegularExpressions.Regex(@"\[(.+)\]\s*\((.+)\)");
            // Opaque title color, also used to tint the bullet check icon; body text is
            // translucent white and button text is near-opaque black.
            TitleColor = Color.Rgb(0xFF, 0xCC, 0x00);
            TitleFontSize = 18;
            TextColor = Color.Argb(0xBF, 0xFF, 0xFF, 0xFF);
            TextFontSize = 15;
            ButtonTextColor = Color.Argb(0xE5, 0x00, 0x00, 0x00);
            ButtonFontSize = 16;
        }

        public static void FromMarkDown(this LinearLayout layout, string md, Action<string> clickHandler)
        {
            layout.Orientation = Android.Widget.Orientation.Vertical;
            // Clearing first means calling again with new markdown re-renders rather than appends.
            layout.RemoveAllViews();
            // GetDimension returns pixels as a float, truncated here; buttons and labels use
            // multiples of it.
            var marginSize = (int) layout.Context.Resources.GetDimension(Resource.Dimension.common_size_micro);
            foreach (var ln in md.Split('\n'))
            {
                // Blank lines are skipped, which also guarantees ln[0] below has a character to
                // read.
                if (string.IsNullOrEmpty(ln))
                    continue;

                // Only the exact two-character prefix qualifies, so "#Title" without a space
                // becomes a plain label that keeps the '#'.
                if (ln.StartsWith("# ", StringComparison.OrdinalIgnoreCase))
                {
                    var value = ln.Substring(2);
                    var title = new TextView(layout.Context);
                    var titleLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    titleLp.Gravity = GravityFlags.CenterHorizontal;
                    title.LayoutParameters = titleLp;
                    title.Gravity = GravityFlags.CenterHorizontal;
                    title.SetTextColor(TitleColor);
                    title.SetTextSize(ComplexUnitType.Sp, TitleFontSize);
                    title.SetText(value, TextView.BufferType.Normal);
                    layout.AddView(title);
                }
                else if (ln.StartsWith("* ", StringComparison.OrdinalIgnoreCase))
                {
                    var stripe = new LinearLayout(layout.Context);
                    stripe.Orientation = Android.Widget.Orientation.Horizontal;
                    var stripeLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    stripeLp.Gravity = GravityFlags.Start;
                    stripeLp.TopMargin = (int) layout.Context.Resources.GetDimension(Resource.Dimension.common_size_micro);
                    stripe.LayoutParameters = stripeLp;

                    var check = new ImageView(layout.Context);
                    check.SetImageResource(Resource.Drawable.ic_white_check);
                    check.SetColorFilter(TitleColor, PorterDuff.Mode.SrcAtop);
                    var checkLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    checkLp.Gravity = GravityFlags.Top;
                    stripe.AddView(check);

                    var value = ln.Substring(2);
                    var bullet = new TextView(layout.Context);
                    var bulletLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    bulletLp.Gravity = GravityFlags.Top;
                    bulletLp.Weight = 1;
                    bulletLp.MarginStart = (int) layout.Context.Resources.GetDimension(Resource.Dimension.common_size_micro);
                    // The cast happens before the division, so integer division applies: an 8 px
                    // micro size gives a 2 px offset for the bullet text.
                    bulletLp.TopMargin = (int) layout.Context.Resources.GetDimension(Resource.Dimension.common_size_micro) / 4;
                    bullet.LayoutParameters = bulletLp;
                    bullet.SetTextColor(TextColor);
                    bullet.SetTextSize(ComplexUnitType.Sp, TextFontSize);
                    bullet.SetText(value, TextView.BufferType.Normal);
                    stripe.AddView(bullet);

                    layout.AddView(stripe);
                }
                else if (ln[0] == '[' && ButtonPattern != null)
                {
                    var m = ButtonPattern.Match(ln);
                    // For this pattern a successful match always has three groups: the whole match
                    // plus label and action.
                    if (m.Success && m.Groups.Count == 3)
                    {
                        var button = new TextView(layout.Context);
                        var bottonLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                            ViewGroup.LayoutParams.WrapContent);
                        bottonLp.Gravity = GravityFlags.CenterHorizontal;
                        bottonLp.TopMargin = marginSize * 2;
                        button.LayoutParameters = bottonLp;
                        button.SetPadding(marginSize * 2, marginSize / 2, marginSize * 2, marginSize / 2);
                        button.StyleActionButtonSettings(3);
                        // This padding is applied after StyleActionButtonSettings, so it is the
                        // one in effect: with marginSize 8 px, 8 px left and right and 4 px top
                        // and bottom.
                        button.SetPadding(marginSize * 1, marginSize / 2, marginSize * 1, marginSize / 2);
                        button.SetAllCaps(false);
                        button.SetTextColor(ButtonTextColor);
                        button.SetTextSize(ComplexUnitType.Sp, ButtonFontSize);
                        button.SetText(m.Groups[1].Value, TextView.BufferType.Normal);
                        var action = m.Groups[2].Value;
                        // action is declared inside the loop, so each button's closure keeps its
                        // own value; a null handler makes taps do nothing.
                        button.Click += (sender, e) => { clickHandler?.Invoke(action); };
                        layout.AddView(button);
                    }
                }
                else
                {
                    // Unlike the other branches, the whole line is shown, prefix characters
                    // included.
                    var value = ln;
                    var label = new TextView(layout.Context);
                    var infoLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    infoLp.Gravity = GravityFlags.CenterHorizontal;
                    infoLp.TopMargin = marginSize * 2;
                    infoLp.MarginStart = marginSize;
                    infoLp.MarginEnd = marginSize;
                    label.LayoutParameters = infoLp;
                    label.Gravity = GravityFlags.CenterHorizontal;
                    label.SetTextColor(TextColor);
                    label.SetTextSize(ComplexUnitType.Sp, TextFontSize);
                    label.SetText(value, TextView.BufferType.Normal);
                    layout.AddView(label);
                }
            }
        }
    }
}
