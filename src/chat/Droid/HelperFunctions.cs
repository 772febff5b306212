using Android.Graphics;
using Android.OS;
using System;

namespace Chat.Droid
{
    public class HelperFunctions
    {
        /// <summary>
        /// Read once, when the class loads, from the system resources.
        /// </summary>
        private static float _density = Android.Content.Res.Resources.System.DisplayMetrics.Density;

        public static int TranslateDipToPx(int dp)
        {
            // Rounds half up to whole pixels. For example, density 1.5 and 7 dp gives 10.5 + 0.5 =
            // 11 px.
            return (int)(_density * dp + 0.5f);
        }

        /// <summary>
        /// Returns a power-of-two sample size for bounds already decoded into options, and 1 when
        /// the image already fits. For example, 4000x3000 with 1000x750 requested gives 2, because
        /// halving again would reach exactly 1000, not above it.
        /// </summary>
        public static int CalculateInSampleSize(
            BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight
                       && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        public static void TerminateApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public static void InvokeMonoAndJavaGC()
        {
            Console.WriteLine("[HF] - About to invoke manual Mono and Java GC.");

            // Collects generations 0 and 1 only, then asks the Java runtime to collect as well.
            GC.Collect(1); //Mono Garbage Collection

            Java.Lang.JavaSystem.Gc();//Java Garbage Collection
        }

    }
}
