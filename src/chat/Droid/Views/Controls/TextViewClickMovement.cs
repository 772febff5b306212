/*
 * Link movement method for TextViews that sends taps on mailto links to Outlook-specific composing
 * when Outlook is installed, and leaves every other touch to the standard LinkMovementMethod.
 */
using System;

using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

namespace Chat.Droid.Views.Controls
{
	public class TextViewClickMovement : LinkMovementMethod
	{
		static IMovementMethod _instance;

		public static new IMovementMethod Instance
		{
			get { return _instance ?? (_instance = new TextViewClickMovement()); }
		}
		    
		public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
		{
			if (e.Action == MotionEventActions.Up)
			{
				int x = (int)e.GetX();
				int y = (int)e.GetY();

				// Converts the touch point from view coordinates to text layout coordinates by
				// removing padding and adding scroll, then finds the character offset under it.
				x -= widget.TotalPaddingLeft;
				y -= widget.TotalPaddingTop;

				x += widget.ScrollX;
				y += widget.ScrollY;

				var layout = widget.Layout;
				int line = layout.GetLineForVertical(y);
				int off = layout.GetOffsetForHorizontal(line, x);

				var urlSpans = buffer.GetSpans(off, off, Java.Lang.Class.FromType(typeof(Android.Text.Style.URLSpan)));
				if (urlSpans != null && urlSpans.Length != 0)
				{
					var urlSpan = urlSpans[0] as URLSpan;
					if (urlSpan != null && urlSpan.URL.Contains("mailto"))
					{
						// Workaround for Outlook - every other app will open up the mailto: link in their respective compose mail but
						// Outlook needs specific compose stuffs so we use a specific way to compose the email if it's installed.
						var mailService = Cirrious.CrossCore.Mvx.Resolve<Chat.Core.IComposeEmailService>();
						if (mailService.IsOutlookInstalled)
						{
							Android.App.Application.SynchronizationContext.Post(async (_) =>
							{
								var url = urlSpan.URL.Remove(0, "mailto:".Length);
								if (await mailService.SelectOutlookEmail())
								{
									mailService.ComposeOutlookEmail(string.Empty, string.Empty, new[] {url});
								}
								else
								{
									mailService.ComposeEmail(string.Empty, string.Empty, new[] {url});
								}
							}, null);
							// Returning true consumes the tap so the base class does not also open
							// the link; the composing itself runs later on the UI context.
							return true;
						}
					}
				}
			}

			return base.OnTouchEvent(widget, buffer, e);
		}
	}
}
