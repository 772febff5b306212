/*
 * Builds a ColorStateList for switch parts from an on color and an off color.
 */
using Android.Content.Res;
using Android.Graphics;

namespace chat.Droid.App.Common.Extensions
{
    static class SwitchExtensions
    {
        public static ColorStateList SwitchColorStateList(this Color onColor, Color offColor)
        {
            // The first matching spec wins: checked gives onColor, unchecked offColor, and the
            // empty spec catches any other state.
            return new ColorStateList(
                new [] {
                    new [] { Android.Resource.Attribute.StateChecked },
                    new [] { -Android.Resource.Attribute.StateChecked },
                    new int[0]
                },
                new[] { (int)onColor, (int)offColor, (int)offColor }
            );
        }
    }
}
