/*
 * Bridges SkiaSharp and Android bitmaps. The extension methods convert an image cache task's
 * SKImage or SKBitmap result to an Android Bitmap and set it on an ImageView, skipping null
 * results. GetSKBitmapFromBitmap converts in the other direction.
 */
using Android.Graphics;
using CalraRen.Chat.Model;
using SkiaSharp;
using SkiaSharp.Views.Android;

namespace chat.Droid.Framework
{
	public static class SkiaUtilities
	{
		public static void SetToImageView(this CalraRen.Chat.Model.ImageCacheTask< SKImage> self, Android.Widget.ImageView imageView)
		{
			self.Consumer(x =>
			{
				if (x != null)
				{
					imageView.SetImageBitmap(x.ToBitmap());
				}
			});
		}

		public static void SetToImageView(this CalraRen.Chat.Model.ImageCacheTask< SKBitmap> self, Android.Widget.ImageView imageView)
		{
			self.Consumer(x =>
			{
				if (x != null)
				{
					imageView.SetImageBitmap(x.ToBitmap());
				}
			});
		}

		public static void SetRoundedToImageView(this CalraRen.Chat.Model.ImageCacheTask< SKBitmap> self, Android.Widget.ImageView imageView)
		{
			self.Consumer(x =>
			{
				if (x != null)
				{
					SKBitmap rounded = x.BorderedBitmap();
					imageView.SetImageBitmap(rounded.ToBitmap());
				}
			});
		}

		/// <summary>
		/// Returns null for a null bitmap. Otherwise the source is recycled and disposed after
		/// conversion, so the caller must not use it again.
		/// </summary>
		public static SKBitmap GetSKBitmapFromBitmap(this Bitmap bitmap)
		{
			if (bitmap == null) return null;
			var skBitmap = AndroidExtensions.ToSKBitmap(bitmap);
			bitmap.Recycle();
			bitmap.Dispose();
			return skBitmap;
		}
	}
}
