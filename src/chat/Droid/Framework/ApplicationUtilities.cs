/*
 * Static helpers for an Android chat client. They turn device media, resources and raw bytes into
 * display bitmaps, theme views, build dialogs and activity intents, list gallery media, and set up
 * Firebase and Play Services. Most image paths decode with Android APIs, convert to a SkiaSharp
 * SKBitmap for rotation, rounding or a play overlay, then convert back to an Android Bitmap,
 * disposing the intermediates. Static fields are shared by every caller: the conversation-update
 * flags and subject, a thumbnail bitmap pool, one reused BitmapFactory.Options, and a one-shot
 * flag for warming the gallery cache. Theme colours are read through GetInstance, so the Context's
 * application object must be the app's own application class. LoadDeviceMedia fills the gallery
 * source, then GetDeviceImageCacheTaskAndStream gives the image cache a deferred function that
 * runs LoadFromDevice and then GetThumbnail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Support.Design.Widget;
using Android.Support.Media;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using chat.Droid.App;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Conversation;
using chat.Droid.App.Conversation.HelperClasses;
using chat.Droid.App.Help.XmlParser;
using chat.Droid.App.NewEditContact;
using chat.Droid.App.ViewProfile;
using chat.UI.Help;
using Firebase;
using Firebase.Iid;
using Stream = System.IO.Stream;
using Java.IO;
using Java.Lang;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.Utils;
using SkiaSharp.Views.Android;
using Exception = System.Exception;
using ExifInterface = Android.Support.Media.ExifInterface;
using File = Java.IO.File;
using Object = Java.Lang.Object;
using SearchActivity = chat.Droid.App.Common.SharedScreens.SearchActivity;
using SeekOrigin = System.IO.SeekOrigin;
using SKBitmapUtils = CalraRen.Chat.Model.SKBitmapUtils;
using Uri = Android.Net.Uri;

using SkiaSharp;

namespace chat.Droid.Framework
{
    /// <summary>
    /// The class is static so its methods can be extension methods on Context, views and model
    /// types. The static fields below are shared by everything that calls into it.
    /// </summary>
    internal static class ApplicationUtilities
    {
        private static readonly CalraRen.Chat.Logging.Logger Log = new CalraRen.Chat.Logging.Logger(typeof(ApplicationUtilities));

        /// <summary>
        /// These are the only two values the int overload of LaunchTermsOrPrivacyActivity switches
        /// on. Any other number leaves the file name empty and the title null.
        /// </summary>
        public const int TermsType = 0;
        public const int PrivacyPolicyType = 1;

        /// <summary>
        /// The pages LaunchTermsOrPrivacyActivity shows, by their numbers.
        /// </summary>
        public enum TermsOrPrivacy
        {
            /// <summary>
            /// The enum members take the constants' values, so the cast in the enum overload lands
            /// on the matching switch case.
            /// </summary>
            Terms = TermsType,
            Privacy = PrivacyPolicyType
        }

        /// <summary>
        /// Casts the enum to its number and forwards it. A requestCode of 0 means a plain
        /// StartActivity, and any other value starts the page for a result.
        /// </summary>
        public static void LaunchTermsOrPrivacyActivity(this Context context, TermsOrPrivacy type, int requestCode = 0)
        {
            LaunchTermsOrPrivacyActivity(context, (int) type, requestCode);
        }

        /// <summary>
        /// Reads the manager from ChatApp.Instance on every access rather than keeping a copy, so
        /// it follows whatever instance the app holds at that moment.
        /// </summary>
        public static CalraRen.Chat.LicenseManager LicenseManager
        {
            get
            {
                var chatApp = CalraRen.Chat.ChatApp.Instance;
                return chatApp.LicenseManager;
            }
        }

        /// <summary>
        /// Maps the EXIF orientation tag onto the Skia rotation enum. Only the three plain
        /// rotations are recognised. A clockwise 270 turn becomes RotateCcw90 because the two are
        /// the same turn. Every other value, including the mirrored orientations, gives RotateCw0.
        /// </summary>
        public static CalraRen.Chat.Model.SKBitmapUtils.ImageOrientation OrientationFromFilePath(this ExifInterface exif)
        {
            // The default of 1 is the EXIF value for normal orientation, so an image with no tag
            // falls through to RotateCw0.
            var orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, 1);
            return orientation == (int)ExifInterface.OrientationRotate90
                ? SKBitmapUtils.ImageOrientation.RotateCw90
                : orientation == (int)ExifInterface.OrientationRotate180
                ? SKBitmapUtils.ImageOrientation.Rotate180
                : orientation == (int)ExifInterface.OrientationRotate270
                ? SKBitmapUtils.ImageOrientation.RotateCcw90
                : SKBitmapUtils.ImageOrientation.RotateCw0;
        }

        /// <summary>
        /// Private so that only SubscribeToUpdatedConversations can push values. Outside code sees
        /// it through WhenConversationsUpdated.
        /// </summary>
        private static readonly Subject<bool> whenConversationsUpdated = new Subject<bool>();
        /// <summary>
        /// A latch: it turns true on the first non-empty conversation change and stays true until
        /// ResetUpdates clears it.
        /// </summary>
        public static bool HasConversationsUpdated { get; private set; }

        public static IObservable<bool> WhenConversationsUpdated => whenConversationsUpdated;

        public static Subject<Dictionary<SkiaSharp.SKBitmap, SkiaSharp.SKBitmap>> WhenImageAdded { get; } = new Subject<Dictionary<SkiaSharp.SKBitmap, SkiaSharp.SKBitmap>>();

        /// <summary>
        /// Holds the subscription made by SubscribeToUpdatedConversations. Each call to that method
        /// assigns a new composite here.
        /// </summary>
        public static CompositeDisposable UtilDisposables;

        /// <summary>
        /// Forwards only the first non-empty conversation change as a single true on
        /// WhenConversationsUpdated. Later changes are logged but emit nothing until ResetUpdates
        /// clears the latch. Because of that, subscribers see at most one value per reset cycle.
        /// </summary>
        public static void SubscribeToUpdatedConversations(this IConversations conversationsVm)
        {
            UtilDisposables = new CompositeDisposable();
            // Empty change sets are filtered out, so clearing the list or an empty refresh does
            // not count as an update.
            var conversationUpdates = conversationsVm.WhenConversationsChanged.Where(x => x.Any());
            conversationUpdates.Subscribe(x =>
            {
                Log.Debug($"received subscription:{x}");
                // Checking the flag first makes repeated non-empty changes emit only once. For
                // example, three quick updates produce one OnNext(true).
                if (!HasConversationsUpdated)
                {
                    HasConversationsUpdated = true;
                    whenConversationsUpdated.OnNext(HasConversationsUpdated);
                }

            }).AddToDisposable(UtilDisposables);
        }

        /// <summary>
        /// Public flag that ResetUpdates requires to be true, together with HasRefreshedBadge,
        /// before it clears anything.
        /// </summary>
        public static bool HasRanConversationUpdates;

        public static bool HasRefreshedBadge;

        /// <summary>
        /// Clears the update latch only when both follow-up flags are set. If either is still
        /// false, the call does nothing and all three flags keep their values. After a full reset,
        /// the next non-empty conversation change emits true again.
        /// </summary>
        public static void ResetUpdates()
        {
            if (!HasRanConversationUpdates || !HasRefreshedBadge)
            {
                return;
            }

            HasConversationsUpdated = false;
            HasRanConversationUpdates = false;
            HasRefreshedBadge = false;
        }

        public static chat.Droid.App.DraneNex GetInstance(this Context context)
        {
            // This throws InvalidCastException if the application object is not a DraneNex, so
            // every caller depends on the manifest application class.
            return (chat.Droid.App.DraneNex)context.ApplicationContext;
        }

        /// <summary>
        /// Snapshots rootView through its drawing cache and returns the copy as a tinted drawable,
        /// for example as a backdrop behind an overlay. The cache is switched on, built, copied,
        /// and torn down two seconds later on the view's message queue.
        /// </summary>
        public static BitmapDrawable SnapBackgroundView(this Context context, View rootView)
        {
            rootView.DrawingCacheEnabled = true;
            rootView.BuildDrawingCache();
            // Copy makes a separate ARGB_8888 bitmap, so the returned drawable does not depend on
            // the cache bitmap that DestroyDrawingCache releases later.
            var drawingCache = rootView.DrawingCache.Copy(Bitmap.Config.Argb8888, false);
            var bgDrawable = new BitmapDrawable(context.Resources, drawingCache);
            // SrcAtop tints only the pixels the snapshot already covers, and it keeps the
            // snapshot's alpha.
            bgDrawable.SetColorFilter(Color.ParseColor("#E6000000"), PorterDuff.Mode.SrcAtop);
            // The teardown is posted with a 2000 ms delay rather than done immediately, so the
            // cache is still enabled for anything the view draws right after the snapshot.
            rootView.PostDelayed(() =>
            {
                rootView.DestroyDrawingCache();
                rootView.DrawingCacheEnabled = false;
            }, 2000);
            return bgDrawable;
        }

        /// <summary>
        /// Works out how many participant names fit before the ellipsis in srcTextView and writes
        /// the rest as "+N" into destTextView. Both steps are posted, so they run after layout,
        /// when Layout and LineCount are known. If the "+N" text wraps, the source is made 14 dp
        /// narrower and the whole measurement runs again, until the count fits on one line.
        /// </summary>
        public static void SetGroupPlusCountAfterKnownValue(this TextView destTextView, TextView srcTextView, Conversation conversation)
        {
            srcTextView.Post(() =>
            {
                int? lineEndIndex = srcTextView?.Layout?.GetEllipsisStart(0);
                if (lineEndIndex != 0)
                {
                    // Counts one name plus one more per comma. A comma in the last two characters
                    // before the cut is skipped, because only a space can follow it there.
                    // Example: "Ann, Bob, Cyd, Dee, Eve" cut at offset 12 has commas at 3 and 8,
                    // which gives 3 names; with 5 participants the label is "+2".
                    int approximateRenderedParticipantCount = 1;
                    for (int index = 0; index < lineEndIndex; index++)
                    {
                        if (srcTextView.Text[index] == ',')
                        {
                            if (index != lineEndIndex - 1)
                            {
                                if (index + 1 != lineEndIndex - 1)
                                {
                                    approximateRenderedParticipantCount++;
                                }
                            }
                        }
                    }
                    int remainderCount = conversation.ActiveParticipants.Length - approximateRenderedParticipantCount;
                    // A remainder of 0 clears the label instead of showing "+0".
                    destTextView.Text = remainderCount != 0 ? $"+{remainderCount}" : "";
                    destTextView.SetTextColor(ThemeHelper.GetColor(GetInstance(srcTextView.Context).CurrentTheme.TextColor, 0));
                    // Posted again so that LineCount reflects the new "+N" text before it is
                    // checked.
                    destTextView.Post(() =>
                    {
                        if (destTextView.LineCount > 1)
                        {
                            if (srcTextView.LayoutParameters is RelativeLayout.LayoutParams layoutParams)
                            {
                                // The width only shrinks when the source uses RelativeLayout
                                // params. With any other params the check stops there and the
                                // label stays as it is.
                                layoutParams.Width = layoutParams.Width - ConvertDpToPixels(14);
                                SetGroupPlusCountAfterKnownValue(destTextView, srcTextView, conversation);
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Calls initAction once, right away. It then registers a global layout listener that, on
        /// every layout pass, reports whether the view is shorter than 85 percent of the screen
        /// height. Example: on a 2000 px tall screen the threshold is 1700, so a 1500 px view
        /// passes true.
        /// </summary>
        public static void SetBottomBarStatusDynamically(this Context context, View view, Action initAction, Action<bool> layoutAction)
        {
            initAction?.Invoke();
            view.ViewTreeObserver.AddOnGlobalLayoutListener(new GlobalViewLayoutListener(() =>
            {
                var heightAsPercentage = context.Resources.DisplayMetrics.HeightPixels * 0.85;
                var hasBeenScrolled = heightAsPercentage > view.Height;
                layoutAction(hasBeenScrolled);
            }));
        }

        /// <summary>
        /// Chooses a grid column count from orientation and the isTablet resource. Landscape phone
        /// gives 5, landscape tablet 10, portrait phone 3 and portrait tablet 5. A square screen
        /// counts as portrait, because landscape needs width strictly greater than height.
        /// </summary>
        public static int NumberOfColumnSpans(this Context context)
        {
            var isLandscape = context.Resources.DisplayMetrics.WidthPixels > context.Resources.DisplayMetrics.HeightPixels;
            var isOnTablet = context.Resources.GetBoolean(Resource.Boolean.isTablet);
            var numberOfColumnSpans = isLandscape ? isOnTablet ? 10 : 5 : isOnTablet ? 5 : 3;
            return numberOfColumnSpans;
        }

        /// <summary>
        /// 512, used as both the width and the height of the pooled thumbnail bitmaps.
        /// </summary>
        private const int wh = 512;

        /// <summary>
        /// Returns the work as a function, so nothing is decoded until the image cache invokes it.
        /// GetThumbnail returns an already completed task, so the decode and encode run on whatever
        /// thread calls the function.
        /// </summary>
        public static Func<Task<Stream>> LoadStream(this Context context, AndroidMediaData mediaData)
        {
            return () => GetThumbnail(context.LoadFromDevice(mediaData));
        }

        /// <summary>
        /// Holds the bitmap most recently produced by LoadFromDeviceOrganically. It is shared by
        /// all calls.
        /// </summary>
        private static Bitmap deviceGalleryBm;

        /// <summary>
        /// One default Options object is reused for every MediaStore thumbnail request below.
        /// </summary>
        private static BitmapFactory.Options deviceGalleryBmOptions = new BitmapFactory.Options();

        /// <summary>
        /// A pool of 512 by 512 ARGB_8888 bitmaps, sized by wh.
        /// </summary>
        private static PoolOfBitmaps bmPoolThumbnail = new PoolOfBitmaps(wh, wh, Bitmap.Config.Argb8888);

        /// <summary>
        /// Returns MediaStore's mini thumbnail for the item. Images are turned upright by
        /// ExifRotation using the file's EXIF data and the target view. Videos go through Skia to
        /// get a play overlay and come back as an Android Bitmap. mediaData.Id must parse as a
        /// 64-bit integer, because Convert.ToInt64 throws otherwise.
        /// </summary>
        public static Bitmap LoadFromDeviceOrganically(this Context context, AndroidMediaData mediaData, ImageView imageView)
        {
            deviceGalleryBm = bmPoolThumbnail.GetLeasedBitmap.Bm;
            var exif = new Android.Media.ExifInterface(mediaData.Path);
            if (mediaData.IsImage)
            {
                deviceGalleryBm = ExifRotation.RotateThumbnail(MediaStore.Images.Thumbnails.GetThumbnail(context.ContentResolver, Convert.ToInt64(mediaData.Id), ThumbnailKind.MiniKind, deviceGalleryBmOptions), exif, imageView);
            }
            else
            {
                deviceGalleryBm = MediaStore.Video.Thumbnails.GetThumbnail(context.ContentResolver, Convert.ToInt64(mediaData.Id), VideoThumbnailKind.MiniKind, deviceGalleryBmOptions)
                    .ToSKBitmap().AddVideoPlay().ToBitmap();
            }

            return deviceGalleryBm;
        }

        /// <summary>
        /// Decodes a gallery item at roughly one third of the screen width. Images are measured
        /// first, then decoded downsampled in RGB_565, converted to Skia and rotated by EXIF.
        /// Videos get one frame extracted and a play overlay. When an image cannot be decoded, the
        /// method returns a copy of BadImage, so the result is a separate bitmap from the one the
        /// image cache handed out.
        /// </summary>
        public static SKBitmap LoadFromDevice(this Context context, AndroidMediaData mediaData)
        {
            // Integer division; for example, a 1080 px wide screen gives a 360 px column.
            var columnWidth = context.Resources.DisplayMetrics.WidthPixels / 3;
            SKBitmap skBitmap;
            if (mediaData.IsImage)
            {
                var exif = new ExifInterface(mediaData.Path);

                // InJustDecodeBounds fills OutWidth and OutHeight without allocating pixels. The
                // same options object is then reused for the real decode.
                var bmOptions = new BitmapFactory.Options { InJustDecodeBounds = true };
                BitmapFactory.DecodeFile(mediaData.Path, bmOptions);
                if (bmOptions.OutWidth <= 0)
                {
                    return BadImage()?.Copy();
                }
                // Keeps the aspect ratio for a column one third of the screen wide. Example: a
                // 4000x3000 photo with a 360 px column gives a height of 270 px. OutWidth is 0
                // when the file cannot be decoded, so such a file gets the placeholder image.
                var columnHeight = bmOptions.OutHeight * columnWidth / bmOptions.OutWidth;

                // RGB_565 uses two bytes per pixel instead of four and has no alpha, which is
                // acceptable for opaque gallery photos.
                bmOptions.InPreferredConfig = Bitmap.Config.Rgb565;
                // The sample size is computed from the measured bounds and the target column size.
                // DecodeFile then downsamples while it reads, instead of loading the full image
                // first.
                bmOptions.InSampleSize = BitmapUtilities.CalculateInSampleSize(bmOptions, columnWidth, columnHeight);
                bmOptions.InJustDecodeBounds = false;
                var bm = BitmapFactory.DecodeFile(mediaData.Path, bmOptions);
                if (bm == null)
                {
                    return BadImage()?.Copy();
                }

                // The Android bitmap is recycled and disposed once converted. From here on only
                // skBm is used.
                var skBm = bm.ToSKBitmap();
                bm.Recycle();
                bm.Dispose();
                skBitmap = skBm.RotateIfNeeded(exif.OrientationFromFilePath());
            }
            else
            {
                // For videos the frame is requested at the column width. The Skia copy is disposed
                // after AddVideoPlay has produced its own bitmap, and that overlaid bitmap is what
                // gets returned.
                var bm = GalleryImageDataSource.ExtractFrameFromVideo(mediaData.Path, columnWidth);
                skBitmap = bm.ToSKBitmap();
                bm.Recycle();
                bm.Dispose();
                var skBmPlay = skBitmap.AddVideoPlay();
                skBitmap.Dispose();
                return skBmPlay;
            }

            return skBitmap;
        }

        /// <summary>
        /// Takes ownership of bitmap and disposes it through the using block. It encodes the bitmap
        /// into a MemoryStream owned by the caller and wraps the stream in an already completed
        /// task.
        /// </summary>
        private static Task<Stream> GetThumbnail(SKBitmap bitmap)
        {
            using (var skBitmap = bitmap)
            {
                var ms = new MemoryStream();
                skBitmap.ToStream().CopyTo(ms);
                // CopyTo leaves the position at the end, so the stream is rewound; otherwise a
                // reader would get zero bytes.
                ms.Seek(0, SeekOrigin.Begin);
                return Task.FromResult<Stream>(ms);
            }
        }

        /// <summary>
        /// Builds an initials avatar of UserPicWidth with a border, without any network or cache
        /// lookup. Both Skia intermediates are disposed, and only the Android Bitmap is returned.
        /// </summary>
        public static Bitmap GetFailSafeRoundedBitmap(this BaseContact chatContact)
        {
            var b = ChatApp.Instance.Platform.ImageCache.ImageUtils.UserpicImage(chatContact.Initials, ImageCache.UserPicWidth);
            var d = b.BorderedBitmap();
            b.Dispose();
            var failSafeBitmap = d.ToBitmap();
            d.Dispose();
            return failSafeBitmap;
        }

        /// <summary>
        /// Decodes avatar bytes, scales them to spacing pixels wide and rounds them. When
        /// SKBitmap.Decode returns null for unreadable data, the fallback is the initials avatar of
        /// the current account's profile, not of the contact the bytes belonged to.
        /// </summary>
        public static Bitmap GetRoundedAvatarFromBytes(byte[] data, int spacing)
        {
            using (var bitmap = SKBitmap.Decode(data))
            {
                if (bitmap == null)
                {
                    var chatApp = ChatApp.Instance;
                    return chatApp.AccountManager.CurrentAccount.AsChatContact(chatApp.Sync.Storage.Profile).GetFailSafeRoundedBitmap();
                }
                using (var scaledBitmap = SKBitmapUtils.ScaleBitmapToWidth(bitmap, spacing))
                {
                    var bitmapRounded = scaledBitmap.RoundedBorderlessBitmap(spacing, null, null, true);
                    var mRound = bitmapRounded.ToBitmap();
                    bitmapRounded.Dispose();
                    return mRound;
                }
            }
        }

        public static readonly ThemeColor SemiTransparentBlackThemeColor =
            new ThemeColor(85, 85, 85, 170);

        public static readonly ThemeColor SemiTransparentWhiteThemeColor =
            new ThemeColor(85, 85, 85, 85);

        public static readonly ThemeColor EvdavanGoldThemeColor =
            new ThemeColor(207, 159, 36, 255);

        /// <summary>
        /// Fill colour of the badge built by GetNotificationIcon.
        /// </summary>
        public static readonly ThemeColor NotificationColor = new ThemeColor(211, 3, 35, 255);

        /// <summary>
        /// Turns a drawable resource into a rounded icon on fg and bg colours. The resource is
        /// first scaled and cropped to a square of spacing / fraction, so a fraction below 1
        /// enlarges the source. Example: spacing 96 and fraction 0.75 give a 128 px source, which
        /// is then rounded at 96. Each intermediate bitmap is recycled or disposed.
        /// </summary>
        public static Bitmap GetRoundedThemedIcon(this Context context, int spacing, float fraction, int resId,
            ThemeColor fg, ThemeColor bg)
        {
            var bitmap = BitmapUtilities.CreateScaledBitmap(BitmapFactory.DecodeResource(context.Resources, resId),
                (int)(spacing / fraction),
                (int)(spacing / fraction), BitmapUtilities.ScalingLogic.CROP);
            var skTBM = bitmap.ToSKBitmap();
            bitmap.Recycle();
            bitmap.Dispose();
            var skBmCircle = skTBM.RoundedBorderlessBitmap(spacing, fg, bg, false);
            skTBM.Dispose();
            var bmpCircle = skBmCircle.ToBitmap();
            skBmCircle.Dispose();
            return bmpCircle;
        }

        /// <summary>
        /// Builds the notification badge. A null source bitmap is passed to the extension method,
        /// so the result carries no image, only NotificationColor as its background. It can
        /// optionally get a border 5 units thick.
        /// </summary>
        public static Bitmap GetNotificationIcon(int dp = 14, bool isBordered = false)
        {
            var pixelHeight = ConvertDpToPixels(14);
            var notificationIcon = ((SKBitmap)null).RoundedBorderlessBitmap(pixelHeight,
                null, NotificationColor, false);
            if (isBordered)
            {
                notificationIcon = notificationIcon.BorderedBitmapDeterminedThickness(5, new SKColor());
            }

            var bitmap = notificationIcon.ToBitmap();
            notificationIcon.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Prepares an image-capture intent that writes into an app-private "Attachments" file,
        /// named with DateTime ticks for uniqueness. It returns that file's path and the intent, or
        /// null when no camera app resolves. The path is what GetSkBitmapFromDevice later reads
        /// when its camera flag is true.
        /// </summary>
        public static Tuple<string, Intent> GetCameraIntentAndFileName(this Context context)
        {
            var intent = new Intent(MediaStore.ActionImageCapture);
            var componentName = intent.ResolveActivity(context.PackageManager);
            if (componentName != null)
            {
                // Pinning the intent to the resolved component keeps the app that gets the write
                // grant the same as the app that handles the intent.
                intent.SetComponent(componentName);

                var timestampFileName = $"IMG_{DateTime.Now.Ticks}.jpg";
                var directory = context.GetExternalFilesDir("Attachments");
                directory.Mkdirs();

                var file = new File(directory, timestampFileName);

                // The authority is the package name plus ".fileprovider", so it has to match the
                // FileProvider authority declared for the app.
                var authority = context.ApplicationContext.PackageName + ".fileprovider";
                var fileUri = FileProvider.GetUriForFile(context,
                    authority, file);
                // A content URI gives other apps no access by itself, so the camera package is
                // granted write permission explicitly for EXTRA_OUTPUT.
                context.GrantUriPermission(componentName.PackageName, fileUri,
                    ActivityFlags.GrantWriteUriPermission);

                intent.PutExtra(MediaStore.ExtraOutput, fileUri);

                return new Tuple<string, Intent>(file.Path, intent);
            }

            return null;
        }

        /// <summary>
        /// Loads a picked or captured image as an upright SKBitmap. The camera path reads the file
        /// the camera wrote, and returns null if the file does not exist. The gallery path reads
        /// the content URI twice: once for pixels and once for EXIF. Any exception is logged and
        /// turns into a null result.
        /// </summary>
        public static SKBitmap GetSkBitmapFromDevice(this Context context, Intent data,
            bool requestCodeFromCamera, string fileName)
        {
            SKBitmap skBitmap = null;
            try
            {
                Bitmap bitmap = null;
                ExifInterface exif = null;

                if (requestCodeFromCamera)
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        bitmap = BitmapFactory.DecodeFile(fileName);
                        exif = new ExifInterface(fileName);
                    }
                }
                else
                {
                    bitmap = MediaStore.Images.Media.GetBitmap(context.ContentResolver, data.Data);
                    using (var stream = context.ContentResolver.OpenInputStream(data.Data))
                    {
                        // A separate stream is opened for EXIF because MediaStore's GetBitmap
                        // reads the URI on its own. The using block closes this stream once the
                        // tags are parsed.
                        exif = new ExifInterface(stream);
                    }
                }

                if (bitmap != null)
                {
                    var bitmapSk = bitmap.ToSKBitmap();
                    bitmap.Dispose();
                    // With no EXIF data available, no rotation is applied.
                    var orientation = exif?.OrientationFromFilePath() ??
                                      CalraRen.Chat.Model.SKBitmapUtils.ImageOrientation.RotateCw0;

                    skBitmap = bitmapSk.RotateIfNeeded(orientation);
                    // RotateIfNeeded may return the same instance when no turn is needed, and
                    // disposing it then would destroy the result. Only a different, rotated copy
                    // lets the original be freed.
                    if (!ReferenceEquals(skBitmap, bitmapSk))
                    {
                        bitmapSk.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return skBitmap;
        }

        /// <summary>
        /// Returns the placeholder image held by the image cache. Callers that hand it on, such as
        /// LoadFromDevice, take a Copy.
        /// </summary>
        public static SKBitmap BadImage()
        {
            var chatApp = ChatApp.Instance;
            var bm = chatApp.Platform.ImageCache.GetImage(ImageCache.ResourceImageName(ImageCache.ImageNotAvailableSquare));
            return bm;
        }

        /// <summary>
        /// Looks up a MIME type from the path's extension, returning null when there is none. The
        /// path is URI-escaped first, because GetFileExtensionFromUrl returns an empty string for
        /// characters it does not accept. Example: "photo 1.jpg" becomes "photo%201.jpg", which
        /// gives the extension "jpg" and the type "image/jpeg".
        /// </summary>
        public static string MimeType(this string path)
        {
            var extension = MimeTypeMap.GetFileExtensionFromUrl(System.Uri.EscapeUriString(path));
            if (string.IsNullOrEmpty(extension))
                return null;
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
            Log.Debug("Mime type: " + mimeType);
            return mimeType;
        }

        /// <summary>
        /// Grabs a representative frame for a video URI, shrinks it with GetThumbnail and adds the
        /// play overlay. The retriever, the Android bitmap and every intermediate Skia bitmap are
        /// released, so only the overlaid result is returned.
        /// </summary>
        public static SKBitmap GetVideoFrame(this Context context, Uri uri)
        {
            var mediaMetadataRetriever = new MediaMetadataRetriever();
            mediaMetadataRetriever.SetDataSource(context, uri);
            var strDuration = mediaMetadataRetriever.ExtractMetadata(MetadataKey.Duration);
            // The frame time is in milliseconds: 2 s by default, or half the duration for shorter
            // clips. Example: a 1500 ms clip gives 750 ms. An unparseable duration keeps the 2000
            // ms default.
            long half = 2000;
            if (long.TryParse(strDuration, out long lDuration) && (lDuration < 2000))
            {
                half = lDuration / 2;
            }
            // GetFrameAtTime takes microseconds, hence the multiplication by 1000. ClosestSync
            // returns the nearest key frame rather than an exact one.
            var bitmap = mediaMetadataRetriever.GetFrameAtTime(half * 1000, Option.ClosestSync);
            mediaMetadataRetriever.Release();
            var skBm = bitmap.ToSKBitmap();
            bitmap.Recycle();
            bitmap.Dispose();
            var t = skBm.GetThumbnail();
            // The same ownership rule as in GetSkBitmapFromDevice: skBm is disposed only when
            // GetThumbnail produced a new bitmap.
            if (!ReferenceEquals(skBm, t))
            {
                skBm.Dispose();
            }
            skBm = t.AddVideoPlay();
            t.Dispose();
            return skBm;
        }

        /// <summary>
        /// Wraps skBitmap, scaled to picSize dp wide, in a drawable. The caller keeps ownership of
        /// skBitmap; it is not disposed here.
        /// </summary>
        public static BitmapDrawable GetPic(this Context context, int picSize, SKBitmap skBitmap)
        {
            var pixelHeight = ConvertDpToPixels(picSize);
            var bitmapRounded = skBitmap.ScaleBitmapToWidth(pixelHeight);
            var mCanvasDrawable = new BitmapDrawable(context.Resources, bitmapRounded.ToBitmap());
            return mCanvasDrawable;
        }

        /// <summary>
        /// Adds an enterprise badge to container, placed at the start of ivMore and centred
        /// vertically. The view is added before its params are edited, because AddView is what
        /// gives it RelativeLayout.LayoutParams; before that the pattern match finds nothing.
        /// </summary>
        public static ImageView ShowEnterpriseContacts(Context context, RelativeLayout container, ImageView ivMore)
        {
            var ivEnterprise = new ImageView(context);
            container.AddView(ivEnterprise);
            if (ivEnterprise.LayoutParameters is RelativeLayout.LayoutParams lpEnterprise)
            {
                lpEnterprise.Width = RelativeLayout.LayoutParams.WrapContent;
                lpEnterprise.Height = RelativeLayout.LayoutParams.WrapContent;
                lpEnterprise.AddRule(LayoutRules.CenterVertical);
                lpEnterprise.TopMargin = ConvertDpToPixels(8);
                lpEnterprise.AddRule(LayoutRules.StartOf, ivMore.Id);
            }

            var size = ConvertDpToPixels(15);
            ivEnterprise.SetMinimumWidth(size);
            ivEnterprise.SetMinimumHeight(size);
            ivEnterprise.SetScaleType(ImageView.ScaleType.FitCenter);
            // Mutate gives this view its own drawable state, so the tint below does not change
            // other views that use the same resource.
            var entDrawable = ContextCompat.GetDrawable(context, Resource.Drawable.enterprise).Mutate();
            ivEnterprise.Background = entDrawable;
            ivEnterprise.BackgroundTintList =
                ColorStateList.ValueOf(Color.ParseColor("#ccffffff"));
            return ivEnterprise;
        }

        /// <summary>
        /// Shows a contact options list anchored near view. The dialog sits at the view's screen x
        /// and two view-heights above its screen y, and is 200 dp wide. Without a
        /// customEventHandler, the items must follow the index order that ClickHandler expects. The
        /// dim behind the dialog is removed unless dimBehind is true.
        /// </summary>
        public static void ViewContactOptions(this Context context, IChatContacts contactsVM, View view, string[] options, string id, Action beforeDeleteAction = null, Action afterDeleteAction = null, EventHandler<DialogClickEventArgs> customEventHandler = null, bool dimBehind = false)
        {
            int[] position = new int[2];
            view.GetLocationOnScreen(position);
            Log.Debug(((int)view.GetX()).ToString() + ":" + ((int)view.GetY()).ToString() +
                      "   " + position[0].ToString() + ":" + position[1].ToString());
            var ab = new AlertDialog.Builder(context);
            ab.SetItems(options, customEventHandler ?? ClickHandler(context, contactsVM, id, beforeDeleteAction, afterDeleteAction));

            var dialog = DialogHelper.OptionsDialog(context, ab, position[0], position[1] - (view.Height * 2));
            dialog.Show();
            // The window size is set after Show, once the dialog's window has been laid out.
            dialog.Window.SetLayout((int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 200, context.Resources.DisplayMetrics), ViewGroup.LayoutParams.WrapContent);
            if (!dimBehind)
            {
                dialog.Window.ClearFlags(WindowManagerFlags.DimBehind);
            }
        }

        /// <summary>
        /// Builds, without starting it, a profile intent that carries the contact serialised by the
        /// application object's SaveObject and the conversation id under "ConversationFromVm".
        /// </summary>
        public static Intent ViewProfile(this Context context, string conversationId, ChatContact contact)
        {
            var intent = new Intent(context, typeof(ViewProfileActivity));
            intent.PutExtra("Contact", context.GetInstance().SaveObject(contact));
            intent.PutExtra("ConversationFromVm", conversationId);
            return intent;
        }

        /// <summary>
        /// Maps a tapped item index to a contact action. For an invited contact, "resend invite"
        /// takes index 0 and view, edit and delete shift to 1, 2 and 3. Otherwise they are 0, 1 and
        /// 2, and ResendInvite stays -1, which no list index can equal.
        /// </summary>
        private static EventHandler<DialogClickEventArgs> ClickHandler(Context context, IChatContacts contactsVM, string id, Action beforeDeleteAction, Action afterDeleteAction)
        {
            var ResendInvite = -1;
            var ViewProfile = 0;
            var EditContact = 1;
            var DeleteContact = 2;

            // A missing contact, or one that is not a ChatContact, gives null and so the plain
            // layout without the resend entry.
            var contact = contactsVM.GetContactById(id) as ChatContact;
            if (contact != null && contact.Status == ContactStatus.Invited)
            {
                ResendInvite = 0;
                ViewProfile = 1;
                EditContact = 2;
                DeleteContact = 3;
            }

            return (sender, args) =>
            {
                // The contact is fetched again from storage at click time, so resend and view use
                // its current data rather than the copy read when the handler was built.
                var c = ChatApp.Instance.Sync.Storage.GetContact(id);
                if (args.Which == ResendInvite)
                {
                    contactsVM.ReInvite(c);
                    return;
                }
                if (args.Which == ViewProfile)
                {
                    var viewProfile = new Intent(context, typeof(ViewProfileActivity));
                    viewProfile.PutExtra("Contact", context.GetInstance().SaveObject(c));
                    ((Activity)context).StartActivity(viewProfile);
                    return;
                }
                if (args.Which == EditContact)
                {
                    var editIntent = new Intent(context, typeof(CreateEditContactActivity));
                    editIntent.PutExtra("contactId", id);
                    ((Activity)context).StartActivityForResult(editIntent, 2);
                    return;
                }
                if (args.Which == DeleteContact)
                {
                    // Only a Yes answer gets past Where(x => x). The before and after callbacks
                    // run on either side of the delete and are skipped entirely on No.
                    DialogHelper.YesNoDialog(
                        context,
                        "ChatDeleteContact".Tr(),
                        "ChatConfirmDeleteContact".Tr(),
                        "Yes".Tr(),
                        "No".Tr(),
                        true).Where(x => x).Subscribe(_ =>
                    {
                        beforeDeleteAction?.Invoke();
                        contactsVM.Delete(id);
                        afterDeleteAction?.Invoke();
                    });
                }
            };
        }

        /// <summary>
        ///     Inflates a single-color vector asset and a String that tell the user there are no results to
        ///     display.
        /// </summary>
        /// <param name="inflater">LayoutInflater of the Activity, Fragment, etc.</param>
        /// <param name="resId">Image resource id to display</param>
        /// <param name="text">String to display</param>
        public static View GetBlankStateView(this LayoutInflater inflater, int resId, string text)
        {
            // Inflating with a null root drops the layout_ attributes of the XML root. The view
            // gets real params only when a parent adds it, as MakeEmptyView does.
            var view = inflater.Inflate(Resource.Layout.blank_state_view, null);
            view.FindViewById<ImageView>(Resource.Id.imageView).SetImageResource(resId);
            var tv = view.FindViewById<TextView>(Resource.Id.textView);
            tv.SetTextColor(ThemeHelper.GetColor(GetInstance(inflater.Context).CurrentTheme.NavigationForegroundColor, 0));
            tv.Text = text;
            return view;
        }

        /// <summary>
        ///     Provides an empty state view with a message. Activity and Fragment Layouts need to explicitly declare
        ///     the height and width of this view for optimal use of this helper method.
        /// </summary>
        /// <param name="vg">ViewGroup that will act as a parent for the inflated view.</param>
        /// <param name="context">Context of the Activity, Fragment, etc</param>
        /// <param name="bsv">(Optional) View already added to the layout</param>
        /// <param name="resId">Image resource id to display</param>
        /// <param name="text">String to display</param>
        public static View MakeEmptyView(this ViewGroup vg, Context context, View bsv, SwipeRefreshLayout swl, int resId, string text)
        {
            // Makes sure the blank-state view is a visible child of vg. It creates the view when
            // none is given, moves it from another parent, or brings it to the front of vg. It
            // also hides the swipe layout, then positions the view after layout according to which
            // parent params it carries.
            if (bsv == null)
            {
                bsv = LayoutInflater.From(context).GetBlankStateView(resId, text);
                vg.AddView(bsv);
            }
            else
            if (!Equals(bsv.Parent, vg))
            {
                (bsv.Parent as ViewGroup)?.RemoveView(bsv);
                vg.AddView(bsv);
            }
            else
            {
                vg.BringChildToFront(bsv);
            }

            // Both casts are taken before the Post. Only one can be non-null, and with any other
            // params type the posted block changes nothing.
            var rlBsvParams = bsv.LayoutParameters as RelativeLayout.LayoutParams;
            var clBsvParams = bsv.LayoutParameters as CoordinatorLayout.LayoutParams;
            if (bsv.Visibility == ViewStates.Gone)
            {
                bsv.Visibility = ViewStates.Visible;
            }
            if (swl != null && swl.Visibility == ViewStates.Visible)
            {
                swl.Visibility = ViewStates.Gone;
            }
            // Posted so that bsv.Width is measured. The horizontal centring uses the screen width,
            // not vg's width: a 1080 px screen and a 600 px view give a 240 px left margin.
            bsv.Post(() =>
            {
                var width = context.Resources.DisplayMetrics.WidthPixels;
                var placement = width / 2 - bsv.Width / 2;
                if (rlBsvParams != null)
                {
                    rlBsvParams.SetMargins(placement, ConvertDpToPixels(75), 0, 0);
                    bsv.LayoutParameters = rlBsvParams;
                }
                else
                if (clBsvParams != null)
                {
                    clBsvParams.Gravity = (int)GravityFlags.CenterHorizontal;
                    clBsvParams.TopMargin = ConvertDpToPixels(125);
                    bsv.LayoutParameters = clBsvParams;
                }
            });

            return bsv;
        }

        /// <summary>
        /// Strips the first and last characters, for example ":smile:" becomes "smile". message
        /// needs at least two characters, because on shorter or null input StringBuilder.Remove
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static string ParseStickerKey(string message)
        {
            var newMessage = new StringBuilder();
            newMessage.Append(message);
            newMessage.Remove(0, 1);
            newMessage.Remove(newMessage.Length - 1, 1);
            return newMessage.ToString();
        }

        /// <summary>
        /// Gives a TextView a rounded, colour-filled background and a typeface. Passing
        /// default(Color), or leaving it out, selects the theme's ActionBackgroundColor. A null
        /// typeface falls back to Typeface.Default.
        /// </summary>
        public static void StyleActionButtonSettings(this TextView tvBtn, double rad = 2.5, Color btnColor = default, Typeface tf = null)
        {
            var radius = ConvertDpToPixels(rad);
            // RoundRectShape takes eight values, an x and a y radius for each of the four corners,
            // so every corner gets the same rad dp rounding.
            var backgroundDrawable = new ShapeDrawable(new RoundRectShape(new float[] { radius, radius, radius, radius, radius, radius, radius, radius }, null, null));
            backgroundDrawable.SetColorFilter(btnColor != default(Color) ? btnColor : ThemeHelper.GetColor(GetInstance(tvBtn.Context).CurrentTheme.ActionBackgroundColor, 0), PorterDuff.Mode.SrcAtop);
            tvBtn.Background = backgroundDrawable;
            tvBtn.Typeface = tf ?? Typeface.Default;
        }

        /// <summary>
        /// Returns the theme text colour while the field is empty and the action colour once it has
        /// text, for tinting the input layout accent.
        /// </summary>
        public static Color ToggleTILAccentColor(this EditText et)
        {
            return string.IsNullOrEmpty(et.Text) 
                ? ThemeHelper.GetColor(GetInstance(et.Context).CurrentTheme.TextColor, 0) 
                : ThemeHelper.GetColor(GetInstance(et.Context).CurrentTheme.ActionBackgroundColor, 0);
        }

        /// <summary>
        ///     Launches the Terms of Use page or the Privacy Policy page according to the input parameter.
        /// </summary>
        /// <param name="context">Context of the Activity, Fragment, etc.</param>
        /// <param name="type">
        ///     <para>Terms or Privacy Policy</para>
        ///     Use one of the two defined integers: TermsType and PrivacyPolicyType.
        /// </param>
        /// <param name="requestCode">Mainly used if you need to start activity for results.</param>
        public static void LaunchTermsOrPrivacyActivity(this Context context, int type, int requestCode = 0)
        {
            string header = null;
            var filename = "";

            switch (type)
            {
                case TermsType:
                    filename = context.GetString(Resource.String.terms) ?? "terms.html";
                    header = "footer.new_terms".Tr();
                    break;
                case PrivacyPolicyType:
                    filename = context.GetString(Resource.String.privacy) ?? "privacy.html";
                    header = "footer.new_privacy".Tr();
                    break;
            }

            var contents = "";
            try
            {
                // The resource is looked up in the assembly that defines HelpVM, so the file names
                // from the string resources must match that assembly's manifest resource names.
                using (var stream = typeof(HelpVM).GetTypeInfo().Assembly.GetManifestResourceStream(filename))
                using (var sr = new StreamReader(stream))
                    contents = sr.ReadToEnd();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            var html = new Intent(context, typeof(XmlParserActivity));
            html.PutExtra("UseWebView", true);
            // The extra keys come from string resources, so the receiving activity must read them
            // with the same resource ids.
            html.PutExtra(context.GetString(Resource.String.keyMessage), contents);
            html.PutExtra(context.GetString(Resource.String.keyTitle), header);
            if (requestCode == 0)
            {
                context.StartActivity(html);
            }
            else
            {
                ((Activity)context).StartActivityForResult(html, requestCode);
            }
        }

        /// <summary>
        /// Tints every menu icon with the theme navigation colour. Mutate keeps the filter from
        /// leaking into other users of a shared drawable, and items without an icon are skipped.
        /// </summary>
        public static void SetMenuIconColors(this IMenu menu, Context context)
        {
            for (var i = 0; i < menu.Size(); i++)
            {
                var d = menu.GetItem(i).Icon;
                d?.Mutate();
                d?.SetColorFilter(ThemeHelper.GetColor(GetInstance(context).CurrentTheme.NavigationForegroundColor, 0), PorterDuff.Mode.SrcAtop);
            }
        }

        /// <summary>
        /// Paints skBitmap onto a Skia surface after clearing it, and a null bitmap just leaves the
        /// surface cleared. useSkBitmapBounds wins over the other flags and draws the bitmap at its
        /// own pixel size from the top-left corner. aspectFit wins over aspectFill if both are set,
        /// and with neither set the bitmap is stretched over the clip bounds.
        /// </summary>
        public static void DrawImage(SkiaSharp.Views.Android.SKPaintSurfaceEventArgs args, SKBitmap skBitmap,
            bool useSkBitmapBounds = false, bool aspectFit = false, bool aspectFill = false,
            SKFilterQuality filterQuality = SKFilterQuality.High)
        {
            var surface = args.Surface;
            var canvas = surface.Canvas;
            canvas.Clear();

            if (skBitmap == null)
            {
                canvas.Flush();
                return;
            }

            if (!useSkBitmapBounds)
            {
                if (aspectFit || aspectFill)
                {
                    var paint = new SKPaint
                    {
                        FilterQuality = filterQuality
                    };
                    var bounds = (aspectFit
                        ? args.Info.Rect.AspectFit(skBitmap.Info.Size)
                        : args.Info.Rect.AspectFill(skBitmap.Info.Size));
                    // With FilterQuality.None the bitmap is drawn without the paint, so the canvas
                    // default is used.
                    if (filterQuality == SKFilterQuality.None)
                    {
                        canvas.DrawBitmap(skBitmap, bounds);
                    }
                    else
                    {
                        canvas.DrawBitmap(skBitmap, bounds, paint);
                    }
                }
                else
                {
                    canvas.DrawBitmap(skBitmap, surface.Canvas.LocalClipBounds);
                }
            }
            else
            {
                var rectangle = SKRect.Create(skBitmap.Width, skBitmap.Height);
                canvas.DrawBitmap(skBitmap, rectangle);
            }

            canvas.Flush();
        }

        /// <summary>
        /// Resolves the short codes "??", "?", "x" and "cm" to drawable resources and returns null
        /// for any other text. It is passed to UserpicImage in SetupContentItemView as the image
        /// lookup. The decoded Android bitmap is recycled once converted.
        /// </summary>
        public static SKBitmap AndroidImage(string text)
        {
            int resourceId = 0;
            switch (text)
            {
                case "??":
                    resourceId = Resource.Drawable.logo_evdavan_unknown;
                    break;
                case "?":
                    resourceId = Resource.Drawable.text_message_question_mark;
                    break;
                case "x":
                    resourceId = Resource.Drawable.text_message_thumbs_down;
                    break;
                case "cm":
                    resourceId = Resource.Drawable.text_message_thumbs_up;
                    break;
            }

            if (resourceId == 0)
                return null;
            var bitmap = BitmapFactory.DecodeResource(GetInstance(Application.Context).Resources, resourceId);
            var skBitmap = bitmap.ToSKBitmap();
            bitmap.Recycle();
            return skBitmap;
        }

        /// <summary>
        /// Fills a list or header row: hides imgAvatar, draws a 30 dp bordered userpic from
        /// textImage into imgItemAvatar, and sets the title. An empty title keeps the text already
        /// there. In header mode it also hides the subtitle, pushes lineEye down 30 dp and pads the
        /// title 10 dp at the top, which requires lineEye to use LinearLayout params.
        /// </summary>
        public static void SetupContentItemView(Context context, RelativeLayout rlContainer, string textImage, string title,
            bool isHeader = false, ThemeColor fgColor = null, ThemeColor bgColor = null, bool shouldOverlay = false)
        {
            var ivProfilePic = rlContainer.FindViewById<ImageView>(Resource.Id.imgAvatar);
            if (ivProfilePic != null)
            {
                ivProfilePic.Visibility = ViewStates.Gone;
            }
            var ivAvatar = rlContainer.FindViewById<ImageView>(Resource.Id.imgItemAvatar);

            var pixelWidth = ConvertDpToPixels(30);
            var roundedBitmap = textImage.UserpicImage(pixelWidth, AndroidImage, fgColor, bgColor, 0.75f);
            var bordered = roundedBitmap.BorderedBitmap();
            ivAvatar.SetScaleType(ImageView.ScaleType.FitCenter);
            // With shouldOverlay the avatar is stacked over whatever the ImageView already shows,
            // instead of replacing it.
            if (!shouldOverlay)
            {
                ivAvatar.SetImageBitmap(bordered.ToBitmap());
            }
            else
            {
                SetUserPicImage(bordered, ivAvatar);
            }

            var tvTitle = rlContainer.FindViewById<TextView>(Resource.Id.tvTitle);
            if (!string.IsNullOrEmpty(title))
            {
                tvTitle.Text = title;
            }
            if (!isHeader)
            {
                return;
            }

            rlContainer.FindViewById<TextView>(Resource.Id.tvSubTitle).Visibility = ViewStates.Gone;
            var lineInSubTitle = rlContainer.FindViewById(Resource.Id.lineEye);
            var paramsLineInSubTitle = lineInSubTitle.LayoutParameters as LinearLayout.LayoutParams;
            paramsLineInSubTitle.TopMargin = ConvertDpToPixels(30);
            lineInSubTitle.LayoutParameters = paramsLineInSubTitle;

            tvTitle.SetPadding(0, ConvertDpToPixels(10), 0, 0);
        }

        /// <summary>
        /// Shows icon in ivAvatar. If a drawable is already there, both go into a LayerDrawable,
        /// which draws its layers in array order, so the icon ends up on top of the existing image.
        /// </summary>
        public static void SetUserPicImage(SKBitmap icon, ImageView ivAvatar)
        {
            var currentDrawable = ivAvatar.Drawable;
            var iconDrawable = new BitmapDrawable((Bitmap)icon.ToBitmap()); //avatar image
            if (currentDrawable == null)
            {
                ivAvatar.SetImageDrawable(iconDrawable);
                return;
            }
            var layerList = new LayerDrawable(new[] { currentDrawable, iconDrawable });
            ivAvatar.SetImageDrawable(layerList);
        }

        /// <summary>
        /// MatchDefaultOnly keeps only activities in CATEGORY_DEFAULT, which are the ones
        /// StartActivity can resolve an implicit intent to. A count above zero means starting the
        /// intent will find a handler.
        /// </summary>
        public static bool CanIntentBeHandled(this Context context, Intent intent)
        {
            return context.PackageManager.QueryIntentActivities(intent,
                PackageInfoFlags.MatchDefaultOnly).Count > 0;
        }

        /// <summary>
        /// context should be an Activity: no NewTask flag is added, and Android requires one when
        /// starting an activity from any other kind of context.
        /// </summary>
        public static void ShowConversation(this Context context, string conversationId)
        {
            var chatIntent = new Intent(context, typeof(ConversationActivity));
            chatIntent.PutExtra("conversationId", conversationId);
            context.StartActivity(chatIntent);
        }

        /// <summary>
        /// Sets up the default FirebaseApp from the option values given here rather than from a
        /// resources file. It has to run before FirebaseInstanceId is used in
        /// FirebaseIiDReceiveToken.
        /// </summary>
        public static void InitFirebase(Context context)
        {
            var builder = new FirebaseOptions.Builder()
                .SetApplicationId("YOUR_FIREBASE_APPLICATION_ID")
                .SetApiKey("YOUR_FIREBASE_API_KEY")
                .SetDatabaseUrl("YOUR_FIREBASE_DATABASE_URL")
                .SetGcmSenderId("YOUR_GCM_SENDER_ID")
                .SetStorageBucket("YOUR_FIREBASE_STORAGE_BUCKET");
            var options = builder.Build();
            FirebaseApp.InitializeApp(context, options);
        }

        /// <summary>
        /// Returns whether Play Services can be used, logging why when it cannot. Resolvable
        /// problems log the platform's error text and others log a generic line. No dialog is shown
        /// to the user.
        /// </summary>
        public static bool IsPlayServicesAvailable(Context context)
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (resultCode != ConnectionResult.Success)
            {
                Log.Debug(GoogleApiAvailability.Instance.IsUserResolvableError(resultCode)
                    ? GoogleApiAvailability.Instance.GetErrorString(resultCode)
                    : "This device is not supported");
                return false;
            }

            Log.Debug("Google Play Services is available.");
            return true;
        }

        /// <summary>
        /// Logs the starting activity's intent extras, checks Play Services, then fetches the FCM
        /// token on a worker thread, because GetToken blocks. It returns null when Play Services is
        /// unavailable or the fetch throws. Bundle.GetString returns null for extras that are not
        /// strings, so those are logged with an empty value.
        /// </summary>
        public static async Task<string> FirebaseIiDReceiveToken(Context context)
        {
            var act = context as Activity;
            if (act?.Intent.Extras != null)
            {
                foreach (var key in act.Intent.Extras.KeySet())
                {
                    var value = act.Intent.Extras.GetString(key);
                    Log.Debug("Key: " + key + " Value: " + value);
                }
            }

            if (!IsPlayServicesAvailable(context)) return null;

            return await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var iid = FirebaseInstanceId.Instance;
                    var identityToken = iid.GetToken("YOUR_GCM_SENDER_ID", "FCM");
                    Log.Debug("InstanceID token received.");
                    return identityToken;
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Makes the cache warming in LoadDeviceMedia happen once per process, however often the
        /// gallery is reloaded.
        /// </summary>
        private static bool HasLoadedInCache;

        /// <summary>
        /// Rebuilds dataSource from MediaStore: images first, then videos, both read with the same
        /// four-column projection and then ordered. The first call in the process also creates a
        /// thumbnail cache task for every item, which gives the image cache deferred loaders before
        /// the grid asks for them.
        /// </summary>
        public static void LoadDeviceMedia(this GalleryImageDataSource dataSource, Context context)
        {
            dataSource.Clear();
            string[] projection = { MediaStore.MediaColumns.Id, MediaStore.MediaColumns.Data, MediaStore.MediaColumns.MimeType, MediaStore.MediaColumns.DateModified };

            var uri = MediaStore.Images.Media.ExternalContentUri;

            var cursor = context.ContentResolver.Query(uri, projection, null, null, null);
            Log.Debug(cursor.Count.ToString());
            Log.Debug("started");
            while (cursor.MoveToNext())
            {
                // The column indexes follow the projection order: id, file path, MIME type, date
                // modified.
                var id = cursor.GetString(0);
                var path = cursor.GetString(1);
                var mimeType = cursor.GetString(2);
                var dateModified = cursor.GetString(3);

                dataSource.AddImage(id, path, mimeType, dateModified);
            }
            Log.Debug("finished");
            cursor.Close();

            uri = MediaStore.Video.Media.ExternalContentUri;

            cursor = context.ContentResolver.Query(uri, projection, null, null, null);
            Log.Debug(cursor.Count.ToString());
            while (cursor.MoveToNext())
            {
                var id = cursor.GetString(0);
                var path = cursor.GetString(1);
                var mimeType = cursor.GetString(2);
                var dateModified = cursor.GetString(3);

                dataSource.AddVideo(id, path, mimeType, dateModified);
            }

            cursor.Close();

            dataSource.OrderData();

            if (!HasLoadedInCache)
            {
                HasLoadedInCache = true;
                foreach (var mediaData in dataSource.Data)
                {
                    GetDeviceImageCacheTaskAndStream(context, mediaData);
                }
            }
        }

        /// <summary>
        /// Gets the cache task keyed "Thumbnail:" plus the media id and attaches the deferred
        /// loader from LoadStream. The same media item therefore maps to the same key wherever this
        /// is called.
        /// </summary>
        public static ImageCacheTask<SKBitmap> GetDeviceImageCacheTaskAndStream(this Context context, AndroidMediaData mediaData)
        {
            var task = ChatApp.Instance.Platform.ImageCache.GetImageCacheTask<SKBitmap>("Thumbnail:" + mediaData.Id);
            var task2 = task.LoadStream(context.LoadStream(mediaData));
            return task2;
        }

        /// <summary>
        /// Sets the hint colours of the TextInputLayout around editText by writing its Java fields
        /// mDefaultTextColor and mFocusedTextColor through reflection. Each field gets a
        /// ColorStateList with one state spec paired with color. Any failure, such as a parent that
        /// is not a TextInputLayout (a null target) or a missing field, is swallowed and leaves the
        /// colours unchanged.
        /// </summary>
        public static void SetTextInputLayoutColor(EditText editText, int color)
        {
            var inputLayout = editText.Parent as TextInputLayout;
            try
            {
                var fDefaultTextColor = Class.FromType(typeof(TextInputLayout)).GetDeclaredField("mDefaultTextColor");
                fDefaultTextColor.Accessible = true;
                fDefaultTextColor.Set(inputLayout, new ColorStateList(new int[][] { new int[1] }, new int[] { color }));

                var fFocusedTextColor = Class.FromType(typeof(TextInputLayout)).GetDeclaredField("mFocusedTextColor");
                fFocusedTextColor.Accessible = true;
                fFocusedTextColor.Set(inputLayout, new ColorStateList(new int[][] { new int[1] }, new int[] { color }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Uses the system display metrics, so no Context is needed. Math.Round rounds halves to
        /// even: 14 dp at density 2.75 is 38.5, which gives 38 px.
        /// </summary>
        public static int ConvertDpToPixels(double dp)
        {
            var metrics = Resources.System.DisplayMetrics;
            var pixels = (int)System.Math.Round(dp * metrics.Density);
            return pixels;
        }

        /// <summary>
        /// Opens the contact search screen through the fragment rather than the context, with
        /// fromFragment passed as "LaunchedFrom" so the screen knows where it was opened from.
        /// </summary>
        public static void LaunchContactsToConversation(this Context context, string fromFragment, Android.Support.V4.App.Fragment fragment)
        {
            var intent = new Intent(context, typeof(SearchActivity));
            intent.PutExtra("LaunchedFrom", fromFragment);
            fragment.StartActivity(intent);
        }

        /// <summary>
        /// Returns -1 when context is null. Unlike ConvertDpToPixels it uses the context's density
        /// and does not round: 42 px at density 3 gives 14.0 dp.
        /// </summary>
        public static float ConvertPixelsToDp(Context context, int px)
        {
            if (context == null)
            {
                return -1;
            }
            var metrics = context.Resources.DisplayMetrics;
            float dp = px / (metrics.Density);
            return dp;
        }

        /// <summary>
        /// Draws content as the text of a bordered userpic of UserPicWidth and shows it fitted in
        /// the view.
        /// </summary>
        public static void SetAvatarPlus(this ImageView ivFromViewHolder, string content)
        {
            ivFromViewHolder.SetScaleType(ImageView.ScaleType.FitCenter);
            var b = ChatApp.Instance.Platform.ImageCache.ImageUtils.UserpicImage(content, ImageCache.UserPicWidth);
            ivFromViewHolder.SetImageBitmap(b.BorderedBitmap().ToBitmap());
        }

        /// <summary>
        /// Shows a contact's avatar. Native contacts get an initials picture straight away, without
        /// using the cache. A null contact is replaced by a placeholder with "???" initials and an
        /// "Unknown" name. Everyone else goes through the throttled cache task, and if that leaves
        /// no bitmap in the view yet, the initials fallback is shown meanwhile.
        /// </summary>
        public static void SetAvatar(this ImageView ivFromViewHolder, BaseContact contact)
        {
            var skImgCache = ChatApp.Instance.Platform.ImageCache;
            // Checked before the null test; a null contact is not a NativeContact and falls
            // through to the placeholder.
            if (contact is NativeContact)
            {
                var sk = skImgCache.ImageUtils.UserpicImage(contact.Initials, ImageCache.UserPicWidth);
                ivFromViewHolder.SetScaleType(ImageView.ScaleType.FitCenter);
                ivFromViewHolder.SetImageBitmap(sk.BorderedBitmap().ToBitmap());
                return;
            }
            if (contact == null)
            {
                contact = new PseudoContact("???", "download_evdavan_unknown".Tr("Unknown"));
            }

            skImgCache.LoadUserPicTask(contact).Throttled().SetToImageView(ivFromViewHolder);
            if ((ivFromViewHolder?.Drawable as BitmapDrawable)?.Bitmap == null)
            {
                var roundedBitmap = contact.GetFailSafeRoundedBitmap();
                ivFromViewHolder.SetImageBitmap(roundedBitmap);
            }
        }

        /// <summary>
        /// Loads an invite sender's picture into the view as a rounded image, falling back to an
        /// initials picture if loading fails. The initials are the first letters of the first two
        /// non-empty words of Username: "Ada  Lovelace King" gives "AL", and "Ada" gives "A".
        /// </summary>
        public static void SetAvatarFromUri(this ImageView ivFromViewHolder, Invite request)
        {
            var skImgCache = ChatApp.Instance.Platform.ImageCache;
            var initialChars = request.Username.Split(' ').Where(x => !string.IsNullOrEmpty(x)).Select(x => x[0]).Take(2).ToArray();
            var initials = new string(initialChars);
            skImgCache.GetImageCacheTask<SKBitmap>("").LoadStream(ImageCache.LoadUserPic(request))
                .OnError(() => skImgCache.ImageUtils.UserpicImage(initials, ImageCache.UserPicWidth))
                .SetRoundedToImageView(ivFromViewHolder);
        }
    }
}
