/*
 * MvvmCross image loader that turns a local path into an Android bitmap image, taken either from
 * drawable resources or from a file. File images are downsampled to a thumbnail size read from two
 * dimension resources and decoded in 16-bit colour. If memory runs out, the decode is retried once
 * after a garbage collection. A missing or empty file is removed from the cache service and gives
 * an image with no bitmap.
 */
using System;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.DownloadCache;
using Cirrious.MvvmCross.Plugins.DownloadCache.Droid;
using Chat.Core.Interfaces;

namespace Chat.Droid
{
    public class MvxAndroidLocalFileImageLoaderCustom
        : IMvxLocalFileImageLoader<Bitmap>
    {
        // create a resource path like this - and put your resources in Resources/drawable/....png
        // "res:non_existent_image"
        private const string ResourcePrefix = "res:";

        // fields
        private IMvxFileStore _file;
        private int _maxImageThumbnailWidth;
        private int _maxImageThumbnailHeight;

        private IMvxAndroidGlobals _androidGlobals;

        public MvxAndroidLocalFileImageLoaderCustom()
        {
            _file = Mvx.Resolve<IMvxFileStore>();
            // Both limits are read once, in pixels, through AndroidGlobals, so IMvxAndroidGlobals
            // must be resolvable when the loader is built.
            _maxImageThumbnailWidth = (int)AndroidGlobals.ApplicationContext.Resources.GetDimension(
                    2131492979);

            _maxImageThumbnailHeight = (int)AndroidGlobals.ApplicationContext.Resources.GetDimension(
                    2131492980);
        }

        /// <summary>
        /// A "res:" path loads a drawable by name; any other path decodes a file. A missing
        /// resource or file gives a null update, which yields an image holding no bitmap.
        /// </summary>
        public async Task<MvxImage<Bitmap>> Load(string localPath, bool shouldCache, int maxWidth, int maxHeight)
        {
            BitmapUpdate bitmapUpdate;
            if (localPath.StartsWith(ResourcePrefix))
            {
                var resourcePath = localPath.Substring(ResourcePrefix.Length);
                // Example: "res:avatar" looks up the drawable named avatar.
                bitmapUpdate = await LoadResourceBitmapAsync(resourcePath).ConfigureAwait(false);
            }
            else
            {
                bitmapUpdate = LoadBitmap(localPath);
            }
            // A file that exists but cannot be decoded, or that still runs out of memory after the
            // retry, also ends with no bitmap.
            return new MvxAndroidImage(bitmapUpdate == null ? null : bitmapUpdate.Bitmap);
        }

        private BitmapUpdate LoadBitmap(string localPath)
        {
            bool retry = false;
            int tryCount = 1;
            if (!_file.Exists(localPath))
            {
                // A missing or empty file has its cache entry deleted, so the cache no longer
                // lists it.
                Mvx.Resolve<ICacheService>().DeleteCacheEntry(localPath);
                return null;
            }

            var nativePath = _file.NativePath(localPath);
            var fileInfo = new System.IO.FileInfo(nativePath);
            if(fileInfo.Length == 0)
            {
                Mvx.Resolve<ICacheService>().DeleteCacheEntry(localPath);
                return null;
            }
            Bitmap image = null;
            do
            {
                retry = false;
                try
                {
                    // The first pass decodes only the bounds, so CalculateInSampleSize can pick a
                    // downsampling factor from the real size before any pixels are loaded.
                    var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                    BitmapFactory.DecodeFile(nativePath, options);
                    options.InSampleSize = HelperFunctions.CalculateInSampleSize(options, _maxImageThumbnailWidth, _maxImageThumbnailHeight);
                    options.InPurgeable = true;
                    options.InJustDecodeBounds = false;
                    // Rgb565 uses two bytes per pixel instead of four, halving memory at the cost
                    // of alpha.
                    options.InPreferredConfig = Bitmap.Config.Rgb565;
                    image = BitmapFactory.DecodeFile(nativePath, options);
                }
                catch (Java.Lang.OutOfMemoryError ex)
                {
                    retry = true;
                    Mvx.TaggedTrace("[MADILC]", "Failed to load image - {0}", ex);
                }
                if (retry)
                {
                    // tryCount starts at 1, so the first OutOfMemoryError allows one retry. A
                    // second error makes retry false, still runs a garbage collection, and leaves
                    // image null, so at most two decodes happen.
                    retry = retry && tryCount > 0;
                    tryCount -= 1;
                    Mvx.TaggedTrace("[MADILC]", string.Format("Invoke GC and Retry"));
                    HelperFunctions.InvokeMonoAndJavaGC();
                }
            }
            while (retry);
            return new BitmapUpdate(image);
        }

        protected IMvxAndroidGlobals AndroidGlobals
        {
            get
            {
                // Resolved on first use and kept afterwards.
                if (_androidGlobals == null)
                    _androidGlobals = Mvx.Resolve<IMvxAndroidGlobals>();
                return _androidGlobals;
            }
        }

        private async Task<BitmapUpdate> LoadResourceBitmapAsync(string resourcePath)
        {
            var resources = AndroidGlobals.ApplicationContext.Resources;
            var resId = resources.GetIdentifier(resourcePath, "drawable", AndroidGlobals.ApplicationContext.PackageName);
            // GetIdentifier returns 0 when no drawable has that name.
            if (resId == 0)
                return null;
            // Resources are decoded at full size, without the thumbnail limits applied to files.
            var bitmapOptions = new BitmapFactory.Options { InPurgeable = true};
            return new BitmapUpdate(await BitmapFactory.DecodeResourceAsync(resources, resId, bitmapOptions).ConfigureAwait(false));
        }
    }
}
