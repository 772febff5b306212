/*
 * Shows and edits the user's profile: name and status fields, an avatar, and a list of account
 * rows (family invites, email, phone, storage, expiry) drawn by an AccountOptionsAdapter. It works
 * on the ProfileVm owned by ProfileActivity, or restores it from saved state, writes text edits
 * into it, and calls SaveProfile when the save menu item is chosen. Changing the avatar is a chain
 * of steps: a choice dialog, a permission request, the camera or an image picker, then a crop
 * activity, whose returned bytes go to the view model. The view model's photo stream then redraws
 * the avatar. Rx subscriptions for text, photo and license changes are made in OnStart and
 * OnResume and released in OnStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.EditProfile.Fragments.Adapters;
using chat.Droid.App.EditProfile.Crop;
using chat.Droid.App.FamilyPlanInvites;
using chat.Droid.App.VerifyEmail;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using Java.Lang;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Utils;
using SkiaSharp;
using static Android.App.DatePickerDialog;
using static Android.Graphics.PorterDuff;
using Color = Android.Graphics.Color;
using Java.Interop;

namespace chat.Droid.App.EditProfile.Fragments
{
    class ProfileContent : Fragment
    {
        private static readonly Logger Log = new Logger(typeof(ProfileContent));
        /// <summary>
        /// Shared with ProfileActivity on first creation, so edits made here are the ones the
        /// activity's view model saves.
        /// </summary>
        ProfileVm profileVM;
        /// <summary>
        /// Path of the file the camera writes to. It is kept in saved state so the RequestCamera
        /// result can still find the image if the fragment is recreated while the camera is open.
        /// </summary>
        string fileName;

        public const string EmailVerifiedKey = "EmailVerified";

        const string CameraFileNameKey = "CameraFileName";
        const string ProfileVmKey = "ProfileVmKey";

        /// <summary>
        /// Codes 1 to 4 are passed to StartActivityForResult and matched in OnActivityResult; 200
        /// and 201 are permission request codes matched in OnRequestPermissionsResult.
        /// </summary>
        const int RequestCamera = 1;
        const int SelectFile = 2;
        const int CropPicture = 3;
        const int EmailVerified = 4;
        const int GrantedReadExternalStorage = 200;
        const int CameraAccessRequestCode = 201;

        ImageView ivAvatar, ivCamera;
        EditText etUsername, etStatusMessage;
        TextInputLayout tilUsername, tilStatusMesage;
        RecyclerView rvOptions;
        AccountOptionsAdapter optionsAdapter;

        readonly string accTypeTitle = CalraRen.Chat.TranslationExtensions.Tr("account_type");
        readonly string storageSpaceTitle = CalraRen.Chat.TranslationExtensions.Tr("ChatStorageSpace");
        readonly string kfgUpgrade = CalraRen.Chat.TranslationExtensions.Tr("kfg_upgrade");
        readonly string renew = CalraRen.Chat.TranslationExtensions.Tr("renew");
        string renewalDateTitle;
        string accType;
        string storageSpace, renewalDate, storageUsage;
        /// <summary>
        /// One tuple per account row: Item1 is Actionable or NotActionable, Item2 holds three texts
        /// (title, value, action label), Item4 is the click action or null, and Item5 is an
        /// optional drawable. The adapter keeps this same list instance, so RefreshData clears and
        /// refills it in place instead of replacing it.
        /// </summary>
        readonly List<Tuple<int, ICharSequence[], bool, Action, Drawable>> accDataInfo = new List<Tuple<int, ICharSequence[], bool, Action, Drawable>>();
        /// <summary>
        /// Clear in OnStop ends the current subscriptions but leaves the container usable for the
        /// next OnStart and OnResume. Dispose is used only when the activity is finishing.
        /// </summary>
        readonly CompositeDisposable disposables = new CompositeDisposable();
        string[] items;
        /// <summary>
        /// Flag values for Item1 of each accDataInfo row.
        /// </summary>
        internal const int NotActionable = 0;
        internal const int Actionable = 1;
        IMenuItem miSave;
        ITheme currentTheme => ChatApp.Instance.ThemeManager.CurrentTheme;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            // On first creation the view model comes from the host activity. After recreation it
            // is read back from the app-level object store, using the key written in
            // OnSaveInstanceState.
            profileVM = savedInstanceState == null ?
                (Activity as ProfileActivity).ProfileVM :
                ApplicationUtilities.GetInstance(Activity).RetrieveObject<ProfileVm>(savedInstanceState.GetString(ProfileVmKey), keep: true);

            // This runs before OnCreateView, so optionsAdapter already exists when the
            // RecyclerView is given its adapter.
            RefreshData(ChatApp.Instance.LicenseManager.License);
        }

        /// <summary>
        /// Rebuilds every account row from the license and the view model. The family invites row
        /// is added only for a family head. On the first call it creates the adapter over
        /// accDataInfo; on later calls, such as license changes or a returned email verification,
        /// it only notifies the existing adapter.
        /// </summary>
        void RefreshData(ChatLicense license)
        {
            storageSpace = license.TotalStorageSpaceString;
            renewalDate = license.ExpirationDateString;
            storageUsage = license.UsedStorageString;
            accDataInfo.Clear();
            // Mutate gives this drawable its own state, so the bounds and green tint set below do
            // not change other users of ic_check_circle. It is drawn as a 16dp square.
            var green = ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_check_circle).Mutate();
            var size = ApplicationUtilities.ConvertDpToPixels(16);
            green.SetBounds(0, 0, size, size);
            green.SetColorFilter(Color.Green, PorterDuff.Mode.SrcAtop);
            if (license.IsFamilyHead)
            {
                accDataInfo.Add(new Tuple<int, ICharSequence[], bool, Action, Drawable>(Actionable,
                    CharSequence.ArrayFromStringArray(new[] {
                    CalraRen.Chat.TranslationExtensions.Tr("fp_invites"),
                    license.AvailableInvites,
                    CalraRen.Chat.TranslationExtensions.Tr("ea_manage_emergency_access") }), true, () =>
                {
                    Intent intent = new Intent(Activity, typeof(FamilyPlanInviteActivity));
                    StartActivity(intent);
                }, null));
            }
            // The email row can be tapped only while the email is unverified. Tapping sends a
            // verification code and opens VerifyEmailActivity with the EmailVerified request code,
            // whose result is handled in OnActivityResult.
            accDataInfo.Add(new Tuple<int, ICharSequence[], bool, Action, Drawable>(profileVM.IsEmailVerified ? NotActionable : Actionable,
                CharSequence.ArrayFromStringArray(new[] {
                    CalraRen.Chat.TranslationExtensions.Tr("Email_Address"),
                    profileVM.Email,
                    profileVM.IsEmailVerified ? CalraRen.Chat.TranslationExtensions.Tr("Verified") : CalraRen.Chat.TranslationExtensions.Tr("verify") }), true, () =>
                {
                    ChatApp.Instance.AccountManager.SendEmailVerificationCode(true);
                    Intent intent = new Intent(Activity, typeof(VerifyEmailActivity));
                    StartActivityForResult(intent, EmailVerified);
                }, green));
            // The phone row has no click action; only its Actionable flag depends on verification.
            accDataInfo.Add(new Tuple<int, ICharSequence[], bool, Action, Drawable>(
                profileVM.IsPhoneVerified ? NotActionable : Actionable,
                CharSequence.ArrayFromStringArray(new[] { CalraRen.Chat.TranslationExtensions.Tr("two_factor_phone"), profileVM.PhoneNumber, "" }), true, null,
                null));
            accDataInfo.Add(new Tuple<int, ICharSequence[], bool, Action, Drawable>(NotActionable,
                CharSequence.ArrayFromStringArray(new[] { storageSpaceTitle, $"Used {storageUsage}", storageSpace }), true,
                null, null));
            var renewDateValue = new SpannableStringBuilder(renewalDate);
            // When the license has expired or has less than one day left, a translated "(Expired)"
            // suffix is appended. Only the suffix is coloured: for a 10-character date string and
            // a 10-character suffix, the span covers characters 10 to 20. The colour is the
            // theme's action background colour at alpha 200.
            if (license.IsExpired || license.DaysLeft < 1)
            {
                var text = $" {CalraRen.Chat.TranslationExtensions.Tr("ChatExpiredParenthesis", "(Expired)")}";
                var actionColor = ApplicationUtilities.GetInstance(Activity).CurrentTheme.ActionBackgroundColor;
                var colorRed = new ForegroundColorSpan(new ThemeColor(actionColor.R, actionColor.G, actionColor.B, 200).GetColor(0));
                int start = renewDateValue.Length();
                renewDateValue.Append(text);
                renewDateValue.SetSpan(colorRed, start, start + text.Length, SpanTypes.ExclusiveExclusive);
            }

            // The expiring title is used when renewal is not available or less than one day is
            // left; otherwise the ExpirationText title is used.
            renewalDateTitle = !license.IsRenewAvailable || license.DaysLeft < 1 ? CalraRen.Chat.TranslationExtensions.Tr("kfg_expire") : CalraRen.Chat.TranslationExtensions.Tr("ExpirationText");
            // This row is built from ICharSequence values directly rather than plain strings, so
            // the coloured span on the date is kept.
            accDataInfo.Add(new Tuple<int, ICharSequence[], bool, Action, Drawable>(NotActionable,
                new ICharSequence[] { new Java.Lang.String(renewalDateTitle), renewDateValue, new Java.Lang.String("") }, false, null, null));
            if (optionsAdapter == null)
            {
                optionsAdapter = new AccountOptionsAdapter(accDataInfo);
            }
            else
            {
                optionsAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Inflates and themes the layout, shows a placeholder avatar until a photo arrives, wires
        /// the text fields and the options list, and restores the camera file name after
        /// recreation.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.edit_profile_fragment, container, false);
            ThemeHelper.ApplyBackgroundImage(view, Activity, ChatApp.Instance.ThemeManager.CurrentTheme);
            ThemeHelper.ApplyForegroundColors(view.FindViewById<LinearLayout>(Resource.Id.svMainLayout),
                currentTheme.NavigationForegroundColor.GetColor(0), false);

            ivAvatar = view.FindViewById<ImageView>(Resource.Id.ivAvatar);
            ivCamera = view.FindViewById<ImageView>(Resource.Id.ivCamera);

            var bgTheme = ThemeHelper.ToThemeColor(Color.ParseColor(Resources.GetString(Resource.Color.primaryColor)));
            var outlineTheme = ThemeHelper.ToThemeColor(Color.ParseColor("#AAAAAA"));
            // The placeholder is a 60dp round account icon with a grey outline and the app's
            // primary colour as fill.
            var icon = ApplicationUtilities.GetRoundedThemedIcon(Activity, ApplicationUtilities.ConvertDpToPixels(60), 2.5f, Resource.Drawable.account_circle, outlineTheme, bgTheme);
            ivAvatar.SetImageBitmap(icon);

            etUsername = view.FindViewById<EditText>(Resource.Id.etUsername);
            etStatusMessage = view.FindViewById<EditText>(Resource.Id.etStatusMessage);

            tilUsername = view.FindViewById<TextInputLayout>(Resource.Id.tilUsername);
            tilStatusMesage = view.FindViewById<TextInputLayout>(Resource.Id.tilStatusMesage);

            tilUsername.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etUsername),
                currentTheme.ActionBackgroundColor.GetColor(0));
            tilStatusMesage.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etStatusMessage),
                currentTheme.ActionBackgroundColor.GetColor(0));

            rvOptions = view.FindViewById<RecyclerView>(Resource.Id.rvOptions);
            rvOptions.SetLayoutManager(new LinearLayoutManager(Activity));
            rvOptions.SetAdapter(optionsAdapter);
            // Both the avatar and the small camera icon open the same photo source dialog.
            SetupAvatarAction(ivAvatar);
            SetupAvatarAction(ivCamera);

            if (savedInstanceState != null)
                fileName = savedInstanceState.GetString(CameraFileNameKey);

            return view;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (!string.IsNullOrEmpty(fileName))
                outState.PutString(CameraFileNameKey, fileName);

            // The view model is placed in the app-level store, and only the returned key goes into
            // the bundle.
            outState.PutString(ProfileVmKey, ApplicationUtilities.GetInstance(Activity).SaveObject(profileVM));
        }

        /// <summary>
        /// Null bytes leave the current image unchanged. The avatar is sized to the larger of the
        /// view's width and height, and the camera icon is redrawn with the current theme's text
        /// and action colours.
        /// </summary>
        void UpdatePhoto(byte[] avatarBytes)
        {
            if (avatarBytes == null)
                return;

            int dimension = System.Math.Max(ivAvatar.Width, ivAvatar.Height);
            var bitmap = ApplicationUtilities.GetRoundedAvatarFromBytes(avatarBytes, dimension);
            ivAvatar.SetImageBitmap(bitmap);
            var size = System.Math.Max(ivCamera.Width, ivCamera.Height);
            var icon = ApplicationUtilities.GetRoundedThemedIcon(Activity, size, 1.5f, Resource.Drawable.account_circle, ApplicationUtilities.GetInstance(Activity).CurrentTheme.TextColor, ApplicationUtilities.GetInstance(Activity).CurrentTheme.ActionBackgroundColor);
            ivCamera.SetImageBitmap(icon);
        }

        public override void OnResume()
        {
            base.OnResume();

            etUsername.Text = profileVM.Name;
            etStatusMessage.Text = profileVM.StatusMessage;

            // Setting the text from the view model comes first; if the observable emits the
            // current text at once, the save item shows on resume. These subscriptions are added
            // again on every resume and released on every stop.
            etUsername.WhenTextChanged().Subscribe(x =>
            {
                // Each text change re-applies the accent colour, copies the text into the view
                // model and shows the save item. miSave is null until the options menu has been
                // created.
                tilUsername.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etUsername),
                    currentTheme.ActionBackgroundColor.GetColor(0));
                profileVM.Name = x;
                miSave?.SetVisible(true);
            }).AddToDisposable(disposables);

            etStatusMessage.WhenTextChanged().Subscribe(x =>
            {
                tilStatusMesage.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etStatusMessage),
                    currentTheme.ActionBackgroundColor.GetColor(0));

                profileVM.StatusMessage = x;
                miSave?.SetVisible(true);
            }).AddToDisposable(disposables);
        }

        /// <summary>
        /// Photo updates are observed on the context captured here, then posted once more to the
        /// avatar view before UpdatePhoto runs. License changes rebuild the account rows through
        /// RefreshData.
        /// </summary>
        void BuildSubscriptions()
        {
            profileVM.WhenPhoto.ObserveOn(SynchronizationContext.Current).Subscribe(avatar =>
            {
                ivAvatar.Post(() =>
                {
                    UpdatePhoto(avatar);
                });
            }).AddToDisposable(disposables);

            ApplicationUtilities.LicenseManager.WhenLicenseChanged.ObserveOn(SynchronizationContext.Current).Subscribe(RefreshData).AddToDisposable(disposables);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Subscriptions are built on every start and released on every stop, so only one set
            // is active at a time.
            BuildSubscriptions();
        }

        public override void OnStop()
        {
            base.OnStop();
            // When the activity is finishing, the subscriptions are disposed for good; otherwise
            // they are only cleared so they can be built again.
            if (Activity.IsFinishing)
            {
                disposables.Dispose();
            }
            else
            {
                disposables.Clear();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.save_menu, menu);
            ApplicationUtilities.SetMenuIconColors(menu, Activity);
            // Kept so the text handlers can show the save item and the save handler can hide it.
            miSave = menu.FindItem(Resource.Id.save);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // IsSaving makes ProfileActivity ignore back presses. The save item is hidden and both
            // fields are disabled so nothing changes while SaveProfile runs. SaveAsync is not
            // awaited.
            if (item.ItemId == Resource.Id.save)
            {
                ((ProfileActivity)Activity).IsSaving = true;
                miSave.SetVisible(false);
                etUsername.Enabled = false;
                etStatusMessage.Enabled = false;
                SaveAsync();

                return true;
            }                

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// After the save completes, Activity is read once into a local, because the fragment may
        /// be detached by then and Activity would be null. The activity is then finished on the UI
        /// thread unless it is already finishing.
        /// </summary>
        async void SaveAsync()
        {
            await profileVM.SaveProfile();
            var activity = Activity;
            activity?.RunOnUiThread(() =>
            {
                if (!activity.IsFinishing)
                    activity.Finish();
            });
        }

        void SetupAvatarAction(View view)
        {
            items = new[] { CalraRen.Chat.TranslationExtensions.Tr("files_take_photo"), CalraRen.Chat.TranslationExtensions.Tr("files_choose_existing"), CalraRen.Chat.TranslationExtensions.Tr("Cancel") };
            // Every click opens the item dialog. SelectMany's result selector keeps only the
            // chosen index, which DisplayChoice then handles.
            view.WhenClicked().SelectMany(_ => DialogHelper.ItemChoiceDialog(Activity, CalraRen.Chat.TranslationExtensions.Tr("AddPhoto"), items), (_, choice) => choice).Subscribe(choice => DisplayChoice(items, choice));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == GrantedReadExternalStorage)
            {
                // Image picking starts only when no permission was denied. All returns true for an
                // empty array, so an empty result also starts the picker; the same holds for the
                // camera below.
                if (grantResults.All(x => x != Permission.Denied))
                {
                    StartImagePicker();
                }
            }
            else if (requestCode == CameraAccessRequestCode)
            {
                if (grantResults.All(x => x != Permission.Denied))
                {
                    StartCamera();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        void StartCamera()
        {
            // A null result leaves fileName unchanged and launches nothing. Otherwise the file
            // name is stored before the camera starts, so OnActivityResult can load the image from
            // it.
            var res = ApplicationUtilities.GetCameraIntentAndFileName(Activity);
            if (res != null)
            {
                var (cameraFileName, intent) = res;
                fileName = cameraFileName;
                ChatApp.Instance.CreateAutoLogoutTimestamp();
                StartActivityForResult(intent, RequestCamera);
            }
        }

        void StartImagePicker()
        {
            // Picks from external image media and wraps the intent in a chooser.
            var intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri).SetType("image/*");
            StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), SelectFile);
        }

        internal void DisplayChoice(string[] items, int choice)
        {
            // Index 0 (take photo) needs write storage and camera permissions, index 1 (choose
            // existing) needs read storage, and index 2 (Cancel) does nothing. Any other index
            // throws.
            switch (choice)
            {
                case 0:
                    RequestPermissions(new[] { Manifest.Permission.WriteExternalStorage, Manifest.Permission.Camera }, CameraAccessRequestCode);
                    break;
                case 1:
                    RequestPermissions(new[] { Manifest.Permission.ReadExternalStorage }, GrantedReadExternalStorage);
                    break;
                default: throw new IndexOutOfRangeException($"Unknown Picture Source: {items[choice]}");
                case 2: return;
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            switch (requestCode)
            {
                // The camera and the picker share one path. GetSkBitmapFromDevice is told which
                // source produced the image and is given the stored camera file name. A decoded
                // bitmap is then sent to CropActivity.
                case RequestCamera:
                case SelectFile:
                    ChatApp.Instance.CreateAutoLogoutTimestamp();
                    if (resultCode == (int)Android.App.Result.Ok)
                    {
                        SKBitmap sKBitmap = ApplicationUtilities.GetSkBitmapFromDevice(Activity, data, requestCode == RequestCamera, fileName);
                        if (sKBitmap != null)
                        {
                            var intent = CropActivity.IntentForImage(Activity, sKBitmap);
                            // The CropPicture code brings the cropped image back to the case
                            // below.
                            StartActivityForResult(intent, CropPicture);
                        }
                    }
                    break;
                // The cropped image comes back as a byte array under "avatarResult" and is handed
                // to the view model.
                case CropPicture:
                    if (resultCode == (int)Android.App.Result.Ok)
                    {
                        var avatarResult = data.GetByteArrayExtra("avatarResult");
                        profileVM.UpdatePhotoWith320Png(avatarResult);
                    }
                    break;
                // Rows are rebuilt after the verified flag is set, so the email row shows its new
                // label and actionability. A missing extra counts as not verified.
                case EmailVerified:
                    if(resultCode == (int)Android.App.Result.Ok)
                    {
                        if (data != null)
                        {
                            profileVM.SetVerified(data.GetBooleanExtra(EmailVerifiedKey, false));
                            RefreshData(ChatApp.Instance.LicenseManager.License);
                        }
                    }
                    break;
                default:
                    base.OnActivityResult(requestCode, resultCode, data);
                    break;
            }
        }
    }
}
