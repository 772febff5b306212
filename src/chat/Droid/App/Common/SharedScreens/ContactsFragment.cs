/*
 * Shows the chat contacts in a RecyclerView, filled by a ListAdapter from a contacts view model,
 * and can show a pending-invitations row above the list. NewInstance stores four flags as
 * arguments, and OnCreate reads them back. OnViewCreated builds the view model and the adapter.
 * OnStart subscribes to adapter clicks, contact changes, invites, sync status and stealth mode,
 * adding each subscription to a CompositeDisposable that OnStop disposes, so every start/stop
 * cycle rebuilds them. The invitations row, an enterprise filter spinner and a blank-state view
 * are each created lazily and inserted into the root layout the first time they are needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using chat.Droid.App.Common.Holders;
using chat.Droid.App.Invitations;
using chat.Droid.App.Main;
using chat.Droid.App.Main.Fragments;
using Fragment = Android.Support.V4.App.Fragment;
using chat.UI.Invites;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.Utils;

namespace chat.Droid.App.Common.SharedScreens
{
    /// <summary>
    /// The search view callbacks refilter the list as the user types, and open and close events
    /// hide and restore the toolbar container.
    /// </summary>
    public class ContactsFragment : Fragment, Android.Widget.SearchView.IOnQueryTextListener, Android.Widget.SearchView.IOnCloseListener, View.IOnClickListener
    {
        /// <summary>
        /// Bundle keys written by NewInstance and read back in OnCreate.
        /// </summary>
        private const string ShowInvitesArg = "show_invites_arg";
        private const string IncludeHeadersArg = "include_headers_arg";
        private const string NewConversationArg = "new_conversation_arg";
        private const string EditableArg = "editable_arg";

        /// <summary>
        /// Request code matched in OnActivityResult; a successful result rebinds the list.
        /// </summary>
        internal const int EditContact = 2;
        
        /// <summary>
        /// Request code used by LaunchInviteContacts; an Ok result rebinds the list and redraws the
        /// dividers.
        /// </summary>
        private const int ContactInvited = 12;
        public const int SearchContact = 13;

        /// <summary>
        /// ContactsFilterWrapperId is given to the spinner wrapper, so later syncs can find it and
        /// skip re-inserting it, and rows can be anchored below it. InvitationsLayoutId is given to
        /// the stealth wrapper of the invitations row.
        /// </summary>
        private const int ContactsFilterWrapperId = 45;
        private const int InvitationsLayoutId = 723;
        /// <summary>
        /// OnRequestPermissionsResult opens the invite screen for this code whatever the grant
        /// results are.
        /// </summary>
        private const int ReadContactRequestCode = 121;

        /// <summary>
        /// When set, OnResume scrolls to the item with this id once and then clears it.
        /// </summary>
        public string ContactId { get; set; }

        private IChatContacts contactsVM;
        private bool includeHeaders;
        private bool showInvites;
        private bool editable;

        /// <summary>
        /// Passed to every bound holder so it can draw its selected state.
        /// </summary>
        private readonly IdSelection selection = new IdSelection();
        private ListAdapter<string> contactsAdapter;
        private SwipeRefreshLayout swlContacts;
        private RecyclerView rvContacts;
        private LayoutInflater inflater;
        private CompositeDisposable subscriptions;
        private DraneNex chatApp;
        private IContactClickListener contactClickListener;
        private bool isNewConversation;
        private RelativeLayout rlContainer;
        public Android.Support.V7.Widget.Toolbar Toolbar;
        private RelativeLayout toolbarContainer;
        /// <summary>
        /// Starts true. For a new conversation, ToggleGroupConversationInvites sets it false, which
        /// hides action_msg in OnPrepareOptionsMenu until the group-chat row is tapped.
        /// </summary>
        private bool multiSelect = true;
        private const string SelectedTeamArg = "selected_team_arg";
        /// <summary>
        /// -1 means there is no filter position to restore; a non-negative value is applied when
        /// the spinner is first built.
        /// </summary>
        private int lastSpinnerPos = -1;
        private View blankStateView;
        /// <summary>
        /// Static, and reassigned in every OnCreate, so it always launches the invite screen from
        /// the most recently created instance.
        /// </summary>
        public static Action LaunchInviteContactsActivity;

        /// <summary>
        /// The flags go into Arguments rather than fields so that they survive when the system
        /// recreates the fragment.
        /// </summary>
        public static ContactsFragment NewInstance(bool showInvites, bool newConversation, bool editable, bool includeHeaders)
        {
            var frag = new ContactsFragment();

            var bundle = new Bundle();
            bundle.PutBoolean(ShowInvitesArg, showInvites);
            bundle.PutBoolean(IncludeHeadersArg, includeHeaders);
            bundle.PutBoolean(NewConversationArg, newConversation);
            bundle.PutBoolean(EditableArg, editable);
            frag.Arguments = bundle;
            return frag;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            // Only a host that implements IContactClickListener receives clicks; with any other
            // host a click is only logged.
            if (context is IContactClickListener listener)
            {
                contactClickListener = listener;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // chatApp holds the shared InvitesVm that is read and replaced across this fragment.
            chatApp = (DraneNex)Activity.Application;
            LaunchInviteContactsActivity = () => LaunchInviteContacts();
            // Toolbar is read here, so it has to be assigned before OnCreate; if it is null,
            // toolbarContainer stays null.
            toolbarContainer = Toolbar?.FindViewById<RelativeLayout>(Resource.Id.toolbar_container);
            isNewConversation = Arguments.GetBoolean(NewConversationArg);
            includeHeaders = Arguments.GetBoolean(IncludeHeadersArg);
            showInvites = Arguments.GetBoolean(ShowInvitesArg);
            editable = Arguments.GetBoolean(EditableArg);

            // A saved state exists only on recreation, and then the spinner position saved in
            // OnSaveInstanceState is restored.
            if (savedInstanceState != null)
            {
                lastSpinnerPos = savedInstanceState.GetInt(SelectedTeamArg);
            }

            // Cleared so that CheckBlankStateView inflates a fresh view for the new view
            // hierarchy.
            blankStateView = null;
        }

        public override void OnStart()
        {
            base.OnStart();
            // When the activity is finishing, no subscriptions are created for this start.
            if (Activity.IsFinishing)
                return;
            // A new composite is made on every start, because OnStop disposes the previous one and
            // a disposed CompositeDisposable cannot hold new subscriptions.
            subscriptions = new CompositeDisposable();

            // The empty query is the call used wherever the full list is reloaded;
            // OnQueryTextChange passes the typed text instead.
            contactsAdapter.SetData(contactsVM.GetContacts(""));
            contactsAdapter.WhenItemClicked.Subscribe(ContactClicked).AddToDisposable(subscriptions);
            // Long clicks lead to a re-invite only for contacts whose status is Invited. The
            // pair's Value is the contact id passed to GetContactById.
            contactsAdapter.WhenItemLongClicked.Where(x => (contactsVM.GetContactById(x.Value) as ChatContact).Status == ContactStatus.Invited).Subscribe(ReInvite).AddToDisposable(subscriptions);
            // Empty change sets are ignored. ObserveOn the current context, the UI thread during
            // OnStart, lets the handler touch views. The divider pass is delayed 50 ms so that the
            // rebound holders exist when SetDivider looks them up.
            contactsVM.WhenContactsChanged.Where(x => x.Any()).ObserveOn(SynchronizationContext.Current).
                Subscribe(x =>
                {
                    if(ChatApp.Instance.AccountManager.LogoutStarted)
                        return;
                    var contacts = contactsVM.GetContacts("").ToArray();
                    contactsAdapter.SetData(contacts);
                    rvContacts.PostDelayed(SetDivider, 50);
                    SetupMainViewViaState(contacts);
                }).AddToDisposable(subscriptions);


            // Invitations, pull-to-refresh, the enterprise filter and stealth handling are wired
            // only when showInvites is set.
            if (showInvites)
            {   
                // The handler is removed before it is added, so repeated start/stop cycles keep a
                // single handler and one pull runs CheckInvitesFromMain once.
                swlContacts.Refresh -= OnContactsRefresh;
                swlContacts.Refresh += OnContactsRefresh;
                SetupMainViewViaState(contactsVM.GetContacts(""));

                ChatApp.Instance.AccountManager.WhenInvites.ObserveOn(SynchronizationContext.Current).
                    Subscribe(invites =>
                    {
                        var app = ChatApp.Instance;
                        var unfiltriedReceivedInvites = invites.Received.Where(x =>
                        {
                            var contact = ChatApp.Instance.Sync.Storage.GetAllContacts().AllContacts.FirstOrDefault(y => y.UserId == x.UserId);
                            return x.Response == null && contact == null; //filter already filtered invitations which were already responded
                        });
                        // Keeps the received invites that have no response and no matching contact
                        // in storage. For example, with three received invites, where one is
                        // answered and one comes from an existing contact, one remains. If none
                        // remain and CurrentInvites is empty, InvitesVm is left unchanged.
                        var unfilteredInvites = unfiltriedReceivedInvites.ToArray();
                        if (unfilteredInvites.Length == 0 && app.AccountManager.CurrentInvites.Count <= 0)
                            return;
                        chatApp.InvitesVm = InvitesVM.FromInvites(ChatApp.Instance, unfilteredInvites);
                        ShowInvites();
                    }).AddToDisposable(subscriptions);

                // After a full contacts sync, the list is reloaded only if it is still empty. For
                // enterprise users, the filter spinner is inserted once; the lookup by
                // ContactsFilterWrapperId stops later syncs from adding a second one.
                ChatApp.Instance.Sync.WhenSyncStatus.Where(status => status == SyncStatus.FullContactsSync).ObserveOn(SynchronizationContext.Current).
                    Subscribe(x =>
                    {
                        if (contactsAdapter.ItemCount == 0)
                        {
                            contactsAdapter.SetData(contactsVM.GetContacts(""));
                        }

                        if (ChatApp.Instance.EnterpriseManager.IsEnterpriseUser)
                        {
                            var rl = swlContacts.Parent as RelativeLayout;
                            if (rl != null)
                            {
                                var teamsInsert = rl.FindViewById(ContactsFilterWrapperId);
                                if (teamsInsert == null)
                                {
                                    var spinner = new Spinner(Activity);
                                    Activity.SpinnerChoices(spinner, contactsVM.ContactFilters, y => y.Label, ApplicationUtilities.GetInstance(Activity).CurrentTheme, true);

                                    spinner.ApplySpinnerColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(Activity).CurrentTheme.NavigationForegroundColor));
                                    // The drop-down takes half the screen width; on a 1080 px wide
                                    // display that is 540 px.
                                    spinner.DropDownWidth = ((Activity)Context).Resources.DisplayMetrics.WidthPixels / 2;
                                    spinner.ItemSelected += (sender, e) =>
                                    {
                                        // Stores the chosen filter's Value; OnSaveInstanceState
                                        // later maps it back to an index.
                                        contactsVM.SelectedFilter = contactsVM.ContactFilters[e.Position].Value;
                                    };
                                    if (lastSpinnerPos >= 0)
                                    {
                                        spinner.SetSelection(lastSpinnerPos);
                                    }

                                    var vMargin = ApplicationUtilities.ConvertDpToPixels(11);
                                    var hMargin = ApplicationUtilities.ConvertDpToPixels(16);

                                    // This local shadows the rlContainer field, which keeps
                                    // referring to the group-chat row.
                                    var rlContainer = new RelativeLayout(Activity);
                                    rlContainer.SetPaddingRelative(hMargin, vMargin, 0, vMargin);
                                    rlContainer.Background = new ColorDrawable(Color.ParseColor("#19000000"));
                                    rlContainer.Id = ContactsFilterWrapperId;

                                    rlContainer.AddView(spinner);

                                    rlContainer.ApplyForegroundColors(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(Activity).CurrentTheme.NavigationForegroundColor));

                                    // Index 0 puts the wrapper first among the parent's children.
                                    rl.AddView(rlContainer, 0);


                                    // The invitations wrapper is placed below the spinner if it
                                    // exists; otherwise the search row is.
                                    var layout = rl.FindViewById(InvitationsLayoutId);
                                    if (layout?.LayoutParameters is RelativeLayout.LayoutParams invitationLayoutParams)
                                    {
                                        invitationLayoutParams.AddRule(LayoutRules.Below, rlContainer.Id);
                                    }
                                    else
                                    {
                                        if (rl.FindViewById(Resource.Id.RelativelayoutSearch).LayoutParameters is RelativeLayout.LayoutParams searchViewParams)
                                            searchViewParams.AddRule(LayoutRules.Below, rlContainer.Id);
                                    }

                                    // LayoutParameters is available here because AddView assigned
                                    // it.
                                    if (rlContainer.LayoutParameters is RelativeLayout.LayoutParams layoutParam)
                                    {
                                        layoutParam.Width = ViewGroup.LayoutParams.MatchParent;
                                        layoutParam.Height = ViewGroup.LayoutParams.WrapContent;
                                    }
                                }
                            }
                        }
                    }).AddToDisposable(subscriptions);

                // A stealth-mode change rebinds every item, whose holders reapply stealth in
                // BindItem, and refreshes the invitations row.
                ChatApp.Instance.Messenger.WhenStealthMode.ObserveOn(SynchronizationContext.Current).Subscribe(_ =>
                {
                    contactsAdapter.SetData(contactsVM.GetContacts(""));
                    ShowPendingRequests(chatApp.InvitesVm);
                }).AddToDisposable(subscriptions);

                if (Activity is MainActivity ma && ma.StealthModeMessage.IsOn)
                {
                    // The stealth message is posted after a 500 ms delay, through the recycler
                    // view's message queue.
                    rvContacts.PostDelayed(() => ChatApp.Instance.Messenger.PostMessage(ma.StealthModeMessage), 500);
                }
            }
            // Runs on every start; it does nothing when showInvites is false.
            CheckInvitesFromMain();
        }

        /// <summary>
        /// Starts an invites fetch and stops the pull indicator at once; the fetch callbacks clear
        /// the indicator again when they finish.
        /// </summary>
        private void OnContactsRefresh(object sender, EventArgs args)
        {
            CheckInvitesFromMain();
            if (swlContacts.Refreshing)
            {
                swlContacts.Refreshing = false;
            }
        }

        /// <summary>
        /// Consumes the static NewContactAdded flag once and rebinds. The null-conditionals cover
        /// calls made before the view exists.
        /// </summary>
        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
            if (DraneNex.NewContactAdded)
            {
                DraneNex.NewContactAdded = false;
                contactsAdapter?.NotifyDataSetChanged();
            }
            rvContacts?.PostDelayed(SetDivider, 50);
        }

        /// <summary>
        /// For each header at position i, hides the divider of the holder at i-1, so the row just
        /// above a header has no line. For example, with [Header A, c1, c2, Header B, c3], i=3
        /// hides c2's divider, and i=0 looks up position -1 and finds no holder. Only holders that
        /// are currently attached are reached; the others keep BindItem's visible divider.
        /// </summary>
        private void SetDivider()
        {
            var items = contactsAdapter?.GetListItems();
            for (int i = 0; i < items?.Count; ++i)
            {
                if (rvContacts.FindViewHolderForAdapterPosition(i - 1) is ContactViewHolder holder)
                {
                    holder.VDivider.Visibility = items[i].IsHeader ? ViewStates.Invisible : ViewStates.Visible;
                }
            }
        }


        /// <summary>
        /// Each call creates its own EventLoopScheduler and adds it to subscriptions, so OnStop
        /// disposes it together with the subscription. Results are marshalled back with
        /// RunOnUiThread. On success, InvitesVm is replaced and the invites are shown. On error,
        /// only the refresh indicator is stopped.
        /// </summary>
        public void CheckInvitesFromMain()
        {
            if (showInvites)
            {
                var eventLoopScheduler = new System.Reactive.Concurrency.EventLoopScheduler();
                eventLoopScheduler.AddToDisposable(subscriptions);
                InvitesVM.CheckInvites(ChatApp.Instance).ObserveOn(eventLoopScheduler).Subscribe(inviteFromInterface =>
                {
                    Activity.RunOnUiThread(() =>
                    {
                        chatApp.InvitesVm = inviteFromInterface;
                        ShowInvites();
                        swlContacts.Refreshing = false;
                    });
                }, e =>
                {
                    Activity.RunOnUiThread(() =>
                    {
                        swlContacts.Refreshing = false;
                    });
                }).AddToDisposable(subscriptions);
            }
        }

        private void ShowInvites()
        {
            // Updates the row and the badge, passing true so that notifications are updated as
            // well.
            ShowPendingRequests(chatApp.InvitesVm, true);

            if (Activity == null)
                return;

            // When the app was opened from an invitation notification, the extras are removed
            // before the invitations screen starts, so later calls do not open it again.
            if (Activity.Intent.GetBooleanExtra("LaunchedAppFromNotification", false) && Activity.Intent.GetStringExtra("EventCategoryKey") == "invitation")
            {
                Activity.Intent.RemoveExtra("LaunchedAppFromNotification");
                Activity.Intent.RemoveExtra("EventCategoryKey");
                StartActivity(new Intent(Activity, typeof(InvitationsActivity)));
            }

        }

        public override View OnCreateView(LayoutInflater layoutInflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Kept for CreateCell, which inflates the rows.
            inflater = layoutInflater;
            return inflater.Inflate(Resource.Layout.activity_contacts, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (isNewConversation)
            {
                // The group-chat row is configured before the list views are looked up.
                ToggleGroupConversationInvites(view);
            }

            rvContacts = view.FindViewById<RecyclerView>(Resource.Id.rvContacts);
            // With no item animator, SetData changes appear without item animations.
            rvContacts.SetItemAnimator(null);
            swlContacts = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swlContacts);

            // Pull-to-refresh only fetches invites, so it is disabled when invites are hidden.
            if (!showInvites)
            {
                swlContacts.Enabled = false;
            }

            contactsVM = ViewModelFactory.CreateContactsVM(ContactSource.Chat);

            // The adapter is rebuilt with every view and routes cell creation, binding and
            // recycling to the methods below.
            contactsAdapter = new ListAdapter<string>(CreateCell, BindHeader, BindItem, OnRecycledAction)
            {
                IncludeHeaders = includeHeaders
            };

            rvContacts.SetAdapter(contactsAdapter);
            rvContacts.SetLayoutManager(new LinearLayoutManager(Activity));
        }

        /// <summary>
        /// The blank state stays hidden while there is any list item or any invite. Otherwise it is
        /// inflated once and added at index 0 of the root, only if the root is a RelativeLayout,
        /// with a top margin of twice chat_padding_small. It is then made visible.
        /// </summary>
        private void CheckBlankStateView()
        {
            bool invites = false;
            if (chatApp.InvitesVm != null)
            {
                invites = chatApp.InvitesVm.Invites.Length != 0;
            }

            if (contactsAdapter.ItemCount > 0 || invites)
            {
                if (blankStateView != null)
                {
                    blankStateView.Visibility = ViewStates.Gone;
                }

                return;
            }

            if (blankStateView == null)
            {
                var inflater = LayoutInflater.From(Activity);
                blankStateView = ApplicationUtilities.GetBlankStateView(inflater, Resource.Drawable.contacts_empty, CalraRen.Chat.TranslationExtensions.Tr("ChatInviteSomeFriends", "Invite some friends."));
                if (View is RelativeLayout root)
                {
                    var blankStateParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    blankStateParams.AddRule(LayoutRules.CenterHorizontal, RelativeLayout.True);
                    blankStateParams.TopMargin = 2 * (int)Activity.Resources.GetDimension(Resource.Dimension.chat_padding_small);
                    blankStateView.LayoutParameters = blankStateParams;
                    root.AddView(blankStateView, 0);
                }
            }
            blankStateView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Only ever reveals swlContacts when there are contacts; it never hides it again.
        /// </summary>
        private void SetupMainViewViaState(IEnumerable<object> contacts)
        {

            if (!contacts.IsEmpty() && swlContacts.Visibility == ViewStates.Gone)
            {
                swlContacts.Visibility = ViewStates.Visible;
            }

            CheckBlankStateView();
        }

        public override void OnStop()
        {
            base.OnStop();
            // Disposes every subscription and every invites scheduler from this start.
            subscriptions?.Dispose();
        }

        /// <summary>
        /// After a yes answer, the contact is looked up again by id, and only a ChatContact is
        /// re-invited.
        /// </summary>
        private void ReInvite(KeyValuePair<int, string> idAndPosition)
        {
            DialogHelper.YesNoDialog(Activity, "Re-invite", "Invite again?", CalraRen.Chat.TranslationExtensions.Tr("Yes"), CalraRen.Chat.TranslationExtensions.Tr("No")).Where(x => x).Subscribe(_ =>
            {
                if (contactsVM.GetContactById(idAndPosition.Value) is ChatContact user)
                {
                    contactsVM.ReInvite(user);
                }
            });
        }

        /// <summary>
        /// The count comes from TotalInvites, and 0 when there is no view model; with no view,
        /// nothing is done. The parent fragment's badge is updated first. A zero count hides the
        /// row, while 3 invites show "+3". The click handler is attached once and ignores taps
        /// while the row is blurred.
        /// </summary>
        private View ShowPendingRequests(IInvites invitesVm, bool updateNotifications = false)
        {
            var pendingRequests = invitesVm?.TotalInvites ?? 0;
            if (View == null)
                return null;
            var layout = View.FindViewById(InvitationsLayoutId);
            if (layout == null)
                layout = View.FindViewById(Resource.Id.RelativelayoutSearch);

            (ParentFragment as MainContentFragment)?.SetInvitesBadge(pendingRequests, updateNotifications);

            if (pendingRequests <= 0)
            {
                layout.Visibility = ViewStates.Gone;
                return layout;
            }

            layout.Visibility = ViewStates.Visible;
            ApplicationUtilities.SetupContentItemView(Activity, (RelativeLayout)layout, $"+{pendingRequests}",
                CalraRen.Chat.TranslationExtensions.Tr("ChatInvitations", "Invitations"), true);
            if (!layout.HasOnClickListeners)
            {
                layout.Click += (s, e) =>
                {

                    if (invitationsStealthModeExt?.IsBlurred ?? false)
                    {
                        return;
                    }

                    StartActivity(new Intent(Activity, typeof(InvitationsActivity)));
                };
            }

            var iv = View.FindViewById<ImageView>(Resource.Id.ivIcon);
            iv.Visibility = ViewStates.Visible;
            var notfbm = ApplicationUtilities.GetNotificationIcon(14);

            iv.SetImageBitmap(notfbm);
            CheckBlankStateView();

            // On the first positive count, the row is wrapped in a stealth holder, the wrapper
            // takes InvitationsLayoutId and is inserted at index 0 of the swipe layout's parent,
            // and the list is moved below it. Later calls find the wrapper by that id.
            if (invitationsStealthModeExt == null)
            {
                var parentViewGroup = swlContacts.Parent;
                invitationsStealthModeExt = new StealthModeRecyclerViewHolderExtensions(layout);
                layout = invitationsStealthModeExt.GetView();
                layout.Id = InvitationsLayoutId;
                if (parentViewGroup is ViewGroup group)
                {
                    group.AddView(layout, 0);
                }

                var swlContactsParams = swlContacts.LayoutParameters as RelativeLayout.LayoutParams;
                if (swlContactsParams != null)
                {
                    swlContactsParams.RemoveRule(LayoutRules.Below);
                    swlContactsParams.AddRule(LayoutRules.Below, InvitationsLayoutId);
                }

                // Posted so that the height is copied after layout, when the wrapped child has a
                // measured height.
                layout.Post(() =>
                {
                    layout.LayoutParameters.Height = ((RelativeLayout)layout).GetChildAt(0).Height;
                });
            }

            invitationsStealthModeExt.SetStealthMode();

            // Anchors the invitations wrapper below the filter spinner.
            var invitationsParams = View.FindViewById(InvitationsLayoutId)?.LayoutParameters as RelativeLayout.LayoutParams;
            invitationsParams?.AddRule(LayoutRules.Below, ContactsFilterWrapperId);

            return layout;
        }

        /// <summary>
        /// For a new conversation, shows the start-group-chat row and switches to single selection
        /// until the row is tapped; otherwise hides the row.
        /// </summary>
        private void ToggleGroupConversationInvites(View view)
        {
            rlContainer = view.FindViewById<RelativeLayout>(Resource.Id.RelativelayoutSearch);

            if (isNewConversation)
            {
                multiSelect = false;
                rlContainer.Visibility = ViewStates.Visible;
                ApplicationUtilities.SetupContentItemView(Activity, rlContainer, "??",
                   CalraRen.Chat.TranslationExtensions.Tr("ChatStartAGroupChat"), true);

                Activity.InvalidateOptionsMenu();

                rlContainer.Click += ToggleMultiSelect;
            }
            else
            {
                rlContainer.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Invalidating the menu makes OnPrepareOptionsMenu run again, now with multiSelect true,
        /// so action_msg stays visible.
        /// </summary>
        private void ToggleMultiSelect(object sender, EventArgs e)
        {
            Activity.InvalidateOptionsMenu();
            rlContainer.Visibility = ViewStates.Gone;
            multiSelect = true;

        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            if (!multiSelect)
            {
                menu.FindItem(Resource.Id.action_msg).SetVisible(false);
            }

            base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Header rows have their container background removed. An unknown item type throws.
        /// </summary>
        private ListItemHolder CreateCell(ViewGroup parent, ListItemType itemType)
        {
            switch (itemType)
            {
                case ListItemType.Header:
                    var header = new GroupHeaderViewHolder(inflater.Inflate(Resource.Layout.item_contact_header, parent, false));
                    header.RlContainer.Background = null;
                    return header;
                case ListItemType.Item:
                    return new ContactViewHolder(Activity, inflater.Inflate(Resource.Layout.item_contact, parent, false), true, true);
                default:
                    throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null);
            }
        }

        private void BindHeader(string initial, RecyclerView.ViewHolder holder, int position)
        {
            ((GroupHeaderViewHolder)holder).Text1.Text = initial;
        }

        /// <summary>
        /// A ChatContact gets three options. An Invited contact gets Resend Invite first. An
        /// enterprise contact gets only View Profile, and because that check runs last it wins over
        /// Invited. Any other contact is bound as a NativeContact with no options. The options menu
        /// is attached only when editable.
        /// </summary>
        private void BindItem(string id, RecyclerView.ViewHolder holder, int position)
        {
            var hldr = (ContactViewHolder)holder;
            var contact = contactsVM.GetContactById(id);

            string[] options = null;
            if (contact is ChatContact user)
            {
                hldr.SetContact(user, selection.IsSelected(id));
                options = new[]
                {
                    CalraRen.Chat.TranslationExtensions.Tr("ViewProfile", "View Profile"),
                    CalraRen.Chat.TranslationExtensions.Tr("ChatEditContact"),
                    CalraRen.Chat.TranslationExtensions.Tr("ChatDeleteContactNoQuestion")
                };

                if (user.Status == ContactStatus.Invited)
                {
                    options = new[]
                    {
                        CalraRen.Chat.TranslationExtensions.Tr("ChatResendInvite"),
                        CalraRen.Chat.TranslationExtensions.Tr("ViewProfile", "View Profile"),
                        CalraRen.Chat.TranslationExtensions.Tr("ChatEditContact"),
                        CalraRen.Chat.TranslationExtensions.Tr("ChatDeleteContactNoQuestion")
                    };
                }

                if (user.IsEnterpriseContact)
                {
                    options = new[]
                    {
                        CalraRen.Chat.TranslationExtensions.Tr("ViewProfile", "View Profile"),
                    };
                }

                if (hldr.IvEnterprise != null)
                {
                    hldr.IvEnterprise.Visibility = user.IsEnterpriseContact ? ViewStates.Visible : ViewStates.Gone;
                }
            }
            else
            {
                hldr.SetContact(contact as NativeContact, selection.IsSelected(id), false);
            }

            if (editable)
            {
                hldr.SetClickListener(() => ApplicationUtilities.ViewContactOptions(Activity, contactsVM, hldr.IvMore, options, id));
            }

            // Reset on every bind because holders are reused; SetDivider hides the dividers above
            // headers afterwards.
            hldr.VDivider.Visibility = ViewStates.Visible;

            if (showInvites)
            {
                hldr.StealthModeExt.SetStealthMode();
            }


        }

        /// <summary>
        /// Recycles the avatar bitmap and clears the image, so a reused holder never draws a
        /// recycled bitmap.
        /// </summary>
        private static void OnRecycledAction(RecyclerView.ViewHolder holder)
        {
            var contactHolder = holder as ContactViewHolder;
            ((holder as ContactViewHolder)?.ContactAvatar?.Drawable as BitmapDrawable)?.Bitmap?.Recycle();
            contactHolder?.ContactAvatar?.SetImageBitmap(null);
        }

        private void ContactClicked(KeyValuePair<int, string> contactIdWithPosition)
        {
            // The contact is resolved by id and then forwarded to the host listener, if one was
            // found in OnAttach.
            var contact = contactsVM.GetContactById(contactIdWithPosition.Value);
            Log.Debug(contact.FullName + " was clicked");
            contactClickListener?.OnContactClicked(contact);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == ReadContactRequestCode)
            {
                LaunchInviteContacts();
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        public void LaunchInviteContacts()
        {
            Intent intent = new Intent(Activity, typeof(InviteContactsActivity));
            StartActivityForResult(intent, ContactInvited);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only Ok results are handled; cancelled results leave the list as it was.
            if (resultCode == (int)Result.Ok)
            {
                switch (requestCode)
                {
                    case ContactInvited:
                        contactsAdapter.NotifyDataSetChanged();
                        rvContacts.PostDelayed(SetDivider, 50);
                        break;
                    
                    case EditContact:
                        contactsAdapter.NotifyDataSetChanged();
                        break;
                }
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // For example, if the filter values are [a, b, c] and b is selected, 1 is saved. A
            // value that is not found saves -1, which the lastSpinnerPos check ignores on restore.
            var index = Array.IndexOf(contactsVM.ContactFilters.Select(x => x.Value).ToArray(),
                contactsVM.SelectedFilter);
            outState.PutInt(SelectedTeamArg, index);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Rebinds the list and reapplies the invitations row on every resume. The divider pass
            // is queued only after an invite made from a conversation.
            if (showInvites)
            {
                contactsAdapter.NotifyDataSetChanged();
                ShowPendingRequests(chatApp.InvitesVm);

                if (chatApp.IsInvitedFromConversation)
                {
                    chatApp.IsInvitedFromConversation = false;
                    rvContacts.PostDelayed(SetDivider, 50);
                }
            }

            CheckBlankStateView();

            // Scrolls to the first item whose id matches, then clears ContactId so that the scroll
            // happens only once.
            if (ContactId == null)
                return;
            for (int i = 0; i < contactsAdapter.ItemCount; i++)
            {
                if (contactsAdapter.GetListItems()[i].Id == ContactId)
                {
                    rvContacts.ScrollToPosition(i);
                    ContactId = null;
                    break;
                }
            }
        }

        public bool OnQueryTextChange(string newText)
        {
            // Every keystroke reloads the list from the view model with the typed text.
            contactsAdapter.SetData(contactsVM.GetContacts(newText));
            return true;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // Submissions are consumed without further action, because filtering already happened
            // on each change.
            return true;
        }

        public void OnClick(View v)
        {
            toolbarContainer.Visibility = ViewStates.Gone;
        }

        public bool OnClose()
        {
            toolbarContainer.Visibility = ViewStates.Visible;
            // Returning false leaves the search view's default close behaviour in place.
            return false;
        }

        /// <summary>
        /// Stays null until ShowPendingRequests first has a positive count; after that, a non-null
        /// value means the wrapper has already been inserted.
        /// </summary>
        private StealthModeRecyclerViewHolderExtensions invitationsStealthModeExt = null;
        
        private static readonly Logger Log = new Logger(typeof(ContactsFragment));

        /// <summary>
        /// Implemented by the host activity to receive tapped contacts.
        /// </summary>
        public interface IContactClickListener
        {
            void OnContactClicked(BaseContact contact);
        }
    }
}
