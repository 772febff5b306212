// Part of the Android host stand-in: RenderScript's support library (Android.Support.V8.Renderscript), as far as the
// app uses it: allocations that hold a bitmap's pixels and the Gaussian blur script, done with SkiaSharp.
using System;
using Android.Content;
using Android.Graphics;
using SkiaSharp;

namespace Android.Support.V8.Renderscript
{
    public class RenderScript : Java.Lang.Object
    {
        private RenderScript()
        {
        }

        public bool Destroyed { get; private set; }

        public static RenderScript Create(Context ctx) => new RenderScript();

        public void Destroy() => Destroyed = true;
    }

    /// <summary>The kind of the cells of an allocation.</summary>
    public class Element : Java.Lang.Object
    {
        internal Element(SKColorType type)
        {
            Type = type;
        }

        internal SKColorType Type { get; }
    }

    /// <summary>Memory the scripts work on: a copy of a bitmap's pixels.</summary>
    public class Allocation : Java.Lang.Object
    {
        private Allocation(SKBitmap pixels)
        {
            Pixels = pixels;
            Element = new Element(pixels.ColorType);
        }

        internal SKBitmap Pixels { get; }

        public Element Element { get; }

        public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b) => new Allocation(b.SKBitmap.Copy());

        public void CopyTo(Bitmap b)
        {
            using var canvas = new SKCanvas(b.SKBitmap);
            canvas.Clear();
            canvas.DrawBitmap(Pixels, 0, 0);
        }
    }

    public class ScriptIntrinsicBlur : Java.Lang.Object
    {
        private Allocation input;
        private float radius = 5f;

        private ScriptIntrinsicBlur()
        {
        }

        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();

        /// <summary>The blur's radius, more than 0 and at most 25.</summary>
        public void SetRadius(float radius)
        {
            if (radius <= 0 || radius > 25)
            {
                throw new Java.Lang.IllegalArgumentException("Radius out of range (0 < r <= 25).");
            }
            this.radius = radius;
        }

        public void SetInput(Allocation ain) => input = ain;

        /// <summary>Writes the input, blurred, into the output.</summary>
        public void ForEach(Allocation aout)
        {
            if (input == null)
            {
                throw new Java.Lang.IllegalStateException("No input set.");
            }
            using var source = input.Pixels.Copy();
            using var canvas = new SKCanvas(aout.Pixels);
            using var paint = new SKPaint { ImageFilter = SKImageFilter.CreateBlur(radius / 2, radius / 2) };
            canvas.Clear();
            canvas.DrawBitmap(source, 0, 0, paint);
        }
    }
}
