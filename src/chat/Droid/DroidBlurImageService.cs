/*
 * Single shared service that captures an activity's window as a bitmap and turns it into a
 * darkened, blurred ImageView. GetBackgroundImage returns the screenshot. CreateBlurredImage
 * passes that screenshot to BlurImage and wraps the result in a new ImageView. Both public methods
 * log any exception and return null instead of throwing.
 */
using Android.Graphics;
using System;
using Android.Widget;
using Android.Support.V8.Renderscript;
using Cirrious.CrossCore;
using Android.Views;

namespace Chat.Droid
{
    public class DroidBlurImageService
    {
        private static DroidBlurImageService _instance = new DroidBlurImageService();

        public static DroidBlurImageService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Only one blurred bitmap is held at a time. Each CreateBlurredImage call recycles the
        /// previous one, so an ImageView returned by an earlier call must not be drawn after the
        /// next call.
        /// </summary>
        private Bitmap _blurredBitmap;

        public Bitmap GetBackgroundImage(Android.App.Activity context)
        {

            if (context == null)
            {
                return null;
            }

            try
            {
                View view = context.Window.DecorView;
                view.DrawingCacheEnabled = true;
                // A copy is taken because the drawing cache is recycled on the next line.
                var b = Bitmap.CreateBitmap(view.DrawingCache);
                view.DrawingCache.Recycle();
                view.DrawingCacheEnabled = false;
                return b;
            }
            catch (Exception ex)
            {
                Mvx.Trace(ex.ToString());
            }

            return null;

        }

        public ImageView CreateBlurredImage(Bitmap screenshot, Android.App.Activity context)
        {

            if (screenshot == null)
            {
                return null;
            }

            try
            {

                if (_blurredBitmap != null)
                {
                    _blurredBitmap.Recycle();
                    _blurredBitmap = null;
                }
                
                _blurredBitmap = BlurImage(screenshot, context);

    
                var imageView = new ImageView(context);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                imageView.SetImageBitmap(_blurredBitmap);
                return imageView;

            }
            catch (Exception ex)
            {
                Mvx.Trace(ex.ToString());
            }

            return null;
        }

        private Bitmap BlurImage(Bitmap input, Android.App.Activity context)
        { //Radius range (0 < r <= 25)
   
            var bmp = Bitmap.CreateBitmap(input.Width,input.Height, input.GetConfig());
            var blurTemplate = new Canvas(bmp);
            blurTemplate.DrawBitmap(input, 0, 0, null);
            // Alpha 220 out of 255 lays a dark grey over the copy, so the result is dimmed as well
            // as blurred.
            blurTemplate.DrawARGB(220, 25, 25, 25);

            RenderScript rs = RenderScript.Create(context);
            Allocation input2 = Allocation.CreateFromBitmap(rs, bmp);
            ScriptIntrinsicBlur script = ScriptIntrinsicBlur.Create(rs, input2.Element);
            script.SetRadius(25f);
            script.SetInput(input2);

            // Both allocations come from bmp, and the blurred output is copied back into bmp. The
            // caller's input bitmap is only read.
            Allocation output = Allocation.CreateFromBitmap(rs, bmp);
            script.ForEach(output);

            output.CopyTo(bmp);
            rs.Destroy();

            return bmp;
        }
    }
}
