/*
 * Makes a span of text run an action on tap. The base draw state is not applied, so the text keeps
 * its normal color and stays without underline.
 */
using Android.Graphics;
using Android.Text.Style;
using Android.Views;

namespace chat.Droid.Framework
{
    public class TextClickSpan : ClickableSpan
    {
        private readonly System.Action action;

        public TextClickSpan(System.Action action)
        {
            this.action = action;
        }

        public override void OnClick(View widget)
        {
            action.Invoke();
        }

        public override void UpdateDrawState(Android.Text.TextPaint ds)
        {
            ds.UnderlineText = false;
        }
    }
}
