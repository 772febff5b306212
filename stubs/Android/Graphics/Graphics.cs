// Part of the Android host stand-in: Android.Graphics (Color, Bitmap and Canvas over SkiaSharp, Paint, Rect, Typeface, ...).
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Runtime;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Android.Graphics types (colours, bitmaps, decoding, canvas, paint, geometry, matrix, path,
    /// typeface) implemented over SkiaSharp. A Bitmap wraps an SKBitmap. Canvas, Paint, Rect,
    /// RectF, Matrix and Path turn their state into SkiaSharp objects when drawing, and Paint
    /// builds a fresh SKPaint for each draw call. BitmapFactory reads bytes, probes them with an
    /// SKCodec and decodes them with SKBitmap.Decode.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b)
            : this(255, r, g, b)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public Color(byte r, byte g, byte b)
            : this((int)r, g, b)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
            : this((int)r, g, b, a)
        {
        }

        private static Color Make(int a, int r, int g, int b) => new Color(r, g, b, a);

        public byte A => (byte)((argb >> 24) & 0xff);
        public byte R => (byte)((argb >> 16) & 0xff);
        public byte G => (byte)((argb >> 8) & 0xff);
        public byte B => (byte)(argb & 0xff);

        public int ToArgb() => argb;

        public static Color Argb(int alpha, int red, int green, int blue) => Make(alpha, red, green, blue);

        public static Color Rgb(int red, int green, int blue) => Make(255, red, green, blue);

        public static Color FromArgb(int argb) => new Color(argb);

        public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
        public static int GetRedComponent(int color) => (color >> 16) & 0xff;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
        public static int GetBlueComponent(int color) => color & 0xff;

        /// <summary>#RGB, #ARGB, #RRGGBB, #AARRGGBB or a colour name.</summary>
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
            {
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
            if (colorString[0] == '#')
            {
                var hex = colorString.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    var expanded = "";
                    foreach (var c in hex)
                    {
                        expanded += new string(c, 2);
                    }
                    hex = expanded;
                }
                if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) || (hex.Length != 6 && hex.Length != 8))
                {
                    throw new Java.Lang.IllegalArgumentException("Unknown color");
                }
                if (hex.Length == 6)
                {
                    value |= 0xff000000;
                }
                return new Color(unchecked((int)value));
            }
            switch (colorString.ToLowerInvariant())
            {
                case "black": return Black;
                case "white": return White;
                case "red": return Red;
                case "green": return Green;
                case "blue": return Blue;
                case "gray":
                case "grey": return Gray;
                case "darkgray":
                case "darkgrey": return DarkGray;
                case "lightgray":
                case "lightgrey": return LightGray;
                case "yellow": return Yellow;
                case "cyan":
                case "aqua": return Cyan;
                case "magenta":
                case "fuchsia": return Magenta;
                case "transparent": return Transparent;
                case "teal": return Teal;
                default: throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
        }

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Green => new Color(unchecked((int)0xff00ff00));
        public static Color Blue => new Color(unchecked((int)0xff0000ff));
        public static Color Gray => new Color(unchecked((int)0xff888888));
        public static Color DarkGray => new Color(unchecked((int)0xff444444));
        public static Color LightGray => new Color(unchecked((int)0xffcccccc));
        public static Color Yellow => new Color(unchecked((int)0xffffff00));
        public static Color Cyan => new Color(unchecked((int)0xff00ffff));
        public static Color Magenta => new Color(unchecked((int)0xffff00ff));
        public static Color Teal => new Color(unchecked((int)0xff008080));
        public static Color Orange => new Color(unchecked((int)0xffffa500));
        public static Color Transparent => new Color(0);

        public static implicit operator int(Color c) => c.argb;

        public bool Equals(Color other) => argb == other.argb;

        public override bool Equals(object obj) => obj is Color c && c.argb == argb;

        public override int GetHashCode() => argb;

        public static bool operator ==(Color a, Color b) => a.argb == b.argb;

        public static bool operator !=(Color a, Color b) => a.argb != b.argb;

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public sealed class Bitmap : Java.Lang.Object, Android.OS.IParcelable
    {
        private SKBitmap bitmap;

        private Bitmap(SKBitmap bitmap, Config config)
        {
            this.bitmap = bitmap;
            ConfigValue = config;
        }

        /// <summary>Wraps a SkiaSharp bitmap (the SkiaSharp.Views.Android stand-in uses this).</summary>
        public static Bitmap FromSKBitmap(SKBitmap bitmap) => bitmap == null ? null : new Bitmap(bitmap, bitmap.ColorType == SKColorType.Rgb565 ? Config.Rgb565 : Config.Argb8888);

        /// <summary>The SkiaSharp bitmap that holds the pixels.</summary>
        public SKBitmap SKBitmap => bitmap ?? throw new Java.Lang.IllegalStateException("Can't use a recycled bitmap");

        private Config ConfigValue { get; }

        public int Width => SKBitmap.Width;

        public int Height => SKBitmap.Height;

        public int RowBytes => SKBitmap.RowBytes;

        public int ByteCount => SKBitmap.ByteCount;

        public int AllocationByteCount => SKBitmap.ByteCount;

        public bool IsRecycled => bitmap == null;

        /// <summary>
        /// Every bitmap starts mutable here, including decoded ones. Android's BitmapFactory gives
        /// immutable bitmaps unless Options.InMutable is set.
        /// </summary>
        public bool IsMutable { get; private set; } = true;

        public bool HasAlpha => SKBitmap.AlphaType != SKAlphaType.Opaque;

        public int Density { get; set; } = 480;

        public Config GetConfig() => ConfigValue;

        public void Recycle()
        {
            bitmap?.Dispose();
            bitmap = null;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            var copy = SKBitmap.Copy(config.ColorType);
            return copy == null ? null : new Bitmap(copy, config) { IsMutable = isMutable };
        }

        public int GetPixel(int x, int y) => (int)(uint)SKBitmap.GetPixel(x, y);

        public void SetPixel(int x, int y, Color color) => SKBitmap.SetPixel(x, y, new SKColor((uint)color.ToArgb()));

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (var row = 0; row < height; row++)
            {
                for (var col = 0; col < width; col++)
                {
                    pixels[offset + row * stride + col] = (int)(uint)SKBitmap.GetPixel(x + col, y + row);
                }
            }
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (var row = 0; row < height; row++)
            {
                for (var col = 0; col < width; col++)
                {
                    SKBitmap.SetPixel(x + col, y + row, new SKColor((uint)pixels[offset + row * stride + col]));
                }
            }
        }

        public void EraseColor(Color color) => SKBitmap.Erase(new SKColor((uint)color.ToArgb()));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(SKBitmap))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null)
                {
                    return false;
                }
                data.SaveTo(stream);
                return true;
            }
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(Compress(format, quality, stream));

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var bm = new SKBitmap(new SKImageInfo(width, height, config.ColorType, config == Config.Rgb565 ? SKAlphaType.Opaque : SKAlphaType.Premul));
            bm.Erase(SKColors.Transparent);
            return new Bitmap(bm, config);
        }

        public static Bitmap CreateBitmap(Bitmap source) => source.Copy(source.GetConfig(), false);

        /// <summary>
        /// Android throws IllegalArgumentException when the region runs outside the source. This
        /// stub does not check, and the SKCanvas draw just leaves the uncovered part transparent.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            var result = CreateBitmap(width, height, source.GetConfig());
            using (var canvas = new SKCanvas(result.SKBitmap))
            {
                canvas.DrawBitmap(source.SKBitmap, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height));
            }
            return result;
        }

        /// <summary>
        /// The filter argument is ignored here. Android uses it to choose bilinear filtering when
        /// the matrix transforms the pixels.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (m == null || m.IsIdentity)
            {
                return CreateBitmap(source, x, y, width, height);
            }
            var src = new SKRect(x, y, x + width, y + height);
            var mapped = m.SKMatrix.MapRect(new SKRect(0, 0, width, height));
            var result = CreateBitmap((int)Math.Round(mapped.Width), (int)Math.Round(mapped.Height), source.GetConfig());
            using (var canvas = new SKCanvas(result.SKBitmap))
            {
                canvas.Translate(-mapped.Left, -mapped.Top);
                var sm = m.SKMatrix;
                canvas.Concat(ref sm);
                canvas.DrawBitmap(source.SKBitmap, src, new SKRect(0, 0, width, height));
            }
            return result;
        }

        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            var result = CreateBitmap(width, height, config);
            result.SetPixels(colors, 0, width, 0, 0, width, height);
            return result;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var info = new SKImageInfo(dstWidth, dstHeight, src.SKBitmap.ColorType, src.SKBitmap.AlphaType);
            var scaled = src.SKBitmap.Resize(info, filter ? SKFilterQuality.High : SKFilterQuality.None);
            return new Bitmap(scaled, src.GetConfig());
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config(string name, SKColorType colorType, int bytes)
            {
                Name = name;
                ColorType = colorType;
                Bytes = bytes;
            }

            public string Name { get; }

            internal SKColorType ColorType { get; }

            internal int Bytes { get; }

            public static readonly Config Alpha8 = new Config("ALPHA_8", SKColorType.Alpha8, 1);
            public static readonly Config Rgb565 = new Config("RGB_565", SKColorType.Rgb565, 2);
            public static readonly Config Argb4444 = new Config("ARGB_4444", SKColorType.Argb4444, 2);
            public static readonly Config Argb8888 = new Config("ARGB_8888", SKColorType.Rgba8888, 4);

            public override string ToString() => Name;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }

            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);

            public override string ToString() => Format.ToString().ToUpperInvariant();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public bool InMutable { get; set; }
            public bool InPurgeable { get; set; }
            public bool InInputShareable { get; set; }
            public bool InScaled { get; set; } = true;
            public bool InDither { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
            public byte[] InTempStorage { get; set; }
        }

        private static Bitmap Decode(byte[] data, Options opts)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            using (var codec = SKCodec.Create(new MemoryStream(data)))
            {
                if (codec == null)
                {
                    if (opts != null)
                    {
                        opts.OutWidth = -1;
                        opts.OutHeight = -1;
                    }
                    return null;
                }
                // Android rounds InSampleSize down to a power of two. This stub divides by the
                // exact value, so 3 gives a third of the size rather than half.
                var sample = Math.Max(1, opts?.InSampleSize ?? 1);
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width / sample;
                    opts.OutHeight = codec.Info.Height / sample;
                    opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                    if (opts.InJustDecodeBounds)
                    {
                        return null;
                    }
                }
            }
            var decoded = SKBitmap.Decode(data);
            if (decoded == null)
            {
                return null;
            }
            var config = opts?.InPreferredConfig ?? Bitmap.Config.Argb8888;
            var sampleSize = Math.Max(1, opts?.InSampleSize ?? 1);
            if (sampleSize > 1)
            {
                var resized = decoded.Resize(new SKImageInfo(Math.Max(1, decoded.Width / sampleSize), Math.Max(1, decoded.Height / sampleSize), decoded.ColorType, decoded.AlphaType), SKFilterQuality.Medium);
                decoded.Dispose();
                decoded = resized;
            }
            // Of the preferred configs, only Rgb565 is honoured. Alpha8 and Argb4444 requests
            // still give an 8888 bitmap, unlike Android, which honours Alpha8. InMutable,
            // InScaled, InDither and InTempStorage are read nowhere in Decode.
            if (decoded.ColorType != config.ColorType && config == Bitmap.Config.Rgb565)
            {
                var converted = decoded.Copy(SKColorType.Rgb565);
                if (converted != null)
                {
                    decoded.Dispose();
                    decoded = converted;
                }
            }
            return Bitmap.FromSKBitmap(decoded);
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            if (offset != 0 || length != data.Length)
            {
                var slice = new byte[length];
                Array.Copy(data, offset, slice, 0, length);
                data = slice;
            }
            return Decode(data, opts);
        }

        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length) => Task.Run(() => DecodeByteArray(data, offset, length));

        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length, Options opts) => Task.Run(() => DecodeByteArray(data, offset, length, opts));

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;

        public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.Run(() => DecodeFile(pathName));

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts) => Task.Run(() => DecodeFile(pathName, opts));

        public static Bitmap DecodeStream(Stream stream) => stream == null ? null : Decode(ReadAll(stream), null);

        /// <summary>
        /// outPadding is never filled. Android writes nine-patch padding into it.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts) => stream == null ? null : Decode(ReadAll(stream), opts);

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));

        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts) => Task.Run(() => DecodeStream(stream, outPadding, opts));

        /// <summary>Decodes a drawable resource; a placeholder that does not decode gives a blank 24dp bitmap.</summary>
        public static Bitmap DecodeResource(Resources res, int id) => DecodeResource(res, id, null);

        /// <summary>
        /// Apart from InJustDecodeBounds, opts is ignored here, so InSampleSize and
        /// InPreferredConfig do not reach the decode the way they do on Android.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            var file = res.FindFile(id);
            if (opts != null && opts.InJustDecodeBounds)
            {
                return file == null ? null : Decode(File.ReadAllBytes(file), opts);
            }
            return res.DecodeBitmap(id);
        }

        public static Task<Bitmap> DecodeResourceAsync(Resources res, int id) => Task.Run(() => DecodeResource(res, id));

        public static Task<Bitmap> DecodeResourceAsync(Resources res, int id, Options opts) => Task.Run(() => DecodeResource(res, id, opts));
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas canvas;

        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
            canvas = new SKCanvas(bitmap.SKBitmap);
        }

        /// <summary>Wraps a SkiaSharp canvas (for the SkiaSharp.Views stand-in).</summary>
        public Canvas(SKCanvas canvas)
        {
            this.canvas = canvas;
        }

        public Bitmap Bitmap { get; private set; }

        /// <summary>The SkiaSharp canvas drawn on.</summary>
        public SKCanvas SKCanvas => canvas;

        /// <summary>
        /// A canvas that wraps an SKCanvas has no Bitmap, so this reports 0. Android reports the
        /// size of the drawing surface.
        /// </summary>
        public int Width => Bitmap?.Width ?? 0;

        public int Height => Bitmap?.Height ?? 0;

        /// <summary>
        /// This throws, whereas Android attaches the bitmap as the drawing target.
        /// </summary>
        public void SetBitmap(Bitmap bitmap) => throw new NotImplementedException();

        /// <summary>
        /// This blends with SkiaSharp's Src mode and so replaces the pixels. Android's drawARGB
        /// uses SRC_OVER.
        /// </summary>
        public void DrawARGB(int a, int r, int g, int b) => canvas?.DrawColor(new SKColor((byte)r, (byte)g, (byte)b, (byte)a), SKBlendMode.Src);

        /// <summary>
        /// SkiaSharp's DrawColor defaults to the Src blend mode, so a translucent colour replaces
        /// the pixels. Android's drawColor(int) blends with SRC_OVER.
        /// </summary>
        public void DrawColor(Color color) => canvas?.DrawColor(new SKColor((uint)color.ToArgb()));

        public void DrawColor(Color color, PorterDuff.Mode mode) => canvas?.DrawColor(new SKColor((uint)color.ToArgb()), mode.BlendMode);

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => canvas?.DrawBitmap(bitmap.SKBitmap, left, top, paint?.ToSKPaint());

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) => canvas?.DrawBitmap(bitmap.SKBitmap, src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : src.ToSKRect(), dst.ToSKRect(), paint?.ToSKPaint());

        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) => canvas?.DrawBitmap(bitmap.SKBitmap, src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : src.ToSKRect(), dst.ToSKRect(), paint?.ToSKPaint());

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
            if (canvas == null)
            {
                return;
            }
            canvas.Save();
            var sm = matrix.SKMatrix;
            canvas.Concat(ref sm);
            canvas.DrawBitmap(bitmap.SKBitmap, 0, 0, paint?.ToSKPaint());
            canvas.Restore();
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint) => canvas?.DrawCircle(cx, cy, radius, paint.ToSKPaint());

        public void DrawRect(Rect r, Paint paint) => canvas?.DrawRect(r.ToSKRect(), paint.ToSKPaint());

        public void DrawRect(RectF r, Paint paint) => canvas?.DrawRect(r.ToSKRect(), paint.ToSKPaint());

        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => canvas?.DrawRect(new SKRect(left, top, right, bottom), paint.ToSKPaint());

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => canvas?.DrawRoundRect(rect.ToSKRect(), rx, ry, paint.ToSKPaint());

        public void DrawOval(RectF oval, Paint paint) => canvas?.DrawOval(oval.ToSKRect(), paint.ToSKPaint());

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => canvas?.DrawLine(startX, startY, stopX, stopY, paint.ToSKPaint());

        public void DrawText(string text, float x, float y, Paint paint) => canvas?.DrawText(text, x, y, paint.ToSKPaint());

        public void DrawPath(Path path, Paint paint) => canvas?.DrawPath(path.SKPath, paint.ToSKPaint());

        public int Save() => canvas?.Save() ?? 0;

        public void Restore() => canvas?.Restore();

        public void Translate(float dx, float dy) => canvas?.Translate(dx, dy);

        public void Scale(float sx, float sy) => canvas?.Scale(sx, sy);

        public void Rotate(float degrees) => canvas?.RotateDegrees(degrees);

        /// <summary>
        /// This always returns true. Android returns false when the resulting clip is empty.
        /// </summary>
        public bool ClipRect(Rect rect)
        {
            canvas?.ClipRect(rect.ToSKRect());
            return true;
        }

        public bool ClipPath(Path path)
        {
            canvas?.ClipPath(path.SKPath);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                canvas?.Flush();
                if (Bitmap != null)
                {
                    canvas?.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4,
        UnderlineText = 8,
        StrikeThruText = 16,
        FakeBoldText = 32,
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        /// <summary>
        /// Shader and FakeBoldText are not copied, while Android's copy constructor copies the
        /// whole paint state.
        /// </summary>
        public Paint(Paint paint)
        {
            Flags = paint.Flags;
            Color = paint.Color;
            StrokeWidth = paint.StrokeWidth;
            StyleValue = paint.StyleValue;
            TextSize = paint.TextSize;
            ColorFilter = paint.ColorFilter;
            Xfermode = paint.Xfermode;
            Typeface = paint.Typeface;
        }

        public PaintFlags Flags { get; set; }

        public Color Color { get; set; } = Color.Black;

        public int Alpha
        {
            get => Color.A;
            set => Color = new Color(Color.R, Color.G, Color.B, value);
        }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 12f;

        public Typeface Typeface { get; set; }

        public bool AntiAlias
        {
            get => (Flags & PaintFlags.AntiAlias) != 0;
            set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias;
        }

        public bool Dither
        {
            get => (Flags & PaintFlags.Dither) != 0;
            set => Flags = value ? Flags | PaintFlags.Dither : Flags & ~PaintFlags.Dither;
        }

        public bool FilterBitmap
        {
            get => (Flags & PaintFlags.FilterBitmap) != 0;
            set => Flags = value ? Flags | PaintFlags.FilterBitmap : Flags & ~PaintFlags.FilterBitmap;
        }

        public bool UnderlineText
        {
            get => (Flags & PaintFlags.UnderlineText) != 0;
            set => Flags = value ? Flags | PaintFlags.UnderlineText : Flags & ~PaintFlags.UnderlineText;
        }

        /// <summary>
        /// This is kept apart from the FakeBoldText bit in Flags, so setting one does not change
        /// the other. On Android the property reads and writes that flag.
        /// </summary>
        public bool FakeBoldText { get; set; }

        public Style StyleValue { get; private set; } = Style.Fill;

        public ColorFilter ColorFilter { get; private set; }

        public Xfermode Xfermode { get; private set; }

        public Shader Shader { get; set; }

        public void SetStyle(Style style) => StyleValue = style;

        public ColorFilter SetColorFilter(ColorFilter filter)
        {
            ColorFilter = filter;
            return filter;
        }

        public Xfermode SetXfermode(Xfermode xfermode)
        {
            Xfermode = xfermode;
            return xfermode;
        }

        public void SetARGB(int a, int r, int g, int b) => Color = Color.Argb(a, r, g, b);

        /// <summary>
        /// The empty body draws no shadow, unlike Android.
        /// </summary>
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor)
        {
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }

        public float MeasureText(string text)
        {
            using (var p = ToSKPaint())
            {
                return p.MeasureText(text ?? "");
            }
        }

        public float MeasureText(string text, int start, int end) => MeasureText(text.Substring(start, end - start));

        /// <summary>
        /// Typeface, Shader, Dither, UnderlineText, FakeBoldText and the shadow layer are not
        /// carried into the SKPaint. As a result, text is drawn and measured with SkiaSharp's
        /// default font at TextSize, unlike Android.
        /// </summary>
        internal SKPaint ToSKPaint()
        {
            var p = new SKPaint
            {
                Color = new SKColor((uint)Color.ToArgb()),
                IsAntialias = AntiAlias,
                StrokeWidth = StrokeWidth,
                TextSize = TextSize,
                Style = StyleValue == Style.Stroke ? SKPaintStyle.Stroke : StyleValue == Style.FillAndStroke ? SKPaintStyle.StrokeAndFill : SKPaintStyle.Fill,
                FilterQuality = FilterBitmap ? SKFilterQuality.Medium : SKFilterQuality.None,
            };
            if (Xfermode is PorterDuffXfermode x)
            {
                p.BlendMode = x.Mode.BlendMode;
            }
            if (ColorFilter is PorterDuffColorFilter cf)
            {
                p.ColorFilter = SKColorFilter.CreateBlendMode(new SKColor((uint)cf.Color.ToArgb()), cf.Mode.BlendMode);
            }
            return p;
        }

        public sealed class Style : Java.Lang.Object
        {
            private readonly string name;

            private Style(string name)
            {
                this.name = name;
            }

            public static readonly Style Fill = new Style("FILL");
            public static readonly Style Stroke = new Style("STROKE");
            public static readonly Style FillAndStroke = new Style("FILL_AND_STROKE");

            public override string ToString() => name;
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            private readonly string name;

            private Mode(string name, SKBlendMode blendMode)
            {
                this.name = name;
                BlendMode = blendMode;
            }

            internal SKBlendMode BlendMode { get; }

            public static readonly Mode Clear = new Mode("CLEAR", SKBlendMode.Clear);
            public static readonly Mode Src = new Mode("SRC", SKBlendMode.Src);
            public static readonly Mode Dst = new Mode("DST", SKBlendMode.Dst);
            public static readonly Mode SrcOver = new Mode("SRC_OVER", SKBlendMode.SrcOver);
            public static readonly Mode DstOver = new Mode("DST_OVER", SKBlendMode.DstOver);
            public static readonly Mode SrcIn = new Mode("SRC_IN", SKBlendMode.SrcIn);
            public static readonly Mode DstIn = new Mode("DST_IN", SKBlendMode.DstIn);
            public static readonly Mode SrcOut = new Mode("SRC_OUT", SKBlendMode.SrcOut);
            public static readonly Mode DstOut = new Mode("DST_OUT", SKBlendMode.DstOut);
            public static readonly Mode SrcAtop = new Mode("SRC_ATOP", SKBlendMode.SrcATop);
            public static readonly Mode DstAtop = new Mode("DST_ATOP", SKBlendMode.DstATop);
            public static readonly Mode Xor = new Mode("XOR", SKBlendMode.Xor);
            public static readonly Mode Multiply = new Mode("MULTIPLY", SKBlendMode.Multiply);
            public static readonly Mode Screen = new Mode("SCREEN", SKBlendMode.Screen);

            public override string ToString() => name;
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }

    public class Xfermode : Java.Lang.Object
    {
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode)
        {
            Mode = mode;
        }

        public PorterDuff.Mode Mode { get; }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp = 0,
            Repeat = 1,
            Mirror = 2,
        }
    }

    /// <summary>
    /// Rect does not override Equals, so two rects with the same edges compare unequal. Android's
    /// Rect.equals compares the four coordinates.
    /// </summary>
    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public Rect(Rect r)
            : this(r.Left, r.Top, r.Right, r.Bottom)
        {
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        /// <summary>
        /// Integer division truncates toward zero, while Android shifts right. For Left -3 and
        /// Right 0 this gives -1 where Android gives -2.
        /// </summary>
        public int CenterX() => (Left + Right) / 2;

        public int CenterY() => (Top + Bottom) / 2;

        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public void Inset(int dx, int dy) => Set(Left + dx, Top + dy, Right - dx, Bottom - dy);

        public void Offset(int dx, int dy) => Set(Left + dx, Top + dy, Right + dx, Bottom + dy);

        public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;

        internal SKRect ToSKRect() => new SKRect(Left, Top, Right, Bottom);

        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public RectF(Rect r)
            : this(r.Left, r.Top, r.Right, r.Bottom)
        {
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;

        public float CenterX() => (Left + Right) / 2;

        public float CenterY() => (Top + Bottom) / 2;

        public void Inset(float dx, float dy)
        {
            Left += dx;
            Top += dy;
            Right -= dx;
            Bottom -= dy;
        }

        public void Offset(float dx, float dy)
        {
            Left += dx;
            Top += dy;
            Right += dx;
            Bottom += dy;
        }

        internal SKRect ToSKRect() => new SKRect(Left, Top, Right, Bottom);
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix SKMatrix = SKMatrix.CreateIdentity();

        public bool IsIdentity => SKMatrix.IsIdentity;

        public bool PreRotate(float degrees)
        {
            SKMatrix = SKMatrix.PreConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public bool PostRotate(float degrees)
        {
            SKMatrix = SKMatrix.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public bool PreScale(float sx, float sy)
        {
            SKMatrix = SKMatrix.PreConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }

        public bool PostScale(float sx, float sy)
        {
            SKMatrix = SKMatrix.PostConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }

        public bool PostTranslate(float dx, float dy)
        {
            SKMatrix = SKMatrix.PostConcat(SKMatrix.CreateTranslation(dx, dy));
            return true;
        }

        public void SetRotate(float degrees) => SKMatrix = SKMatrix.CreateRotationDegrees(degrees);

        public void SetScale(float sx, float sy) => SKMatrix = SKMatrix.CreateScale(sx, sy);

        public void Reset() => SKMatrix = SKMatrix.CreateIdentity();
    }

    public class Path : Java.Lang.Object
    {
        internal SKPath SKPath { get; } = new SKPath();

        public void MoveTo(float x, float y) => SKPath.MoveTo(x, y);

        public void LineTo(float x, float y) => SKPath.LineTo(x, y);

        public void Close() => SKPath.Close();

        public void Reset() => SKPath.Reset();

        /// <summary>
        /// Android reads eight radii, an x/y pair for each corner. Here only the first pair is used
        /// for all four corners, and dir is ignored.
        /// </summary>
        public void AddRoundRect(RectF rect, float[] radii, Direction dir) => SKPath.AddRoundRect(new SKRoundRect(rect.ToSKRect(), radii.Length > 0 ? radii[0] : 0, radii.Length > 1 ? radii[1] : 0));

        public void AddCircle(float x, float y, float radius, Direction dir) => SKPath.AddCircle(x, y, radius);

        public enum Direction
        {
            Cw = 0,
            Ccw = 1,
        }
    }

    public class Outline : Java.Lang.Object
    {
        /// <summary>
        /// Both methods have empty bodies, so no outline shape is recorded, unlike Android.
        /// </summary>
        public void SetRoundRect(int left, int top, int right, int bottom, float radius)
        {
        }

        public void SetOval(int left, int top, int right, int bottom)
        {
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string family, TypefaceStyle style)
        {
            Family = family;
            Style = style;
        }

        public string Family { get; }

        public TypefaceStyle Style { get; }

        public bool IsBold => (Style & TypefaceStyle.Bold) != 0;

        public bool IsItalic => (Style & TypefaceStyle.Italic) != 0;

        public static readonly Typeface Default = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static readonly Typeface DefaultBold = new Typeface("sans-serif", TypefaceStyle.Bold);
        public static readonly Typeface SansSerif = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static readonly Typeface Serif = new Typeface("serif", TypefaceStyle.Normal);
        public static readonly Typeface Monospace = new Typeface("monospace", TypefaceStyle.Normal);

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Family ?? "sans-serif", style);

        public static Typeface DefaultFromStyle(TypefaceStyle style) => new Typeface("sans-serif", style);

        /// <summary>A font from the app's assets; the file must exist there.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (!mgr.Exists(path))
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface(path, TypefaceStyle.Normal);
        }

        public static Typeface CreateFromFile(string path) => new Typeface(path, TypefaceStyle.Normal);
    }
}
