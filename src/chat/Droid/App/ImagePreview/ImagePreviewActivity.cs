/*
 * Full-screen pager over gallery attachments. It flattens the gallery view model's groups for one
 * filter into a list, shows them in a snapping RecyclerView, and acts on the first visible item
 * for delete, favourite and share. On first launch the filter and starting item come from the
 * intent built by ForGallery; on recreation the filter and both serialized view models come from
 * saved state. A static flag makes any OnCreate finish while another instance has been created and
 * not yet stopped. Theme and storage-status subscriptions live from OnStart to OnStop. Sharing
 * goes through contact search and then opens a conversation carrying the visible item's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Adapters;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.Conversation;
using chat.Droid.App.UpgradeAccount;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Gallery;
using CalraRen.Chat.Utils;
using Plugin.CurrentActivity;
using CoreActivityCompat = Android.Support.V4.App.ActivityCompat;

namespace chat.Droid.App.ImagePreview
{
    [Activity(Label = "ImagePreviewActivity", Theme = "@style/DraneNexTheme")]
    public class ImagePreviewActivity : EvdavanBaseActivity
    {
        /// <summary>
        /// Static, so shared by all instances. It is set in OnCreate and cleared in OnStop; while
        /// it is true, a newly created instance finishes itself.
        /// </summary>
        private static bool hasInstance = false;
        private const string GalleryCurrentIdKey = "GalleryCurrentId";
        private const string GalleryFilterKey = "GalleryFilter";
        private const string GalleryVmKey = "GalleryVm";
        private const string MediaVmKey = "MediaVm";
        private static readonly Logger Log = new Logger(typeof(ImagePreviewActivity));
        /// <summary>
        /// Flat list handed to the adapter; positions from the layout manager index into it for
        /// delete, favourite and share.
        /// </summary>
        private IList<GalleryItem> data;
        /// <summary>
        /// The filter is stored as an int. currentId picks the starting page and is read only on
        /// first launch.
        /// </summary>
        public static Intent ForGallery(Context context, GalleryFilter galleryFilter, string currentId) =>
            new Intent(context, typeof(ImagePreviewActivity))
                .PutExtra(GalleryCurrentIdKey, currentId)
                .PutExtra(GalleryFilterKey, Convert.ToInt32(galleryFilter));

        private IGallery GalleryVm { get; set; }
        private IMedia mediaVm;
        private ViewGroup clContent;
        private RecyclerView RvPreview;
        private TextView tvStorageInfo;
        private TextView tvStorage;
        private MediaRecylerPagerAdapter<GalleryItem> mediaRecylerPagerAdapter;
        private ImageRecylerPagerAdapterViewHolder.MediaLayoutManager layoutManager;
        private SnapHelper snapHelper;
        /// <summary>
        /// Replaced only when the stored int is a defined GalleryFilter value.
        /// </summary>
        private GalleryFilter filter = GalleryFilter.All;
        private CompositeDisposable disposables;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Finish only marks the activity as finishing, so the IsFinishing check is what stops
            // setup before the flag is set again.
            if (ImagePreviewActivity.hasInstance)
            {
                Finish();
            }

            if (IsFinishing)
            {
                return;
            }

            hasInstance = true;
            SetContentView(Resource.Layout.activity_image_preview);

            this.SetupToolbar("ChatPreview".Tr());

            clContent = FindViewById<ViewGroup>(Resource.Id.cl_content);

            RvPreview = FindViewById<RecyclerView>(Resource.Id.rv_preview);

            layoutManager = new ImageRecylerPagerAdapterViewHolder.MediaLayoutManager(this, 0, false)
            {
                IsScrollEnabled = true,
            };

            RvPreview.SetLayoutManager(layoutManager);
            string currentId = null;
            var fl = 0;
            // On recreation currentId stays null, so no scroll to a starting item is done here.
            if (savedInstanceState != null)
            {
                var stateStr = savedInstanceState.GetString(GalleryVmKey);
                if (!String.IsNullOrEmpty(stateStr))
                {
                    // Deserializes the JSON written by OnSaveInstanceState; a missing or empty
                    // string leaves the model null, and a new one is created below.
                    GalleryVm =
                        ApplicationUtilities.GetInstance(this).RetrieveObject<IGallery>(stateStr, false);
                }

                stateStr = savedInstanceState.GetString(MediaVmKey);
                if (!String.IsNullOrEmpty(stateStr))
                {
                    mediaVm = ApplicationUtilities.GetInstance(this).RetrieveObject<IMedia>(stateStr, false);
                }

                fl = savedInstanceState.GetInt(GalleryFilterKey, (int) GalleryFilter.All);
            }
            else
            {
                fl = Intent.GetIntExtra(GalleryFilterKey, (int) GalleryFilter.All);
                currentId = Intent.GetStringExtra(GalleryCurrentIdKey);
            }

            if (GalleryVm == null)
            {
                GalleryVm = ViewModelFactory.CreateGalleryVM();
            }

            if (mediaVm == null)
            {
                mediaVm = ViewModelFactory.CreateMediaVM();
            }

            // Example: a stored 99 that is not a defined value leaves the filter at All.
            if (Enum.IsDefined(typeof(GalleryFilter), fl))
            {
                filter = (GalleryFilter) Enum.ToObject(typeof(GalleryFilter), fl);
            }

            // Groups are flattened in order. For example, groups of 3 and 2 items give a list of
            // 5, with the second group starting at index 3.
            data = GalleryVm.GetImages(filter)
                .SelectMany(x => x.Items)
                .ToList();

            mediaRecylerPagerAdapter = new MediaRecylerPagerAdapter<GalleryItem>(data, GalleryVm, mediaVm)
            {
                Activity = this
            };
            RvPreview.SetAdapter(mediaRecylerPagerAdapter);
            // The pager snap helper settles scrolling on a single item, which is why the first
            // visible position is treated as the current item.
            snapHelper = new PagerSnapHelper();
            snapHelper.AttachToRecyclerView(RvPreview);
            // Linear search by id. If the id is not found (-1) or is at index 0, no scroll happens
            // and the list shows position 0.
            if (!String.IsNullOrEmpty(currentId))
            {
                var currentIdx = -1;
                for (int i = 0; i < data.Count; i++)
                {
                    if (currentId == data[i].Id)
                    {
                        currentIdx = i;
                        break;
                    }
                }

                if (currentIdx > 0)
                {
                    RvPreview.ScrollToPosition(currentIdx);
                }
            }

            tvStorageInfo = FindViewById<TextView>(Resource.Id.tv_storage_info);
            tvStorageInfo.Text = GalleryVm.StorageStatus;
            // Caps the width at about 52% of the screen. For example, 1080 px gives 1080 / 1.9 =
            // 568.4, truncated to 568.
            tvStorageInfo.SetMaxWidth((int) (Resources.DisplayMetrics.WidthPixels / 1.9));

            var license = ChatApp.Instance.Sync.Storage.License;
            tvStorage = FindViewById<TextView>(Resource.Id.tv_storage);

            // The upgrade link appears only when storage is nearly full; otherwise the view is
            // removed from layout.
            if (license.IsStorageNearlyFull)
            {
                tvStorage.Text = "kfg_upgrade".Tr().ToUpper();
                tvStorage.Click += (s, e) =>
                {
                    var upgradeAccountActivity = new Intent(this, typeof(UpgradeAccountActivity));
                    StartActivity(upgradeAccountActivity);
                };
            }
            else
            {
                tvStorage.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Saves the filter and both view models as JSON, but not the current position.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt(GalleryFilterKey, Convert.ToInt32(filter));
            var json = ApplicationUtilities.GetInstance(this).SaveObject(GalleryVm);
            outState.PutString(GalleryVmKey, json);

            json = ApplicationUtilities.GetInstance(this).SaveObject(mediaVm);
            outState.PutString(MediaVmKey, json);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // A new container on every start, because the one disposed in OnStop would dispose any
            // new subscription immediately.
            disposables = new CompositeDisposable();

            // OnStart runs on the UI thread, so observing on the current context delivers theme
            // and storage updates there.
            ChatApp.Instance.Messenger.WhenThemeUpdated
                   .ObserveOn(SynchronizationContext.Current)
                   .Subscribe(_ => UpdateTheme()).AddToDisposable(disposables);

            this.GalleryVm.WhenStorageStatusChanged
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x => this.tvStorageInfo.Text = x).AddToDisposable(disposables);
        }

        protected override void OnStop()
        {
            base.OnStop();
            this.disposables.Dispose();
            // Cleared on stop rather than destroy, so a new instance can open once this one is no
            // longer visible.
            ImagePreviewActivity.hasInstance = false;
        }

        protected override void OnDestroy()
        {
            // Detaches the adapter before teardown.
            RvPreview?.SetAdapter(null);
            base.OnDestroy();
        }

        /// <summary>
        /// Runs only when a theme update is published, not at creation. The content background is a
        /// fixed colour whatever the theme.
        /// </summary>
        private void UpdateTheme()
        {
            var selectedTheme = ChatApp.Instance.ThemeManager.CurrentTheme;
            clContent.SetBackgroundColor(Android.Graphics.Color.ParseColor("#202824"));

            tvStorageInfo.SetTextColor(Common.Extensions.ThemeHelper.GetColor(selectedTheme.TextColor));
            tvStorage.SetTextColor(Common.Extensions.ThemeHelper.GetColor(selectedTheme.ActionBackgroundColor));

            var clInfo = FindViewById<ViewGroup>(Resource.Id.cl_info);
            clInfo.SetBackgroundColor(Common.Extensions.ThemeHelper.GetColor(selectedTheme.NavigationBackgroundColor));
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.image_preview_top, menu);
            ApplicationUtilities.SetMenuIconColors(menu, this);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;

                case Resource.Id.action_delete:
                    DeleteAttachment();
                    break;

                case Resource.Id.action_toggle_favorite:
                    ToggleFavoriteAttachment();
                    break;

                case Resource.Id.action_share:
                    // Asks the search screen to return selected contacts; the result arrives in
                    // OnActivityResult under ContactListResult.
                    var sendToIntent = new Intent(this, typeof(SearchActivity));
                    sendToIntent.PutExtra("ReturnContacts", true);
                    StartActivityForResult(sendToIntent, ContactListResult);
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Request code matched in OnActivityResult.
        /// </summary>
        private const int ContactListResult = 201;

        /// <summary>
        /// Called when an activity you launched exits, giving you the requestCode you started it with,
        /// the resultCode it returned, and any additional data from it.  The <var>resultCode</var> will be
        /// <see cref="Android.App.Result.Cancelled" /> if the activity explicitly returned that, didn't return any result,
        /// or crashed during its operation.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // For ContactListResult the base handler is never called, even when the result is
            // cancelled or empty; every other code goes to the base.
            switch (requestCode)
            {
                case ContactListResult:
                    if (resultCode == Result.Ok && data != null)
                    {
                        var list = data.GetStringArrayListExtra("ReturnedContactList");
                        if (list != null && list.Count > 0)
                        {
                            var conversationId = "";
                            var chatContactVm = ViewModelFactory.CreateContactsVM(ContactSource.Invited);
                            ContactsManager contactsManager = ChatApp.Instance.ContactsManager;
                            // One contact: its conversation is looked up through the contacts view
                            // model, and if there is none, a snackbar asks for the invitation to
                            // be accepted and nothing opens. Several contacts: the contacts
                            // manager resolves one conversation for all the ids.
                            if (list.Count == 1)
                            {
                                var email = chatContactVm.GetContactById(list[0]);
                                conversationId = chatContactVm.GetConversationFor(email);
                                if (string.IsNullOrEmpty(conversationId))
                                {
                                    Snackbar.Make(FindViewById(Android.Resource.Id.Content),
                                            "ChatUserMustAcceptXXX".TrXXX(
                                                "XXX must accept your invitation before you can start a conversation.",
                                                new[] {email.Email}), Snackbar.LengthLong)
                                        .Show();
                                    return;
                                }
                            }
                            else
                            {
                                conversationId = contactsManager.GetConversationFor(list.ToArray());
                            }

                            var bundle = new Intent(this, typeof(ConversationActivity));
                            bundle.PutExtra("conversationId",
                                conversationId);
                            // The first visible item is attached by id. If nothing is visible (-1)
                            // or the position is past the list end, the conversation opens without
                            // an attachment.
                            var srt = layoutManager.FindFirstVisibleItemPosition();
                            if (srt >= 0)
                            {
                                if (srt < (this.data?.Count ?? 0))
                                {
                                    var galleryItem = this.data[srt];
                                    bundle.PutExtra("AttachmentIds", new[] {galleryItem.Id});
                                }
                            }

                            StartActivity(bundle);
                            return;
                        }
                    }

                    break;
                default:
                    base.OnActivityResult(requestCode, resultCode, data);
                    break;
            }
        }

        private void ToggleFavoriteAttachment()
        {
            // The view model is toggled and the local item's flag flipped together. The favourite
            // icon is updated directly only when that position's holder is currently bound.
            var pos = layoutManager.FindFirstVisibleItemPosition();
            if (pos >= 0)
            {
                if (pos < (this.data?.Count ?? 0))
                {
                    var galleryItem = this.data[pos];
                    this.GalleryVm.ToggleFavorite(new[] {galleryItem.Id});
                    galleryItem.IsFavorite = !galleryItem.IsFavorite;

                    if (RvPreview.FindViewHolderForAdapterPosition(pos) is ImageRecylerPagerAdapterViewHolder
                        viewHolder)
                    {
                        viewHolder.IvFavorite.Visibility = galleryItem.IsFavorite
                            ? ViewStates.Visible
                            : ViewStates.Invisible;
                    }
                }
            }
        }

        private void DeleteAttachment()
        {
            // The position is captured before the dialog. Where(x => x) passes only a confirming
            // answer, which deletes the item in the view model, removes it from the list and
            // notifies the adapter at that position.
            var pos = layoutManager.FindFirstVisibleItemPosition();
            if (pos >= 0)
            {
                if (pos < (this.data?.Count ?? 0))
                {
                    var msg = this.data[pos];
                    DialogHelper.YesNoDialog(this,
                            "ChatDeleteMessage".Tr("Delete Message"),
                            "ChatDeleteGalleryImages".Tr(),
                            "Delete".Tr(),
                            "Cancel".Tr("Cancel"))
                        .Where(x => x)
                        .Subscribe(_ =>
                        {
                            this.GalleryVm.Delete(new[] {msg.Id});
                            this.data.RemoveAt(pos);
                            this.mediaRecylerPagerAdapter.NotifyItemRemoved(pos);
                        });
                }
            }
        }
    }
}
