/*
 * Hosts a three-page tab pager and drives the activity's shared floating action button, whose
 * click handler and icon are swapped each time a tab is selected: tab 0 starts a conversation, tab
 * 1 invites contacts, and tab 2 uploads gallery media. The theme and conversation-update
 * subscriptions live from OnStart to OnStop and keep the tab 0 badge and the saved message
 * notification count in step. A gallery upload runs from a permission check, through the system
 * content picker and OnActivityResult, to UploadFromUri. UploadFromUri names and types each picked
 * item, builds a thumbnail and hands both to the activity's upload view model.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Annotation;
using Android.Support.Design.Widget;
using Android.Support.Media;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.Main.Adapters;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.Utils;
using SkiaSharp;
using SkiaSharp.Views.Android;
using Stream = System.IO.Stream;
namespace chat.Droid.App.Main.Fragments
{
    /// <summary>
    /// Needs a MainActivity host for the action button and conversations view model; under another
    /// activity those fields stay null.
    /// </summary>
    public class MainContentFragment : MainAnimationHelperFragment, TabLayout.IOnTabSelectedListener
    {
        private static readonly Logger Log = new Logger(typeof(MainContentFragment));

        /// <summary>
        /// Filled by LoadDeviceMedia just before the picker opens, searched by UploadFromUri for
        /// real file names, and cleared once a picker result has been processed.
        /// </summary>
        private readonly GalleryImageDataSource dataSource = new GalleryImageDataSource();
        /// <summary>
        /// Set from outside; OnResume or a direct call to NavigateToContact consumes it, then
        /// clears it so the jump happens once.
        /// </summary>
        public string ContactId { get; set; }
        private View mainContentView;
        private ViewPager vpMainContent;
        private TabsPagerAdapter mContentAdapter;
        private TabLayout tlMainContent;
        /// <summary>
        /// When true, OnStart and OnHiddenChanged leave the button hidden; MakeFabTransition clears
        /// it and shows the button again.
        /// </summary>
        private bool fabIsHidden;
        private FloatingActionButton fabMain;
        private IConversations conversationsVM;

        /// <summary>
        /// The request codes keep permission callbacks and the picker result apart in
        /// OnRequestPermissionsResult and OnActivityResult.
        /// </summary>
        private const int ReadContactRequestCode = 121;
        private CompositeDisposable subscriptions;
        private const int ReadExternalStorageRequestCode = 122;
        private const int PhotosPicked = 120;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The adapter uses the child fragment manager, so the tab pages are nested inside this
            // fragment, and it is attached to the pager in OnViewCreated.
            mContentAdapter =
                new TabsPagerAdapter(ChildFragmentManager, typeof(MainContentFragment).FullName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            const int layoutId = Resource.Layout.main_content_holder;
            // attachToRoot is false because the fragment framework adds the returned view to the
            // container itself.
            mainContentView = inflater.Inflate(layoutId, container, false);

            return mainContentView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            tlMainContent = view.FindViewById<TabLayout>(Resource.Id.tlMainContent);
            vpMainContent = view.FindViewById<ViewPager>(Resource.Id.vpMainContent);

            vpMainContent.Adapter = mContentAdapter;

            // SetupWithViewPager builds the tabs from the adapter's pages, so the custom tab views
            // below can only be set after this call.
            tlMainContent.SetupWithViewPager(vpMainContent);

            for (int i = 0; i < tlMainContent.TabCount; i++)
            {
                TabLayout.Tab tab = tlMainContent.GetTabAt(i);
                // Each tab gets its own main_content_tab view; RefreshBadgeCount looks up
                // ivTabTitleBadge inside it.
                View tabView = LayoutInflater.Inflate(Resource.Layout.main_content_tab, null);
                tab.SetCustomView(tabView);
            }

            tlMainContent.AddOnTabSelectedListener(this);
        }

        private void NewConversation(object sender, EventArgs e)
        {
            ApplicationUtilities.LaunchContactsToConversation(Activity, typeof(MainContentFragment).FullName, this);
        }

        private void InviteContacts(object sender, EventArgs e)
        {
            // With the permission already granted, the invite screen opens at once; otherwise the
            // request result arrives in OnRequestPermissionsResult under ReadContactRequestCode.
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReadContacts) == Permission.Granted)
            {
                ContactsFragment.LaunchInviteContactsActivity();
                return;
            }

            RequestPermissions(new[] { Android.Manifest.Permission.ReadContacts }, ReadContactRequestCode);

        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The contacts case opens the invite screen once the request completes, while the
            // storage case checks the permission again and opens the picker only if it was
            // granted.
            switch (requestCode)
            {
                case ReadContactRequestCode:
                    {
                        ContactsFragment.LaunchInviteContactsActivity();
                        break;
                    }
                case ReadExternalStorageRequestCode:
                    {
                        if (Activity.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted)
                        {
                            OpenMediaPicker();
                        }
                        break;
                    }
                default:
                    {
                        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                        break;
                    }
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (!(Activity is MainActivity activity)) return;

            fabMain = activity.FabMain;
            fabMain.BackgroundTintList = ColorStateList.ValueOf(ApplicationUtilities.GetInstance(Activity).CurrentTheme.ActionBackgroundColor.GetColor());
            // NewConversation is attached only when the button has no listeners, making it the
            // default tab 0 action; OnTabSelected swaps it from then on.
            if (!fabMain.HasOnClickListeners)
            {
                fabMain.Click += NewConversation;
            }

            conversationsVM = activity.ConversationsVM;
        }

        public override void OnHiddenChanged(bool hidden)
        {
            // A hidden fragment restores the toolbar shadow and hides the button; a shown one
            // removes the shadow and shows the button unless it was flagged hidden.
            if (hidden)
            {
                Activity.ShowToolbarShadow();
                fabMain.Hide();
            }
            else
            {
                Activity.RemoveToolbarShadow();
                if (!fabIsHidden)
                {
                    fabMain.Show();
                }
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            if (!IsHidden)
            {
                Activity.RemoveToolbarShadow();
                if (!fabIsHidden)
                {
                    fabMain.Show();
                }
            }
            else
            {
                fabMain.Hide();
            }

            // A fresh CompositeDisposable is needed on each start because the previous one was
            // disposed in OnStop, and a disposed composite disposes anything added to it.
            subscriptions = new CompositeDisposable();
            // SynchronizationContext.Current is captured on the UI thread, so the handlers below
            // may touch views.
            ChatApp.Instance.Messenger.WhenThemeUpdated.ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    tlMainContent.ApplyTabTheme();
                })
                .AddToDisposable(subscriptions);

            if (conversationsVM != null)
            {
                // Only true update signals pass; during logout they are ignored. The badge refresh
                // here also syncs notifications, and the flags are reset so the same update is not
                // handled twice.
                ApplicationUtilities.WhenConversationsUpdated.Where(hasUpdates => hasUpdates)
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(_ =>
                    {
                        if (ChatApp.Instance.AccountManager.LogoutStarted) return; //return if started

                        RefreshBadgeCount(tlMainContent.GetTabAt(0), conversationsVM.NumberOfNewMessages, true);

                        ApplicationUtilities.HasRefreshedBadge = true;
                        ApplicationUtilities.ResetUpdates();
                    })
                    .AddToDisposable(subscriptions);

                // The initial refresh only sets the badge and leaves notifications alone; pending
                // updates are then marked as handled.
                RefreshBadgeCount(tlMainContent.GetTabAt(0), conversationsVM.NumberOfNewMessages);
                if (ApplicationUtilities.HasConversationsUpdated)
                {
                    ApplicationUtilities.HasRefreshedBadge = true;
                    ApplicationUtilities.ResetUpdates();
                }
            }
        }
        public override void OnStop()
        {
            base.OnStop();
            // Ends both subscriptions, so no badge or theme updates reach this fragment while it
            // is stopped.
            subscriptions.Dispose();
        }

        public override void OnResume()
        {
            base.OnResume();
            if (!string.IsNullOrEmpty(ContactId))
            {
                NavigateToContact();
            }
        }

        /// <summary>
        /// Example: count 3 on tab 0 shows the badge and, with updateNotifications, saves 3 as the
        /// message notification count; count 0 hides the badge, clears message notifications and
        /// saves 0. On tab 1, count 0 clears invite notifications and saves nothing. The badge step
        /// is skipped if the tab's custom view is not a ViewGroup.
        /// </summary>
        private void RefreshBadgeCount(TabLayout.Tab tab, int count, bool updateNotifications = false)
        {
            if (tab.CustomView is ViewGroup tabLayout)
            {
                ImageView badge = tabLayout.FindViewById<ImageView>(Resource.Id.ivTabTitleBadge);
                if (count > 0)
                {
                    badge.Visibility = ViewStates.Visible;
                    badge.SetImageResource(Resource.Drawable.badge);
                }
                else
                {
                    badge.Visibility = ViewStates.Gone;
                    badge.SetImageDrawable(null);
                }
            }

            if (updateNotifications)
            {
                switch (tab.Position)
                {
                    case 0:
                        if (count == 0)
                        {
                            ChatFirebaseMessagingService.ClearNotifications(Context, ChatFirebaseMessagingService.NotificationType.Message);
                        }
                        ChatFirebaseMessagingService.SaveMessageNotificationCount(Context, count);
                        break;
                    case 1:
                        if (count == 0)
                        {
                            ChatFirebaseMessagingService.ClearNotifications(Context, ChatFirebaseMessagingService.NotificationType.Invite);
                        }
                        break;
                }
            }
        }

        public void SetInvitesBadge(int invitesCount, bool updateNotifications)
        {
            // Invites use tab 1, so a count of 0 with updateNotifications clears invite
            // notifications.
            RefreshBadgeCount(tlMainContent.GetTabAt(1), invitesCount, updateNotifications);
        }
        
        public void NavigateToContact()
        {
            // IsAdded guards ChildFragmentManager and the pager. The id is handed to the contacts
            // page only if that fragment already exists, and the pager then moves to page 1.
            if (IsAdded && !string.IsNullOrEmpty(ContactId))
            {
                ContactsFragment cf = ChildFragmentManager.Fragments.OfType<ContactsFragment>().FirstOrDefault();
                if (cf != null)
                {
                    cf.ContactId = ContactId;
                }

                vpMainContent.CurrentItem = 1;
                ContactId = null;
            }
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {
        }

        public void OnTabSelected(TabLayout.Tab tab)
        {
            // Each case removes the other two handlers before adding its own, so only one click
            // action is attached; removing a handler that is not attached has no effect.
            switch (tab.Position)
            {
                case 0:
                    fabMain.Click -= GalleryUpload;
                    fabMain.Click -= InviteContacts;
                    fabMain.Click += NewConversation;
                    MakeFabTransition(Resource.Drawable.plus);
                    break;
                case 1:
                    fabMain.Click -= GalleryUpload;
                    fabMain.Click -= NewConversation;
                    fabMain.Click += InviteContacts;
                    MakeFabTransition(Resource.Drawable.contact_plus);
                    break;
                case 2:
                    fabMain.Click -= NewConversation;
                    fabMain.Click -= InviteContacts;
                    fabMain.Click += GalleryUpload;
                    MakeFabTransition(Resource.Drawable.picture);
                    break;
            }
        }

        private void GalleryUpload(object sender, EventArgs e)
        {
            // Without the storage permission, the picker opens from OnRequestPermissionsResult
            // only after it is granted.
            if (Activity.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted)
            {
                OpenMediaPicker();
            }
            else
            {
                RequestPermissions(new[] { Android.Manifest.Permission.ReadExternalStorage }, ReadExternalStorageRequestCode);
            }
        }

        private void OpenMediaPicker()
        {
            // The device media list must be loaded before the picker returns, because
            // UploadFromUri looks up names in it.
            ApplicationUtilities.LoadDeviceMedia(dataSource, Activity);

            Intent intent = new Intent();
            // The wildcard type is narrowed to images and videos by ExtraMimeTypes, and multiple
            // selection is allowed; the result returns with PhotosPicked.
            intent.SetType("*/*");
            string[] mimetypes = {
                "image/*",
                "video/*"
            };
            intent.PutExtra(Intent.ExtraMimeTypes, mimetypes);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(intent, PhotosPicked);

        }


        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A single pick arrives in Data and a multiple pick in ClipData. A ClipData item is
            // skipped when its path equals the URI handled just before it: for Data A and ClipData
            // [A, B], A is uploaded once and B once.
            if (resultCode == Result.Ok && requestCode == PhotosPicked && data != null)
            {

                var uri = data.Data;
                Log.Debug($"uri: {uri}, path: {uri?.Path}");
                if (uri != null)
                {
                    UploadFromUri(uri);
                }

                if (data.ClipData != null)
                {
                    for (int i = 0; i < data.ClipData.ItemCount; i++)
                    {
                        if (uri?.Path == data.ClipData.GetItemAt(i).Uri.Path) continue;

                        uri = data.ClipData.GetItemAt(i).Uri;
                        Log.Debug($"uri{i}: {uri}, path: {uri.Path}");
                        UploadFromUri(uri);
                    }
                }

                // Clearing here means every URI of this result has already used the media list,
                // since UploadFromUri reads it synchronously.
                dataSource.Clear();
            }
        }

        private void UploadFromUri(Android.Net.Uri uri)
        {
            var scheme = uri.Scheme;
            // Only content URIs can be opened through the content resolver; any other scheme is
            // ignored.
            if (scheme != "content") return;

            try
            {
                // The stream is opened now and captured by the delayed upload below.
                var insStream = Activity.ContentResolver.OpenInputStream(uri);
                // The first gallery entry whose Id matches a whole segment of the URI path provides
                // the real file name and therefore the mime type.
                string fileName = dataSource.Data.Where(x => uri.Path.Split('/', ':').Contains(x.Id)).Select(x => x.Path).FirstOrDefault();
                var mimeType = "media/unknown";
                if (fileName == null)
                {
                    var uriString = uri.ToString();
                    // Without a gallery match, the name is the last URI segment, and the item is a
                    // video when the content resolver types it as one or the URI text contains
                    // "mpeg", else a photo. For example, ".../video/media/42" becomes "42.mp4".
                    fileName = uriString.Substring(uriString.LastIndexOf('/') + 1);
                    if (uriString.Contains("mpeg") || Activity.ContentResolver.GetType(uri)?.StartsWith("video/") == true)
                    {
                        mimeType = "video/mp4";
                        fileName += ".mp4";
                    }
                    else
                    {
                        mimeType = "image/jpeg";
                        fileName += ".jpg";
                    }
                }
                else
                {
                    // The early return below can only trigger on this branch, when MimeType yields
                    // media/unknown, because the other branch always sets a concrete type.
                    mimeType = ApplicationUtilities.MimeType(fileName);
                }

                if (mimeType == "media/unknown") return;

                var ma = Activity as MainActivity;
                // If the host is not a MainActivity, nothing is uploaded and the stream is not
                // used.
                if (ma != null)
                {
                    ma.ShowProgress(true);
                    // The upload runs 3000 ms later on the UI thread while the progress indicator
                    // is showing, using the activity captured here rather than the current Activity.
                    mainContentView.PostDelayed(async () =>
                    {
                        Stream thumb = null;
                        Stream insThumb = insStream;
                        // For images, the bitmap is decoded through the content resolver,
                        // converted to SkiaSharp, rotated by the EXIF orientation read from the
                        // stream, and uploaded in place of the original stream, together with a
                        // generated thumbnail; other types upload the original stream.
                        if (mimeType == "image/jpg" || mimeType == "image/jpeg" || mimeType == "image/png")
                        {
                            var exif = new ExifInterface(insStream);
                            var bitmap = MediaStore.Images.Media.GetBitmap(ma.ContentResolver, uri);
                            var cBitmap = AndroidExtensions.ToSKBitmap(bitmap);
                            bitmap.Recycle();
                            bitmap.Dispose();

                            var rotated = SKBitmapUtils.RotateIfNeeded(cBitmap, ApplicationUtilities.OrientationFromFilePath(exif));
                            insThumb = rotated.ToStream(ImageQuality.Normal);
                            thumb = rotated.GetThumbnail().ToStream(ImageQuality.Normal);
                        }

                        if (mimeType == "video/mp4")
                        {
                            // Videos get a thumbnail from a frame; other non-image types are
                            // uploaded with a null thumbnail.
                            thumb = ApplicationUtilities.GetVideoFrame(ma, uri).ToStream(ImageQuality.Normal);
                        }
                        await ma.MediaUploadVm.Upload(fileName, insThumb, thumb);
                        // The count is raised and progress hidden only after the upload task
                        // completes.
                        ma.UploadsInitialListCount += 1;
                        ma.ShowProgress(false);
                    }, 3000);
                }
            }
            catch (Exception ex)
            {
                // Only errors raised before or while scheduling the delayed upload land here;
                // exceptions thrown inside the delayed lambda are not caught by this block.
                Log.Error(ex);
                Toast.MakeText(Activity, ex.Message, ToastLength.Short).Show();
            }

        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {
        }

        private void MakeFabTransition([DrawableRes] int resDrawable)
        {
            // The icon is swapped and the button shown again in the hidden callback, so the change
            // happens while the button is off screen.
            fabMain.Hide(ShowFabAfterHiding(false, resDrawable));

            if (fabIsHidden)
            {
                // Coming from the hidden state, the button is shown directly, and the shown
                // callback applies the new icon.
                fabIsHidden = false;

                fabMain.Show(ShowFabAfterHiding(false, resDrawable));
            }
        }

        /// <summary>
        /// The hidden action sets the icon, or clears it when resDrawable is 0, shows the button
        /// again unless hideFabIndefinite is true, and records that flag in fabIsHidden. The shown
        /// action only sets the icon.
        /// </summary>
        private FabVisibilityListener ShowFabAfterHiding(bool hideFabIndefinite, [DrawableRes] int resDrawable=0)
        {
            return new FabVisibilityListener(() =>
            {
                if (resDrawable != 0)
                {
                    fabMain.SetImageResource(resDrawable);
                }
                else
                {
                    fabMain.SetImageDrawable(null);
                }
                if (!hideFabIndefinite)
                {
                    fabMain.Show();
                }

                fabIsHidden = hideFabIndefinite;
            }, () =>
            {
                if (resDrawable != 0)
                {
                    fabMain.SetImageResource(resDrawable);
                }
            });
        }
    }

    /// <summary>
    /// Adapts two optional Actions to the floating action button's visibility callbacks; either
    /// action may be null.
    /// </summary>
    public class FabVisibilityListener : FloatingActionButton.OnVisibilityChangedListener
    {
        private readonly Action hiddenAction;
        private readonly Action shownAction;

        public FabVisibilityListener(Action hiddenAction, Action shownAction)
        {
            this.hiddenAction = hiddenAction;
            this.shownAction = shownAction;
        }

        public override void OnHidden(FloatingActionButton fab)
        {
            base.OnHidden(fab);
            hiddenAction?.Invoke();
        }

        public override void OnShown(FloatingActionButton fab)
        {
            base.OnShown(fab);
            shownAction?.Invoke();
        }
    }
}
