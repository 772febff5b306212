/*
 * Shows the gallery as a grid of thumbnails fed by a gallery view model, with header rows that
 * span the full width and a header bar holding a filter spinner and a select mode for deleting,
 * favoriting or sharing chosen items. OnCreate builds the view model and column count,
 * OnCreateView inflates the layout and storage info, and OnViewCreated builds the adapter and the
 * header bar. OnStart subscribes to view-model, stealth-mode and sync streams until OnStop
 * disposes them, and OnResume reloads thumbnails for the spinner's filter. The static
 * SelectedMessages dictionary is filled by the click listener and read by the delete, favorite and
 * share actions. Sharing first collects contacts through an activity result and then opens a
 * conversation carrying the selected attachment ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Adapters;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.Conversation;
using chat.Droid.App.ImagePreview;
using chat.Droid.App.UpgradeAccount;
using chat.Droid.Framework;
using chat.Shared.Models;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using CalraRen.Chat.UI;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Gallery;
using CalraRen.Chat.Utils;
using Android.Support.V4.App;

namespace chat.Droid.App.Main.Fragments
{
    internal class GalleryFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Request code passed to StartActivityForResult in Share and matched in OnActivityResult;
        /// other codes go to the base class.
        /// </summary>
        private const int ContactListResult = 105;
        /// <summary>
        /// Keyed by adapter position, with the clicked item's element as value. Being static, it is
        /// shared by all instances and by the nested ClickListener.
        /// </summary>
        public static readonly Dictionary<int, GalleryItem> SelectedMessages = new Dictionary<int, GalleryItem>();
        private static readonly Logger Log = new Logger(typeof(GalleryFragment));
        /// <summary>
        /// Read in OnResume to force a full rebind of the adapter.
        /// </summary>
        internal static bool DidUpdateFromPreviewer = false;
        public PhotoAdapter PhotoAdapter;
        /// <summary>
        /// Captured once when the fragment is constructed, so a later theme change is not picked up
        /// by this instance.
        /// </summary>
        private readonly ITheme currentTheme = ChatApp.Instance.ThemeManager?.CurrentTheme;
        private IGallery galleryVM;
        private RecyclerView rvGallery;
        private ViewGroup rlGalleryBody;
        private Spinner spGallery;
        private View blankStateView;
        private RecyclerClickListener galleryClickListener;
        private RelativeLayout rlSelectors;
        private TextView tvSelect;
        /// <summary>
        /// Resolved through ChatApp on every access rather than cached.
        /// </summary>
        private IStorage storage => ChatApp.Instance.Sync.Storage;
        private TextView tvStorageInfo;
        /// <summary>
        /// Emits once per SetMenuVisibility(true); CheckBlankStateView takes only the next emission
        /// to defer the upload tip.
        /// </summary>
        private IObservable<Unit> WhenMenuVisible => whenMenuVisible;
        private readonly Subject<Unit> whenMenuVisible = new Subject<Unit>();
        private const string UploadTipShownKey = "UploadTipShown";
        /// <summary>
        /// Static hook assigned in OnStart: a list of attachments or a single attachment is passed
        /// to the current gallery view model's Upload.
        /// </summary>
        public static Action<object> UploadAction;
        /// <summary>
        /// Column count for the grid, and also the span width given to header rows by SpanLookup.
        /// </summary>
        private int spans;
        /// <summary>
        /// Kept so InitImages can inflate the header with the proper parent layout params without
        /// attaching it.
        /// </summary>
        private ViewGroup container;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Log.Debug($"activity: {Activity}");

            // Must run before OnCreateView, because SetupInfo reads StorageStatus from this view
            // model.
            galleryVM = ViewModelFactory.CreateGalleryVM();
            spans = ApplicationUtilities.NumberOfColumnSpans(Activity);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            this.container = container;
            var view = inflater.Inflate(Resource.Layout.fragment_gallery, container, false);

            rlGalleryBody = view as ViewGroup;
            // A new view hierarchy needs its own placeholder, so CheckBlankStateView builds it
            // again on first need.
            blankStateView = null;

            var rlSelections = view.FindViewById<RelativeLayout>(Resource.Id.rlSelections);
            rlSelections.SetBackgroundColor(Color.ParseColor("#70000000"));
            rlSelections.ApplyForegroundColors(ThemeHelper.GetColor(currentTheme.NavigationForegroundColor));

            // Fills the storage status text and the optional upgrade link inside the selections
            // bar.
            SetupInfo(rlSelections);
            rvGallery = view.FindViewById<RecyclerView>(Resource.Id.rvGallery);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // A failure here is only logged. If it happens before PhotoAdapter is assigned, the
            // field stays null and the sync-completed handler in OnStart retries InitImages.
            try
            {
                InitImages();
            }
            catch (System.Exception e)
            {
                Log.Debug(e.Message);
            }
        }

        private void InitImages()
        {
            // Starts on the images filter; LoadThumbnails replaces it with the spinner's choice on
            // resume.
            PhotoAdapter = new PhotoAdapter(galleryVM, spans)
            {
                GalleryFilter = GalleryFilter.images
            };
            // The listener gets the same adapter, so its clicks index the same GalleryItems list
            // the grid shows.
            galleryClickListener = new RecyclerClickListener(Activity, new ClickListener(Activity, PhotoAdapter));

            var gridLayoutManager = new GridLayoutManager(Activity, spans);
            rvGallery.SetAdapter(PhotoAdapter);
            rvGallery.SetLayoutManager(gridLayoutManager);
            // Makes header rows fill a whole grid row while every photo takes one column.
            var spanLookup = new SpanLookup(PhotoAdapter, spans);
            gridLayoutManager.SetSpanSizeLookup(spanLookup);
            rvGallery.RemoveOnItemTouchListener(galleryClickListener);
            rvGallery.AddOnItemTouchListener(galleryClickListener);

            var rlHeaders = View.FindViewById<RelativeLayout>(Resource.Id.rlHeaders);
            // The header and its click handlers are set up only when the container is still empty,
            // so a second InitImages call does not stack another header.
            if (rlHeaders.ChildCount == 0)
            {
                View headerView = LayoutInflater.From(Activity).Inflate(Resource.Layout.view_gallery_header, container, false);
                headerView.SetBackgroundColor(Color.ParseColor("#14000000"));
                ((ViewGroup)headerView).ApplyForegroundColors(ThemeHelper.GetColor(currentTheme.NavigationForegroundColor));
                rlHeaders.AddView(headerView);
                SetupOptions(headerView);
            }
        }

        private void SetupOptions(View headerView)
        {
            spGallery = headerView.FindViewById<Spinner>(Resource.Id.spFilter);
            SpinnerHelper.SpinnerChoices(Activity, spGallery, galleryVM.Filters,
                x => x.Label, currentTheme);
            SpinnerHelper.ApplySpinnerColor(spGallery,
                ThemeHelper.GetColor(ApplicationUtilities.GetInstance(Activity).CurrentTheme
                .NavigationForegroundColor));

            // Dropdown is half the screen width; for example, 1080 px gives 540 px.
            spGallery.DropDownWidth = Activity.Resources.DisplayMetrics.WidthPixels / 2;

            tvSelect = headerView.FindViewById<TextView>(Resource.Id.tvSelect);
            tvSelect.Text = "Backup3.select".Tr().ToUpper();
            tvSelect.SetTextColor(ThemeHelper.GetColor(currentTheme.ActionBackgroundColor));
            rlSelectors = headerView.FindViewById<RelativeLayout>(Resource.Id.rlSelectors);

            // Entering select mode turns off favorite mode and clears any earlier selection, then
            // rebinds every row so it reflects IsSelect.
            tvSelect.Click += (s, e) =>
            {
                tvSelect.Animation = AnimationUtils.LoadAnimation(Activity, Android.Resource.Animation.FadeOut);
                tvSelect.Visibility = ViewStates.Gone;
                rlSelectors.Visibility = ViewStates.Visible;
                rlSelectors.Animation = AnimationUtils.LoadAnimation(Activity, Resource.Animation.fade_in);

                PhotoAdapter.IsFavorite = false;
                SelectedMessages.Clear();
                PhotoAdapter.IsSelect = true;
                PhotoAdapter.NotifyDataSetChanged();
            };

            var back = headerView.FindViewById<ImageView>(Resource.Id.ivBack);
            // Leaves select mode without clearing SelectedMessages; the next tap on Select clears
            // it.
            back.Click += (s, e) =>
            {
                HideHeaderSelection();
                PhotoAdapter.NotifyDataSetChanged();
            };

            var delete = headerView.FindViewById<ImageView>(Resource.Id.ivDelete);
            delete.Click += (s, e) =>
            {
                Delete();
            };

            var favorite = headerView.FindViewById<ImageView>(Resource.Id.ivFavorite);
            favorite.Click += (s, e) =>
            {
                Favorite();
            };

            var share = headerView.FindViewById<ImageView>(Resource.Id.ivShare);
            share.Click += (sender, args) =>
            {
                Share();
            };

            // If the adapter is already in select mode when the header is built, the header opens
            // in its selection state.
            if (PhotoAdapter.IsSelect)
            {
                tvSelect.Visibility = ViewStates.Gone;
                rlSelectors.Visibility = ViewStates.Visible;
            }
        }

        private void Share()
        {
            // Asks the search screen to return picked contacts; the ids come back in
            // OnActivityResult under "ReturnedContactList".
            var intent = new Intent(Context, typeof(SearchActivity));
            intent.PutExtra("ReturnContacts", true);
            StartActivityForResult(intent, ContactListResult);
        }

        /// <summary>
        /// Only an OK result with data and at least one contact id continues. The ids are turned
        /// into a conversation id, and the selected attachments are then opened there.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == ContactListResult)
            {
                if (resultCode == (int)Android.App.Result.Ok && data != null)
                {
                    var results = data.GetStringArrayListExtra("ReturnedContactList");
                    if (results != null && results.Count > 0)
                    {
                        string conversationUId = "";
                        // A single contact is resolved through the contacts view model; several
                        // ids are passed together to ContactsManager to find one conversation for
                        // all of them.
                        if (results.Count == 1)
                        {
                            var contactsVM = ViewModelFactory.CreateContactsVM(ContactSource.FromContactsManager);
                            var contact = contactsVM.GetContactById(results[0]);
                            conversationUId = contactsVM.GetConversationFor(contact);
                        }
                        else
                        {
                            conversationUId = ChatApp.Instance.ContactsManager.GetConversationFor(results.ToArray());
                        }

                        // Stops when no conversation id could be found, leaving select mode and
                        // the selection as they are.
                        if (results.Count == 0 || string.IsNullOrEmpty(conversationUId))
                            return;
                        // Attachment ids come from the selected elements, not from the position
                        // keys.
                        var ids = SelectedMessages.Values.Select(x => x.Id).ToArray();
                        var i = new Intent(Context, typeof(ConversationActivity));
                        i.PutExtra("conversationId", conversationUId);
                        i.PutExtra("AttachmentIds", ids);
                        StartActivity(i);
                        // Leaves select mode once the conversation has been opened, then rebinds
                        // the rows.
                        HideHeaderSelection();
                        PhotoAdapter.NotifyDataSetChanged();
                    }
                }
            }
            else { base.OnActivityResult(requestCode, resultCode, data); }
        }

        public void Delete()
        {
            // The dialog's observable yields the user's choice; Where lets only a confirmation
            // through to the deletion.
            DialogHelper.YesNoDialog(Activity, "ChatDeleteImages".Tr(), "ChatDeleteGalleryImages".Tr(), "Delete".Tr(), "Cancel".Tr("Cancel"), true)
                .Where(x => x)
                .Subscribe(_ =>
                {
                    // Each selected item is deleted by its element id, one call per item.
                    foreach (var o in SelectedMessages)
                    {
                        galleryVM.Delete(o.Value.Id);
                    }

                    SelectedMessages.Clear();
                    PhotoAdapter.LoadGalleryItems();
                    HideHeaderSelection();
                    // Updates the placeholder and the Select label for the reloaded, possibly
                    // empty, list.
                    CheckBlankStateView();
                });
        }

        public void Favorite()
        {
            // All selected ids go to the view model in one toggle call.
            galleryVM.ToggleFavorite(SelectedMessages.Values.Select(x => x.Id).ToArray());
            SelectedMessages.Clear();
            PhotoAdapter.LoadGalleryItems();
            HideHeaderSelection();
            PhotoAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Resets both adapter modes and swaps the selector bar back to the Select label. Callers
        /// reload or rebind the adapter afterward, so the rows drop their checkboxes.
        /// </summary>
        private void HideHeaderSelection()
        {
            PhotoAdapter.IsFavorite = false;
            PhotoAdapter.IsSelect = false;
            rlSelectors.Animation = AnimationUtils.LoadAnimation(Activity, Android.Resource.Animation.FadeOut);
            rlSelectors.Visibility = ViewStates.Gone;
            tvSelect.Visibility = ViewStates.Visible;
            tvSelect.Animation = AnimationUtils.LoadAnimation(Activity, Resource.Animation.fade_in);
        }

        /// <summary>
        /// Shows the placeholder when the adapter is empty and hides it otherwise, creating it
        /// lazily on first need. It also sets the Select label, visible only with items present and
        /// select mode off.
        /// </summary>
        private void CheckBlankStateView()
        {
            if (PhotoAdapter.ItemCount > 0)
            {
                if (blankStateView != null)
                    blankStateView.Visibility = ViewStates.Gone;
            }
            else
            {
                if (blankStateView == null)
                {
                    var inflater = LayoutInflater.From(Activity);
                    blankStateView = ApplicationUtilities.GetBlankStateView(inflater, Resource.Drawable.gallery_image_placeholder, "ChatSecurelyStoredInGallery".Tr("Your images will be securely stored here."));
                    // Inserted at index 0, so it sits beneath the other children of the gallery
                    // body.
                    rlGalleryBody.AddView(blankStateView, 0);
                    if (blankStateView.LayoutParameters is RelativeLayout.LayoutParams laParams)
                    {
                        laParams.AddRule(LayoutRules.CenterHorizontal);
                        // Top margin is three times the dp20 dimension; for example, 60 px gives
                        // 180 px.
                        laParams.TopMargin = 3 * (int)Activity.Resources.GetDimension(Resource.Dimension.dp20);
                    }
                }

                blankStateView.Visibility = ViewStates.Visible;

                // If the tab is not visible yet, the tip waits for the next menu-visible signal;
                // if it is visible, the tip shows now. The stored flag stops a second showing.
                WhenMenuVisible.Take(1).Subscribe(_ =>
                {
                    ShowTapTargetIfNeeded();
                });
                if (IsMenuVisible)
                    ShowTapTargetIfNeeded();
            }

            tvSelect.Visibility = PhotoAdapter.ItemCount > 0 && !PhotoAdapter.IsSelect ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ShowTapTargetIfNeeded()
        {
            // Shown at most once per storage, because the flag is saved right after, and only
            // while the gallery list is still empty.
            if (!storage.Booleans[UploadTipShownKey] && PhotoAdapter.GalleryItems.IsEmpty())
            {
                ((MainActivity)Activity).SetTapTarget("ChatGalleryUploadTitle".Tr("Protect your media files and free up space on your device"), "ChatGalleryUploadDescription".Tr("Tap here to upload your photos and videos to your private media gallery!"));
                storage.Booleans[UploadTipShownKey] = true;
            }
        }

        /// <summary>
        /// Besides the base behaviour, wakes any waiting tip subscription and recomputes the upload
        /// bottom sheet for the new visibility.
        /// </summary>
        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
            if (menuVisible)
                whenMenuVisible.OnNext(Unit.Default);

            SetUploadsVisible();
        }

        private void LoadThumbnails()
        {
            // The spinner was filled from galleryVM.Filters in SetupOptions, so its selected
            // position indexes the same list.
            PhotoAdapter.GalleryFilter = galleryVM.Filters[spGallery.SelectedItemPosition].Value;
            PhotoAdapter.LoadGalleryItems();
            CheckBlankStateView();
        }

        private void SetupInfo(View infoView)
        {
            tvStorageInfo = infoView.FindViewById<TextView>(Resource.Id.tvGalleryInfo);
            tvStorageInfo.SetTextColor(ThemeHelper.GetColor(currentTheme.TextColor));
            tvStorageInfo.Text = galleryVM.StorageStatus;
            // Caps the text at about half the screen width; for example, 1080 / 1.9 ≈ 568 px.
            tvStorageInfo.SetMaxWidth((int)(Resources.DisplayMetrics.WidthPixels / 1.9));

            var license = ChatApp.Instance.Sync.Storage.License;

            var tvUpgrade = infoView.FindViewById<TextView>(Resource.Id.tvGalleryUpgrade);
            // The upgrade link appears only when the license reports storage nearly full;
            // otherwise it is hidden.
            if (license.IsStorageNearlyFull)
            {
                tvUpgrade.Text = "kfg_upgrade".Tr().ToUpper();
                tvUpgrade.SetTextColor(ThemeHelper.GetColor(currentTheme.ActionBackgroundColor));
                tvUpgrade.SetMaxWidth((int)(Resources.DisplayMetrics.WidthPixels / 1.9));
                tvUpgrade.Gravity = GravityFlags.End;
                tvUpgrade.Click += (s, e) =>
                {
                    var intent = new Intent(Activity, typeof(UpgradeAccountActivity));
                    StartActivity(intent);
                };
            }
            else
            {
                tvUpgrade.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Created fresh in each OnStart and disposed in OnStop, so subscriptions live only while
        /// the fragment is started.
        /// </summary>
        private CompositeDisposable disposables;

        public override void OnStart()
        {
            base.OnStart();

            disposables = new CompositeDisposable();
            // SynchronizationContext.Current is captured on the calling thread in OnStart, so the
            // handlers update views on that thread.
            galleryVM.WhenStorageStatusChanged
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    tvStorageInfo.Text = x;
                }).AddToDisposable(disposables);

            // Empty emissions are ignored. A real change clears the selection, because position
            // keys may no longer match the reloaded list.
            galleryVM.WhenGalleryItemsChanged
                .Where(x => x.Any())
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    SelectedMessages.Clear();
                    PhotoAdapter.LoadGalleryItems();
                    PhotoAdapter.NotifyDataSetChanged();
                    CheckBlankStateView();
                }).AddToDisposable(disposables);

            // Replaced on every start, so it always targets this instance's view model.
            UploadAction = (obj) =>
            {
                if (obj is IList<IAttachment> list)
                    galleryVM.Upload(list);
                else if (obj is IAttachment item)
                    galleryVM.Upload(item);
            };

            ChatApp.Instance.Messenger.WhenStealthMode
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ => { PhotoAdapter?.LoadGalleryItems(); })
                .AddToDisposable(disposables);

            ChatApp.Instance.Sync.WhenSyncStatus
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    // Only a completed sync reloads, and it builds the grid from scratch if the
                    // adapter was never created.
                    if (x == SyncStatus.Completed)
                    {
                        if (PhotoAdapter != null)
                        {
                            PhotoAdapter.LoadGalleryItems();
                        }
                        else
                        {
                            InitImages();
                        }

                        CheckBlankStateView();
                    }
                }).AddToDisposable(disposables);

            SetUploadsVisible();

            // Gives the activity a way to recompute the upload sheet. A pending stealth-mode
            // message is reposted after 500 ms.
            if (Activity is MainActivity ma)
            {
                ma.SetUploadsVisibleAction = SetUploadsVisible;
                if (ma.StealthModeMessage.IsOn)
                {
                    rvGallery.PostDelayed(() =>
                    {
                        ChatApp.Instance.Messenger.PostMessage(ma.StealthModeMessage);
                    }, 500);
                }
            }
        }

        /// <summary>
        /// Decides whether the upload bottom sheet and the main action button are shown. That needs
        /// a visible MainContentFragment, this tab visible and a non-empty upload queue.
        /// </summary>
        private void SetUploadsVisible()
        {
            if (Activity is MainActivity ma)
            {
                var bsl = ma.RlUploadBottomSheet;
                // Posted so the sheet has been laid out and its Height is known when the
                // translation is computed.
                bsl.Post(() =>
                {
                    var isMain = ma.SupportFragmentManager.Fragments.Where(x => x.IsHidden == false).Any(x => x is MainContentFragment);
                    var showUploads = IsMenuVisible && ma.UploadsQueue.Any();
                    // Slides the sheet fully in (0) or down by its own height. Afterwards, on the
                    // main screen only, the action button rises by the sheet height or returns to
                    // 0.
                    bsl.Animate().TranslationY(showUploads && isMain ? 0 : bsl.Height).WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        if (!isMain) return;
                        ma.FabMain.Animate().TranslationY(showUploads ? -bsl.Height : 0);
                    }));
                    if (ma.UploadsQueue.Any())
                    {
                        // With uploads queued, the sheet is hidden off the main screen or when
                        // this tab is not visible, and a hidden sheet is collapsed back into view
                        // when the tab is visible.
                        if (!isMain || (!IsMenuVisible && ma.BottomSheetBehavior.State != Android.Support.Design.Widget.BottomSheetBehavior.StateHidden))
                        {
                            ma.BottomSheetBehavior.State = Android.Support.Design.Widget.BottomSheetBehavior.StateHidden;
                        }
                        else if (IsMenuVisible && ma.BottomSheetBehavior.State == Android.Support.Design.Widget.BottomSheetBehavior.StateHidden)
                        {
                            ma.BottomSheetBehavior.State = Android.Support.Design.Widget.BottomSheetBehavior.StateCollapsed;
                        }
                    }
                });
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            // Ends every stream subscription made in OnStart.
            disposables.Dispose();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Changing the filter reloads the thumbnails and the placeholder state.
            spGallery.ItemSelected += (s, e) =>
            {
                LoadThumbnails();
            };
            if (DidUpdateFromPreviewer)
            {
                PhotoAdapter.NotifyDataSetChanged();
            }

            // Thumbnails are reloaded on every resume using the current spinner position.
            LoadThumbnails();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Null-conditional because the view may never have been created.
            rvGallery?.RemoveOnItemTouchListener(galleryClickListener);
        }

        /// <summary>
        /// With spans = 3, a header row returns 3 and fills the row, while each photo returns 1.
        /// </summary>
        private class SpanLookup : GridLayoutManager.SpanSizeLookup
        {
            private readonly PhotoAdapter adapter;
            private readonly int spans;

            public SpanLookup(PhotoAdapter photoAdapter, int spans)
            {
                adapter = photoAdapter;
                this.spans = spans;
            }

            public override int GetSpanSize(int position)
            {
                if (adapter.GalleryItems[position].IsHeader)
                    return spans;

                return 1;
            }
        }

        public class ClickListener : RecyclerClickListener.IOnViewItemClickListener
        {
            private readonly Context context;
            private readonly PhotoAdapter adapter;

            public ClickListener(Context context, PhotoAdapter adapter)
            {
                this.context = context;
                this.adapter = adapter;
            }

            /// <summary>
            /// Ignores invalid positions, blurred stealth items, taps while another activity is
            /// launching, and header rows. Otherwise it opens the preview in normal mode or toggles
            /// the selection in select mode.
            /// </summary>
            public void OnItemClick(View view, int position)
            {
                if (position < 0) return;

                if ((adapter.Rv?.FindViewHolderForAdapterPosition(position) as PhotoAdapter.PhotoViewHolder)?.StealthModeExt?.IsBlurred == true) return;
                EvdavanBaseActivity evdavanBaseActivity = (EvdavanBaseActivity)context;
                // The flag is set before launching the preview, so a quick second tap does not
                // start a second activity.
                if (evdavanBaseActivity.NextActivityLaunching) return;
                var item = adapter.GalleryItems[position];
                if (item.IsHeader)
                    return;

                if (!adapter.IsSelect && !adapter.IsFavorite)
                {
                    evdavanBaseActivity.NextActivityLaunching = true;
                    var galleryItem = item.Element;
                    var intent = ImagePreviewActivity.ForGallery(context, adapter.GalleryFilter, galleryItem.Id);
                    context.StartActivity(intent);
                }
                else if (adapter.IsSelect)
                {
                    view.FindViewById<CheckBox>(Resource.Id.cb_select).Toggle();

                    var offset = GetOffset(adapter, item);

                    // Toggles membership by position, mirroring the checkbox that was just toggled
                    // on the row.
                    if (SelectedMessages.TryGetValue(position, out GalleryItem _))
                    {
                        SelectedMessages.Remove(position);
                    }
                    else
                    {
                        SelectedMessages.Add(position, item.Element);
                    }
                }
            }
        }

        /// <summary>
        /// Counts header rows before the item with the same element id. For [H, A, B, H, C] and C
        /// it returns 2. If the selected element is itself a header, every row counts, giving the
        /// list length.
        /// </summary>
        public static int GetOffset(PhotoAdapter adapter, GroupedListElement<GalleryGroupHeader, GalleryItem> selectedMessage)
        {
            int offset = 0;
            foreach (var item in adapter.GalleryItems)
            {
                if (item.IsHeader || selectedMessage.IsHeader)
                {
                    offset++;
                }
                else if (item.Element.Id == selectedMessage.Element.Id)
                    break;
            }

            return offset;
        }
    }
}
