/*
 * Shows a contact's profile: avatar, name, email and phone rows, status text, a chat button, an
 * edit button, an attachment gallery and an options menu. The contact arrives as a key in the
 * Intent extras that ApplicationUtilities resolves, and SetupProfile builds the view model once
 * and fills every field. SetupProfile is written to run again, which happens whenever the view
 * model reports an update. Subscriptions made in OnStart go into one CompositeDisposable that
 * OnStop clears, and OnDestroy disposes the view model and recycles the avatar bitmap.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Adapters;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.NewEditContact;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Utils;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Dna.TwoFactor;
using SkiaSharp.Views.Android;
using static CalraRen.Chat.ViewModelFactory;

namespace chat.Droid.App.ViewProfile
{
    [Activity(Label = "ViewProfileActivity", Theme = "@style/DraneNexTheme")]
    public class ViewProfileActivity : EvdavanBaseActivity
    {
        public const string ContactKey = "Contact";
        public const string ConversationFromVmKey = "ConversationFromVm";

        string contactKey;
        IContactProfile contactProfileVm;
        CalraRen.Chat.Model.ChatContact contact;
        readonly CompositeDisposable disposables = new CompositeDisposable();
        private Android.Support.V7.Widget.Toolbar toolbar;
        private ImageView ivAvatar;
        private NestedScrollView nsv;
        private RecyclerView rvAttachments;
        private PhotoAdapter photoAdapter;
        private GridLayoutManager gridLayoutManager;
        private int spans;
        private string existingConversationId;
        private EventHandler chatIconClick;

        public IContactProfile ContactProfileVm => contactProfileVm;

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The contact is saved again and its new key is written into the Intent rather than
            // into outState, because OnCreate reads the key from the Intent when the activity is
            // recreated.
            var newContactKey =
                ApplicationUtilities.GetInstance(this).SaveObject(contact);
            Intent.PutExtra(ContactKey, newContactKey);
            base.OnSaveInstanceState(outState);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.view_profile);
            existingConversationId = Intent.GetStringExtra(ConversationFromVmKey);
            contactKey = Intent.GetStringExtra(ContactKey);
            contact = ApplicationUtilities.GetInstance(this).RetrieveObject<CalraRen.Chat.Model.ChatContact>(contactKey, false);
            nsv = FindViewById<NestedScrollView>(Resource.Id.nsv);
            nsv.Background = ThemeHelper.GetBackgroundDrawable(
                    ApplicationUtilities.GetInstance(this).CurrentTheme, this);
            nsv.ApplyForegroundColors(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor());
            FindViewById(Resource.Id.two_factor_detail_layout).FindViewById<TextView>(Resource.Id.tv_detail).Text = "two_factor_contact_info".Tr();
            // SetupProfile runs before the toolbar exists; the toolbar is only used later by
            // OnCreateOptionsMenu.
            SetupProfile(true);
            this.toolbar = this.SetupToolbar("ChatProfile".Tr(), showToolbar: true);
            rvAttachments = FindViewById<RecyclerView>(Resource.Id.rv_attachments);
            // The span count and grid manager are prepared here but only attached in
            // LoadAttachmentsView, which first runs from OnStart. Nested scrolling is turned off
            // so the grid moves with the outer NestedScrollView.
            spans = ApplicationUtilities.NumberOfColumnSpans(this);
            ViewCompat.SetNestedScrollingEnabled(rvAttachments, false);
            gridLayoutManager = new GridLayoutManager(this, spans);
        }

        private void SetupProfile(bool shouldLoadAvatar)
        {
            // Created only on the first call; later calls from the update subscription reuse the
            // same view model.
            if (this.contactProfileVm == null)
            {
                this.contactProfileVm = ViewModelFactory.CreateContactProfileVm(this.contact);
            }

            if (shouldLoadAvatar)
            {
                this.ivAvatar = FindViewById<ImageView>(Resource.Id.iv_avatar);
                CalraRen.Chat.Model.ImageCache.LoadUserPicTask<SkiaSharp.SKBitmap>(ChatApp.Instance.Platform.ImageCache,
                        this.contact, CalraRen.Chat.Model.UserpicTransform.Round, true)
                    .Consumer(x =>
                    {
                        // A null result from the round user-picture load falls back to a generated
                        // rounded bitmap for the contact.
                        if (x == null)
                        {
                            var bitmap = ApplicationUtilities.GetFailSafeRoundedBitmap(this.contact);
                            this.ivAvatar.SetImageBitmap(bitmap);
                        }
                        else
                        {
                            this.ivAvatar.SetImageBitmap(x.ToBitmap());
                        }
                    });
            }

            var chatIcon = FindViewById<ImageView>(Resource.Id.iv_continue_chat);
            chatIcon.SetColorFilter(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
            // SetupProfile can run many times, so the earlier handler is detached through the
            // saved field before a new one is attached. Without this, one tap would run the
            // handler once per update.
            if (chatIconClick != null)
            {
                chatIcon.Click -= chatIconClick;
            }
            chatIconClick = (sender, args) =>
            {
                var conversationId = ViewModelFactory.CreateContactsVM(ContactSource.AllContacts)
                    .GetConversationFor(this.contact);
                // Nothing happens when the contact has no conversation. When it is the
                // conversation this screen was opened from, the activity goes back instead of
                // opening it a second time.
                if (string.IsNullOrEmpty(conversationId))
                {
                    return;
                }
                if(conversationId != existingConversationId)
                    ApplicationUtilities.ShowConversation(this, conversationId);
                else
                    OnBackPressed();
            };
            chatIcon.Click += chatIconClick;
            // The conversation id "evdavan" marks a context where chat and edit actions are hidden.
            var enabled = existingConversationId != "evdavan";
            chatIcon.Enabled = enabled;
            if (!enabled)
            {
                chatIcon.Visibility = ViewStates.Gone;
            }
            var nameView = FindViewById(Resource.Id.view_contact_name);
            var emailView = FindViewById(Resource.Id.view_email);
            var phoneView = FindViewById(Resource.Id.view_phone);
            SetFields(nameView, "kfg_account_name".Tr(), this.contact.DisplayName);
            SetFields(emailView, "Email_Address".Tr(), this.contact.Email);
            SetFields(phoneView, "Phone".Tr(), this.contact.Phone);

            var editIconView = nameView.FindViewById<FrameLayout>(Resource.Id.fl_edit);
            // Emptied before the new icon is added so that repeated runs don't stack several edit
            // icons. It is made visible again because SetFields hides the edit slot in every row
            // it shows.
            editIconView.RemoveAllViews();
            editIconView.Visibility = ViewStates.Visible;
            
            var editIcon = ContextCompat.GetDrawable(this, Resource.Drawable.ic_edit_pen).Mutate();
            editIcon.SetColorFilter(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor(), PorterDuff.Mode.SrcAtop);
            var imageViewEdit = new ImageView(this);
            imageViewEdit.SetImageDrawable(editIcon);
            imageViewEdit.Click += (sender, args) =>
                {
                    this.NavigateToEditContact();
                };
            imageViewEdit.Enabled = enabled;
            // Also hidden for enterprise contacts, matching the edit item in the options menu.
            if (!enabled || this.contactProfileVm.ChatContact.IsEnterpriseContact)
            {
                imageViewEdit.Visibility = ViewStates.Gone;
            }
            editIconView.AddView(imageViewEdit);
            var p = ApplicationUtilities.ConvertDpToPixels(10);
            editIconView.SetPaddingRelative(p, p, p, p);
            if (editIconView.LayoutParameters is RelativeLayout.LayoutParams editIconLayoutParams)
            {
                editIconLayoutParams.RemoveRule(LayoutRules.AlignBottom);
            }

            // && binds tighter than ||, so the name divider shows when both name and email are
            // set, or whenever a phone is set. A contact with only a phone still gets it.
            if (!string.IsNullOrEmpty(contact.DisplayName) && !string.IsNullOrEmpty(contact.Email)|| !string.IsNullOrEmpty(contact.Phone))
            {
                nameView.FindViewById(Resource.Id.divider).Visibility = ViewStates.Visible;
            }
            // The email divider only shows when a phone row follows it.
            if (!string.IsNullOrEmpty(contact.Email) && !string.IsNullOrEmpty(contact.Phone) )
            {
                emailView.FindViewById(Resource.Id.divider).Visibility = ViewStates.Visible;
            }

            var tvStatus = FindViewById<TextView>(Resource.Id.tv_status);
            // An empty status hides the line and ends the method; otherwise the status is shown
            // inside double quotes.
            if (string.IsNullOrEmpty(contactProfileVm.ChatContact.StatusMessage))
            {
                tvStatus.Visibility = ViewStates.Gone;
                return;
            }

            tvStatus.Text = $"\"{contactProfileVm.ChatContact.StatusMessage}\"";
        }

        /// <summary>
        /// An empty value hides the whole row. Otherwise the row is shown with 14 dp of start
        /// padding on both texts, its edit slot gone and its divider Invisible so it keeps its
        /// space; SetupProfile then turns dividers on where needed.
        /// </summary>
        private static void SetFields(View view, string title, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                view.Visibility = ViewStates.Gone;
                return;
            }

            view.Visibility = ViewStates.Visible;
            var tvTitle = view.FindViewById<TextView>(Resource.Id.tv_title_view);
            var tvDetail = view.FindViewById<TextView>(Resource.Id.tv_detail_view);

            var i = ApplicationUtilities.ConvertDpToPixels(14);
            tvTitle.SetPaddingRelative(i, 0, 0, 0);
            tvDetail.SetPaddingRelative(i, 0,0,0);

            tvTitle.Text = title;
            tvDetail.Text = value;
            view.FindViewById(Resource.Id.fl_edit).Visibility = ViewStates.Gone;
            view.FindViewById(Resource.Id.divider).Visibility = ViewStates.Invisible;
        }
        protected override void OnStart()
        {
            base.OnStart();
            // The gallery is drawn once from whatever is already loaded, then again on each
            // attachments notification. ObserveOn with the captured context sends callbacks back
            // to the thread that ran OnStart.
            LoadAttachmentsView();
            this.contactProfileVm.WhenAttachmentsLoaded
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    LoadAttachmentsView();
                }).AddToDisposable(disposables);
            
            this.contactProfileVm.WhenUpdated.ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    // The contact is replaced with the view model's copy before SetupProfile runs.
                    // Invalidating the menu makes OnCreateOptionsMenu run again, because the
                    // pending status decides which menu is used.
                    this.contact = this.contactProfileVm.ChatContact;
                    SetupProfile(true);
                    this.InvalidateOptionsMenu();
                }).AddToDisposable(disposables);

        }

        protected override void OnStop()
        {
            // Clear disposes the subscriptions but leaves the collection usable, so the next
            // OnStart can add to it again.
            disposables.Clear();
            base.OnStop();
        }

        private void LoadAttachmentsView()
        {
            var attachments = FindViewById(Resource.Id.attachments_view);
            attachments.FindViewById<TextView>(Resource.Id.tv_detail).Text = "ChatConversationGallery".Tr();
            attachments.Visibility = this.contactProfileVm.Attachments.Any() ? ViewStates.Visible: ViewStates.Gone;

            // The adapter and layout manager are attached only on the first call; later calls hand
            // the new attachment list to the existing adapter.
            if (photoAdapter == null)
            {
                photoAdapter = new PhotoAdapter(this.contactProfileVm.Attachments.ToList(), spans);
                rvAttachments.SetAdapter(photoAdapter);
                rvAttachments.SetLayoutManager(gridLayoutManager);
                rvAttachments.SetItemAnimator(null);
                nsv.Parent.RequestChildFocus(nsv, nsv);
            }
            else
            {
                photoAdapter.RefreshMedias(this.contactProfileVm.Attachments.ToList());
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.contactProfileVm.Dispose();
            // The avatar's bitmap is recycled only when the image view holds a BitmapDrawable
            // whose bitmap is not yet recycled.
            var bitmap = (ivAvatar?.Drawable as BitmapDrawable)?.Bitmap;
            if (bitmap != null && !bitmap.IsRecycled)
            {
                bitmap.Recycle();
                bitmap.Dispose();
            }
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Pending contacts get the menu resource with the resend-invite item and the others
            // the one with the retract item. Only the item for that status is looked up and given
            // a title below.
            var isPending = this.contactProfileVm.ChatContact.Status
                             == CalraRen.Chat.Model.ContactStatus.Pending;
            MenuInflater.Inflate(!isPending ? Resource.Menu.chat_info_menu: Resource.Menu.chat_info_with_retract_menu, menu);
            ApplicationUtilities.SetMenuIconColors(menu, this);
            toolbar.OverflowIcon?.SetColorFilter(ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor.GetColor(), PorterDuff.Mode.SrcAtop);
            var editContact = menu.FindItem(Resource.Id.action_edit_contact)
                .SetTitle("ChatEditContact".Tr()); 
            // Hidden under the same conversation-id marker that disables the chat and edit icons;
            // otherwise hidden only for enterprise contacts.
            if(this.existingConversationId == "evdavan") {
              editContact.SetVisible(false);
            } else {
              editContact.SetVisible(!this.contactProfileVm.ChatContact.IsEnterpriseContact);
            }
            if (isPending)
            {
               menu.FindItem(Resource.Id.action_refresh_invite).SetTitle("ChatResendInvite".Tr());
            }
            else
            {
               menu.FindItem(Resource.Id.action_retract_messages).SetTitle(
                    "RetractSentMessages".Tr("Retract Sent Messages"));
            }
            menu.FindItem(Resource.Id.action_remove_contact).SetTitle("ChatDeleteContactNoQuestion".Tr())
                .SetVisible(!this.contactProfileVm.ChatContact.IsEnterpriseContact);
            return base.OnCreateOptionsMenu(menu);
        }

        void NavigateToEditContact()
        {
            var intent = new Intent(this, typeof(CreateEditContactActivity));
            // The edit screen receives only the contact's Id, under the key "contactId", not the
            // stored contact object.
            intent.PutExtra("contactId", this.contactProfileVm.ChatContact.Id);
            StartActivity(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
                case Resource.Id.action_edit_contact:
                    NavigateToEditContact();
                    break;
                case Resource.Id.action_refresh_invite:
                    this.contactProfileVm.UpdateContact();
                    break;
                // The contact is deleted and the activity finishes right away. The base handler
                // still runs for every item after the switch.
                case Resource.Id.action_remove_contact:
                    this.contactProfileVm.DeleteContact();
                    this.Finish();
                    break;
                case Resource.Id.action_retract_messages:
                    this.contactProfileVm.RetractSentMessages(true);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
