/*
 * Image view that draws its bitmap cut to a circle in place of the normal image; the base drawing
 * is never called. OnDraw scales the bitmap to a square as wide as the view. It paints that square
 * through a circular mask onto a fresh transparent bitmap and draws the result at the top-left
 * corner.
 */
using System;
using Android.Content;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Util;
using JavaHandle = Android.Runtime.JniHandleOwnership;

namespace Chat.Droid
{
    public class CircledMvxImageView : MvxImageView
    {
        public CircledMvxImageView(Context context) : this(context, null)
        {
        }

        public CircledMvxImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected CircledMvxImageView(IntPtr javaReference, JavaHandle transfer) : base(javaReference, transfer)
        {
        }


        protected override void OnDraw(Canvas canvas)
        {
            Drawable drawable = this.Drawable;

            if (drawable == null)
            {
                return;
            }

            if (drawable.IntrinsicHeight == 0 || drawable.IntrinsicWidth == 0)
            {
                return;
            }


            // The view's width sets both sides of the square and the circle's diameter, and the
            // height is ignored. Example: a 120-pixel-wide view and a 400×300 bitmap give a
            // 120×120 copy with the aspect ratio not kept, and a circle of radius 60 centred at
            // (60, 60).
            int radius = this.Width;
            // The drawable must be a BitmapDrawable, or this cast throws.
            var fullSizeBitmap = ((BitmapDrawable)drawable).Bitmap;
            var bitmapCircle = this.CreateCroppedBitmap(radius, fullSizeBitmap);
            canvas.DrawBitmap(bitmapCircle, 0, 0, null);
        }

        private Bitmap CreateCroppedBitmap(int radius, Bitmap bitmap)
        {

            if (radius != bitmap.Width || radius != bitmap.Height)
            {
                bitmap = Bitmap.CreateScaledBitmap(bitmap, radius, radius, false);
            }

            var circledImage = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(circledImage);

            Rect sourceRect = new Rect(0, 0, bitmap.Width, bitmap.Height);
            Paint paint = new Paint();
            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);
            canvas.DrawCircle(bitmap.Width / 2, bitmap.Height / 2, bitmap.Width / 2, paint);
            // SrcIn keeps the bitmap's pixels only where the circle was already painted, so the
            // corners stay transparent.
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, sourceRect, sourceRect, paint);

            return circledImage;
        }
    }
}
