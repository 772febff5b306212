/*
 * Recolors a TextInputLayout by writing its private hint color fields through Java reflection and
 * by tinting its EditText's background and text highlight. The field names must exist in the
 * TextInputLayout class in use.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Widget;
using Java.Lang.Reflect;

namespace chat.Droid.App.Common.Extensions
{
    public static class TextInputLayoutExtensions
    {
        public static void SetAccentColor(this TextInputLayout til, Color normalColor, Color focusedColor)
        {
            // GetDeclaredField throws NoSuchFieldException when the named private field is not
            // declared on this class; Accessible is needed before Set on private members.
            Field fldCursorDrawableRes = til.Class.GetDeclaredField("mDefaultTextColor");
            fldCursorDrawableRes.Accessible = true;
            fldCursorDrawableRes.Set(til, new ColorStateList(new[] { new int[1] }, new int[] { (int)normalColor }));

            Field fldHighlightColor = til.Class.GetDeclaredField("mFocusedTextColor");
            fldHighlightColor.Accessible = true;
            fldHighlightColor.Set(til, new ColorStateList(new[] { new int[1] }, new int[] { (int)normalColor }));

            var states = new[]
            {
                new[] {Android.Resource.Attribute.StateEnabled},
                new[] {Android.Resource.Attribute.StateFocused}
            };

            var colors = new[] {(int) normalColor, (int) focusedColor};

            // The tint list maps the enabled and focused states to normalColor and focusedColor,
            // in that spec order.
            til.EditText.BackgroundTintList = new ColorStateList(states, colors);

            til.EditText.SetHighlightColor(focusedColor);
        }
    }
}
