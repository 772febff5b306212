/*
 * Runs a search-and-pick screen whose mode is set by the launching screen, passed as the
 * LaunchedFrom extra. OnCreate chooses a search view model category, whether several contacts can
 * be picked, and which header rows show. OnStart subscribes to the view model's result streams and
 * reloads, and OnStop disposes those subscriptions. Result clicks arrive from the adapter through
 * SetSelectedBaseContact and LaunchCorrectAction. The chosen contacts are then turned into ids by
 * MakeCleanListOfContacts and either returned to the caller, used to open a conversation, or added
 * to one. Read-contacts permission is checked once setup ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Adapters;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Conversation;
using chat.Droid.App.Main;
using chat.Droid.App.Main.Fragments;
using chat.Droid.App.NewEditContact;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Search;
using CalraRen.Chat.Utils;
using JavaObject = Java.Lang.Object;
using SearchView = Android.Widget.SearchView;

namespace chat.Droid.App.Common.SharedScreens
{
    /// <summary>
    /// Registered to handle the platform SEARCH action, with searchable settings taken from the
    /// referenced XML resource.
    /// </summary>
    [Activity(Label = "Search", Theme = "@style/DraneNexTheme")]
    [MetaData("android.app.searchable", Resource = "@xml/searchable_config")]
    [IntentFilter(new[] { "android.intent.action.SEARCH" })]
    public class SearchActivity
        : EvdavanBaseActivity, SearchView.IOnQueryTextListener
    {
        // Matched in OnRequestPermissionsResult, so that only the contacts request made here is
        // handled locally.
        private const int ReadContactRequestCode = 1001;
        public const string ContactIdKey = "contactId";
        public const string ConversationIdKey = "conversationId";
        public const string MessageIdKey = "messageId";
        // Intent extra read on launch and passed on unchanged to ConversationActivity and
        // ChatGroupDetailsActivity by AddToConversation.
        public const string IncludePeopleInConvo = "includeFriendsInConvo";
        public const string ReturnContactsKey = "ReturnContacts";
        public const string ReturnedContactListKey = "ReturnedContactList";

        private bool includeFriendsInConvo;

        private static readonly Logger Log = new Logger(typeof(SearchActivity));
        internal ISearch SearchVM;

        // Current multi-selection. SetSelectedBaseContact toggles members by Id, and
        // MakeCleanListOfContacts reads it in enumeration order.
        public readonly HashSet<BaseContact> BaseContacts = new HashSet<BaseContact>();

        private RelativeLayout rlToolbarTitle;
        private TextView tvToolbarTitle;
        private RecyclerView rvResults;

        SearchAdapter searchAdapter;
        // Intent extra holding either a launching type's full name or the ConversationIntent
        // constant. It is compared against those values throughout to pick behaviour.
        public const string LaunchedFrom = "LaunchedFrom";
        // Once true, tapping rows collects contacts rather than acting at once, and the Done menu
        // item becomes visible.
        internal bool MultipleEnabled;

        SearchView searchView;
        private LayoutInflater inflater;
        private View bsv;
        RelativeLayout newContactView;
        RelativeLayout makeGroupChatView;
        CoordinatorLayout clContainer;
        private string fromIntent;
        FloatingActionButton fabSendInvite;
        private bool returnContacts;
        // Set after the first results emission has been handled, so the "no results" view is only
        // considered from the second emission onward.
        private bool hasLoaded;

        private const string SearchStateKey = "SearchState";
        private const string PositionStateKey = "PositionState";
        private string savedSearchString;
        // Saved scroll position. It is applied once when the first results arrive after a restore
        // and then cleared.
        private IParcelable posState;

        public const string ConversationIntent = "ConversationIntent";

        private System.Reactive.Disposables.CompositeDisposable subscriptions;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // If the activity is already finishing after base setup, nothing else is built.
            if (IsFinishing) return;
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.activity_search);

            includeFriendsInConvo = Intent.GetBooleanExtra(IncludePeopleInConvo, false);

            clContainer = FindViewById<CoordinatorLayout>(Resource.Id.cl_container);
            clContainer.ApplyBackgroundImage(this, ApplicationUtilities
                .GetInstance(this).CurrentTheme);

            inflater = LayoutInflater.From(this);
            rvResults = FindViewById<RecyclerView>(Resource.Id.rvSearchResults);

            var searchLayoutManager = new LinearLayoutManager(this);
            rvResults.SetLayoutManager(searchLayoutManager);

            newContactView = FindViewById<RelativeLayout>(Resource.Id.rlNewContactContainer);
            makeGroupChatView = FindViewById<RelativeLayout>(Resource.Id.rlMakeGroupChatContainer);

            // On recreation the saved flag wins over the intent extra, and the saved search text
            // and scroll position are kept for later use.
            if (savedInstanceState != null)
            {
                returnContacts = savedInstanceState.GetBoolean(ReturnContactsKey, false);
                posState = savedInstanceState.GetParcelable(PositionStateKey);
                savedSearchString = savedInstanceState.GetString(SearchStateKey);
            }
            else 
            {
                returnContacts = Intent.GetBooleanExtra(ReturnContactsKey, false);
            }
            fromIntent = Intent.GetStringExtra(LaunchedFrom);

            // Global search from the main screen searches all categories, starts directly in
            // search mode and hides both header rows. No adapter is created here; the first
            // results emission creates it.
            if (fromIntent == typeof(MainActivity).FullName)
            {
                SearchVM = ViewModelFactory.CreateSearchVM(SearchCategory.All);
                SearchVM.IsInSearchMode = true;
                newContactView.Visibility = ViewStates.Gone;
                makeGroupChatView.Visibility = ViewStates.Gone;
            }
            else
            {
                ApplicationUtilities.SetupContentItemView(this, newContactView, "?", "ChatCreateContact".Tr(), true, null, null, false);
                newContactView.Click += (object sender, EventArgs args) =>
                {
                    Intent intent = new Intent(this, typeof(CreateEditContactActivity));
                    intent.PutExtra("isNew", true);
                    StartActivity(intent);
                };

                // Every launcher other than the main screen and invite screen picks from chat
                // contacts, starting outside search mode with a toolbar title that shows the
                // selection count.
                if (fromIntent != typeof(InviteContactsActivity).FullName)
                {
                    SearchVM = ViewModelFactory.CreateSearchVM(SearchCategory.Contact);
                    SearchVM.IsInSearchMode = false;

                    var toolbar = this.SetupToolbar("ChatSelectContact".Tr("Select Contact"), -1, true);
                    rlToolbarTitle = toolbar.FindViewById<RelativeLayout>(Resource.Id.tbtRlCenterContainer);
                    tvToolbarTitle = rlToolbarTitle.FindViewById<TextView>(Android.Resource.Id.Text1);
                    if (fromIntent != ConversationIntent)
                    {
                        ApplicationUtilities.SetupContentItemView(this, makeGroupChatView, "??", "ChatStartAGroupChat".Tr(), true, null, null, false);
                        // Tapping "start a group chat" switches to multi-select.
                        // InvalidateOptionsMenu rebuilds the menu so the Done item appears.
                        makeGroupChatView.Click += (object sender, EventArgs args) =>
                        {
                            // set mode to multiple - for creation of a group chats
                            MultipleEnabled = true;

                            newContactView.Visibility = ViewStates.Gone;
                            makeGroupChatView.Visibility = ViewStates.Gone;

                            tvToolbarTitle.Text = BaseContacts.IsEmpty() ? "ChatSelectContacts".Tr("Select Contacts") :
                                                                           $"{BaseContacts.Count}";
                            InvalidateOptionsMenu();
                        };
                    }
                    else
                    {                                                // set mode to multiple for the following intents:
                        // When adding to an existing conversation, multi-select is on from the
                        // start and the group chat row is never offered.
                        MultipleEnabled = true;
                        makeGroupChatView.Visibility = ViewStates.Gone;
                    }
                }
                else
                {     // this is the last intent that sets it to multiple and that is from Invite Contacts
                    // The invite flow searches native contacts in multi-select mode. Its send
                    // button stays hidden until SetSelectedBaseContact sees at least one
                    // selection.
                    SearchVM = ViewModelFactory.CreateSearchVM(SearchCategory.Native);
                    SearchVM.IsInSearchMode = true;
                    MultipleEnabled = true;
                    makeGroupChatView.Visibility = ViewStates.Gone;

                    fabSendInvite = FindViewById<FloatingActionButton>(Resource.Id.fabCreateChat);
                    fabSendInvite.Visibility = ViewStates.Visible;
                    fabSendInvite.Hide();
                    fabSendInvite.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(ThemeHelper.GetColor(
                        ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor, 0));
                    fabSendInvite.Click += (object sender, EventArgs args) =>
                    {
                        // The result list is built here for its side effect: native contacts with
                        // no matching chat contact are invited. The list itself is discarded.
                        MakeCleanListOfContacts();
                        SetResult(Result.Ok);
                        Finish();
                    };
                }

                searchAdapter = new SearchAdapter(this);
                rvResults.SetAdapter(searchAdapter);
            }

            // In search mode the search view replaces the toolbar title.
            if (SearchVM.IsInSearchMode)
            {
                this.RemoveToolbarTitle();
            }

            // Runs last, so SearchVM exists when the permission callback calls ForceLoadContacts.
            CheckContactsPermission();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(ReturnContactsKey, returnContacts);
            outState.PutString(SearchStateKey, SearchVM.SearchText);
            // Stores the search text and scroll state read back in OnCreate. It assumes the layout
            // manager set in OnCreate is still attached.
            outState.PutParcelable(PositionStateKey, rvResults.GetLayoutManager().OnSaveInstanceState());
        }

        protected override void OnStart()
        {
            base.OnStart();

            BuildSearchSubscriptions();
            
            // Reload runs after subscribing, so the results it produces reach the handlers built
            // just above.
            SearchVM.Reload();
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Paired with BuildSearchSubscriptions in OnStart. A fresh CompositeDisposable is made
            // on each start because a disposed one cannot be reused.
            subscriptions.Dispose();
        }

        private void BuildSearchSubscriptions()
        {
            subscriptions = new System.Reactive.Disposables.CompositeDisposable();
            //search results
            SearchVM.WhenSearchResultsChanged
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(results =>
                {
                    // Only the main-screen path reaches this with no adapter. That emission
                    // creates and attaches the adapter, and the results are applied from the next
                    // emission.
                    if (searchAdapter == null)
                    {
                        searchAdapter = new SearchAdapter(this);
                        rvResults.SetAdapter(searchAdapter);
                    }
                    else
                    {
                        searchAdapter.SetNewResults(results);
                        // Header rows hide in search mode, or in multi-select outside the
                        // conversation flow. For example, after tapping "start a group chat"
                        // (MultipleEnabled true, not ConversationIntent), both rows hide; when
                        // adding to a conversation outside search mode they show.
                        SetHeaderVisibility(SearchVM.IsInSearchMode || (fromIntent != ConversationIntent && MultipleEnabled) ? ViewStates.Gone : ViewStates.Visible);
                        if (hasLoaded)
                        {
                            if (bsv == null)
                            {
                                // The empty-state view is made once and brought to the front of
                                // the container so it covers the list.
                                bsv = ApplicationUtilities.MakeEmptyView(clContainer, this, bsv, null,
                                    Resource.Drawable.no_results_found_illustration,
                                    "SearchResultNotFound".Tr("No results found."));
                                clContainer.BringChildToFront(bsv);
                            }
                            // Shown only when all three hold: results are empty, search text is
                            // non-empty and search mode is on. For example, the text "zz" with
                            // zero results shows it, while empty text with zero results hides it.
                            bsv.Visibility = !searchAdapter.Results.IsEmpty() || SearchVM.SearchText == "" || !SearchVM.IsInSearchMode ? ViewStates.Gone : ViewStates.Visible;
                        }

                        if (posState != null)
                        {
                            // Restores the scroll position saved in OnSaveInstanceState once the
                            // restored results are in the adapter, then clears it so later
                            // emissions do not jump back.
                            rvResults.GetLayoutManager().OnRestoreInstanceState(posState);
                            posState = null;
                        }
                        hasLoaded = true;
                    }
                })
                .AddToDisposable(subscriptions);

            //search messages
            SearchVM.WhenSearchMessagesAdded
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(moreMessages =>
                {
                    // Added message pages are dropped until an adapter exists.
                    if (searchAdapter == null)
                    {
                        return;
                    }
                    searchAdapter.AddMessage(moreMessages);
                })
                .AddToDisposable(subscriptions);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.done_action, menu);
            ApplicationUtilities.SetMenuIconColors(menu, this);
            // Done is shown only in multi-select, and this method re-runs after
            // InvalidateOptionsMenu.
            menu.FindItem(Resource.Id.miDone).SetVisible(MultipleEnabled);

            searchView = this.GetSearchView(menu, Resource.Id.miSearch);
            searchView.ApplyForegroundColors(ThemeHelper.GetColor(
                ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor, 0), false);

            searchView.SetOnQueryTextListener(this);

            if (SearchVM.IsInSearchMode)
            {
                // Opens the search field expanded with the keyboard visible. Saved text is
                // re-submitted after a 500 ms delay, posted to the search view, once the expanded
                // view is in place.
                searchView.Iconified = false;
                searchView.SetIconifiedByDefault(false);
                searchView.OnActionViewExpanded();
                Window.SetSoftInputMode(SoftInput.StateVisible);
                if (!string.IsNullOrEmpty(savedSearchString))
                {
                    searchView.PostDelayed(() => { searchView.SetQuery(savedSearchString, true); }, 500);
                }
            }
            else
            {
                // Outside search mode, opening the search field enters search mode with empty text
                // and hides the title. Closing it reverses this through CloseSearchView.
                searchView.SearchClick += (object sender, System.EventArgs args) =>
                {
                    SearchVM.IsInSearchMode = true;
                    SearchVM.SearchText = "";
                    rlToolbarTitle.Visibility = ViewStates.Gone;
                };

                searchView.Close += (object sender, SearchView.CloseEventArgs args) =>
                {
                    CloseSearchView();
                };
            }

            StyleSearchView();
            return true;
        }

        // Resets the view model to non-search mode with empty text and shows the toolbar title
        // again. It depends on rlToolbarTitle, which is set only on the contact-picking path.
        private void CloseSearchView()
        {
            searchView.OnActionViewCollapsed();
            SearchVM.IsInSearchMode = false;
            SearchVM.SearchText = "";
            rlToolbarTitle.Visibility = ViewStates.Visible;
        }

        // The group chat row is left hidden in the conversation flow, because OnCreate hid it for
        // good there.
        private void SetHeaderVisibility(ViewStates viewState)
        {
            newContactView.Visibility = viewState;
            if (fromIntent != ConversationIntent)
            {
                makeGroupChatView.Visibility = viewState;
            }
        }

        public override void OnBackPressed()
        {
            // From the main fragment or conversation flow, Back first leaves search mode and stays
            // on screen. A second Back then closes the activity.
            SetSearchViewCloseVisible();
            if (SearchVM.IsInSearchMode)
            {
                if (fromIntent == typeof(MainContentFragment).FullName ||
                    fromIntent == ConversationIntent)
                {
                    CloseSearchView();
                    return;
                }
            }

            base.OnBackPressed();
        }

        private void StyleSearchView()
        {
            SetSearchViewCloseVisible();

            // The platform SearchView's inner views are found by their framework id names through
            // GetIdentifier.
            int searchEditFrameResId = Resources.GetIdentifier("android:id/search_edit_frame", null, null);
            LinearLayout searchEditFrame = searchView.FindViewById<LinearLayout>(searchEditFrameResId);
            LinearLayout.LayoutParams searchLayoutParams = searchEditFrame.LayoutParameters as LinearLayout.LayoutParams;
            // Moves the edit frame 4 dp left, after converting to pixels, to fill the gap left by
            // removing the magnifier icon below.
            searchLayoutParams.LeftMargin = ApplicationUtilities.ConvertDpToPixels(-4);
            searchEditFrame.LayoutParameters = searchLayoutParams;

            int searchMagIconResId = Resources.GetIdentifier("android:id/search_mag_icon", null, null);
            ImageView searchMagIcon = searchEditFrame.FindViewById<ImageView>(searchMagIconResId);
            searchEditFrame.RemoveView(searchMagIcon);

            int searchPlateResId = Resources.GetIdentifier("android:id/search_plate", null, null);
            LinearLayout searchPlate = searchEditFrame.FindViewById<LinearLayout>(searchPlateResId);

            int textResId = Resources.GetIdentifier("android:id/search_src_text", null, null);
            EditText text = searchPlate.FindViewById<EditText>(textResId);
            Log.Debug(text.ToString());
            text.Hint = Resources.GetString(Resource.String.placeholder_search);
            // Hint text colour is white with the alpha byte written as the first pair of the hex
            // string.
            text.SetHintTextColor(Android.Graphics.Color.ParseColor("#aaffffff"));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // The toolbar home button goes through OnBackPressed, so it also leaves search
                    // mode before leaving the screen.
                    OnBackPressed();
                    break;
                case Resource.Id.miDone:
                    // Done picks one action: add to a conversation, return the ids to the caller,
                    // or open a conversation. The activity finishes after any of them.
                    if (fromIntent == ConversationIntent)
                    {
                        AddToConversation();
                    }
                    else
                    {
                        if (returnContacts)
                        {
                            ReturnContacts();
                        }
                        else
                        {
                            StartConversation();
                        }
                    }
                    Finish();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        public bool OnQueryTextChange(string newText)
        {
            if (string.IsNullOrEmpty(newText))
            {
                SetSearchViewCloseVisible();
            }

            Log.Debug(newText);
            // Every change, including clearing, is pushed to the view model, which then drives
            // WhenSearchResultsChanged.
            SearchVM.SearchText = newText;
            return true;
        }

        private void SetSearchViewCloseVisible()
        {
            // Looks up the SearchView's close button by its framework id name and forces it
            // visible, even when the query is empty.
            var searchCloseBtn = Resources.GetIdentifier("android:id/search_close_btn", null, null);
            var closeBtn = searchView.FindViewById<ImageView>(searchCloseBtn);
            closeBtn.Visibility = ViewStates.Visible;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // Submitting does nothing extra, because searching already follows each text change.
            return true;
        }

        // Toggles a contact in the selection by Id. A new pick restyles the row as selected. A
        // repeat pick removes the stored instance and puts the avatar back.
        internal void SetSelectedBaseContact(View view, BaseContact contact)
        {
            RelativeLayout rlMainRow = view as RelativeLayout;
            var sameContact = BaseContacts.FirstOrDefault(x => x.Id == contact.Id);

            if (sameContact == null)
            {
                BaseContacts.Add(contact);
                ApplicationUtilities.SetupContentItemView(this, rlMainRow, "cm", contact.FullName, false,
                    ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor,
                    ApplicationUtilities.SemiTransparentBlackThemeColor, true);
            }
            else
            {
                ImageView ivContactAvatar = view.FindViewById<ImageView>(Resource.Id.ivContactImage);
                BaseContacts.Remove(sameContact);
                ApplicationUtilities.SetAvatar(ivContactAvatar, sameContact);
            }

            if (tvToolbarTitle != null)
            {
                // The title shows the count of picked contacts, for example "3", or the prompt
                // when none are picked. It is null in the main-screen and invite flows.
                tvToolbarTitle.Text = BaseContacts.IsEmpty() ? "ChatSelectContact".Tr("Select Contact") :
                                                               $"{BaseContacts.Count}";
            }

            // In the invite flow the send button shows only while at least one contact is picked.
            if (fromIntent == typeof(InviteContactsActivity).FullName)
            {
                if (BaseContacts.IsEmpty())
                {
                    fabSendInvite.Hide();
                    return;
                }
                fabSendInvite.Show();
            }
        }

        // Checked in order: the return-contacts request takes priority over the launcher, so a
        // main-screen launch with ReturnContacts set returns ids rather than opening a result.
        internal void LaunchCorrectAction(Object result)
        {
            // If we need to return the contacts
            if (returnContacts)
            {
                ReturnContacts();
            }
            else if (fromIntent == typeof(MainActivity).FullName)
            {
                MainContentClick(result);
            }
            else if (fromIntent == typeof(MainContentFragment).FullName)
            {
                StartConversation();
            }
            else if (fromIntent == ConversationIntent)
            {
                AddToConversation();
            }
        }

        // A message result opens its conversation at that message. A native contact invites every
        // selected contact and opens a conversation with the invite results as new participants. A
        // chat contact sets the contact id as this activity's result.
        private void MainContentClick(Object result)
        {
            switch (result)
            {
                case MessageSearchResult msr:
                {
                    var intent = new Intent(this, typeof(ConversationActivity));
                    intent.PutExtra(SearchActivity.ConversationIdKey, msr.ConversationId);
                    intent.PutExtra(SearchActivity.MessageIdKey, msr.Id);
                    StartActivity(intent);
                    break;
                }
                case NativeContactSearchResult ncsr:
                {
                    var intent = new Intent(this, typeof(ConversationActivity));
                    var inviteContacts = new List<string>();

                    foreach (BaseContact bcons in BaseContacts)
                    {
                        inviteContacts.Add(ChatApp.Instance.ContactsManager.Invite(bcons as NativeContact));
                    }

                    intent.PutExtra("newParticipants", inviteContacts.ToArray());
                    StartActivity(intent);
                    break;
                }
                case ContactSearchResult csr:
                {
                    var intent = new Intent();
                    var bundle = new Bundle();
                    bundle.PutString(ContactIdKey, csr.ContactId);
                    intent.PutExtras(bundle);
                    SetResult(Result.Ok, intent);
                    break;
                }
            }
        }

        // A native contact maps to the chat contact id found through its email. When none is
        // found, the contact is invited and the value Invite returns is used. Chat contacts give
        // their Id, and other types are left out.
        private List<string> MakeCleanListOfContacts()
        {
            var retList = new List<string>();
            foreach (var baseCon in BaseContacts)
            {
                if (baseCon is NativeContact nativeContact)
                {
                    var contactId = SearchVM.LookupContactIdByEmail(nativeContact);
                    retList.Add(string.IsNullOrEmpty(contactId) ? ChatApp.Instance.ContactsManager.Invite(nativeContact) : contactId);
                }
                else if (baseCon is ChatContact chatContact)
                {
                    retList.Add(chatContact.Id);
                }
            }
            return retList;
        }

        public void ReturnContacts()
        {
            var intent = new Intent();
            intent.PutStringArrayListExtra(ReturnedContactListKey, MakeCleanListOfContacts());
            SetResult(Result.Ok, intent);
        }

        // No recipients does nothing. One recipient opens that contact's conversation, unless the
        // lookup yields no id. Two or more open the conversation the contacts manager gives for
        // the whole array.
        private void StartConversation()
        {
            var contactsManager = ChatApp.Instance.ContactsManager;
            var recipients = MakeCleanListOfContacts().ToArray();

            var vm = ViewModelFactory.CreateContactsVM(CalraRen.Chat.UI.Contacts.ContactSource.Contacts);
            if (recipients.Length == 0)
            {
                return;
            }
            else if (recipients.Length == 1)
            {
                var conversationId = vm.GetConversationFor(vm.GetContactById(recipients[0]));
                if (String.IsNullOrEmpty(conversationId))
                {
                    return;
                }

                this.ShowConversation(conversationId);
            }
            else
            {
                this.ShowConversation(contactsManager.GetConversationFor(recipients));
            }
        }

        private void AddToConversation()
        {
            var recipients = MakeCleanListOfContacts().ToArray();

            var intent = new Intent(this, typeof(ConversationActivity));
            intent.PutExtra("newParticipants", recipients);
            intent.PutExtra(IncludePeopleInConvo, includeFriendsInConvo);
            // The caller receives the new participant ids and the flag through the activity
            // result.
            SetResult(Result.Ok, intent);

            if (!includeFriendsInConvo)
                return;

            Intent intent2 = new Intent(this, typeof(ChatGroupDetailsActivity));
            // ClearTop with SingleTop reuses an existing group-details screen in the task instead
            // of stacking a new one.
            intent2.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            intent2.PutExtra(IncludePeopleInConvo, includeFriendsInConvo);
            intent2.PutExtra("addedContacts", recipients);
            StartActivity(intent2);
        }

        private void CheckContactsPermission()
        {
            // No action is taken when permission is already granted. Otherwise the rationale
            // dialog is shown first when the platform asks for one, else the request is made at
            // once.
            if (ContextCompat.CheckSelfPermission(
                this, Android.Manifest.Permission.ReadContacts) != (int)Android.Content.PM.Permission.Granted)
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(
                    this, Android.Manifest.Permission.ReadContacts))
                {
                    // Show an explanation to the user *asynchronously* -- don't block
                    // this thread waiting for the user's response! After the user
                    // sees the explanation, try again to request the permission.
                    ShowRequestContactsPermissionRationale();
                }
                else
                {
                    // No explanation needed, we can request the permission.
                    RequestPermissions(new string[] {Android.Manifest.Permission.ReadContacts},
                        ReadContactRequestCode);
                }
            }
        }

        private void ShowRequestContactsPermissionRationale()
        {
            string contacts = "ChatContacts".Tr();
            DialogHelper.YesNoDialog(this, "ChatAllowXXXAccessTitle".TrXXX("Allow Access to XXX", contacts),
                    "NSContactsUsageDescription".Tr(),
                    "OK".Tr(),
                    "Cancel".Tr())
                .Subscribe((yes) =>
                {
                    // Only OK re-requests. Cancel leaves the permission ungranted without further
                    // prompts.
                    if (yes)
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.ReadContacts },
                            ReadContactRequestCode);
                    }
                });
        }

        private void ShowManuallyEnablePermissionDialog()
        {
            string contacts = "ChatContacts".Tr();
            DialogHelper.YesNoDialog(this, "ChatAllowXXXAccessTitle".TrXXX("Allow Access to XXX", contacts),
                    "permissions_manually_turn_on_contact_list".Tr(),
                    "Settings".Tr(),
                    "Cancel".Tr())
                .Subscribe((yes) =>
                {
                    if (yes)
                    {
                        // Opens this app's system details settings page, identified by the package
                        // URI, as a new task kept out of history and recents.
                        Intent intent = new Intent();
                        intent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
                        intent.AddCategory("android.intent.category.DEFAULT");
                        intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                        intent.AddFlags(ActivityFlags.NewTask);
                        intent.AddFlags(ActivityFlags.NoHistory);
                        intent.AddFlags(ActivityFlags.ExcludeFromRecents);
                        StartActivity(intent);
                    }
                });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == ReadContactRequestCode)
            {
                // Received permission result for contacts permission.
                if (grantResults.Length > 0
                    && (int)grantResults[0] == (int)Android.Content.PM.Permission.Granted)
                {
                    // Permission has been granted. Refresh data.
                    SearchVM.ForceLoadContacts();
                }
                else
                {
                    // Permission request was denied.
                    // Should we show an explanation?
                    if (!ActivityCompat.ShouldShowRequestPermissionRationale(
                        this, Android.Manifest.Permission.ReadContacts))
                    {
                        // After a denial with no rationale requested, the platform will not show
                        // its prompt again, so the user is sent to settings instead.
                        ShowManuallyEnablePermissionDialog();
                    }
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
