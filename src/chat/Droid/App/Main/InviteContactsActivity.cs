/*
 * Shows the device's native contacts in a sectioned list, lets the user pick some or all of them,
 * and sends invitations for the picked ids through the contacts view model. Contacts are read on a
 * background task each time the activity resumes; the view model and adapter are then rebuilt on
 * the UI thread. One IdSelection is shared by the click handler, the select-all routine, row
 * binding and the send button, and binding shows or hides the send button from it. Divider
 * visibility captured at a click or a select-all is handed to the next bind. An Ok result from the
 * create-contact or search screen closes this screen with Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Holders;
using chat.Droid.App.NewEditContact;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI;
using CalraRen.Chat.UI.Contacts;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace chat.Droid.App.Main {
    [Activity(Label = "InviteContactsActivity", Theme = "@style/DraneNexTheme")]
    public class InviteContactsActivity : EvdavanBaseActivity {
        /// <summary>
        /// Request code used for both the create-contact screen and the search screen;
        /// OnActivityResult finishes this activity with Ok when either returns Ok under it.
        /// </summary>
        private const int ResultNewContact =  1;
        private INativeContacts contactsVM;
        private ListAdapter<string> contactsAdapter;
        private LayoutInflater inflater;
        private RelativeLayout rlContainer;
        private RecyclerView rvContacts;
        /// <summary>
        /// Ids of the contacts picked for invitation. Row binding, the send dialog and the toolbar
        /// title all read it.
        /// </summary>
        private readonly IdSelection selection = new IdSelection();
        private FloatingActionButton fabSendInvite;
        private readonly string[] menuItemTitles = {CalraRen.Chat.TranslationExtensions.Tr("macapp_select_all")};
        /// <summary>
        /// Contacts from the latest load. Select-all walks their ids, and a click compares the
        /// selection count against their length.
        /// </summary>
        private NativeContact[] referenceContacts;
        /// <summary>
        /// Static, so every instance of this activity shares it. It decides whether select-all
        /// selects everything or passes each id to ToggleSelection, and whether sending uses
        /// InviteAll.
        /// </summary>
        private static bool selectedAll;
        private RelativeLayout rlToolbarContainer;
        private TextView tvToolbarTitle;
        /// <summary>
        /// Divider visibility of the last clicked row, set in ContactClicked and consumed by the
        /// next BindItem call, which clears it again.
        /// </summary>
        private ViewStates? dividerViewState = null;
        /// <summary>
        /// Maps adapter position to divider visibility, filled from the visible rows just before
        /// select-all redraws the list.
        /// </summary>
        private Dictionary<int, ViewStates> dividerStates = new Dictionary<int, ViewStates>();
        /// <summary>
        /// Set by SelectAll so that the next BindItem takes its divider from dividerStates; that
        /// bind resets it to false.
        /// </summary>
        private bool stateSelectedAll;

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);

            // Setup stops here if the activity is already finishing after the base call.
            if (IsFinishing)
                return;
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_invite_contact);
            inflater = (LayoutInflater) GetSystemService(LayoutInflaterService);

            // The send button is tinted with the theme's action color and stays hidden until
            // BindItem sees a non-empty selection.
            this.fabSendInvite = this.FindViewById<FloatingActionButton>(Resource.Id.fabContactSendInvite);
            ((View)this.fabSendInvite).BackgroundTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor, 0));
            this.fabSendInvite.Hide();
            ((View)this.fabSendInvite).Click += (System.EventHandler)((s, e) => {
                    // The confirmation shows how many of the selected ids the view model counts as
                    // invitable; only a Yes (true) gets past the Where filter.
                    DialogHelper.YesNoDialog(this, CalraRen.Chat.TranslationExtensions.Tr("family_plan_send_invites_action"), CalraRen.Chat.TranslationExtensions.TrXXX("ChatSendingInvitesDialog", "You are sending XXX invite(s) to your contacts. Would you like to continue?", new string[] { this.contactsVM.InvitableCount((IEnumerable<string>)this.selection.Selected).ToString() }), CalraRen.Chat.TranslationExtensions.Tr("Send"), CalraRen.Chat.TranslationExtensions.Tr("Cancel"), true)
                        .Where(x => x)
                        .Subscribe(_ => {
                            // Chooses the view model call: InviteAll when the static select-all
                            // flag is set, InviteSelected for more than one id, otherwise Invite
                            // with the single selected id.
                            if (selectedAll) {
                                this.contactsVM.InviteAll();
                            } else if (selection.Selected.Length > 1) {
                                this.contactsVM.InviteSelected(selection.Selected);
                            } else {
                                this.contactsVM.Invite(selection.Selected[0]);
                            }

                            // The result is set to Ok in every case, but the toast and Finish
                            // happen only when at least one id is selected.
                            this.SetResult(Android.App.Result.Ok);
                            if (selection.Selected.Length >= 1) {
                                Android.Widget.Toast.MakeText((Android.Content.Context)this, "Invitation sent", ToastLength.Short).Show();
                                this.Finish();
                            }
                        });
                });

           ThemeHelper.ApplyBackgroundImage(FindViewById<CoordinatorLayout>(Resource.Id.container), this, ApplicationUtilities.GetInstance(this).CurrentTheme);
           var toolbar = this.SetupToolbar(CalraRen.Chat.TranslationExtensions.Tr("ChatInviteContacts", "Invite Contact"), -1, true);
           this.rlToolbarContainer = toolbar.FindViewById<RelativeLayout>(Resource.Id.toolbarContainer);
           // The toolbar title view is kept so that select-all and row clicks can replace the
           // title with the selection count.
           this.tvToolbarTitle = rlToolbarContainer.FindViewById<TextView>(Android.Resource.Id.Text1);

           rlContainer = FindViewById<RelativeLayout>(Resource.Id.contentContainer);
           rvContacts = FindViewById<RecyclerView>(Resource.Id.ContactsListView);

           SetupNewContactHeader();
        }

        private void SetupNewContactHeader() {
            // Turns the content container into a "Create Contact" row; tapping it opens
            // CreateEditContactActivity in new mode under ResultNewContact.
            ApplicationUtilities.SetupContentItemView(this, rlContainer, "?", CalraRen.Chat.TranslationExtensions.Tr("ChatCreateContact", "Create Contact"), true);
            rlContainer.Click += (s, e) => {
                 Intent intent = new Intent(this, typeof(CreateEditContactActivity));
                 intent.PutExtra("isNew", true);
                 StartActivityForResult(intent, ResultNewContact);
            };
        }

        private void DisplayContacts() {
            // A progress dialog stays up while native contacts are read off the UI thread; it is
            // dismissed on the UI thread after the list is bound.
            ProgressDialog dlg = DialogHelper.ShowProgressDialog(this);

            Task.Run(()=> {
                // referenceContacts is replaced on every load, so select-all and click counting
                // always use the latest list.
                referenceContacts = ((AndroidPlatform)ChatApp.Instance.Platform).GetNativeContacts();
                foreach (var c in referenceContacts) {
                    Log.Info(c.Id);
                }

                RunOnUiThread(() => {
                    // The activity can finish or be destroyed while the load runs; binding views
                    // is skipped then.
                    if (IsFinishing || IsDestroyed)
                        return;
                    // The view model and adapter are created anew on each load, but the
                    // IdSelection is not reset, so ids picked earlier stay selected.
                    contactsVM = ViewModelFactory.CreateNativeContactsVM(referenceContacts);

                    // The adapter calls CreateCell, BindHeader and BindItem, calls
                    // OnRecycledAction for recycled rows, and reports clicks as position and id
                    // pairs to ContactClicked.
                    contactsAdapter = new ListAdapter<string>(this.CreateCell, this.BindHeader, this.BindItem, OnRecycledAction);
                    contactsAdapter.WhenItemClicked.Subscribe(ContactClicked);
                    
                    rvContacts.SetAdapter(contactsAdapter);
                    rvContacts.SetLayoutManager(new LinearLayoutManager(this));
                    contactsAdapter.SetData(contactsVM.GetContacts(""));

                    dlg.Dismiss();
                });
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu) {
            MenuInflater.Inflate(Resource.Menu.group_contacts_menu, menu);
            
            menu.SetMenuIconColors(this);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Switches between selecting every loaded contact and, when the static flag says all are
        /// selected, passing each id to ToggleSelection instead.
        /// </summary>
        private void SelectAll(object sender, EventArgs e) {
            stateSelectedAll = true;
            var layoutManager = ((LinearLayoutManager)rvContacts.GetLayoutManager());
            // Only rows on screen have view holders, so only visible contact rows are recorded.
            // For example, with positions 3 to 9 visible, dividerStates gets those of 3 to 9 that
            // are contact rows; header rows fail the pattern match and are skipped.
            var firstVisible = layoutManager.FindFirstVisibleItemPosition();
            var lastVisible = layoutManager.FindLastVisibleItemPosition();
            dividerStates.Clear();
            for (int i = firstVisible; i <= lastVisible; i++) {
                if (!(rvContacts.FindViewHolderForAdapterPosition(i) is ContactViewHolder holder)) continue;
                dividerStates.Add(i, holder.VDivider.Visibility);
            }
            
            var ids = new List<string>();
            // Every id is collected for the bulk Select below, which runs only when the flag was
            // not yet set.
            referenceContacts.ForEach(x => {
                ids.Add(x.Id);
                if (selectedAll) {
                    selection.ToggleSelection(x.Id);
                    
                }
            });
            
            if (!selectedAll) {
                selection.Select(ids.ToArray());
               
            }
            selectedAll = !selectedAll;

            // Every row is rebound so its checked state follows the new selection; BindItem also
            // shows or hides the send button.
            contactsAdapter.NotifyItemRangeChanged(0, rvContacts.GetAdapter().ItemCount);

            // The title shows the number of selected ids, or the default title when none are
            // selected.
            tvToolbarTitle.Text = selection.Selected.IsEmpty() ? CalraRen.Chat.TranslationExtensions.Tr("ChatInviteContact", "Invite Contact") : selection.Selected.Length.ToString();

        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId) {
                // Home behaves like the back button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;

                case Resource.Id.search:
                    // The search screen is told which activity launched it and shares
                    // ResultNewContact, so an Ok result from it also closes this screen.
                    var intent = new Intent(this, typeof(Common.SharedScreens.SearchActivity));
                    intent.PutExtra("LaunchedFrom", typeof(InviteContactsActivity).FullName);
                    StartActivityForResult(intent, ResultNewContact);
                    break;
            }


            // The base handler runs for every item, including the two handled above.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Headers and contact rows use separate layouts and holders; any other item type throws.
        /// </summary>
        private ListItemHolder CreateCell(ViewGroup parent, ListItemType itemType) {
            switch (itemType) {
                case ListItemType.Header:
                    var grpHdrView = inflater.Inflate(Resource.Layout.item_contact_header, parent, false);
                    return new GroupHeaderViewHolder(grpHdrView);

                case ListItemType.Item:
                    var contactView = inflater.Inflate(Resource.Layout.custom_contact_item, parent, false);
                    return new ContactViewHolder(this, contactView);
            }

            throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null);
        }

        private void BindHeader(string initial, Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position) {
            var item = holder as GroupHeaderViewHolder;

            item.Text1.Text = initial;
        }

        private void BindItem(string id, Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position) {
            var item = holder as ContactViewHolder;
            // The contact is looked up by id in the current view model, and its row is drawn
            // checked when the id is in the selection.
            var contact = contactsVM.GetContactById(id);
            item.SetContact(contact, selection.IsSelected(id), true);
            item.ItemView.Enabled = true;

            if (!selection.Selected.IsEmpty())
                fabSendInvite.Show();
            else
                fabSendInvite.Hide();

            // The divider source is chosen in this order: the visibility captured by the last
            // click, used once and then cleared; otherwise the select-all snapshot for this
            // position, where only the first bind after SelectAll reads it because the flag is
            // cleared there; otherwise visible.
            if (this.dividerViewState.HasValue) {
                item.VDivider.Visibility = this.dividerViewState.Value;
                this.dividerViewState = null;
            } else if (this.stateSelectedAll) {
                this.stateSelectedAll = false;
                if (dividerStates.TryGetValue(position, out var viewState))
                    item.VDivider.Visibility = viewState;
            } else {
                item.VDivider.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// For a recycled contact row, the avatar drawable is disposed and the bitmap is cleared;
        /// header holders pass through untouched.
        /// </summary>
        private static void OnRecycledAction(Android.Support.V7.Widget.RecyclerView.ViewHolder holder) {
            var item = holder as ContactViewHolder;
            if (holder is ContactViewHolder) {
                item.ContactAvatar?.Drawable?.Dispose();
            }
            item?.ContactAvatar?.SetImageBitmap(null);

        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);

            // A single request code covers both the create-contact and search screens.
            if (resultCode == Result.Ok && requestCode == ResultNewContact) {
                // new contact was created
                SetResult(Result.Ok);
                Finish();
            }
        }

        protected override void OnResume() {
            base.OnResume();
            // Contacts are reloaded on every resume, including the return from a child screen.
            DisplayContacts();

        }

        /// <summary>
        /// The key is the adapter position and the value is the contact id.
        /// </summary>
        private void ContactClicked(KeyValuePair<int, string> contactIdWithPosition) {
            var holder = rvContacts.FindViewHolderForAdapterPosition(contactIdWithPosition.Key) as ContactViewHolder;
            // The divider is captured before the toggle so the rebind keeps it; the value is null
            // when the row has no view holder on screen.
            dividerViewState = holder?.VDivider.Visibility;
            Log.Debug($"{holder?.VDivider.Visibility}");
            var contact = contactsVM.GetContactById(contactIdWithPosition.Value);
            Log.Debug(contact.FullName + " was clicked");
            selection.ToggleSelection(contactIdWithPosition.Value);
            // Any click while all are selected clears the flag. A click that brings the count up
            // to the number of loaded contacts, for example 5 of 5, sets it.
            if (selectedAll) {
                selectedAll = false;
            } else if(selection.Selected.Length==referenceContacts.Length) {
                selectedAll = true;
            }

            tvToolbarTitle.Text = selection.Selected.IsEmpty() ? CalraRen.Chat.TranslationExtensions.Tr("ChatInviteContact", "Invite Contact") : selection.Selected.Length.ToString();
        }

        private void CreateNewContact() {
            // Opens the system screen for inserting a contact and asks it to finish once the save
            // completes; its result comes back under the same request code.
            var intent = new Intent(Android.Provider.ContactsContract.Intents.Insert.Action);
            intent.SetType(Android.Provider.ContactsContract.RawContacts.ContentType);
            intent.PutExtra("finishActivityOnSaveCompleted", true);

            StartActivityForResult(intent, ResultNewContact);
        }

        /// <summary>
        /// A logger shared by all instances, used for the loaded ids and for clicks.
        /// </summary>
        private static readonly Logger Log = new Logger(typeof(InviteContactsActivity));

    }
}
