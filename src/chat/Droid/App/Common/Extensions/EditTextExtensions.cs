/*
 * Tints an EditText's background drawable with one color while unfocused and another while
 * focused, switching on each focus change.
 */
using Android.Graphics;
using Android.Widget;
using Android.Views;

namespace chat.Droid.App.Common.Extensions
{
    public static class EditTextExtensions
    {
        public static void SetUnderlineColors(this EditText editText, Color normalColor, Color focusColor)
        {
            // Applied at once so the unfocused tint shows before any focus event fires; SrcAtop
            // recolors only the drawable's drawn pixels.
            editText.Background.SetColorFilter(normalColor, PorterDuff.Mode.SrcAtop);
            editText.FocusChange += (object s, View.FocusChangeEventArgs e) =>
            {
                if (e.HasFocus)
                    editText.Background.SetColorFilter(focusColor, PorterDuff.Mode.SrcAtop);
                else
                    editText.Background.SetColorFilter(normalColor, PorterDuff.Mode.SrcAtop);
            };
        }
    }
}
