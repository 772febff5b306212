/*
 * Shows one image full screen in a zoomable ScaleImageView. The caller passes a file name and the
 * key of a saved Task<Stream>. OnCreate reads both, from saved state when there is one, and loads
 * the bitmap through the image cache from that stream. Small images are enlarged before display.
 * OnDestroy frees the Android bitmap, and OnSaveInstanceState re-saves the file name and the
 * stream task for recreation.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Views;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.ImagePreview
{
    [Activity(
        Label = "ExpandedImageActivity",
        Theme = "@style/DraneNexTheme",
        ConfigurationChanges = ConfigChanges.Orientation)]
    public class ExpandedImageActivity : EvdavanBaseActivity
    {
        public const string FileNameGuidKey = "FileNameGuidKey";
        public const string ImgStreamKey = "ImgStreamKey";

        private ImageCache<SkiaSharp.SKBitmap> imageCache => ChatApp.Instance.Platform.ImageCache;

        System.Action destroyAction;
        Bitmap imgAttm;
        string fileName;
        Task<Stream> stream;
        WeakReference<ScaleImageView> sivAttmWR;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (IsFinishing)
            {
                return;
            }

            SetContentView(Resource.Layout.ExpandedImageActivity);
            this.SetupToolbar("", -1, true);

            var sivAttm = new ScaleImageView(this);
            sivAttmWR = new WeakReference<ScaleImageView>(sivAttm);
            var llAttm = FindViewById<LinearLayout>(Resource.Id.llAttm);
            llAttm.AddView(sivAttm);
            // After AddView the view carries LinearLayout parameters, which are set to fill the
            // container. If they are of another type, the null check skips the sizing.
            var parms = sivAttm.LayoutParameters as LinearLayout.LayoutParams;
            if (parms != null)
            {
                parms.Width = ViewGroup.LayoutParams.MatchParent;
                parms.Height = ViewGroup.LayoutParams.MatchParent;
            }

            if (savedInstanceState == null)
            {
                fileName = Intent.GetStringExtra(FileNameGuidKey);
                var streamPiD = Intent.GetStringExtra(ImgStreamKey);
                stream = ApplicationUtilities.GetInstance(this).RetrieveObject<Task<Stream>>(streamPiD);
            }
            else
            {
                fileName = savedInstanceState.GetString(FileNameGuidKey);
                var streamPiD = savedInstanceState.GetString(ImgStreamKey);
                stream = ApplicationUtilities.GetInstance(this).RetrieveObject<Task<Stream>>(streamPiD);
            }

            // Cleanup is kept as a delegate and run from OnDestroy. If no image has loaded yet,
            // imgAttm is null and the null-conditional calls do nothing.
            destroyAction = () =>
            {
                imgAttm?.Recycle();
                imgAttm?.Dispose();
                System.GC.Collect();
            };

            // The cache task is keyed by fileName and reads from the saved stream task. The
            // consumer receives the decoded SkiaSharp bitmap, or null, in which case nothing is
            // shown.
            ImageCache.GetImageCacheTask(imageCache, fileName).LoadStream(() => stream).Consumer(
                x =>
                {
                    if (x == null)
                        return;

                    // An image narrower than ThumbnailWidth is resized with Lanczos3 to a square
                    // of ThumbnailWidth on each side. For example, a 100×50 image becomes square,
                    // so its aspect ratio is not kept.
                    if (x.Width < SkiaImageExtensions.ThumbnailWidth)
                        x = x.Resize(new SkiaSharp.SKImageInfo(SkiaImageExtensions.ThumbnailWidth,
                                SkiaImageExtensions.ThumbnailWidth),
                            SkiaSharp.SKBitmapResizeMethod.Lanczos3);

                    // The converted Android bitmap is kept in a field so the destroy action can
                    // recycle it.
                    imgAttm = x.ToBitmap();
                    sivAttm.SetImageBitmap(imgAttm);
                });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            destroyAction?.Invoke();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString(FileNameGuidKey, fileName);

            // The stream task is saved again, and the new key is stored, so OnCreate can retrieve
            // it after recreation.
            var streamPiD = ApplicationUtilities.GetInstance(this).SaveObject(stream);

            outState.PutString(ImgStreamKey, streamPiD);
        }
    }
}
