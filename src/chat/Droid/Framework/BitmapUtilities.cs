/*
 * Decodes, samples, crops, scales and decorates Android bitmaps. The sample-size helpers pick an
 * InSampleSize from bounds read by a bounds-only decode. The rect helpers then map a source region
 * onto a target box for CROP or FIT, and CreateScaledBitmap draws that mapping. Several helpers
 * recycle the bitmap they are given, so the caller hands over ownership. BitmapImageUtils keeps
 * images as raw bytes and decodes them only when SetBitmapImageBytes puts them into an ImageView,
 * which SetToImageView triggers when a cached image task delivers bytes.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Interop;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;

namespace chat.Droid.Framework
{
	public static class BitmapUtilities
	{
		/// <summary>
		/// Checks whether bmp's existing allocation can hold the image that options describe. The
		/// size is the bounds divided by InSampleSize, times the bytes per pixel of bmp's own
		/// config. For example, 1000x800 at sample 2 in Argb8888 needs 500*400*4 = 800000 bytes,
		/// which is compared with AllocationByteCount. InSampleSize must be nonzero because it is a
		/// divisor.
		/// </summary>
		public static bool IsInBitmapUsable(this Bitmap bmp, BitmapFactory.Options options)
		{
			var imageWidth = options.OutWidth / options.InSampleSize;
			var imageHeight = options.OutHeight / options.InSampleSize;

			var inBitmapSize = imageWidth * imageHeight * bmp.GetConfig().BytesPerPixel();
			var allocatedMemorySize = bmp.AllocationByteCount;
			return inBitmapSize <= allocatedMemorySize;
		}

		/// <summary>
		/// Any config other than the three named here, such as Alpha8, counts as 1 byte.
		/// </summary>
		private static int BytesPerPixel(this Bitmap.Config config)
		{
			if (config == Bitmap.Config.Argb8888) return 4;
			if (config == Bitmap.Config.Rgb565 || config == Bitmap.Config.Argb4444) return 2;
			return 1;
		}

		/// <summary>
		/// When the task delivers bytes, the platform's BitmapImageUtils decodes and fits them into
		/// the view. A null result leaves the view unchanged.
		/// </summary>
		public static void SetToImageView(this ImageCacheTask<byte[]> self, ImageView imageView)
		{
			self.Consumer(x =>
			{
				if (x != null)
				{
					var imageUtils = (ChatApp.Instance.Platform as chat.Droid.App.AndroidPlatform).BitmapImageUtils;
					imageUtils.SetBitmapImageBytes(x, imageView);
				}
			});
		}

		public enum ScalingLogic
		{
			CROP,
			FIT
		}

		public static SortedList InBitmaps = new SortedList();

		/// <summary>
		/// The first pass uses InJustDecodeBounds, which only fills OutWidth and OutHeight without
		/// allocating pixels. The second pass decodes at the sample size derived from those bounds.
		/// </summary>
		public static Bitmap DecodeResource(Resources res, int resId, int dstWidth, int dstHeight, ScalingLogic scalingLogic)
		{
			var options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;
			BitmapFactory.DecodeResource(res, resId, options);
			options.InJustDecodeBounds = false;
			options.InSampleSize = CalculateSampleSize(options.OutWidth, options.OutHeight, dstWidth, dstHeight, scalingLogic);
			return BitmapFactory.DecodeResource(res, resId, options);
		}

		/// <summary>
		/// The output takes dstRect's size, so with FIT it can be smaller than requested on one
		/// side. The input bitmap is recycled and must not be used afterwards.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap unscaledBitmap, int dstWidth, int dstHeight, ScalingLogic scalingLogic)
		{
			var srcRect = CalculateSrcRect(unscaledBitmap.Width, unscaledBitmap.Height, dstWidth, dstHeight, scalingLogic);
			var dstRect = CalculateDstRect(unscaledBitmap.Width, unscaledBitmap.Height, dstWidth, dstHeight, scalingLogic);
			var scaledBitmap = Bitmap.CreateBitmap(dstRect.Width(), dstRect.Height(), Bitmap.Config.Argb8888);
			var canvas = new Canvas(scaledBitmap);
			canvas.DrawBitmap(unscaledBitmap, srcRect, dstRect, new Paint(PaintFlags.FilterBitmap));
			unscaledBitmap.Recycle();
			return scaledBitmap;
		}

		/// <summary>
		/// FIT divides along the side that fills the target first, and CROP divides along the other
		/// side. For a 4000x3000 source and a 400x400 target the source is wider, so FIT gives
		/// 4000/400 = 10 and CROP gives 3000/400 = 7. A source smaller than the target yields 0,
		/// which BitmapFactory treats as 1.
		/// </summary>
		public static int CalculateSampleSize(int srcWidth, int srcHeight, int dstWidth, int dstHeight, ScalingLogic scalingLogic)
		{
			if (scalingLogic == ScalingLogic.FIT)
			{
				var srcAspect = (float)srcWidth / (float)srcHeight;
				var dstAspect = (float)dstWidth / (float)dstHeight;
				if (srcAspect > dstAspect)
				{
					return srcWidth / dstWidth;
				}
				else
				{
					return srcHeight / dstHeight;
				}
			}
			else
			{
				var srcAspect = (float)srcWidth / (float)srcHeight;
				var dstAspect = (float)dstWidth / (float)dstHeight;
				if (srcAspect > dstAspect)
				{
					return srcHeight / dstHeight;
				}
				else
				{
					return srcWidth / dstWidth;
				}
			}
		}

		/// <summary>
		/// For CROP this cuts a centred region that has the target's aspect ratio. For 4000x3000
		/// into 400x400 the slice is 3000 wide and starts at (4000-3000)/2 = 500, giving (500, 0,
		/// 3500, 3000).
		/// </summary>
		public static Rect CalculateSrcRect(int srcWidth, int srcHeight, int dstWidth, int dstHeight, ScalingLogic scalingLogic)
		{
			if (scalingLogic == ScalingLogic.CROP)
			{
				var srcAspect = srcWidth / (float)srcHeight;
				var dstAspect = dstWidth / (float)dstHeight;
				if (srcAspect > dstAspect)
				{
					var srcRectWidth = (int)(srcHeight * dstAspect);
					var srcRectLeft = (srcWidth - srcRectWidth) / 2;
					return new Rect(srcRectLeft, 0, srcRectLeft + srcRectWidth, srcHeight);
				}
				else
				{
					var srcRectHeight = (int)(srcWidth / dstAspect);
					var scrRectTop = (srcHeight - srcRectHeight) / 2;
					return new Rect(0, scrRectTop, srcWidth, scrRectTop + srcRectHeight);
				}
			}
			else
			{
				return new Rect(0, 0, srcWidth, srcHeight);
			}
		}

		/// <summary>
		/// For FIT the target is shrunk to the source's aspect ratio and anchored at the top-left,
		/// so 4000x3000 into 400x400 gives (0, 0, 400, 300).
		/// </summary>
		public static Rect CalculateDstRect(int srcWidth, int srcHeight, int dstWidth, int dstHeight, ScalingLogic scalingLogic)
		{
			if (scalingLogic == ScalingLogic.FIT)
			{
				var srcAspect = (float)srcWidth / (float)srcHeight;
				var dstAspect = (float)dstWidth / (float)dstHeight;
				if (srcAspect > dstAspect)
				{
					return new Rect(0, 0, dstWidth, (int)(dstWidth / srcAspect));
				}
				else
				{
					return new Rect(0, 0, (int)(dstHeight * srcAspect), dstHeight);
				}
			}
			else
			{
				return new Rect(0, 0, dstWidth, dstHeight);
			}
		}

		/// <summary>
		/// The result is 2 px larger than the input and adds a rounded mask, a stroke border and a
		/// translucent shadow. When round is set, the corner radius is half the height, so a square
		/// image becomes a circle. The input bitmap is recycled.
		/// </summary>
		public static Bitmap BorderedBitmap(this Bitmap bitmap, Context context, bool round)
		{
			var rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
			var strokeWidth = 2; // in px
			var rect2 = new Rect(0, 0, bitmap.Width + strokeWidth, bitmap.Height + strokeWidth);
			var bmp = Bitmap.CreateBitmap(rect2.Width(), rect2.Height(), Bitmap.Config.Argb8888);
			var canvas = new Canvas(bmp);
			const string borderColor = "#ffffff";
			var paint = new Paint(PaintFlags.AntiAlias)
			{
				FilterBitmap = true,
				Dither = true
			};
			canvas.DrawARGB(0, 0, 0, 0);
			var rectForBorderedImage = new Rect(rect);
			// The image area is shifted by the stroke width and shrunk by 5 dp on each side, which
			// keeps the picture inside the border.
			var inset = ApplicationUtilities.ConvertDpToPixels(5);
			rectForBorderedImage.Offset(strokeWidth, strokeWidth);
			rectForBorderedImage.Inset(inset, inset);
			var xy = round ? rect.Height() / 2 : 0;
			canvas.DrawRoundRect(new RectF(rectForBorderedImage), xy, xy, paint);
			paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
			paint.SetColorFilter(new PorterDuffColorFilter(Android.Graphics.Color.ParseColor(borderColor), PorterDuff.Mode.SrcAtop));
			var strokeOffset = strokeWidth * 0.5f; // offset by half of stroke width to ensure bitmap doesn't overlap the border when drawn
			var borderPaint = new Paint(PaintFlags.AntiAlias);
			borderPaint.SetStyle(Paint.Style.Stroke);
			borderPaint.StrokeWidth = strokeWidth;
			borderPaint.Color = Android.Graphics.Color.ParseColor("#AAAAAA");

			var rectForBorder = new RectF(rect2);
			rectForBorder.Inset(strokeOffset, strokeOffset);
			var xyz = round ? rectForBorder.Height() / 2f : strokeWidth * 2;
			canvas.DrawRoundRect(rectForBorder, xyz, xyz, borderPaint);
			//Add drop shadow

			var paint2 = new Paint(PaintFlags.AntiAlias);
			paint2.SetStyle(Paint.Style.Fill);
			paint2.Color = Android.Graphics.Color.ParseColor("#88000000");
			// DstOver paints the shadow behind what is already on the canvas, so it must be drawn
			// after the mask and the border.
			paint2.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.DstOver));

			var dropshadow = new RectF(0, 0, bitmap.Width, bitmap.Height);
			dropshadow.Offset(strokeOffset, strokeOffset);
			var xyz1 = round ? dropshadow.Height() / 2f : strokeWidth * 2;
			canvas.DrawRoundRect(dropshadow, xyz1, xyz1, paint2);

			// The bitmap is drawn last so that SrcIn limits it to pixels already covered on the
			// canvas.
			canvas.DrawBitmap(bitmap, rect, rectForBorderedImage, paint);
			bitmap.Recycle();

			return bmp;
		}

		/// <summary>
		/// Doubles the sample size while both sides divided by it still reach the request. For
		/// 4000x3000 with a 500x500 request, 2 gives 2000x1500, 4 gives 1000x750, and 8 gives
		/// 500x375, which ends the loop and returns 8. An image no larger than the request on
		/// either side keeps 1.
		/// </summary>
		public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Raw height and width of image
			var height = options.OutHeight;
			var width = options.OutWidth;
			var inSampleSize = 1;

			if (height > reqHeight || width > reqWidth)
			{
				// Calculate ratios of height and width to requested height and width
				while ((height / inSampleSize) >= reqHeight && (width / inSampleSize) >= reqWidth)
				{
					inSampleSize *= 2;
				}
			}

			return inSampleSize;
		}

		/// <summary>
		/// Expects options already filled by a bounds-only decode. The returned PNG stream is
		/// rewound to the start and belongs to the caller, while the decoded bitmap is disposed
		/// here.
		/// </summary>
		public static async Task<Stream> LoadScaledDownBmpForDisplayAsync(Stream stream, BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
			options.InJustDecodeBounds = false;
			using (var bmp = await BitmapFactory.DecodeStreamAsync(stream, new Rect(0, 0, reqWidth, reqHeight), options))
			{
				var bmpStream = new MemoryStream();
				bmp.Compress(Bitmap.CompressFormat.Png, 100, bmpStream);
				bmpStream.Position = 0;
				return bmpStream;
			}
		}
	}

	public class BitmapImageUtils : ImageUtils< byte[]>
	{
		private static readonly Logger Log = new Logger(typeof(BitmapImageUtils));

		private readonly Context context;
		private readonly DisplayMetrics dm;

		private readonly int gestureThresholdPx;
		private readonly float deviceScale = 1.0f;
		private readonly float gestureThresholdDp = 16;

		public BitmapImageUtils(Context context)
		{
			this.context = context;
			dm = new DisplayMetrics();
			this.context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.GetMetrics(dm);
			// Half the screen width in pixels, for example 540 on a 1080 px display.
			// SetBitmapImageBytes fits images into a square of this side.
			gestureThresholdPx = (int) (dm.WidthPixels / 2);
		}

		private readonly byte[] noImage = new byte[10];
		public override byte[] NoImage => noImage;

		/// <summary>
		/// Width, height and pixel scale are always 1; the bytes are not inspected.
		/// </summary>
		public override float GetWidth(byte[] image)
		{
			return 1;
		}

		public override float GetHeight(byte[] image)
		{
			return 1;
		}

		public override float GetPixelScale(byte[] image)
		{
			return 1;
		}

		public override float DeviceScale => deviceScale;

		/// <summary>
		/// Null bytes clear the image view. Any exception, such as one from undecodable data, is
		/// logged by its message and not rethrown.
		/// </summary>
		public void SetBitmapImageBytes(byte[] bytes, ImageView imageView)
		{
			try
			{
				var bitmap = bytes != null ? BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length) : null;
				var resizedBitmap = bitmap != null ? BitmapUtilities.CreateScaledBitmap(bitmap, gestureThresholdPx, gestureThresholdPx, BitmapUtilities.ScalingLogic.FIT) : null;
				imageView.SetImageBitmap(resizedBitmap);
				bitmap?.Recycle();
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
			}
		}

		public override byte[] ConvertToImage(Stream imageData, float pixelScale = 0)
		{
			using (var ms = new MemoryStream())
			{
				imageData.CopyTo(ms);
				ms.Flush();
				return ms.ToArray();
			}
		}

		public override byte[] ScaleWidth(byte[] image, float newWidth, float pixelScale = 0)
		{
			return image;
		}
	}
}
