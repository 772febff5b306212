// Stand-in for SkiaSharp.Views.Android (SKCanvasView, SKPaintSurfaceEventArgs, AndroidExtensions): the view paints with SkiaSharp into a bitmap of its own size.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using SkiaSharp;

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// A view that hands an SKSurface to PaintSurface whenever a phone would draw it: after Invalidate
    /// or PostInvalidate and when it is attached to a window, on the UI thread's next turn, while it is
    /// attached, shown and not empty. The surface draws into a bitmap the view keeps, so what was drawn
    /// stays until it is drawn over, as on a phone.
    /// </summary>
    public class SKCanvasView : View
    {
        private readonly object sync = new object();
        private SKBitmap bitmap;
        private bool paintPending;

        public SKCanvasView(Context context)
            : base(context)
        {
        }

        public SKCanvasView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SKCanvasView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected SKCanvasView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The size in pixels of the surface the next paint gets.</summary>
        public SKSize CanvasSize => new SKSize(Width, Height);

        public new void Invalidate()
        {
            SchedulePaint();
        }

        public new void PostInvalidate()
        {
            SchedulePaint();
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            SchedulePaint();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            lock (sync)
            {
                bitmap?.Dispose();
                bitmap = null;
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        private void SchedulePaint()
        {
            lock (sync)
            {
                if (paintPending)
                {
                    return;
                }
                paintPending = true;
            }
            Post(() =>
            {
                lock (sync)
                {
                    paintPending = false;
                }
                PaintNow();
            });
        }

        private void PaintNow()
        {
            var width = Width;
            var height = Height;
            if (IsDisposed || width <= 0 || height <= 0 || !IsShown || IsOffScreen || !IsAttachedToWindow)
            {
                return;
            }
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            SKBitmap target;
            lock (sync)
            {
                if (bitmap == null || bitmap.Width != width || bitmap.Height != height)
                {
                    bitmap?.Dispose();
                    bitmap = new SKBitmap(info);
                    bitmap.Erase(SKColors.Transparent);
                }
                target = bitmap;
            }
            using (var surface = SKSurface.Create(info, target.GetPixels(), info.RowBytes))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (sync)
                {
                    bitmap?.Dispose();
                    bitmap = null;
                }
            }
            base.Dispose(disposing);
        }
    }

    public static class AndroidExtensions
    {
        /// <summary>A copy of the Android bitmap's pixels, in its own colour type.</summary>
        public static SKBitmap ToSKBitmap(this Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }
            return bitmap.SKBitmap.Copy();
        }

        /// <summary>A new ARGB_8888 Android bitmap with a copy of the pixels.</summary>
        public static Bitmap ToBitmap(this SKBitmap skiaBitmap)
        {
            if (skiaBitmap == null)
            {
                throw new ArgumentNullException(nameof(skiaBitmap));
            }
            var copy = skiaBitmap.Copy(SKImageInfo.PlatformColorType);
            if (copy == null)
            {
                copy = new SKBitmap(new SKImageInfo(skiaBitmap.Width, skiaBitmap.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
                using (var canvas = new SKCanvas(copy))
                {
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawBitmap(skiaBitmap, 0, 0);
                }
            }
            return Bitmap.FromSKBitmap(copy);
        }

        public static Bitmap ToBitmap(this SKImage skiaImage)
        {
            using (var bitmap = SKBitmap.FromImage(skiaImage))
            {
                return bitmap.ToBitmap();
            }
        }
    }
}
