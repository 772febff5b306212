// Stand-in for the 500px BlurringView (FiveHundredPixels.BlurringView): a view that keeps which view it blurs and how, and draws nothing.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace FiveHundredPixels
{
    public class BlurringView : View
    {
        // The library's defaults (res/values: default_blur_radius, default_downsample_factor,
        // default_overlay_color).
        private const int DefaultBlurRadius = 15;
        private const int DefaultDownsampleFactor = 8;
        private static readonly Color DefaultOverlayColor = new Color(0xFF, 0xFF, 0xFF, 0xAA);

        public BlurringView(Context context)
            : this(context, DefaultBlurRadius, DefaultDownsampleFactor, DefaultOverlayColor)
        {
        }

        public BlurringView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // The layout's blur attributes are ignored here, so every view starts with the
            // defaults. The library reads them from the XML.
            SetBlurRadius(DefaultBlurRadius);
            SetDownsampleFactor(DefaultDownsampleFactor);
            SetOverlayColor(DefaultOverlayColor);
        }

        public BlurringView(Context context, int blurRadius, int downsampleFactor, Color overlayColor)
            : base(context)
        {
            SetBlurRadius(blurRadius);
            SetDownsampleFactor(downsampleFactor);
            SetOverlayColor(overlayColor);
        }

        protected BlurringView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The view whose pixels this view would show blurred.</summary>
        public View BlurredView { get; private set; }

        public int BlurRadius { get; private set; }

        public int DownsampleFactor { get; private set; }

        public Color OverlayColor { get; private set; }

        public void SetBlurredView(View blurredView)
        {
            BlurredView = blurredView;
        }

        /// <summary>The blur script takes a radius from 1 to 25.</summary>
        public void SetBlurRadius(int radius)
        {
            if (radius <= 0 || radius > 25)
            {
                throw new Java.Lang.IllegalArgumentException("Blur radius must be between 1 and 25.");
            }
            BlurRadius = radius;
        }

        public void SetDownsampleFactor(int factor)
        {
            if (factor <= 0)
            {
                throw new Java.Lang.IllegalArgumentException("Downsample factor must be greater than 0.");
            }
            DownsampleFactor = factor;
        }

        public void SetOverlayColor(Color color)
        {
            OverlayColor = color;
        }
    }
}
