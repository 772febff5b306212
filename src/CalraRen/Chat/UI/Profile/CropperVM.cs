/*
 * Shows a picture under a round window and lets the user drag it to choose the square part that
 * becomes the result. The constructor places a square window in the middle of the canvas, with
 * sides 0.8 of the canvas's shorter side. It then scales the picture by one factor so it covers
 * both the canvas and the window, and centres it. Each drag moves the picture by the pointer's
 * change in position, clamped so the window stays on the picture, and then repaints.
 * GetCroppedBitmap maps the window back through the offset and scale into picture pixels. Dispose
 * ends the pointer subscription and any paint request still waiting for a canvas.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CalraRen.Chat.Model;
using SkiaSharp;

namespace CalraRen.Chat.UI.Profile
{
    /// <summary>
    /// Crops a square profile picture: the picture covers the canvas and is dragged under a
    /// round window in the middle; the part under the window is the result. Each change asks
    /// for a canvas through requestPaint and draws on the one it gets.
    /// </summary>
    public class CropperVM : IDisposable
    {
        public enum PointerEventType
        {
            Down,
            Up,
            Dragged
        }

        public class PointerEvent
        {
            public PointerEvent(PointerEventType type, SKPoint point)
            {
                Type = type;
                Point = point;
            }

            public PointerEventType Type { get; }
            public SKPoint Point { get; }
        }

        private const float WindowFraction = 0.8f;
        private static readonly ThemeColor DefaultMask = new ThemeColor(0, 0, 0, 160);

        private readonly SKBitmap image;
        private readonly SKColor maskColor;
        private readonly Func<IObservable<SKCanvas>> requestPaint;
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly SKSize canvasSize;
        /// <summary>
        /// Canvas units per picture pixel, fixed at construction, so a drag changes only the offset
        /// and never the zoom.
        /// </summary>
        private readonly float scale;
        private readonly SKRect window;
        /// <summary>
        /// Canvas position of the picture's top-left corner; every drag passes it through Clamp
        /// before it is stored.
        /// </summary>
        private SKPoint offset;
        /// <summary>
        /// Position from the last Down or Dragged event; null outside a gesture, so a Dragged event
        /// without a Down is ignored.
        /// </summary>
        private SKPoint? lastPoint;

        public CropperVM(SKSize canvasSize, SKBitmap image, IObservable<PointerEvent> pointerEvents, ThemeColor maskColor,
            Func<IObservable<SKCanvas>> requestPaint)
        {
            this.canvasSize = canvasSize;
            this.image = image;
            this.requestPaint = requestPaint;
            // A null maskColor falls back to DefaultMask.
            var mask = maskColor ?? DefaultMask;
            this.maskColor = new SKColor(mask.R, mask.G, mask.B, mask.A);

            var side = Math.Min(canvasSize.Width, canvasSize.Height) * WindowFraction;
            window = SKRect.Create((canvasSize.Width - side) / 2, (canvasSize.Height - side) / 2, side, side);
            // The factor is large enough both to fill the canvas and to cover the window with the
            // picture's shorter side; e.g. a 400x300 canvas and a 1000x500 picture give side 240,
            // window (80, 30, 240, 240), scale max(0.4, 0.6, 0.48) = 0.6.
            scale = Math.Max(Math.Max(canvasSize.Width / image.Width, canvasSize.Height / image.Height),
                side / Math.Min(image.Width, image.Height));
            // Centres the scaled picture, so the offset is negative on an axis where it is larger
            // than the canvas; in the example it is (-100, 0) for a 600x300 drawing.
            offset = new SKPoint((canvasSize.Width - image.Width * scale) / 2, (canvasSize.Height - image.Height * scale) / 2);

            disposables.Add(pointerEvents.Subscribe(OnPointer));
            // Draws the starting position before any pointer event arrives.
            Paint();
        }

        /// <summary>
        /// The part of the picture under the window, at the picture's resolution.
        /// </summary>
        public SKBitmap GetCroppedBitmap()
        {
            // Inverts canvas = offset + picture * scale; in the example left = (80 + 100) / 0.6 =
            // 300, top = 30 / 0.6 = 50, side = 240 / 0.6 = 400.
            var left = (window.Left - offset.X) / scale;
            var top = (window.Top - offset.Y) / scale;
            var side = window.Width / scale;
            // Keeps the result at least 1x1 even when the window covers less than half a picture
            // pixel.
            var size = Math.Max(1, (int) Math.Round(side));
            var result = new SKBitmap(size, size);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint {FilterQuality = SKFilterQuality.High})
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(image, SKRect.Create(left, top, side, side), SKRect.Create(0, 0, size, size), paint);
            }
            return result;
        }

        private void OnPointer(PointerEvent e)
        {
            switch (e.Type)
            {
                case PointerEventType.Down:
                    lastPoint = e.Point;
                    break;
                case PointerEventType.Dragged:
                    if (lastPoint != null)
                    {
                        // Applies only the change since the last event; moving from (10, 10) to
                        // (25, 4) adds (15, -6) before clamping.
                        offset = Clamp(new SKPoint(offset.X + e.Point.X - lastPoint.Value.X, offset.Y + e.Point.Y - lastPoint.Value.Y));
                        lastPoint = e.Point;
                        Paint();
                    }
                    break;
                case PointerEventType.Up:
                    lastPoint = null;
                    break;
            }
        }

        /// <summary>
        /// Keeps the window inside the picture.
        /// </summary>
        private SKPoint Clamp(SKPoint point)
        {
            // Limits the offset to [window.Right - scaled width, window.Left] on x and the same on
            // y; in the example x stays within [-280, 80] and y within [-30, 30].
            var x = Math.Min(window.Left, Math.Max(window.Right - image.Width * scale, point.X));
            var y = Math.Min(window.Top, Math.Max(window.Bottom - image.Height * scale, point.Y));
            return new SKPoint(x, y);
        }

        private void Paint()
        {
            // Take(1) draws once on the first canvas delivered; the subscription is kept so that
            // Dispose cancels a request that is still waiting.
            disposables.Add(requestPaint().Take(1).Subscribe(Draw));
        }

        private void Draw(SKCanvas canvas)
        {
            using (var paint = new SKPaint {IsAntialias = true, FilterQuality = SKFilterQuality.High})
            using (var hole = new SKPath())
            {
                // Paints the whole frame from scratch: background, picture, dimming mask, then the
                // ring.
                canvas.Clear(SKColors.Black);
                canvas.DrawBitmap(image, SKRect.Create(offset.X, offset.Y, image.Width * scale, image.Height * scale), paint);
                hole.AddCircle(window.MidX, window.MidY, window.Width / 2);
                canvas.Save();
                // The Difference clip leaves the circle out, so the mask darkens everything except
                // the window.
                canvas.ClipPath(hole, SKClipOperation.Difference, true);
                paint.Color = maskColor;
                canvas.DrawRect(SKRect.Create(0, 0, canvasSize.Width, canvasSize.Height), paint);
                // Lifts the clip so that the ring drawn next is not cut off along its inner half.
                canvas.Restore();
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 2;
                paint.Color = SKColors.White;
                canvas.DrawCircle(window.MidX, window.MidY, window.Width / 2, paint);
            }
        }

        public void Dispose()
        {
            disposables.Dispose();
        }
    }
}
