/*
 * Runs the main signed-in screen: a navigation drawer that swaps content fragments or starts other
 * activities, a toolbar with a badged hamburger icon, and a bottom sheet listing media uploads.
 * OnCreate builds each view model, or on recreation fetches it back through ApplicationUtilities
 * by a key saved in OnSaveInstanceState. OnStart puts theme, profile, license, popup, upload, sync
 * and push subscriptions into one CompositeDisposable, which OnStop disposes. A drawer choice is
 * stored in fields and applied by SetDrawerItem, either at once or when the drawer has closed.
 * Reaching the Enforcements sync status starts enforcement resolution in a background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using ActionBar = Android.Support.V7.App.ActionBar;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Provider;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Helpers;
using chat.Droid.App.Common.Views;
using chat.Droid.App.Dna.Fragments;
using chat.Droid.App.EditProfile;
using chat.Droid.App.EnterpriseInvite;
using chat.Droid.App.Help.Fragments;
using chat.Droid.App.Main.Adapters;
using chat.Droid.App.Main.Callbacks;
using chat.Droid.App.Main.Fragments;
using chat.Droid.App.Settings;
using chat.Droid.App.Settings.Fragments;
using chat.Droid.App.TwoFactorAuthentication;
using chat.Droid.App.UpgradeAccount;
using chat.Droid.App.Vault.LoginToVault;
using chat.Droid.Framework;
using Com.Getkeepsafe.Taptargetview;
using CalraRen.Chat;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Dna;
using CalraRen.Chat.UI.Dna.TwoFactor;
using CalraRen.Chat.UI.Popups;
using CalraRen.Chat.Utils;
using Plugin.InAppBilling;
using static chat.Droid.App.Common.SharedScreens.ContactsFragment;
using chat.Shared.Models;
using chat.Shared.ViewModels;
using chat.Shared.Model;
using chat.Shared;
using Uri = Android.Net.Uri;
using Android.Runtime;
using NotifyCollectionChangedAction = System.Collections.Specialized.NotifyCollectionChangedAction;
using Object = Java.Lang.Object;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.InvitePrompt;
using CalraRen.Chat.Storage;
using Task = System.Threading.Tasks.Task;
using Path = System.IO.Path;

namespace chat.Droid.App.Main
{
    /// <summary>
    /// The activity is its own listener for drawer item selection, drawer events and contact
    /// clicks, so these callbacks below are wired by passing this instance.
    /// </summary>
    [Activity(Theme = "@style/DraneNexTheme.New")]	
    public class MainActivity : EvdavanBaseActivity, NavigationView.IOnNavigationItemSelectedListener, DrawerLayout.IDrawerListener, IContactClickListener
    {
        private static readonly Logger Log = new Logger(typeof(MainActivity));

        /// <summary>
        /// These Bundle entries do not hold the view models. They hold the key strings returned by
        /// ApplicationUtilities.SaveObject, which OnCreate passes to RetrieveObject to get the
        /// objects back.
        /// </summary>
        private const string ProfileVmGuidKey = "ProfileVmGuid";
        private const string MenuVmGuidKey = "MenuVmGuid";
        private const string ConversationsVmGuidKey = "ConversationsVmGuid";
        /// <summary>
        /// Unlike the keys around it, this entry stores the toolbar title text itself, which
        /// OnCreate puts back on the action bar.
        /// </summary>
        private const string ActivityTitleKey = "ActivityTitle";
        private const string EnterpriseDialogKey = "EnterpriseDlg";
        private const string MediaUploadVmKey = "MediaUploadVm";
        private const string UploadsQueueKey = "UploadsQueue";

        /// <summary>
        /// Read and written only for the fingerprint flag in ResolveEnforcement.
        /// </summary>
        private readonly ICommonStorage storage = ChatApp.Instance.CommonStorage;
        private DrawerLayout mDrawer;
        private NavigationView mNavigationView;
        private MenuVM menuVM;
        private ProfileVm profileVM;
        private IConversations conversationsVM;
        private TextView tvUpgradeButton;
        private TextView tvLicenseStatus;
        /// <summary>
        /// Layer 0 is the hamburger icon. On Android M and later, layer 1 is an orange dot.
        /// RefreshProfile shows the dot by setting this whole drawable as the up indicator, and
        /// hides it by setting only layer 0.
        /// </summary>
        private LayerDrawable badgedHamburger;
        private PopupQueue popupQueue;
        private Toolbar mToolbar;
        /// <summary>
        /// Created anew in each OnStart and disposed in OnStop. It stays null if OnStart returned
        /// early on its first run, which is why OnStop uses a null-conditional call.
        /// </summary>
        private CompositeDisposable subscriptions;
        /// <summary>
        /// Set in SetNavMenuOptions during OnCreate. RefreshProfile reads its icon to show or hide
        /// the account badge.
        /// </summary>
        private IMenuItem accountMI;
        private IMenuItem upgradeMI;

        public IConversations ConversationsVM => conversationsVM;

        /// <summary>
        /// Read from ChatApp on every access and not cached.
        /// </summary>
        private EnterpriseManager enterpriseManager => ChatApp.Instance.EnterpriseManager;


        /// <summary>
        /// The panel moved by BottomSheetBehavior. RlUploadBottomSheet is the overlay around it,
        /// which is moved off screen after layout.
        /// </summary>
        internal LinearLayout LlUploads;
        internal BottomSheetBehavior BottomSheetBehavior;
        internal GalleryBottomSheet BottomSheetCallback;
        public IMediaUpload MediaUploadVm;
        private RecyclerView rvUploads;
        private GalleryUploadsAdapter uploadsAdapter;
        /// <summary>
        /// Mirrors MediaUploadVm.Uploads in the same order by applying each single add or remove at
        /// its index. It is saved and restored with the activity so the sheet can be refilled after
        /// recreation.
        /// </summary>
        public List<IMediaUploadItem> UploadsQueue;
        /// <summary>
        /// Once the queue empties, these two counters are compared to decide whether the "Files
        /// Uploaded" snackbar shows. Both are reset to zero afterwards.
        /// </summary>
        public int UploadsInitialListCount = 0;
        public int CancelledCount = 0;
        internal FloatingActionButton FabMain { get; private set; }
        /// <summary>
        /// Called after every uploads change, and after each fragment switch when it is set.
        /// </summary>
        public Action SetUploadsVisibleAction;
        public RelativeLayout RlUploadBottomSheet;
        /// <summary>
        /// Holds the state subscriptions for each upload item. When the queue empties and in OnStop
        /// it is disposed and replaced, because a disposed CompositeDisposable disposes anything
        /// added to it later.
        /// </summary>
        private CompositeDisposable uploadDisposables = new CompositeDisposable();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The rooted check comes before any setup. FinishAffinity closes this task's
            // activities, and the return leaves every view field unassigned.
            if (RootUtil.IsDeviceRooted())
            {
                Toast.MakeText(ApplicationContext, "Not supported on Rooted Devices", ToastLength.Long).Show();
                FinishAffinity();	
                return;
            }

            var chatApp = ChatApp.Instance;
            // Runs only on a fresh launch. On recreation the saved keys are read further down
            // instead.
            if (savedInstanceState == null)
            {
                (Application as DraneNex)?.ReleaseObjects();
            }

            // Without a signed-in account no layout is set. The base class has finished the
            // activity then, so only OnDestroy runs after this.
            if (IsFinishing || chatApp.AccountManager.CurrentAccount == null)
            {
                return;
            }

            // The layout is set only once a current account exists, so every FindViewById below
            // relies on the account check above.
            SetContentView(Resource.Layout.new_activity_main);
            FabMain = FindViewById<FloatingActionButton>(Resource.Id.new_fab_main);

            // A key that retrieves nothing leaves the field null, and the null checks below then
            // create a new instance.
            if (savedInstanceState != null)
            {
                profileVM = ApplicationUtilities.GetInstance(this)
                    .RetrieveObject<ProfileVm>(savedInstanceState.GetString(ProfileVmGuidKey));
                menuVM = ApplicationUtilities.GetInstance(this)
                    .RetrieveObject<MenuVM>(savedInstanceState.GetString(MenuVmGuidKey));
                conversationsVM = ApplicationUtilities.GetInstance(this)
                    .RetrieveObject<IConversations>(savedInstanceState.GetString(ConversationsVmGuidKey));

                // The invite of a dialog left showing is stored in OnSaveInstanceState. Here the
                // dialog is built again on the new activity instance.
                var enterpriseInvite = ApplicationUtilities.GetInstance(this).RetrieveObject<IEnterpriseInvite>(savedInstanceState.GetString(EnterpriseDialogKey));
                if (enterpriseInvite != null)
                {
                    ShowEnterpriseInvitesPopup(enterpriseInvite);
                }
            }

            // Covers both a fresh start and a restore that returned null.
            if (menuVM == null)
            {
                menuVM = new MenuVM(ChatApp.Instance.Messenger, ChatApp.Instance.LicenseManager);
            }

            if (profileVM == null)
            {
                profileVM = new ProfileVm(chatApp.AccountManager, chatApp.EvdavanApp, chatApp.Sync.Storage, chatApp.Platform, DialogHelper.StandardErrorObserver);
            }

            if (conversationsVM == null)
            {
                conversationsVM = ViewModelFactory.CreateConversationsVM();
                // Called only for a conversations view model created here. A restored instance
                // does not pass through this call again.
                ApplicationUtilities.SubscribeToUpdatedConversations(conversationsVM);
            }

            mToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
	        // Mutate gives this drawable its own state, so the color filter ApplyTheme sets on
	        // layer 0 does not tint other users of the same resource.
	        var drawable = ContextCompat.GetDrawable(this, Resource.Drawable.new_hamburger).Mutate();
            
            // The per-layer size, gravity and inset setters of LayerDrawable need API 23. On older
            // versions the drawable has one layer, so the badge never appears there.
            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.M)
            {
                var redCircle = ContextCompat.GetDrawable(this, Resource.Drawable.new_orange_circle);
                badgedHamburger = new LayerDrawable(new Drawable[] {drawable, redCircle});
                // Worked example: for a circleSize of 30 px, the top inset is -6 and the end inset
                // is -10. This pushes the dot 6 px above and 10 px past the top-end corner of the
                // icon.
                var circleSize = (int) Resources.GetDimension(Resource.Dimension.burger_indicator_size);
                badgedHamburger.SetLayerSize(1, circleSize, circleSize);
                badgedHamburger.SetLayerGravity(0, GravityFlags.Center);
                badgedHamburger.SetLayerGravity(1, GravityFlags.Top | GravityFlags.End);
                badgedHamburger.SetLayerInsetTop(1, -circleSize / 5);
                badgedHamburger.SetLayerInsetEnd(1, -circleSize / 3);
                // Whether the dot shows is decided in RefreshProfile, by choosing this layered
                // drawable or only its first layer as the indicator.
                redCircle.SetVisible(false, false);
            }
            else
            {
                badgedHamburger = new LayerDrawable(new Drawable[] {drawable});
            }

            SupportActionBar?.SetHomeAsUpIndicator(badgedHamburger);

            // This label is the action bar's custom view. SetDrawerItem shows it in place of the
            // title only while MainContentFragment is the visible fragment.
            var encryptedOnButton = new TextView(this)
            {
                Typeface = Typeface.CreateFromAsset(Assets, "Fonts/ocrastd-webfont.ttf")
            };
            encryptedOnButton.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
            encryptedOnButton.SetTextColor(ContextCompat.GetColorStateList(this, Resource.Color.blue));
            encryptedOnButton.Text = "encryption_on".Tr();

            var layout = new Android.Support.V7.App.ActionBar.LayoutParams(Android.Support.V7.App.ActionBar.LayoutParams.WrapContent, Android.Support.V7.App.ActionBar.LayoutParams.WrapContent)
            {
                Gravity = (int) GravityFlags.CenterVertical
            };

            SupportActionBar?.SetCustomView(encryptedOnButton, layout);

            mDrawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            mNavigationView = FindViewById<NavigationView>(Resource.Id.nav_view);

		    // A null tint list keeps each menu icon's own colors, including the orange badge layer
		    // added in SetNavMenuOptions.
		    mNavigationView.ItemIconTintList = null;
            mNavigationView.SetNavigationItemSelectedListener(this);

            // Must run before any RefreshProfile call, because it assigns accountMI, which
            // RefreshProfile reads.
            SetNavMenuOptions(mNavigationView.Menu);

            mDrawer.AddDrawerListener(this);

            // Header 0 is the only header used here. ApplyTheme, RefreshProfile and RefreshPhoto
            // look it up again by the same index.
            var header = mNavigationView.GetHeaderView(0);
            tvUpgradeButton = header.FindViewById<TextView>(Resource.Id.all_uis_upgrade_button);
            tvLicenseStatus = header.FindViewById<TextView>(Resource.Id.all_uis_license_status);

            // Closing the drawer triggers OnDrawerClosed and then SetDrawerItem. With no pending
            // fragment or intent, that call changes nothing.
            header.FindViewById<ImageView>(Resource.Id.all_uis_edit_button).Click += (sender, args) =>
            {
                var intent = new Intent(this, typeof(ProfileActivity));
                StartActivity(intent);
                mDrawer.CloseDrawer(GravityCompat.Start);
            };

            // On a fresh start the drawer is closed, so SetMain applies the home fragment at once
            // through OnNavigationItemSelected.
            if (savedInstanceState == null)
            {
                SetMain();
                MediaUploadVm = ViewModelFactory.CreateMediaUploadVm();
                UploadsQueue = new List<IMediaUploadItem>();
            }
            else
            {
                // After recreation the fragment manager brings back its fragments with their
                // hidden flags. The visible one decides whether the title or the encryption label
                // shows, and whether OnCreateOptionsMenu inflates the menu.
                SupportActionBar.Title = savedInstanceState.GetString(ActivityTitleKey);

                var isMainContentFragmentAdded = SupportFragmentManager.Fragments.Where(x => !x.IsHidden).Any(x => x is MainContentFragment);

                SupportActionBar.SetDisplayShowTitleEnabled(!isMainContentFragmentAdded);
                SupportActionBar.SetDisplayShowCustomEnabled(isMainContentFragmentAdded);
                isMainContentHidden = !isMainContentFragmentAdded;

                // Both must be assigned before SetupGalleryBottomSheet, which reads UploadsQueue
                // to fill the adapter.
                var mediaUploadVmKey = savedInstanceState.GetString(MediaUploadVmKey);
                MediaUploadVm = ApplicationUtilities.GetInstance(this).RetrieveObject<IMediaUpload>(mediaUploadVmKey);

                var uploadsQueueKey = savedInstanceState.GetString(UploadsQueueKey);
                UploadsQueue = ApplicationUtilities.GetInstance(this).RetrieveObject<List<IMediaUploadItem>>(uploadsQueueKey);
            }

            // ShowProgress relies on this field. It is reached from OnStart and later callbacks,
            // which run after OnCreate.
            progressOverlay = FindViewById<ProgressOverlay>(Resource.Id.main_progress_overlay);
            SetupGalleryBottomSheet();
        }

        /// <summary>
        /// Sets up the uploads sheet: the overlay, the chevron toggle, cancel-all, the
        /// BottomSheetBehavior on LlUploads and the recycler. It runs after UploadsQueue is
        /// assigned, because a non-empty queue is loaded into the adapter at the end.
        /// </summary>
        private void SetupGalleryBottomSheet()
        {
            RlUploadBottomSheet = FindViewById<RelativeLayout>(Resource.Id.rl_upload_bottomsheet);
            RlUploadBottomSheet.Click += (sender, args) =>
            {
                // no-op to prevent flickering when clicking on background
            };
            RlUploadBottomSheet.Background = new ColorDrawable(Color.ParseColor("#E6000000"));
            ThemeHelper.ApplyForegroundColors(RlUploadBottomSheet, ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), false);
            // The posted callback runs after layout, when Height is measured. Translating by the
            // full height then moves the overlay just below the bottom edge.
            RlUploadBottomSheet.Post(delegate
            {
                // move bottomsheet to the bottom
                RlUploadBottomSheet.TranslationY = RlUploadBottomSheet.Height;
            });

            // chevron for toggle anchor / collapse
            var chevron = FindViewById<ImageView>(Resource.Id.chevron);
            // The chevron cycles Hidden to Collapsed, Collapsed to Hidden, and Expanded to
            // Collapsed. Dragging and settling states fall through and are ignored.
            chevron.Click += (sender, args) =>
            {
                Log.Debug("chevron clicked");
                switch (BottomSheetBehavior.State)
                {
                    case BottomSheetBehavior.StateHidden:
                        BottomSheetBehavior.State = BottomSheetBehavior.StateCollapsed;
                        break;
                    case BottomSheetBehavior.StateCollapsed:
                        BottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
                        break;
                    case BottomSheetBehavior.StateExpanded:
                        BottomSheetBehavior.State = BottomSheetBehavior.StateCollapsed;
                        break;
                }
            };
            
            // cancel all uploads
            var tvCancelAll = FindViewById<TextView>(Resource.Id.tv_cancel);
            tvCancelAll.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            // A copy of the queue is iterated, so the loop is not disturbed if the queue changes
            // while items cancel. Each cancel counts toward CancelledCount. If the count reaches
            // UploadsInitialListCount by the time the queue empties, the snackbar is skipped.
            tvCancelAll.Click += (sender, args) =>
            {
                foreach (var uploadItem in UploadsQueue.ToArray())
                {
                    CancelledCount++;
                    uploadItem.Cancel();
                }
            };

            LlUploads = FindViewById<LinearLayout>(Resource.Id.ll_uploads);
            LlUploads.Background = new ColorDrawable(Color.ParseColor("#E6000000"));

            BottomSheetBehavior = BottomSheetBehavior.From(LlUploads);
            BottomSheetBehavior.State = BottomSheetBehavior.StateHidden;

            // size when not ExPANDED
            BottomSheetBehavior.PeekHeight = ApplicationUtilities.ConvertDpToPixels(150);

            BottomSheetCallback = new GalleryBottomSheet(chevron);
            BottomSheetBehavior.SetBottomSheetCallback(BottomSheetCallback);

            rvUploads = FindViewById<RecyclerView>(Resource.Id.uploads_recycler);
            ((LinearLayout.LayoutParams) rvUploads.LayoutParameters).Height = -2; // WRAP_CONTENT

            uploadsAdapter = new GalleryUploadsAdapter();

            var layout = new LinearLayoutManager(this);
            rvUploads.SetLayoutManager(layout);
            rvUploads.SetAdapter(uploadsAdapter);

            // Only a restored queue has items here. A fresh queue is empty, and the adapter then
            // fills through OnUploadsCollectionChanged.
            if (UploadsQueue.Any())
            {
                uploadsAdapter.UpdateUploads(UploadsQueue.ToList());
            }
        }

        /// <summary>
        /// Handles a notification tap once. The extras of a handled tap are removed afterwards so that
        /// later OnStart calls do not reopen the chat. The return is true when the tap was consumed, and OnStart
        /// then skips all its subscriptions.
        /// </summary>
        private bool CheckNotificationClicked()
        {
            // Starts false, so a launch without the notification flag returns at once and leaves
            // every extra in place.
            bool actionTaken = false;
            if (Intent.GetBooleanExtra("LaunchedAppFromNotification", false) == false)
            {
                return actionTaken;
            }

            // KeyId must be non-empty. Otherwise the category is never checked and the tap is not
            // counted as handled.
            var eventCategory = Intent.GetStringExtra("EventCategoryKey");
            var chatEventKeyId = Intent.GetStringExtra("KeyId");
            if (!string.IsNullOrEmpty(chatEventKeyId))
            {
                switch (eventCategory)
                {
                    // The tap counts as handled even when no conversation matches the key, so the
                    // extras are cleared either way.
                    case "event":
                        var conversation = ChatApp.Instance.Sync.Storage.GetConversation(chatEventKeyId);
                        if (!string.IsNullOrEmpty(conversation?.Id))
                        {
                            ApplicationUtilities.ShowConversation(this, conversation.Id);
                        }

                        actionTaken = true;
                        break;
                    case "invitation accepted":

                        // KeyId is hashed with SHA-256 and matched against stored contact email
                        // hashes. Only a found contact marks the tap handled, even if no
                        // conversation exists for it yet.
                        var emailContactHash = EvdavanCrypto.HashSha256(chatEventKeyId);
                        var contactId = ChatApp.Instance.Sync.Storage.GetContactIdByEmailHash(emailContactHash);
                        if (!string.IsNullOrEmpty(contactId))
                        {
                            var conversationId = ChatApp.Instance.ContactsManager.GetConversationFor(contactId);
                            if (!string.IsNullOrEmpty(conversationId))
                            {
                                ApplicationUtilities.ShowConversation(this, conversationId);
                            }
                            actionTaken = true;
                        }
                        break;
                }
            }

            // An invitation's tap is left for the contacts screen, which opens the invitations.
            if (actionTaken)
            {
                Intent.RemoveExtra("LaunchedAppFromNotification");
                Intent.RemoveExtra("EventCategoryKey");
                Intent.RemoveExtra("KeyId");
            }

            return actionTaken;
        }

        /// <summary>
        /// Each object is stored through SaveObject, and the returned key goes under its constant.
        /// The local named profileVmKey is reused for every key, not only the profile one.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            var profileVmKey = ApplicationUtilities.GetInstance(this).SaveObject(menuVM);
            outState.PutString(MenuVmGuidKey, profileVmKey);
            profileVmKey = ApplicationUtilities.GetInstance(this).SaveObject(profileVM);
            outState.PutString(ProfileVmGuidKey, profileVmKey);
            profileVmKey = ApplicationUtilities.GetInstance(this).SaveObject(conversationsVM);
            outState.PutString(ConversationsVmGuidKey, profileVmKey);
            profileVmKey = ApplicationUtilities.GetInstance(this).SaveObject(MediaUploadVm);
            outState.PutString(MediaUploadVmKey, profileVmKey);

            profileVmKey = ApplicationUtilities.GetInstance(this).SaveObject(UploadsQueue);
            outState.PutString(UploadsQueueKey, profileVmKey);

            // Only the invite is saved: the dialog stays up while this activity lives, OnDestroy
            // dismisses it so the window does not leak with the old activity, and OnCreate builds
            // it again.
            if (entInvitesDialog != null && entInvitesDialog.IsShowing)
            {
                profileVmKey = ApplicationUtilities.GetInstance(this).SaveObject(entInvite);
                outState.PutString(EnterpriseDialogKey, profileVmKey);
            }
            // The title is read from the action bar as it is now, whichever fragment set it.
            outState.PutString(ActivityTitleKey, SupportActionBar.Title);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // A handled tap skips all of the setup below for this start, including sync checks and
            // upload tracking. OnStop still runs its unsubscribe and dispose steps.
            if (CheckNotificationClicked())
            {
                return;
            }

            subscriptions = new CompositeDisposable();
            // Rebuilding the options menu makes OnCreateOptionsMenu pick the ghost icon again from
            // StealthModeMessage.IsOn.
            StealthModeChanged = () =>
            {
                InvalidateOptionsMenu();
            };
            // SynchronizationContext.Current is captured here on the UI thread, so each of these
            // callbacks touches views on that thread.
            ChatApp.Instance.Messenger.WhenThemeUpdated.ObserveOn(SynchronizationContext.Current).Subscribe(_ => { ApplyTheme(); } ).AddToDisposable(subscriptions);
            profileVM.WhenProfileFetched.ObserveOn(SynchronizationContext.Current).Subscribe(_ => { RefreshProfile(); } ).AddToDisposable(subscriptions);
            ApplicationUtilities.LicenseManager.WhenLicenseChanged.ObserveOn(SynchronizationContext.Current).Subscribe(_ => { RefreshProfile(); } ).AddToDisposable(subscriptions);

            // Must follow the creation of subscriptions, because CheckShouldSync may add its sync
            // status subscription to it.
            CheckShouldSync();

            tvUpgradeButton.WhenClicked().Subscribe(_ =>
            {
                var upgradeIntent = new Intent(this, typeof(UpgradeAccountActivity));
                StartActivity(upgradeIntent);
            }).AddToDisposable(subscriptions);

            // Subscribing before Reload lets the reloaded photo and profile reach RefreshPhoto and
            // RefreshProfile.
            profileVM.WhenPhoto.ObserveOn(SynchronizationContext.Current).Subscribe(RefreshPhoto).AddToDisposable(subscriptions);
            profileVM.Reload();

            popupQueue = ChatApp.Instance.PopupQueue;
            // Popups are ignored while enforcements are being resolved. An invite-friends view
            // model is stored and its key passed to InvitePromptActivity. An enterprise invite
            // opens the dialog here.
            popupQueue.WhenPopup.ObserveOn(SynchronizationContext.Current).Subscribe(popupType =>
            {
                if (isResolvingEnforcements)
                {
                    return;
                }

                if (popupType is IInviteFriends inviteFriendsVm)
                {
                    var inviteVmKey = ApplicationUtilities.GetInstance(this).SaveObject(inviteFriendsVm);
                    var intent = new Intent(this, typeof(InvitePromptActivity));
                    intent.PutExtra("InviteFriendsVm", inviteVmKey);
                    StartActivity(intent);
                }
                else if (popupType is IEnterpriseInvite enterpriseInviteVm)
                {
                    ShowEnterpriseInvitesPopup(enterpriseInviteVm);
                }
            }).AddToDisposable(subscriptions);

            // Attached on each start and detached in OnStop, so the handler is never attached
            // twice.
            MediaUploadVm.Uploads.CollectionChanged += OnUploadsCollectionChanged;
            // On each change, a fresh state subscription is added for every queued item, and row i
            // is matched to adapter position i. These subscriptions live in uploadDisposables
            // until the queue empties or the activity stops.
            MediaUploadVm.WhenUploadsChanged.ObserveOn(SynchronizationContext.Current).Subscribe(unit =>
            {
                var uploads = UploadsQueue.ToArray();
                for (var i = 0; i < uploads.Length; i++)
                {
                    var uploadItem = uploads[i];
                    // The view holder is looked up once, when the change arrives, and the item's
                    // later state updates are sent to that holder.
                    var vh = rvUploads.FindViewHolderForAdapterPosition(i);
                    uploadItem.WhenStateChanged.ObserveOn(SynchronizationContext.Current).Subscribe(uploadState =>
                    {
                        switch (uploadState)
                        {
                            case UploadState.Fail:
                                uploadsAdapter.ShowRetry(vh, uploadItem);
                                break;
                            default:
                                // The value is scaled by 100 before it reaches the adapter. For
                                // example, a PercentComplete of 0.42 is passed as 42.
                                uploadsAdapter.UpdateProgress(vh, uploadItem.PercentComplete * 100);
                                break;
                        }
                    }).AddToDisposable(uploadDisposables);
                }
            }).AddToDisposable(subscriptions);

            // A new session may change the sync status, so the enforcement check runs again.
            ChatApp.Instance.Messenger.WhenSessionEstablished.ObserveOn(SynchronizationContext.Current).Subscribe(_ =>
            {
                CheckShouldSync();
            }).AddToDisposable(subscriptions);

            // A push while the app is in front posts no notification; the phone buzzes instead.
            ChatFirebaseMessagingService.WhenNotificationReceived.ObserveOn(SynchronizationContext.Current).Subscribe(_ =>
            {
                ChatFirebaseMessagingService.VibrateInApp();
            }).AddToDisposable(subscriptions);
        }

        /// <summary>
        /// Handles only single-item Add and Remove, at their indexes. For example, removing index 1
        /// from [a, b, c] leaves [a, c]. Other actions leave UploadsQueue unchanged, but the
        /// adapter still gets a refresh.
        /// </summary>
        private void OnUploadsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    UploadsQueue.Add(MediaUploadVm.Uploads[args.NewStartingIndex]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    UploadsQueue.RemoveAt(args.OldStartingIndex);
                    break;
            }

            // The adapter receives a copy of the queue, not the list itself.
            uploadsAdapter.UpdateUploads(UploadsQueue.ToList());

            // expand when there's new uploads
            RlUploadBottomSheet.Post(() =>
            {
                // Only a hidden sheet is expanded for new uploads. A collapsed or expanded sheet
                // keeps its state.
                if (UploadsQueue.Any() && BottomSheetBehavior.State == BottomSheetBehavior.StateHidden)
                {
                    BottomSheetBehavior.State = BottomSheetBehavior.StateExpanded;
                }
                else if (UploadsQueue.IsEmpty()) //after all uploads are done
                {
                    // The queue is empty here, so the item subscriptions are dropped and a new
                    // container is made for the next batch.
                    uploadDisposables.Dispose();
                    uploadDisposables = new CompositeDisposable();

                    BottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
                    // Example: with 3 uploads started and 1 cancelled, 1 is not 3, so the snackbar
                    // shows. With all 3 cancelled, it is skipped.
                    if (CancelledCount != UploadsInitialListCount)
                    {
                        // The FAB height plus 32 dp in pixels is passed to ConfigSnackbar as the
                        // bottom offset, together with the snackbar.
                        int bottom = ApplicationUtilities.ConvertDpToPixels(32f) + FabMain.Height;
                        var snackBar = Snackbar
                            .Make(FindViewById(Android.Resource.Id.Content), "ChatFilesUploaded".Tr("Files Uploaded"), Snackbar.LengthShort);
                        Snackbar2Helper.ConfigSnackbar(this, snackBar, bottom);
                        snackBar.Show();
                    }
                    CancelledCount = 0;
                    UploadsInitialListCount = 0;
                }
            });
            SetUploadsVisibleAction.Invoke();
        }
        
        /// <summary>
        /// Hold the most recently shown invite dialog and its invite. OnSaveInstanceState saves
        /// entInvite only while this dialog is showing.
        /// </summary>
        AlertDialog entInvitesDialog;
        IEnterpriseInvite entInvite;
        /// <summary>
        /// Builds a new dialog on each call from the invite_popup layout. Each call replaces both
        /// fields.
        /// </summary>
        private void ShowEnterpriseInvitesPopup(IEnterpriseInvite iei)
        {
            entInvite = iei;
            var builder = new AlertDialog.Builder(this);
            // Accept and decline get a minimum width of one third of the screen. For example, 1080
            // px wide gives 360 px each.
            var minDialogWidth = Resources.DisplayMetrics.WidthPixels / 3;
            var dialogView = LayoutInflater.FromContext(this).Inflate(Resource.Layout.enterprise_invite_popup, null);

            var tvEntHeaderTitle = dialogView.FindViewById<TextView>(Resource.Id.tv_enterprise_header);
            tvEntHeaderTitle.Text = "enterprise_invited_header".TrXXX("You've Been Invited to Join XXX.", iei.CompanyName);

            builder.SetView(dialogView);
            entInvitesDialog = builder.Create();
	        entInvitesDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            var tvAccept = dialogView.FindViewById<TextView>(Resource.Id.tv_accept);
            tvAccept.SetMinWidth(minDialogWidth);
            // Accept sends no response here. It stores the invite and hands its key to
            // EnterpriseInviteActivity, then dismisses the dialog.
            tvAccept.Click += (sender, args) =>
            {
                var vmGuid = ApplicationUtilities.GetInstance(this).SaveObject(iei);
                var acceptActitvityIntent = new Intent(this, typeof(EnterpriseInviteActivity));
                acceptActitvityIntent.PutExtra("EnterpriseInviteVm", vmGuid);
                StartActivity(acceptActitvityIntent);

                entInvitesDialog.Dismiss();
            };

            var tvDecline = dialogView.FindViewById<TextView>(Resource.Id.tv_decline);
            tvDecline.SetMinWidth(minDialogWidth);
            // Decline answers the invite directly before dismissing. View details only dismisses.
            tvDecline.Click += (sender, args) =>
            {
                iei.Respond(InviteResponse.Response_Decline);
                entInvitesDialog.Dismiss();
            };

            var tvViewDetails = dialogView.FindViewById<TextView>(Resource.Id.tv_view_details);
            tvViewDetails.Click += (sender, args) =>
            {
                entInvitesDialog.Dismiss();
            };

            entInvitesDialog.Show();
        }

        /// <summary>
        /// A public extra name. It is set to true on the two-factor and master-password intents
        /// started during enforcement resolution.
        /// </summary>
        public const string CalledByEnforcementsKey = "CalledByEnforcements";
        /// <summary>
        /// Blocks a second resolution while one runs, and makes the popup handler in OnStart drop
        /// popups meanwhile.
        /// </summary>
        private bool isResolvingEnforcements = false;
        private const string FingerprintEnabledKey = "FingerprintEnabled";
        private void ResolveEnforcement()
        {
            // The work runs on the thread pool. Activity starts go back to the UI thread through
            // RunOnUiThread.
            Task.Run(async () =>
            {
                if (IsFinishing || isResolvingEnforcements)
                {
                    return;
                }
                isResolvingEnforcements = true;

                Intent intent = null;
                // Awaits the next conflict from the enterprise manager, then switches to the UI
                // thread to act on it.
                var result = await enterpriseManager.GetNextEnforcementConflict();
                RunOnUiThread(() =>
                {
                    switch (result)
                    {
                        // Progress shows while the two-factor view model is created. On success
                        // its key and the enforcement flag go on the intent before the activity
                        // starts. On failure the error message is shown in a dialog.
                        case EnterpriseManager.EnforcementConflict.TwoFactorRequired:
                            ShowProgress(true);
                            intent = new Intent(this, typeof(TwoFactorAuthenticationActivity));
                            TwoFactorVM.CreateTwoFactorVM(ChatApp.Instance.AccountManager, ChatApp.Instance.EvdavanApp, ChatApp.Instance.Platform, ChatApp.Instance.EnterpriseManager).ObserveOn(SynchronizationContext.Current).Subscribe(twoFa =>
                            {
                                ShowProgress(false);
                                var twoFaVmKey = ApplicationUtilities.GetInstance(this).SaveObject(twoFa);
                                intent.PutExtra("2FaVmKey", twoFaVmKey);
                                intent.PutExtra(CalledByEnforcementsKey, true);
                                StartActivity(intent);
                            }, e =>
                            {
                                ShowProgress(false);
                                ChatApp.Instance.Platform.Dialogs.MessageDialog("Error".Tr(), e.Message);
                            });
                            break;
                        case EnterpriseManager.EnforcementConflict.MasterPasswordChangeRequired:
                            intent = new Intent(this, typeof(ResetMasterPasswordActivity));
                            intent.PutExtra(CalledByEnforcementsKey, true);
                            StartActivity(intent);
                            break;
                        // The flag is cleared before ReadyForPopup, so popups this releases are
                        // not dropped by the isResolvingEnforcements check in OnStart.
                        case EnterpriseManager.EnforcementConflict.PopupIfAvailible:
                            isResolvingEnforcements = false;
                            ChatApp.Instance.PopupQueue.ReadyForPopup(PopupContext.MainApp);
                            break;
                        // Any other result starts nothing, so the flag is cleared only at the end
                        // of the task.
                        default:
                            break;
                    }
                });

                // This step does not wait for the UI work above, which RunOnUiThread only queues
                // from this background thread.
                if (!enterpriseManager.Enforcements.RestrictAndroidFingerprint)
                {
                    var currentAccount = ChatApp.Instance.AccountManager.CurrentAccount;
                    if (currentAccount != null)
                    {
                        var dnaVm = new DnaVM(ChatApp.Instance.Platform, ChatApp.Instance.AccountManager);
                        // The flag is set to false before FingerprintAuthenticationClicked, so a
                        // later resolution does not repeat the call while the view model still
                        // reports fingerprint as off.
                        if (!dnaVm.IsFingerprintEnabled && storage.Booleans[FingerprintEnabledKey])
                        {
                            storage.Booleans[FingerprintEnabledKey] = false;
                            dnaVm.FingerprintAuthenticationClicked();
                        }
                    }
                }
                // Cleared here for every result except an early return. Because the UI part is
                // only queued, this can happen before its activity has started.
                isResolvingEnforcements = false;
            });
        }

        /// <summary>
        /// Set once the status subscription has seen Enforcements. Later calls then skip
        /// subscribing and only act when the status is already Enforcements.
        /// </summary>
        private bool alreadyLaunched = false;
        private void CheckShouldSync()
        {
            // Once launched, the status subscription has already ended at Enforcements. The status
            // rests there after each sync, so seen here, on a first start too, it starts resolution directly.
            if (alreadyLaunched || ChatApp.Instance.Sync.SyncStatus == SyncStatus.Enforcements)
            {
                //comes from resume
                if (ChatApp.Instance.Sync.SyncStatus == SyncStatus.Enforcements)
                {
                    ShowProgress(false);
                    ResolveEnforcement();
                }
            }
            else
            {
                // Reached only while the status is not Enforcements: the subscription below resolves
                // them when the running or next sync gets there.
                if (ChatApp.Instance.Sync.SyncStatus != SyncStatus.Enforcements)
                {
                    // Shows progress at once for a sync already running. The subscription below
                    // also shows it for each Syncing value it receives.
                    if (ChatApp.Instance.Sync.SyncStatus == SyncStatus.Syncing)
                    {
                        ShowProgress(true);
                    }

                    // TakeWhileInclusive passes statuses up to and including the first
                    // Enforcements, then completes. For example, Syncing, Syncing, Enforcements
                    // shows progress twice, then hides it and resolves once.
                    ChatApp.Instance.Sync.WhenSyncStatus
                        .TakeWhileInclusive(x => x != SyncStatus.Enforcements)
                        .ObserveOn(SynchronizationContext.Current)
                        .Subscribe(
                            status =>
                            {
                                // Statuses other than Syncing and Enforcements are ignored.
                                switch (status)
                                {
                                    case SyncStatus.Syncing:
                                        ShowProgress(true);
                                        break;
                                    case SyncStatus.Enforcements:
                                        alreadyLaunched = true;
                                        ShowProgress(false);
                                        ResolveEnforcement();
                                        break;
                                }
                            })
                        .AddToDisposable(subscriptions);
                }
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Detaches the handler attached in OnStart. Disposing subscriptions ends every stream
            // subscription made there, including the sync status one.
            MediaUploadVm.Uploads.CollectionChanged -= OnUploadsCollectionChanged;
            subscriptions?.Dispose();

            // A new container is needed because the old one, once disposed, would dispose any item
            // subscription added to it later.
            uploadDisposables.Dispose();
            uploadDisposables = new CompositeDisposable();
        }

        protected override void OnDestroy()
        {
            // The dialog is dismissed before the activity is torn down. OnCreate builds it again
            // from the saved invite.
            entInvitesDialog?.Dismiss();
            base.OnDestroy();
        }

        /// <summary>
        /// Set by OnActivityResult for a search result. It runs once in OnResume and is then
        /// cleared.
        /// </summary>
        private Action pendingAction;
        protected override void OnResume()
        {
            base.OnResume();

            if (IsFinishing)
            {
                return;
            }

            // Refreshes the header on each resume, before any pending search action runs.
            RefreshProfile();

            if (pendingAction != null)
            {
                pendingAction();
                pendingAction = null;
            }
        }

        public override void OnBackPressed()
        {
            var isMainContentFragmentAdded = SupportFragmentManager.Fragments
                .Where(x => !x.IsHidden)
                .Where(x => x is MainContentFragment)
                .Any();
            // While home content is visible, Back sends the task to the background and does not
            // finish the activity. From any other fragment, Back returns to home.
            if (isMainContentFragmentAdded)
            {
                MoveTaskToBack(true);
                return;
            }
            SetMain();
        }

        /// <summary>
        /// Shows a tap target around the FAB with the given texts, posted to run one second later.
        /// </summary>
        public void SetTapTarget(string title, string description)
        {
            Action action = () =>
            {
                var mTargetView = TapTargetView.ShowFor(this, TapTarget.ForView(FabMain, title, description)
                    .DimColor(Android.Resource.Color.Black)
                    .OuterCircleColor(Android.Resource.Color.Black)
                    .OuterCircleAlpha(0.8f)
                    .TitleTypeface(Android.Graphics.Typeface.SansSerif).DescriptionTextDimen(Resource.Dimension.com_getkeepsafe_taptargetview_title_text_size)
                    .TransparentTarget(true)
                );
            };

            FabMain.PostDelayed(action, 1000);
        }

        /// <summary>
        /// Marks the search request, so OnActivityResult can tell its result apart.
        /// </summary>
        const int SearchActivityRequestCode = 1286;
        /// <summary>
        /// Goes through the same path as a drawer tap on the home item. If the drawer is open, the
        /// switch waits until it closes.
        /// </summary>
        private void SetMain()
        {
            var homeMenuItem = mNavigationView.Menu.FindItem(Resource.Id.nav_home);
            OnNavigationItemSelected(homeMenuItem);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // While PurchaseClicked is set, every result goes to the billing handler, whatever its
            // request code.
            if (ApplicationUtilities.GetInstance(this).PurchaseClicked)
            {
                InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
            }
            else if (requestCode == SearchActivityRequestCode)
            {
                // A search result without Ok or without a contact id is dropped and not passed to
                // base.
                if ((int)resultCode == (int)Result.Ok)
                {
                    if (data != null)
                    {
                        var extras = data.Extras;
                        if (extras?.GetString("contactId", null) is var contactId && !string.IsNullOrEmpty(contactId))
                        {
                            // Deferred to OnResume so the fragment is changed while the activity
                            // is resumed.
                            pendingAction = () =>
                            {
                                // Looks up the existing fragment without creating one. If it is
                                // not added, the action does nothing.
                                var fragment = FindFragment<MainContentFragment>(false);
                                if (fragment != null && fragment.IsAdded)
                                {
                                    // A hidden home fragment is shown first through SetMain. Then
                                    // the contact is set, the fragment navigates to it, and its
                                    // conversation opens.
                                    if (fragment.IsHidden)
                                    {
                                        SetMain();
                                    }
                                    fragment.ContactId = contactId;
                                    fragment.NavigateToContact();

                                    var conversationId = ChatApp.Instance.ContactsManager.GetConversationFor(contactId);
                                    ApplicationUtilities.ShowConversation(this, conversationId);
                                }
                            };
                        }
                    }
                }
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Applies the current theme to the background images, the toolbar, the hamburger, the
        /// header icons and the license texts. Runs each time the messenger reports a theme update.
        /// </summary>
        private void ApplyTheme()
        {
            var themedColors = ApplicationUtilities.GetInstance(this).CurrentTheme;
            var topLayout = FindViewById<ViewGroup>(Resource.Id.top_layout);
            topLayout.ApplyBackgroundImage(this, themedColors);

            var navigationHeaderLayout = mNavigationView.GetHeaderView(0);
            navigationHeaderLayout.ApplyBackgroundImage(this, themedColors);

            mToolbar.SetBackgroundColor(ThemeHelper.GetColor(themedColors.NavigationBackgroundColor));
            mToolbar.SetTitleTextColor((int)ThemeHelper.GetColor(themedColors.NavigationForegroundColor));

            // Only layer 0 gets the color filter, so the orange badge layer keeps its own color.
            badgedHamburger?.GetDrawable(0).SetColorFilter(ThemeHelper.GetColor(themedColors.NavigationForegroundColor), PorterDuff.Mode.SrcAtop);
            navigationHeaderLayout.FindViewById<ImageView>(Resource.Id.all_uis_edit_button).ImageTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(themedColors.TextColor));
            
            tvLicenseStatus.SetTextColor(ColorStateList.ValueOf(ThemeHelper.GetColor(themedColors.TextColor)));
            tvUpgradeButton.SetTextColor(ColorStateList.ValueOf(ThemeHelper.GetColor(themedColors.ActionBackgroundColor)));
        }

        private void RefreshProfile()
        {
            // White with alpha 32 of 255. It tints the underline of an empty name or status field,
            // and a filled field gets a transparent tint.
            var defaultStringColor = new Color(255, 255, 255, 32);

            if (mNavigationView.HeaderCount > 0)
            {
                var header = mNavigationView.GetHeaderView(0);
                var tvName = header.FindViewById<EditText>(Resource.Id.all_uis_full_name);
		        tvName.Text = profileVM.Name;
                tvName.BackgroundTintList = ColorStateList.ValueOf(string.IsNullOrEmpty(profileVM.Name)
                    ? defaultStringColor
                    : Color.Transparent);

                var tvStatus = header.FindViewById<EditText>(Resource.Id.all_uis_status_message);
                // A set status is shown inside quotes. An empty one shows the translated
                // placeholder.
                tvStatus.Text = !string.IsNullOrEmpty(profileVM.StatusMessage)
                    ? $"\"{profileVM.StatusMessage}\""
                    : "ChatStatusMessage".Tr();
                tvStatus.BackgroundTintList = ColorStateList.ValueOf(string.IsNullOrEmpty(profileVM.StatusMessage)
                    ? defaultStringColor
                    : Color.Transparent);

                var licenseStatus = ChatApp.Instance.LicenseManager.License;

                // upgrade button
                var llUpgrade = header.FindViewById<ViewGroup>(Resource.Id.ll_upgrade);
                // The badge and upgrade updates need the upgrade row, a license and a signed-in
                // account. If any is missing, only the name and status change.
                if (llUpgrade != null && licenseStatus != null && ChatApp.Instance.AccountManager.CurrentAccount != null)
                {
                    // A trial license or an unverified email shows the dotted drawable. Otherwise
                    // only the plain first layer is shown. Before Android M the drawable has one
                    // layer, so both choices look the same.
                    if (badgedHamburger != null)
                        SupportActionBar.SetHomeAsUpIndicator(licenseStatus.Status ==
                                                              LicenseStatus.Trial ||
                                                              !ChatApp.Instance.AccountManager.CurrentAccount.EmailVerified
                            ? badgedHamburger
                            : badgedHamburger.GetDrawable(0));

                    // The account item has a second layer only on Android M and later. Alpha 255
                    // shows the dot and 0 hides it, by the same rule as the hamburger.
                    if (accountMI.Icon is LayerDrawable ld && ld.NumberOfLayers > 1)
                        ld.GetDrawable(1).SetAlpha(licenseStatus.Status ==
                                                   LicenseStatus.Trial ||
                                                   !ChatApp.Instance.AccountManager.CurrentAccount.EmailVerified
                            ? 255
                            : 0);

                    // Only a Paid license hides the upgrade row. The button follows the row's
                    // visibility.
                    llUpgrade.Visibility = licenseStatus.Status == LicenseStatus.Paid ? ViewStates.Gone : ViewStates.Visible;

                    tvUpgradeButton.Visibility = llUpgrade.Visibility;
                    tvLicenseStatus.Text = licenseStatus.Summary;
                }
            }
        }

        private void RefreshPhoto(byte[] photo)
        {
            Bitmap bMap = null;
            // No photo bytes, or a failed decode, leads to the themed default avatar. Both images
            // are 60 dp.
            if (photo != null)
            {
                bMap = ApplicationUtilities.GetRoundedAvatarFromBytes(photo, ApplicationUtilities.ConvertDpToPixels(60));
            }

            if (mNavigationView.HeaderCount > 0)
            {
                var headerLayout = mNavigationView.GetHeaderView(0);
                var imgBtn = headerLayout.FindViewById<ImageView>(Resource.Id.all_uis_avatar);

                if (bMap != null)
                {
                    imgBtn.SetImageBitmap(bMap);
                    return;
                }

                // The default avatar's colors come from the color resource and a fixed grey, each
                // passed through ToThemeColor.
                var defaultColor = ThemeHelper.ToThemeColor(Color.ParseColor(Resources.GetString(Resource.Color.avatar_default_background)));
                var defaultDarkColor = ThemeHelper.ToThemeColor(Color.ParseColor("#AAAAAA"));

                Bitmap bmp = ApplicationUtilities.GetRoundedThemedIcon(this,
                    ApplicationUtilities.ConvertDpToPixels(60), 2.5f, Resource.Drawable.avatar_default, defaultDarkColor,
                    defaultColor);

                imgBtn.SetImageBitmap(bmp);
            }
        }

        /// <summary>
        /// Sets every drawer caption from menuVM and stores the account item. On Android M and
        /// later, it also wraps that item's icon with a hidden badge layer for RefreshProfile.
        /// </summary>
        public void SetNavMenuOptions(IMenu menu)
        {
            menu.FindItem(Resource.Id.nav_home).SetTitle(menuVM.ChatMenuItem.Caption);
            menu.FindItem(Resource.Id.nav_edit_vault).SetTitle(menuVM.VaultMenuItem.Caption);
            menu.FindItem(Resource.Id.nav_dna).SetTitle(menuVM.DNAMenuItem.Caption);
            menu.FindItem(Resource.Id.nav_settings).SetTitle(menuVM.SettingsMenuItem.Caption);

            // account
            accountMI = menu.FindItem(Resource.Id.nav_account);
            accountMI.SetTitle(menuVM.AccountMenuItem.Caption);
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
            {
                var mainIcon = accountMI.Icon;
                var icon = ContextCompat.GetDrawable(this, Resource.Drawable.new_orange_circle);
                var badge = new LayerDrawable(new[]{mainIcon, icon});
                var circleSize = (int)Resources.GetDimension(Resource.Dimension.burger_indicator_size);
                badge.SetLayerSize(1, circleSize, circleSize);
                badge.SetLayerGravity(0, GravityFlags.Center);
                badge.SetLayerGravity(1, GravityFlags.Top | GravityFlags.End);
                // Unlike the hamburger, both insets here are a third of circleSize. For example,
                // 30 px gives -10 for top and end.
                badge.SetLayerInsetTop(1, -circleSize / 3);
                badge.SetLayerInsetEnd(1, -circleSize / 3);
                icon.SetVisible(false, false);
                accountMI.SetIcon(badge);
            }

            menu.FindItem(Resource.Id.nav_help).SetTitle(menuVM.HelpMenuItem.Caption);
            menu.FindItem(Resource.Id.nav_privacy).SetTitle(menuVM.PrivacyMenuItem.Caption);
            menu.FindItem(Resource.Id.nav_rate).SetTitle(menuVM.RateMenuItem.Caption);
            menu.FindItem(Resource.Id.nav_logout).SetTitle(menuVM.LogoutMenuItem.Caption);
        }

        private bool isMainContentHidden;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // When another fragment is showing, nothing is inflated, so the stealth and search
            // actions appear only with home content.
            if (isMainContentHidden)
            {
                return base.OnCreateOptionsMenu(menu);
            }
            MenuInflater.Inflate(Resource.Menu.new_main_menu, menu);

            var stealthModeButton = menu.FindItem(Resource.Id.menu_stealth_mode);
            var toggleIcon = ContextCompat.GetDrawable(this,
                StealthModeMessage.IsOn ? Resource.Drawable.new_ghost : Resource.Drawable.new_ghost_off);
            stealthModeButton.SetIcon(toggleIcon);
            ApplicationUtilities.SetMenuIconColors(menu, this);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Home opens the drawer, because the up indicator is the hamburger. Stealth flips the
        /// shared message, posts it and rebuilds the menu. Search starts for a result handled in
        /// OnActivityResult.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    mDrawer.OpenDrawer(GravityCompat.Start);
                    return true;
                case Resource.Id.menu_stealth_mode:
                    StealthModeMessage.IsOn = !StealthModeMessage.IsOn;
                    ChatApp.Instance.Messenger.PostMessage(StealthModeMessage);
                    InvalidateOptionsMenu();
                    break;
                case Resource.Id.menu_search_action:
                    var intent = new Intent(this, typeof(global::chat.Droid.App.Common.SharedScreens.SearchActivity));
                    intent.PutExtra("LaunchedFrom", typeof(MainActivity).FullName);
                    StartActivityForResult(intent, SearchActivityRequestCode);
                    break;
            }
            // Stealth and search also fall through to base. Only Home returns true directly.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Returns the first fragment of type F that the manager holds. Otherwise it returns null,
        /// or a new instance that is not yet added when create is true.
        /// </summary>
        private F FindFragment<F>(bool create) where F : Fragment, new()
        {
            foreach (Fragment f in SupportFragmentManager.Fragments)
            {
                if (f is F)
                    return f as F;
            }

            if (create == false)
                return null;

            // SetDrawerItem adds a fragment created here into main_content_frag.
            return new F();
        }

        /// <summary>
        /// The pending drawer choice and its title. Both the fragment and the intent are cleared
        /// each time SetDrawerItem runs.
        /// </summary>
        private Fragment fragment;
        private Intent activityIntent;
        private string toolbarTitle;
        /// <summary>
        /// Fragment items pick an existing or new fragment. Vault and account build an intent.
        /// Privacy, rate and logout act at once and leave both null, so SetDrawerItem then does
        /// nothing.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            Intent selectedIntent = null;
            Fragment selectedFragment = null;
            // Set before the switch. SetDrawerItem recomputes it for fragment and activity
            // choices.
            isMainContentHidden = true;
            switch (item.ItemId)
            {
                case Resource.Id.nav_home:
					selectedFragment = FindFragment<MainContentFragment>(true);
                    break;
				case Resource.Id.nav_edit_vault:
					selectedIntent = new Intent(this, typeof(LoginToVaultActivity));
                    break;
				case Resource.Id.nav_dna:
					selectedFragment = FindFragment<DnaContentFragment>(true);
                    break;
				case Resource.Id.nav_settings:
					selectedFragment = FindFragment<SettingsContentBodyFragment>(true);
                    break;
				case Resource.Id.nav_account:
					selectedIntent = new Intent(this, typeof(ProfileActivity));
                    break;
				case Resource.Id.nav_help:
					selectedFragment = FindFragment<HelpContentBodyFragment>(true);
                    break;
				case Resource.Id.nav_privacy:
					ApplicationUtilities.LaunchTermsOrPrivacyActivity(this, ApplicationUtilities.TermsOrPrivacy.Privacy);
                    break;
				case Resource.Id.nav_rate:
                    (ChatApp.Instance.Platform as AndroidPlatform).NavigateToStore(StoreUrl.Support);
                    break;
                case Resource.Id.nav_logout:
                    menuVM.LogoutMenuItem.Action.Invoke(MenuItemType.Logout);
                    break;
                default:
					break;
            }
            // The choice is kept in fields so OnDrawerClosed can apply it once the closing
            // animation ends.
            activityIntent = selectedIntent;
            fragment = selectedFragment;
	        toolbarTitle = item.TitleFormatted.ToString();

            if (mDrawer.IsDrawerOpen(GravityCompat.Start))
            {
                // wait for onDrawerClosed event
                mDrawer.CloseDrawer(GravityCompat.Start);
            }
            else
            {
                // With the drawer already closed, the choice is applied now and the item is
                // checked here.
                SetDrawerItem();
                item.SetChecked(true);

            }

            // Returning true lets NavigationView mark the item selected. This happens only for
            // fragment items, not for items that start an activity or act at once.
            return selectedFragment != null;
        }

        /// <summary>
        /// Applies whatever OnNavigationItemSelected stored, then clears it. A drawer close with no
        /// new choice therefore changes nothing.
        /// </summary>
        private void SetDrawerItem()
        {
            if (fragment != null)
            {
                fragment.AllowEnterTransitionOverlap = true;
                fragment.AllowReturnTransitionOverlap = true;
		        SupportActionBar.Title = toolbarTitle;
                var txn = SupportFragmentManager.BeginTransaction();
                txn.SetCustomAnimations(Android.Resource.Animation.SlideInLeft, Android.Resource.Animation.SlideOutRight);
                // The fragment is added only once. After that, switching hides the others and
                // shows this one again.
                if (fragment.IsAdded == false)
                {
                    txn.Add(Resource.Id.main_content_frag, fragment);
                }
                // Every other visible fragment is hidden in the same transaction, so at most one
                // is shown after the commit.
                SupportFragmentManager.Fragments.ForEach(x =>
                {
                    if (x != fragment && !x.IsHidden)
                    {
                        txn.Hide(x);
                    }
                });

                if (fragment.IsHidden)
                {
                    txn.Show(fragment);
                }
                txn.Commit();
                // Home content shows the encryption label in place of the title. Every other
                // fragment shows its drawer caption as the title.
                SupportActionBar.SetDisplayShowTitleEnabled(!(fragment is MainContentFragment));
                SupportActionBar.SetDisplayShowCustomEnabled(fragment is MainContentFragment);

                isMainContentHidden = !(fragment is MainContentFragment);
                SetUploadsVisibleAction?.Invoke();

                InvalidateOptionsMenu();
            }
            else if (activityIntent != null)
            {
                // Starting an activity keeps the menu state as it was. For example, opening the
                // profile from home finds the home fragment not hidden, so the value is false.
                isMainContentHidden = SupportFragmentManager.Fragments.Where(x => x.IsHidden).Any(x => x is MainContentFragment);
                StartActivity(activityIntent);
            }
            fragment = null;
            activityIntent = null;
        }

        public void OnDrawerClosed(View drawerView)
        {
            SetDrawerItem();
        }

        public void OnDrawerOpened(View drawerView)
        {
            // The reload reaches the header through the WhenProfileFetched and WhenPhoto
            // subscriptions made in OnStart.
            profileVM.Reload();
        }

        public void OnDrawerSlide(View drawerView, float slideOffset)
        {
            //NoOp
        }

        public void OnDrawerStateChanged(int newState)
        {
            //NoOp
        }

        public void OnContactClicked(BaseContact contact)
        {
		    // A new chat contacts view model is created for each click. A contact with no
		    // conversation opens nothing.
		    var contactsManager = ViewModelFactory.CreateContactsVM(ContactSource.Chat);
		    string conversationId = contactsManager.GetConversationFor(contact as ChatContact);
		    if (string.IsNullOrEmpty(conversationId))
				return;
		    ApplicationUtilities.ShowConversation(this, conversationId);
        }

        private ProgressOverlay progressOverlay;

        /// <summary>
        /// Shows the overlay when value is true and hides it when false.
        /// </summary>
        public void ShowProgress(bool value)
        {
            progressOverlay.Show(value);
        }
    }
}
