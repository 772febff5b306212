/*
 * Blur view that catches any exception thrown while it is being detached from its window. The
 * exception message and the view's context text go into one new exception, which is logged and
 * reported to App Center Crashes instead of being rethrown.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using FiveHundredPixels;
using CalraRen.Chat.Logging;
using Microsoft.AppCenter.Crashes;
using Exception = System.Exception;

namespace chat.Droid.App.Common.Extensions
{
	public class EvdavanBlurView : BlurringView
	{
		/// <summary>
		/// Kept only so its text can be added to the error message when detaching fails.
		/// </summary>
		readonly Context context;
		static readonly Logger Log = new Logger(typeof(EvdavanBlurView));

		public EvdavanBlurView(Context context) : base(context)
		{
			this.context = context;
		}

		public EvdavanBlurView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.context = context;
		}

		public EvdavanBlurView(Context context, int rad, int fac, Color overlayColor) : base(context, rad, fac, overlayColor)
		{
			this.context = context;
		}

		protected override void OnDetachedFromWindow()
		{
			try
			{
				base.OnDetachedFromWindow();

			}
			catch (Exception e)
			{
				var ex = new Exception($"{e.Message}: {context?.ToString()}");
				Log.Error(ex.Message);
				Crashes.TrackError(ex);
			}
		}
	}
}
