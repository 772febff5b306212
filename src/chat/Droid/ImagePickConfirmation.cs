/*
 * Activity that shows a just-taken photo, whose path arrives in the ImagePath intent extra, and
 * reports the user's choice as an Ok or Canceled result before finishing. The image is decoded
 * downscaled to stay within ChatConstants.MaxBitmapHeightAndWidth, and a decode that runs out of
 * memory gets one retry after forcing Mono and Java garbage collection.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Cirrious.MvvmCross.Plugins.File;
using Chat.Core.Helpers;
using Android.Graphics;
using Cirrious.CrossCore;

namespace Chat.Droid
{
    [Activity(Label = "Last taken picture")]
    public class ImagePickConfirmation : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // create our UI
            SetContentView(Resource.Layout.ConfirmCameraImage);

            // wire up handlers
            var okButton = FindViewById<Button>(Resource.Id.OkButton);
            okButton.Click += delegate
            {
                SetResult(Result.Ok);
                Finish();
            };

            var cancelButton = FindViewById<Button>(Resource.Id.CancelButton);
            cancelButton.Click += delegate
            {
                SetResult(Result.Canceled);
                Finish();
            };

            // load image
            var img = FindViewById<ImageView>(Resource.Id.capturedImageView);

            IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore>();

            string takenPhotoPath = base.Intent.GetStringExtra("ImagePath");
            // The extra holds a file store path, and NativePath turns it into the platform path
            // that BitmapFactory opens; a missing file leaves the image view empty.
            string rxDataPath = fileStore.NativePath(takenPhotoPath);

            bool wasOutOfMemoryExceptionThrown = false;
            int numberOfTimesToRetryLoadingViaGcCalls = 1;

            if (fileStore.Exists(rxDataPath))
            {
                do
                {
                    wasOutOfMemoryExceptionThrown = false;

                    try
                    {
                        BitmapFactory.Options dims = new BitmapFactory.Options();
                        // This first decode only reads the dimensions into dims without allocating
                        // pixels.
                        dims.InJustDecodeBounds = true;
                        BitmapFactory.DecodeFile(rxDataPath, dims);

                        // ensure image cannot exceed maximum length / height as
                        // measured in pixels.
                        int longestPermittedPixelLengthAlongOneDim = ChatConstants.MaxBitmapHeightAndWidth;

                        int heightOfImage = (dims.OutHeight > longestPermittedPixelLengthAlongOneDim ?
                                    ChatConstants.MaxBitmapHeightAndWidth : dims.OutHeight);

                        int widthOfImage = (dims.OutWidth > longestPermittedPixelLengthAlongOneDim ?
                                    ChatConstants.MaxBitmapHeightAndWidth : dims.OutWidth);

                        Mvx.TaggedTrace("[IPC]", "Image bounds H: {0} W: {1} - Desired H: {2} W: {3}",
                            dims.OutHeight, dims.OutWidth, heightOfImage, widthOfImage);

                        // Because the targets are clamped to the image's own size, an image within
                        // the cap keeps a sample size of 1. For example, a photo 3000 tall and
                        // 4000 wide with a cap of 1024 has halves 1500 and 2000, both above 1024,
                        // so the size doubles to 2; then 750 fails the test and 2 is kept.
                        dims.InSampleSize = HelperFunctions.CalculateInSampleSize(dims, widthOfImage, heightOfImage);
                        dims.InJustDecodeBounds = false;

                        Bitmap rxDataBitmap = BitmapFactory.DecodeFile(rxDataPath, dims);

                        img.SetImageBitmap(rxDataBitmap);
                    }
                    catch (Java.Lang.OutOfMemoryError oom)
                    {
                        wasOutOfMemoryExceptionThrown = true;
                        Mvx.TaggedTrace("[IPC]", "Failed to load image - {0}", oom);
                    }

                    if (wasOutOfMemoryExceptionThrown)
                    {
                        // With one retry allowed, the first OOM sets the flag from 1 > 0 and loops
                        // again; a second OOM gives 0 > 0, so the loop ends with no image set,
                        // though GC still runs.
                        wasOutOfMemoryExceptionThrown = numberOfTimesToRetryLoadingViaGcCalls > 0;
                        numberOfTimesToRetryLoadingViaGcCalls--;

                        Mvx.TaggedTrace("[IPC]", "Invoke GC and Retry");
                        HelperFunctions.InvokeMonoAndJavaGC();
                    }

                } while (wasOutOfMemoryExceptionThrown);
            }
        }
        protected override void OnDestroy()
        {
            // Forces Mono and Java collection each time the activity is destroyed, before base
            // teardown.
            HelperFunctions.InvokeMonoAndJavaGC();

            base.OnDestroy();
        }
    }
}
