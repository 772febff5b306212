/*
 * Receives text or images that another app shares and lets the user send them to a chat contact.
 * Each incoming intent is sorted by action and MIME type. Text goes straight into the edit box.
 * Image URIs are stored, and the read-storage permission must be granted before anything else
 * happens. Both paths then check the login: a logged-in user gets the contact list, and anyone
 * else is sent to the login screen with this activity's intent. Picking a contact and confirming
 * builds a conversation, attaches the decoded images, sends and closes. The stored URIs and the
 * contacts view model are filled by these earlier steps before a contact click reads them.
 */
using System;
using chat.Droid.App.Common.Extensions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Widget;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using chat.Droid.Framework;
using Android.Provider;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.Common.Views;
using Android.Graphics;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Chat;
using Android.Views;
using Android.Support.V4.Content;
using Android.Support.Media;
using chat.UI.Login;
using Uri = Android.Net.Uri;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.SharedFromHandler
{
    /// <summary>
    /// The single-send filter accepts plain text or any image type, but the multiple-send filter
    /// accepts only images; GetIntentType applies the same split.
    /// </summary>
    [Activity(Theme = "@style/DraneNexTheme", Label = "DraneNex")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeTypes = new[] { "text/plain", "image/*" })]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "image/*")]
    public class ShareActivity : AppCompatActivity, ContactsFragment.IContactClickListener
    {
        // Marks the storage permission answer so OnRequestPermissionsResult can tell it apart; any
        // other request code is passed to the base class.
        const int ReadStorageRequestCode = 1123;

        // Unknown covers a missing type and any action and type pair that doesn't match, and it
        // makes ProcessIntent finish the activity.
        enum IntentType
        {
            SingleImage,
            MultipleImages,
            PlainText,
            Unknown
        }

        static readonly Logger Log = new Logger(typeof(ShareActivity));
        private ProgressOverlay progressOverlay;
        private EditText etShareText;
        // Filled only by image intents; for a text share it stays null, and GetAttachmentImages
        // then returns an empty list.
        private IList<Uri> shareImagesUris;
        // Assigned only in OnLogin, and the contact list that calls OnContactClicked is added in
        // that same method.
        private IChatContacts contactsVM;
        // Set just before the app settings screen opens, so that OnResume runs the permission
        // check again when the user comes back.
        private bool sentToPermissionSettings;


        // The progress overlay stays up until OnLogin shows the container; an unknown intent
        // finishes the activity without hiding it.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.dranenex_share);

            etShareText = FindViewById<EditText>(Resource.Id.share_txt_text);
            progressOverlay = FindViewById<ProgressOverlay>(Resource.Id.progress_overlay);
            progressOverlay.Show(true);

            ProcessIntent(Intent);
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (sentToPermissionSettings)
            {
                // Cleared before the check so that later resumes don't repeat it; the
                // manual-enable dialog may set it again.
                sentToPermissionSettings = false;
                EnsureReadStoragePermissionGranted();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // A second delivery to this running instance is processed from scratch, and image
            // intents replace the stored URIs.
            ProcessIntent(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the close icon set up in OnLogin, so it ends the share without sending.
            if (item.ItemId == Android.Resource.Id.Home)
                Finish();

            return base.OnOptionsItemSelected(item);
        }


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == ReadStorageRequestCode)
            {
                // An empty result array, which happens when the request is interrupted, is handled
                // the same way as a denial.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    OnReadStoragePermissionGranted();
                }
                else
                {
                    // After a denial, true here means the user may still be asked again, so the
                    // code only shows a toast and finishes; false means only the settings screen
                    // can grant it now.
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.ReadExternalStorage))
                    {
                        // permission denied, but not permanently
                        OnReadStoragePermissionRequestDeniedByUser();
                    }
                    else
                    {
                        // permission denied permanently
                        ShowManuallyEnableReadStoragePermissionDialog();
                    }
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        public void OnContactClicked(BaseContact contact)
        {
            // Only a Yes answer gets past the filter; Cancel leaves the activity open so another
            // contact can be picked.
            DialogHelper.YesNoDialog(this, "share".Tr(), $"ChatShareToXXX".TrXXX("Share to XXX?", contact.DisplayName), "share".Tr(), "Cancel".Tr(), true)
                .Where(x => x)
                .Subscribe(_ =>
                {
                    IConversation conversation = ViewModelFactory.CreateConversationVM(contactsVM.GetConversationFor(contact));
                    // The edit box is read now, so any change the user made to the shared text is
                    // what gets sent.
                    conversation.MessageText = etShareText.Text;

                    List<AttachmentImageAsync> shareImages = GetAttachmentImages();
                    // Attachments are added only when at least one image was decoded, so a text
                    // share sends just the message text.
                    if (!shareImages.IsEmpty())
                    {
                        conversation.AddAttachments(shareImages);
                    }

                    conversation.Send();

                    Finish();
                });
        }

        // Builds one attachment for each readable URI, in the stored order; null URIs and any
        // scheme other than file or content are skipped without notice.
        private List<AttachmentImageAsync> GetAttachmentImages()
        {
            var list = new List<AttachmentImageAsync>();

            if (shareImagesUris != null)
            {
                foreach (Uri uri in shareImagesUris)
                {
                    if (uri != null)
                    {
                        // File URIs are looked up through the media store's data column to get a
                        // path, falling back to the URI's own path, which the loader then reads
                        // with its rotation handling.
                        if (uri.Scheme == "file")
                        {
                            // Useful for taking screenshots, or when user selets "Open with".
                            string[] filePathColumn = { MediaStore.Images.ImageColumns.Data };
                            // A file URI is queried for the media store data column; without a
                            // cursor or a row, the URI's own path is kept.
                            ICursor cursor = ContentResolver.Query(uri, filePathColumn, null, null, null);
                            // Without a cursor or a row, the path is taken from the URI itself.
                            string filePath = uri.Path;
                            if (cursor != null && cursor.MoveToFirst())
                                filePath = cursor.GetString(0);
                            // The Skia loader reads the file at that path and applies its rotation
                            // handling as it loads.
                            SkiaSharp.SKBitmap bitmap = SKBitmapUtils.LoadBitmapWithRotation(filePath);
                            list.Add(new AttachmentImageAsync(bitmap, ImageQuality.Original));
                        }
                        else if (uri.Scheme == "content")
                        {
                            // Useful when selecting an image from the gallery "Share With"
                            Bitmap bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, uri);

                            ExifInterface exif = null;
                            // The stream is read only to build the EXIF reader, which takes the
                            // orientation tag, and it is disposed right after.
                            using (var stream = ContentResolver.OpenInputStream(uri))
                            {
                                exif = new ExifInterface(stream);
                            }

                            // An image that fails to decode is skipped and adds no attachment.
                            if (bitmap != null)
                            {
                                SkiaSharp.SKBitmap skBitmap = bitmap.ToSKBitmap();
                                // The Android bitmap is recycled once it is copied to Skia, so
                                // only the Skia copy is kept in memory.
                                bitmap.Recycle();

                                //https://stackoverflow.com/questions/14066038/why-does-an-image-captured-using-camera-intent-gets-rotated-on-some-devices-on-a

                                var orientation = exif != null
                                    ? ApplicationUtilities.OrientationFromFilePath(exif)
                                    : SKBitmapUtils.ImageOrientation.Up;

                                // Uses the EXIF orientation, or Up when there is no EXIF reader,
                                // so camera images stored sideways can be turned upright.
                                SkiaSharp.SKBitmap rotatedBitmap = SKBitmapUtils.RotateIfNeeded(skBitmap, orientation);
                                list.Add(new AttachmentImageAsync(rotatedBitmap, ImageQuality.Original));
                            }
                        }
                    }
                }
            }

            return list;
        }

        private void ProcessIntent(Intent intent)
        {
            IntentType intentType = GetIntentType(intent);
            Log.Debug($"ProcessIntent: IntentType: {intentType.ToString()}");

            switch (intentType)
            {
                // Text needs no storage permission, so it goes straight to the login check.
                case IntentType.PlainText:
                    //http://developer.android.com/reference/android/content/Intent.html
                    //Title being shared (optional)  Intent.EXTRA_SUBJECT
                    //Text being shared              Intent.EXTRA_TEXT

                    etShareText.Text = intent.GetStringExtra(Intent.ExtraText);

                    CheckLogin();
                    break;

                case IntentType.SingleImage:
                    var imageSingleUri = (Uri)intent.GetParcelableExtra(Intent.ExtraStream);

                    // A new one-item list replaces any URIs from an earlier intent.
                    shareImagesUris = new List<Uri>();
                    shareImagesUris.Add(imageSingleUri);

                    EnsureReadStoragePermissionGranted();
                    break;

                case IntentType.MultipleImages:
                    IList imageUris = intent.GetParcelableArrayListExtra(Intent.ExtraStream);

                    // Convert from IList -> IList<Uri>
                    shareImagesUris = new List<Uri>();
                    // Each element of the untyped list is cast to Uri here.
                    foreach (Uri imageUri in imageUris)
                    {
                        shareImagesUris.Add(imageUri);
                    }

                    // Images can be read only with storage permission, so the login check waits
                    // for it.
                    EnsureReadStoragePermissionGranted();
                    break;

                default:
                    Log.Error($"ProcessIntent: Unknown IntentType '{intentType.ToString()}'. Finishing.");
                    Finish();
                    break;
            }
        }

        private IntentType GetIntentType(Intent intent)
        {
            // An intent with no type can't be matched to any case.
            if (intent.Type == null)
            {
                return IntentType.Unknown;
            }

            // For example, "image/png" counts as an image, while "text/html" with the single-send
            // action falls through to Unknown.
            bool isImage = intent.Type.StartsWith("image/");

            if (Intent.ActionSend == intent.Action)
            {
                if ("text/plain" == intent.Type)
                {
                    return IntentType.PlainText;
                }
                else if (isImage)
                {
                    return IntentType.SingleImage;
                }
            }
            else if (Intent.ActionSendMultiple == intent.Action)
            {
                if (isImage)
                {
                    return IntentType.MultipleImages;
                }
            }

            return IntentType.Unknown;
        }

        /// <summary>
        /// Needed before the shared images can be read.
        /// </summary>
        private void EnsureReadStoragePermissionGranted()
        {
            // When the permission is already granted, the flow goes on at once; after an earlier
            // denial it first explains why it needs it; otherwise it asks the system, and the
            // answer comes back in OnRequestPermissionsResult.
            if ((int)ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == (int)Permission.Granted)
            {
                OnReadStoragePermissionGranted();
            }
            else if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.ReadExternalStorage))
            {
                ShowRequestReadStoragePermissionRationale(); //no need to ask again, skip directly to rationale
            }
            else
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage }, ReadStorageRequestCode);
            }
        }

        private void OnReadStoragePermissionGranted()
        {
            CheckLogin();
        }

        private void OnReadStoragePermissionRequestDeniedByUser()
        {
            Toast.MakeText(this, "ChatNeedStoragePermissionToShare".Tr(), ToastLength.Short).Show();
            Finish();
        }

        private void CheckLogin()
        {
            // A user counts as logged in only when there is a current account and the auto-logout
            // check returns false.
            if (ChatApp.Instance.AccountManager.CurrentAccount != null && !ChatApp.Instance.CheckAutoLogout())
            {
                Log.Debug($"CheckLogin: Already logged in");
                OnLogin();
            }
            else
            {
                Log.Debug($"CheckLogin: Not logged in.");
                SendToLoginActivity();
            }
        }

        private void AutomaticLogin()
        {
            var loginVM = new TinyLoginVM(ChatApp.Instance.EvdavanApp,
                ChatApp.Instance.AccountManager,
                ChatApp.Instance.Messenger,
                ChatApp.Instance.Platform.KeyStore);

            Log.Debug($"AutomaticLogin: Attempting login.");
            loginVM.Login().Subscribe((_) =>
            {
                Log.Debug("AutomaticLogin: Logged in");
                this.OnLogin();
                Toast.MakeText(this, $"You are now logged in as {ChatApp.Instance.AccountManager.CurrentAccount.Email}", ToastLength.Short).Show();
            }, (e) =>
            {
                Log.Debug($"AutomaticLogin: Login error");
                SendToLoginActivity();
            });
        }

        private void SendToLoginActivity()
        {
            // This activity's intent, with its shared data, is given to the login screen; ClearTop
            // and SingleTop mean that starting it again reuses this instance through OnNewIntent.
            Intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(chat.Droid.App.Login.LoginActivity.CreateIntent(this, Intent));
        }

        private void OnLogin()
        {
            contactsVM = ViewModelFactory.CreateContactsVM(ContactSource.ChatContacts);
            // An empty search string returns all contacts; with none, there is no one to share to,
            // so the activity shows a toast and finishes.
            if (contactsVM.GetContacts("").Count() <= 0)
            {
                Toast.MakeText(this, "ChatNoContactsToShareWith".Tr(), ToastLength.Short).Show();
                Finish();
                return;
            }

            this.SetupToolbar("share".Tr(), Resource.Drawable.ic_close, true);

            var theme = ChatApp.Instance.ThemeManager.CurrentTheme;
            var rootView = FindViewById<ViewGroup>(Resource.Id.header);
            rootView.ApplyBackgroundImage(this, theme);
            rootView.ApplyForegroundColors(theme.NavigationForegroundColor.GetColor(), false);

            // The content and contact list appear only now, after the login and the contact check
            // have passed.
            FindViewById<LinearLayout>(Resource.Id.container).Visibility = ViewStates.Visible;
            progressOverlay.Show(false);

            // The fragment calls back into OnContactClicked through the listener interface this
            // activity implements.
            ContactsFragment contactsFragment = ContactsFragment.NewInstance(false, false, false, false);
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.details, contactsFragment).Commit();
        }

        private void ShowRequestReadStoragePermissionRationale()
        {
            DialogHelper.YesNoDialog(this, "ChatPermission".Tr(), "ChatNeedStoragePermissionToShare".Tr(), "OK".Tr(), "Cancel".Tr(), false)
                        .Subscribe(yes =>
                        {
                            // Yes asks the system again, and No ends the share with the same toast
                            // used for a denial.
                            if (yes)
                            {
                                RequestPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage }, ReadStorageRequestCode);
                            }
                            else
                            {
                                OnReadStoragePermissionRequestDeniedByUser();
                            }
                        });
        }

        private void ShowManuallyEnableReadStoragePermissionDialog()
        {
            DialogHelper.YesNoDialog(this, "ChatPermission".Tr(), "ChatManuallyTurnOnStoragePermissionToShare".Tr(), "Settings".Tr(), "Cancel".Tr(), false)
                .Subscribe(yes =>
                {
                    if (yes)
                    {
                        //https://developer.android.com/training/permissions/requesting.html#perm-request
                        //Either: you can direct the user to the app settings, where they can grant the
                        //permission under Permissions.To do so, build an intent with the ACTION_APPLICATION_DETAILS_SETTINGS action
                        //and provide the app's package URI.

                        sentToPermissionSettings = true;

                        // Opens this app's details page in system settings, where the user can
                        // turn on the permission by hand.
                        var appDetailsIntent = new Intent();
                        appDetailsIntent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
                        appDetailsIntent.AddCategory(Intent.CategoryDefault);

                        // A "package:" URI followed by this app's package name picks which app's
                        // details page opens.
                        appDetailsIntent.SetData(Android.Net.Uri.Parse($"package:{PackageName}"));
                        // NoHistory and ExcludeFromRecents keep the settings screen out of the
                        // back stack and recents, so the user returns here, where OnResume sees
                        // the flag.
                        appDetailsIntent.AddFlags(ActivityFlags.NoHistory);
                        appDetailsIntent.AddFlags(ActivityFlags.ExcludeFromRecents);
                        StartActivity(appDetailsIntent);
                    }
                    else
                    {
                        OnReadStoragePermissionRequestDeniedByUser();
                    }
                });
        }
    }
}
