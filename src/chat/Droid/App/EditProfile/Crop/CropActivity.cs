/*
 * Shows a bitmap in a Skia canvas, lets the user drag a crop region on it through CropperVM, and
 * returns the cropped image as profile-format bytes under the "avatarResult" extra. The bitmap
 * never travels inside the Intent. It is stored in the DraneNex application's object store, and
 * only its Guid key string is passed through the intent extra or the saved-state bundle. Canvas
 * events are attached in OnStart and detached in OnStop. Each layout change rebuilds the CropperVM
 * for the new canvas size. Touches reach the cropper through one Subject, and painting goes
 * through another: the cropper asks for a redraw and then receives the next canvas.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Profile;
using CalraRen.Chat.Utils;
using SkiaSharp;
using SkiaSharp.Views.Android;
using MenuItemCompat = Android.Support.V4.View.MenuItemCompat;
using Notification = Android.App.Notification;
using Resource = chat.Droid.Resource;

namespace chat.Droid.App.EditProfile.Crop
{
    [Activity(Theme = "@style/DraneNexTheme", Label = "CropActivity")]
    public class CropActivity : EvdavanBaseActivity
    {
        /// <summary>
        /// Touch handler pushes into this and the current CropperVM reads it, since the subject is
        /// passed to its constructor; one subject serves every cropper rebuilt on layout change.
        /// </summary>
        private readonly Subject<CropperVM.PointerEvent> whenPointerEvent = new Subject<CropperVM.PointerEvent>();
        /// <summary>
        /// Every PaintSurface pushes its canvas here; the cropper's render callback takes exactly
        /// one per redraw request.
        /// </summary>
        private readonly Subject<SKCanvas> whenNeedPaint = new Subject<SKCanvas>();
        /// <summary>
        /// Holds each CropperVM created; everything in it is disposed together in OnDestroy.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private SKBitmap image;
        private SKCanvasView cropView;
        private CropperVM cropper;
        /// <summary>
        /// Same key name is used for the launch intent extra and for the saved-state bundle.
        /// </summary>
        private const string AvatarImageKey = "avatarImage";

        /// <summary>
        /// Reads the theme manager on every access, so it always reflects the current theme rather
        /// than a cached one.
        /// </summary>
        private ITheme currentTheme
        {
            get { return ChatApp.Instance.ThemeManager.CurrentTheme; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // If the base class already decided to finish, layout and image lookup are skipped.
            if (IsFinishing){ return; }
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.crop_activity);
            this.SetupToolbar("Crop Image");
            cropView = FindViewById<SKCanvasView>(Resource.Id.cropView);
            string sharedImageKey = null;
            // On recreation the saved-state key wins over the intent, because OnSaveInstanceState
            // stores the image again under a new key.
            if (savedInstanceState != null)
            {
                sharedImageKey = savedInstanceState.GetString(AvatarImageKey);
            }
            else
            {
                sharedImageKey = Intent.GetStringExtra(AvatarImageKey);
            }
            // Guid.Parse throws on a non-Guid string. Null or empty skips the lookup, leaving
            // image null, so no cropper is built and the crop menu item does nothing.
            if (!string.IsNullOrEmpty(sharedImageKey))
            {
                // If the application object is not DraneNex, this yields null and the image is
                // left unset.
                image = (ApplicationContext as DraneNex)?.RetrieveObject<SKBitmap>(Guid.Parse(sharedImageKey),false);
            }
        }

        /// <summary>
        /// Callers start the activity with this. The bitmap goes into the application's object
        /// store and only its key string is added as the extra.
        /// </summary>
        public static Intent IntentForImage(Context context, SKBitmap image)
        {
            Intent intent = new Intent(context,typeof(CropActivity));
            var avatarKey = (context.ApplicationContext as DraneNex)?.StoreObject(image);
            intent.PutExtra(AvatarImageKey, avatarKey.ToString());
            return intent;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Handlers are added here and removed in OnStop; without the removal, each restart
            // would attach another copy and deliver touches and paints twice.
            cropView.PaintSurface += CropViewPaint;
            cropView.Touch += CropViewTouch;
            cropView.LayoutChange += CropViewLayoutChange;
        }
        
        protected override void OnStop()
        {
            base.OnStop();
            cropView.PaintSurface -= CropViewPaint;
            cropView.Touch -= CropViewTouch;
            cropView.LayoutChange -= CropViewLayoutChange;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.crop_activity_menu, menu);
            ApplicationUtilities.SetMenuIconColors(menu, this);
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stores the current image again and writes its fresh key, which OnCreate reads back
            // when the activity is recreated.
            var sharedImageKey = (ApplicationContext as DraneNex)?.StoreObject(image);
            outState.PutString(AvatarImageKey, sharedImageKey.ToString());
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Finishing without SetResult leaves the caller with a cancelled result.
                case global::Android.Resource.Id.Home:
                    Finish();
                    break;

                case Resource.Id.itemCrop:
                    ReturnCroppedResult();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            disposables.Dispose();
        }

        /// <summary>
        /// Nothing happens until a cropper exists, which needs both a loaded image and a layout
        /// pass, or when the crop yields a zero-byte bitmap. Otherwise the bytes go back with
        /// Result.Ok and the activity closes.
        /// </summary>
        private void ReturnCroppedResult()
        {
            if (cropper == null) return;
            var bitmap = cropper.GetCroppedBitmap();
            if(bitmap.ByteCount == 0) return;
            var bitmapBytes = chat.Shared.ViewModels.ProfileVm.SKBitmapToProfileFormat(bitmap);
            Intent i = new Intent();
            i.PutExtra("avatarResult", bitmapBytes);
            SetResult(Result.Ok,i);
            Finish();
        }

        /// <summary>
        /// Only these three actions reach the cropper. The lookup is an exact match on Action, so
        /// Cancel, multi-touch pointer actions and others are dropped by TryGetValue.
        /// </summary>
        private static readonly Dictionary<MotionEventActions, CropperVM.PointerEventType> ActionMap = new Dictionary<MotionEventActions, CropperVM.PointerEventType>
        {
            {MotionEventActions.Down, CropperVM.PointerEventType.Down},
            {MotionEventActions.Up, CropperVM.PointerEventType.Up},
            {MotionEventActions.Move, CropperVM.PointerEventType.Dragged},
        };
        
        private void CropViewTouch(object sender, View.TouchEventArgs e)
        {
            if (!ActionMap.TryGetValue(e.Event.Action, out var eventType)) return;
            var pt = new SKPoint(e.Event.GetX(), e.Event.GetY());
            whenPointerEvent.OnNext(new CropperVM.PointerEvent(eventType, pt));
        }

        /// <summary>
        /// Rebuilds the cropper on every layout change, disposing the previous one, so crop
        /// geometry always matches the current CanvasSize; before an image is loaded nothing is
        /// built.
        /// </summary>
        private void CropViewLayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            if (image != null)
            {
                cropper?.Dispose();
                // Render callback: Invalidate only schedules PaintSurface, so the cropper can
                // subscribe to the returned observable before CropViewPaint pushes the canvas;
                // Take(1) completes it after that single canvas.
                cropper = new CropperVM(cropView.CanvasSize, image, whenPointerEvent, null, () =>
                {
                    cropView.Invalidate();
                    return whenNeedPaint.Take(1);
                });
                cropper.AddToDisposable(disposables);
            }
        }
        
        private void CropViewPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            // If no cropper is waiting for a canvas, this push reaches no subscriber and nothing
            // is drawn on the surface.
            whenNeedPaint.OnNext(e.Surface.Canvas);
        }
    }
}
