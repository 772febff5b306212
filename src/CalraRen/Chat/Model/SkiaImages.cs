using System;
using System.IO;
using System.Linq;
using CalraRen.Chat.Utils;
using SkiaSharp;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// The image cache's platform part for SkiaSharp bitmaps.
    /// </summary>
    public class SKBitmapUtils : ImageUtils<SKBitmap>
    {
        public enum ImageOrientation
        {
            Up,
            RotateCw0,
            RotateCw90,
            Rotate180,
            RotateCcw90
        }

        private readonly float density;
        private readonly SKBitmap noImage = new SKBitmap(1, 1);

        public SKBitmapUtils(float density)
        {
            this.density = density > 0 ? density : 1;
        }

        public override SKBitmap NoImage => noImage;
        public override float DeviceScale => density;
        public override float GetWidth(SKBitmap image) => image.Width;
        public override float GetHeight(SKBitmap image) => image.Height;
        public override float GetPixelScale(SKBitmap image) => 1;

        /// <summary>
        /// The first frame of an animated PNG; null when the data is not an image.
        /// </summary>
        public override SKBitmap ConvertToImage(Stream imageData, float pixelScale = 0)
        {
            using (var ms = new MemoryStream())
            {
                imageData.CopyTo(ms);
                return SKBitmap.Decode(ms.ToArray());
            }
        }

        /// <summary>
        /// Scales down to newWidth device-independent pixels, keeping the aspect; narrower images
        /// stay as they are.
        /// </summary>
        public override SKBitmap ScaleWidth(SKBitmap image, float newWidth, float pixelScale = 0)
        {
            var scale = pixelScale > 0 ? pixelScale : density;
            var width = (int) (newWidth * scale);
            return image == null || width <= 0 || image.Width <= width ? image : ScaleBitmapToWidth(image, width);
        }

        /// <summary>
        /// Decodes the file and turns it upright by its EXIF orientation.
        /// </summary>
        public static SKBitmap LoadBitmapWithRotation(string path)
        {
            using (var codec = SKCodec.Create(path))
            {
                if (codec == null)
                {
                    return null;
                }
                var bitmap = SKBitmap.Decode(codec);
                return RotateIfNeeded(bitmap, FromOrigin(codec.EncodedOrigin));
            }
        }

        private static ImageOrientation FromOrigin(SKEncodedOrigin origin)
        {
            switch (origin)
            {
                case SKEncodedOrigin.RightTop:
                    return ImageOrientation.RotateCw90;
                case SKEncodedOrigin.BottomRight:
                    return ImageOrientation.Rotate180;
                case SKEncodedOrigin.LeftBottom:
                    return ImageOrientation.RotateCcw90;
                default:
                    return ImageOrientation.Up;
            }
        }

        /// <summary>
        /// A new bitmap turned by the orientation; the same bitmap when no turn is needed.
        /// </summary>
        public static SKBitmap RotateIfNeeded(SKBitmap bitmap, ImageOrientation orientation)
        {
            if (bitmap == null)
            {
                return null;
            }
            float degrees;
            switch (orientation)
            {
                case ImageOrientation.RotateCw90:
                    degrees = 90;
                    break;
                case ImageOrientation.Rotate180:
                    degrees = 180;
                    break;
                case ImageOrientation.RotateCcw90:
                    degrees = 270;
                    break;
                default:
                    return bitmap;
            }
            var sideways = degrees != 180;
            var rotated = new SKBitmap(sideways ? bitmap.Height : bitmap.Width, sideways ? bitmap.Width : bitmap.Height);
            using (var canvas = new SKCanvas(rotated))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(rotated.Width / 2f, rotated.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.Translate(-bitmap.Width / 2f, -bitmap.Height / 2f);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            return rotated;
        }

        /// <summary>
        /// A new bitmap width pixels wide with the same aspect.
        /// </summary>
        public static SKBitmap ScaleBitmapToWidth(SKBitmap bitmap, int width)
        {
            if (bitmap == null || width <= 0)
            {
                return bitmap;
            }
            var height = Math.Max(1, (int) Math.Round((double) bitmap.Height * width / bitmap.Width));
            return bitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High);
        }
    }

    /// <summary>
    /// Drawing helpers for avatars, thumbnails and borders.
    /// </summary>
    public static class SkiaImageExtensions
    {
        public const int ThumbnailWidth = 320;
        private static readonly SKColor BorderColor = new SKColor(0xAA, 0xAA, 0xAA);
        private static readonly ThemeColor DefaultUserpicText = new ThemeColor(255, 255, 255, 255);
        private static readonly ThemeColor DefaultUserpicBackground = new ThemeColor(0x1B, 0x78, 0xE0, 255);

        private static SKColor ToSKColor(this ThemeColor color) => new SKColor(color.R, color.G, color.B, color.A);

        /// <summary>
        /// A circle width pixels across holding the text (or the picture imageForText gives for
        /// it), the text drawn alpha of the height.
        /// </summary>
        public static SKBitmap UserpicImage(this string initials, int width, Func<string, SKBitmap> imageForText,
            ThemeColor textColor = null, ThemeColor backgroundColor = null, float alpha = 0.5f)
        {
            width = Math.Max(1, width);
            var bitmap = new SKBitmap(width, width);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint {IsAntialias = true})
            {
                canvas.Clear(SKColors.Transparent);
                paint.Color = (backgroundColor ?? DefaultUserpicBackground).ToSKColor();
                canvas.DrawCircle(width / 2f, width / 2f, width / 2f, paint);

                var picture = imageForText?.Invoke(initials);
                if (picture != null)
                {
                    var size = width * alpha;
                    var offset = (width - size) / 2;
                    canvas.DrawBitmap(picture, SKRect.Create(offset, offset, size, size), paint);
                }
                else if (!string.IsNullOrEmpty(initials))
                {
                    paint.Color = (textColor ?? DefaultUserpicText).ToSKColor();
                    paint.TextAlign = SKTextAlign.Center;
                    paint.TextSize = width * alpha * 0.8f;
                    var bounds = new SKRect();
                    paint.MeasureText(initials, ref bounds);
                    canvas.DrawText(initials, width / 2f, width / 2f - bounds.MidY, paint);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// The bitmap in a round frame: a grey ring two pixels wide round it.
        /// </summary>
        public static SKBitmap BorderedBitmap(this SKBitmap bitmap)
        {
            return BorderedBitmapDeterminedThickness(bitmap, 2, BorderColor);
        }

        /// <summary>
        /// The bitmap clipped to a circle with a ring of the colour thickness pixels wide round
        /// it; the result is 2 * thickness larger on each side.
        /// </summary>
        public static SKBitmap BorderedBitmapDeterminedThickness(this SKBitmap bitmap, int thickness, SKColor color)
        {
            if (bitmap == null)
            {
                return null;
            }
            var size = Math.Max(bitmap.Width, bitmap.Height) + 2 * thickness;
            var result = new SKBitmap(size, size);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint {IsAntialias = true, Color = color})
            using (var clip = new SKPath())
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawCircle(size / 2f, size / 2f, size / 2f, paint);
                clip.AddCircle(size / 2f, size / 2f, size / 2f - thickness);
                canvas.ClipPath(clip, SKClipOperation.Intersect, true);
                canvas.DrawBitmap(bitmap, (size - bitmap.Width) / 2f, (size - bitmap.Height) / 2f);
            }
            return result;
        }

        /// <summary>
        /// A circle size pixels across in the background colour (transparent when null) with the
        /// bitmap in it: cropped to the circle when clipToCircle, else drawn inside it and tinted
        /// with the foreground colour when there is one. A null bitmap gives the plain circle.
        /// </summary>
        public static SKBitmap RoundedBorderlessBitmap(this SKBitmap bitmap, int size, ThemeColor foreground,
            ThemeColor background, bool clipToCircle)
        {
            size = Math.Max(1, size);
            var result = new SKBitmap(size, size);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint {IsAntialias = true, FilterQuality = SKFilterQuality.High})
            {
                canvas.Clear(SKColors.Transparent);
                if (background != null)
                {
                    paint.Color = background.ToSKColor();
                    canvas.DrawCircle(size / 2f, size / 2f, size / 2f, paint);
                }
                if (bitmap != null)
                {
                    if (foreground != null)
                    {
                        paint.ColorFilter = SKColorFilter.CreateBlendMode(foreground.ToSKColor(), SKBlendMode.SrcIn);
                    }
                    if (clipToCircle)
                    {
                        using (var clip = new SKPath())
                        {
                            clip.AddCircle(size / 2f, size / 2f, size / 2f);
                            canvas.ClipPath(clip, SKClipOperation.Intersect, true);
                            canvas.DrawBitmap(bitmap, SKRect.Create(0, 0, size, size), paint);
                        }
                    }
                    else
                    {
                        var inner = size / (float) Math.Sqrt(2);
                        var offset = (size - inner) / 2;
                        canvas.DrawBitmap(bitmap, SKRect.Create(offset, offset, inner, inner), paint);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// PNG for Original, JPEG of falling quality for Normal and Medium; positioned at 0.
        /// </summary>
        public static Stream ToStream(this SKBitmap bitmap, ImageQuality quality = ImageQuality.Original)
        {
            var stream = new MemoryStream();
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = quality == ImageQuality.Original
                       ? image.Encode(SKEncodedImageFormat.Png, 100)
                       : image.Encode(SKEncodedImageFormat.Jpeg, quality == ImageQuality.Normal ? 85 : 70))
            {
                data.SaveTo(stream);
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// A copy ThumbnailWidth pixels wide; the bitmap itself when it is no wider.
        /// </summary>
        public static SKBitmap GetThumbnail(this SKBitmap bitmap)
        {
            return bitmap == null || bitmap.Width <= ThumbnailWidth
                ? bitmap
                : SKBitmapUtils.ScaleBitmapToWidth(bitmap, ThumbnailWidth);
        }

        /// <summary>
        /// A copy with a play button drawn in its middle, for video thumbnails.
        /// </summary>
        public static SKBitmap AddVideoPlay(this SKBitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            var result = bitmap.Copy();
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint {IsAntialias = true})
            using (var triangle = new SKPath())
            {
                var radius = Math.Min(result.Width, result.Height) / 6f;
                var cx = result.Width / 2f;
                var cy = result.Height / 2f;
                paint.Color = new SKColor(0, 0, 0, 0x88);
                canvas.DrawCircle(cx, cy, radius, paint);
                triangle.MoveTo(cx - radius * 0.35f, cy - radius * 0.5f);
                triangle.LineTo(cx + radius * 0.55f, cy);
                triangle.LineTo(cx - radius * 0.35f, cy + radius * 0.5f);
                triangle.Close();
                paint.Color = SKColors.White;
                canvas.DrawPath(triangle, paint);
            }
            return result;
        }

        public static SKBitmap RotateIfNeeded(this SKBitmap bitmap, SKBitmapUtils.ImageOrientation orientation)
        {
            return SKBitmapUtils.RotateIfNeeded(bitmap, orientation);
        }

        public static SKBitmap ScaleBitmapToWidth(this SKBitmap bitmap, int width)
        {
            return SKBitmapUtils.ScaleBitmapToWidth(bitmap, width);
        }
    }
}
