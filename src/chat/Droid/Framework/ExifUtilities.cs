/*
 * Applies EXIF orientation to images, either by rotating a decoded bitmap's pixels or by rotating
 * an ImageView. LayoutListener turns an Action into a global layout callback.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using ChatApp = CalraRen.Chat.ChatApp;

namespace chat.Droid.Framework
{
	internal static class ExifRotation
	{
		/// <summary>
		/// Inside ExifRotateBitmap, the parameter with the same name hides this field.
		/// </summary>
		private static BitmapFactory.Options options = new BitmapFactory.Options();

		/// <summary>
		/// Reads the exif rotation tag and returns the bitmap rotated accordingly.
		/// </summary>
		public static Bitmap ExifRotateBitmap(string filePath, BitmapFactory.Options options = null)
		{
			// Returns null when the file can't be decoded. A missing orientation tag defaults to
			// Normal, which means 0 degrees, and the original bitmap is returned.
			var bitmap = BitmapFactory.DecodeFile(filePath, options);
			if (bitmap == null)
			{
				return null;
			}

			var exif = new ExifInterface(filePath);
			var rotation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int) Android.Media.Orientation.Normal);
			var rotationInDegrees = ExifToDegrees(rotation);
			if (rotationInDegrees == 0)
			{
				return bitmap;
			}

			using (var matrix = new Matrix())
			{
				matrix.PreRotate(rotationInDegrees);

				int width = bitmap.Width, height = bitmap.Height;
				// When options are given, their OutWidth and OutHeight bound the source region
				// instead of the decoded bitmap's size.
				if (options != null)
				{
					width = options.OutWidth;
					height = options.OutHeight;
				}

				var rotatedImg = Bitmap.CreateBitmap(bitmap, 0, 0, width, height, matrix, true);
				bitmap.Recycle();
				bitmap.Dispose();
				bitmap = null;
				return rotatedImg;
			}
		}

		/// <summary>
		/// Rotates the image view according to the exif orientation of the thumbnail.
		/// </summary>
		/// <returns>Bitmap.</returns>
		public static Bitmap RotateThumbnail(Bitmap bmp, ExifInterface exif, ImageView imageView)
		{
			var rotation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int) Android.Media.Orientation.Normal);
			var rotationInDegrees = ExifToDegrees(rotation);

			// Rotates the view rather than the pixels, and posts the change to the view's message
			// queue. bmp is returned untouched.
			imageView.Post(() => { imageView.Rotation = rotationInDegrees; });
			return bmp;
		}


		/// <summary>
		/// Only the three plain rotations map to degrees. Flips, transposes and unknown values give
		/// 0.
		/// </summary>
		private static int ExifToDegrees(int exifOrientation)
		{
			switch (exifOrientation)
			{
				case (int) Android.Media.Orientation.Rotate90: return 90;
				case (int) Android.Media.Orientation.Rotate180: return 180;
				case (int) Android.Media.Orientation.Rotate270: return 270;
				default: return 0;
			}
		}
	}

	public class LayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
	{
		private readonly Action action;

		public LayoutListener(Action action)
		{
			this.action = action;
		}

		/// <summary>
		/// Runs on every global layout pass until the listener is removed from the
		/// ViewTreeObserver.
		/// </summary>
		public void OnGlobalLayout()
		{
			action();
		}
	}
}
