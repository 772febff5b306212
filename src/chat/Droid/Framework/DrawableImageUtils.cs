/*
 * Turns image bytes into Android drawables for the shared image utilities, and reports and reduces
 * their size. Plain images decode to a single bitmap drawable. Animated PNGs are composed frame by
 * frame onto one mutable canvas, and each composed state is copied into an animation drawable with
 * its delay. Widths are scaled by the device density unless a pixel scale is given.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Model;
using CalraRen.Chat.Utils;

namespace chat.Droid.Framework
{
    public class DrawableImageUtils : ImageUtils<Drawable>
    {
        readonly Drawable noImage;
        readonly float deviceScale = 1;
        public DrawableImageUtils(Context context)
        {
            deviceScale = context.Resources.DisplayMetrics.Density;
            // A 1x1 transparent bitmap serves as the empty image.
            noImage = new BitmapDrawable(Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888));
        }
        public override float DeviceScale
        {
            get
            {
                return deviceScale;
            }
        }

        public override Drawable NoImage
        {
            get
            {
                return noImage;
            }
        }

        public override Drawable ConvertToImage(Stream imageData, float pixelScale = 0)
        {
            using (var ms = new MemoryStream())
            {
                imageData.CopyTo(ms);
                byte[] byteArray = ms.ToArray();

                if (AnimatedPNG.IsAnimatedPng(byteArray))
                {
                    var animationDrawable = new AnimationDrawable();
                    var anim = AnimatedPNG.GetFrames(byteArray);
                    var bitmapFactoryOptions = new BitmapFactory.Options();
                    bitmapFactoryOptions.InMutable = true;
                    var b = BitmapFactory.DecodeByteArray(anim.Png, 0, anim.Png.Length, bitmapFactoryOptions);
                    // bOrig keeps the untouched default image; frames with background disposal
                    // restore their area from it.
                    var bOrig = b.Copy(b.GetConfig(), false);
                    var canvas = new Canvas(b);
                    var paint = new Paint();
                    var blendSource = new PorterDuffXfermode(PorterDuff.Mode.Src);
                    var blendOver = new PorterDuffXfermode(PorterDuff.Mode.SrcOver);
                    paint.SetXfermode(blendSource);
   
                    anim.Frames.ForEach(x =>  //add frames
                    {
                        var bChunk = BitmapFactory.DecodeByteArray(x.Png, 0, x.Png.Length);
                        int[] restoreImage = null;
                        // Before drawing a frame whose disposal is not none, the pixels under its
                        // rectangle are saved, from the default image for background disposal and
                        // from the current canvas otherwise, and written back after the frame is
                        // added.
                        if (x.DisposeOp != DisposeOpEnum.APNG_DISPOSE_OP_NONE)
                        {
                            restoreImage = new int[(int)(x.Width * x.Height)];
                            var img = x.DisposeOp == DisposeOpEnum.APNG_DISPOSE_OP_BACKGROUND ? bOrig : b;
                            img.GetPixels(restoreImage, 0, (int)x.Width, (int)x.OffsetX, (int)x.OffsetY, (int)x.Width,
                                (int)x.Height);
                        }
                        // Over blending draws the frame onto what is already there; source
                        // blending replaces the rectangle's pixels, alpha included.
                        if (x.BlendOp == BlendOpEnum.APNG_BLEND_OP_OVER)
                        {
                            paint.SetXfermode(blendOver);
                        }
                        else
                        {
                            paint.SetXfermode(blendSource);
                        }
                        canvas.DrawBitmap(bChunk, x.OffsetX, x.OffsetY, paint);
                        // Frame length in milliseconds is 1000 / DelayDen * DelayNum, with a zero
                        // or negative denominator taken as 100; for example 1/10 gives 100 ms and
                        // 3 over 0 gives 30 ms.
                        var duration = x.DelayDen <= 0 ? 100 : x.DelayDen;
                        // The canvas bitmap is copied for each frame because the same bitmap keeps
                        // being drawn on.
                        animationDrawable.AddFrame(new BitmapDrawable(b.Copy(b.GetConfig(), false)), (int)(1000f / duration * x.DelayNum));
                        if (restoreImage != null)
                        {
                            b.SetPixels(restoreImage, 0, (int)x.Width, (int)x.OffsetX, (int)x.OffsetY, (int)x.Width, (int)x.Height);
                            restoreImage = null;
                        }
                        bChunk.Recycle();
                    });

                    // The working bitmaps are freed once every frame holds its own copy.
                    b.Recycle();
                    bOrig.Recycle();

                    return animationDrawable;
                }
                else
                {
                    return new BitmapDrawable(BitmapFactory.DecodeByteArray(byteArray, 0, byteArray.Length));
                }
            }
        }
        public override float GetHeight(Drawable image)
        {
            if (image is BitmapDrawable)
            {
                // For bitmap drawables the bitmap's own pixel height is used rather than the
                // intrinsic height.
                return ((BitmapDrawable)image).Bitmap.Height;
            }
            return image.IntrinsicHeight;
        }

        public override float GetPixelScale(Drawable image)
        {
            return 1;
        }

        public override float GetWidth(Drawable image)
        {
            if (image is BitmapDrawable)
            {
                return ((BitmapDrawable)image).Bitmap.Width;
            }
            return image.IntrinsicWidth;
        }

        public override Drawable ScaleWidth(Drawable image, float newWidth, float pixelScale = 0)
        {
            if (image is BitmapDrawable)
            {
                var b = (BitmapDrawable)image;
                var scale = pixelScale > 0 ? pixelScale : deviceScale;
                var nw = newWidth * scale;
                var origWidth = b.Bitmap.Width;
                // Scaling happens only when the source is over 1.5 times the target. For newWidth
                // 100 at density 2 the target is 200 px, so a 400 px bitmap becomes 200 px wide
                // with its height kept in proportion, while a 280 px one is returned unchanged.
                if (origWidth > nw * 1.5)
                {
                    var nh = b.Bitmap.Height * nw / origWidth;
                    return new BitmapDrawable(Bitmap.CreateScaledBitmap(b.Bitmap, (int)nw, (int)nh, true));
                }
            }
            return image;
        }
    }
}
