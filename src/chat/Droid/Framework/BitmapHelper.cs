using System.Threading.Tasks;
using Android.Graphics;

namespace chat.Droid.Framework {
    /// <summary>
    /// Decodes image bytes in two passes: first only the bounds, then a subsampled bitmap sized
    /// close to the requested display size.
    /// </summary>
    static class BitmapHelper {
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            float height = options.OutHeight;
            float width = options.OutWidth;
            double inSampleSize = 1D;

            // A sample size of 1 is kept when the image already fits both requested dimensions.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2f);
                int halfWidth = (int)(width / 2f);

                // Calculate a inSampleSize that is a power of 2 - the decoder will use a value that is a power of two anyway.
                while ((halfHeight / inSampleSize) > reqHeight
                        && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        /// <summary>
        /// The returned options carry OutWidth and OutHeight for a later call to
        /// LoadScaledDownBitmapForDisplayAsync; no pixels are allocated in this pass.
        /// </summary>
        public static async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(byte[] byteBuffer)
        {
            // First, temporarily decode the bitmap to get width and height...
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            Bitmap bitmap = await BitmapFactory.DecodeByteArrayAsync(byteBuffer, 0, byteBuffer.Length, options);

            // Then return the options (which contains this info)
            return options;
        }

        public static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(byte[] byteBuffer,
                                                           BitmapFactory.Options options,
                                                           int reqWidth, int reqHeight)
        {
            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Now we are ready to load
            options.InJustDecodeBounds = false;
            Bitmap bitmap = await BitmapFactory.DecodeByteArrayAsync(byteBuffer, 0, byteBuffer.Length, options);

            return bitmap;
        }
    }
}
