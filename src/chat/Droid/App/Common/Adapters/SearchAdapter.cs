/*
 * Shows search results in a RecyclerView list, mixing section header strings with contact, message
 * and phone-contact results in one flat list. SetNewResults rebuilds that list from a
 * SearchResults object and AddMessage appends single message hits to it later. GetItemViewType,
 * OnCreateViewHolder and OnBindViewHolder map each list entry to a view type, a holder and a bound
 * row. The click handlers read the same list by adapter position and call back into the hosting
 * SearchActivity, so the context passed in must be a SearchActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Helpers;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Search;
using CalraRen.Chat.Utils;
using chat.Droid.App.Common.Holders;
using chat.Shared.Utils;
using SkiaSharp.Views.Android;
using Android.Text.Style;
using chat.Droid.Framework;
using chat.Droid.App.Common.SharedScreens;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace chat.Droid.App.Common.Adapters
{
    /// <summary>
    /// Holds no result data of its own until SetNewResults is called; until then Results is null
    /// and ItemCount is 0.
    /// </summary>
    internal class SearchAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type codes returned by GetItemViewType and switched on in OnCreateViewHolder;
        /// contact and enterprise contact rows share a holder class but keep separate codes.
        /// </summary>
        const int ViewTypeHeader = 0;
        const int ViewTypeMessage = 1;
        const int ViewTypeContact = 2;
        const int ViewTypeNativeContact = 3;
        const int ViewTypeEnterpriseContact = 4;

        static readonly Logger Log = new Logger(typeof(SearchAdapter));
        private readonly LayoutInflater inflater;
        private readonly Context context;
        private readonly IChatContacts contactsVM;
        /// <summary>
        /// Flat list where a string entry is a section header and every other entry is one search
        /// result; positions in it are the adapter positions used by binding and clicks.
        /// </summary>
        public List<Object> Results;
        private SearchResults searchResults;
        /// <summary>
        /// Snapshot of all conversations taken once at construction and used first when binding
        /// message rows.
        /// </summary>
        private readonly CalraRen.Chat.Model.Conversation[] conversations;

        /// <summary>
        /// Rebuilt from the activity's BaseContacts on every access, so it reflects the current
        /// selection, and the cast fails if the context is not a SearchActivity.
        /// </summary>
        private List<string> contactIds => ((SearchActivity)context).BaseContacts.Select(x => x.Id).ToList();

        /// <summary>
        /// Loads the conversation snapshot and creates the contacts view model used by the options
        /// menu.
        /// </summary>
        public SearchAdapter(Context context)
        {
            this.context = context;
            inflater = LayoutInflater.From(context);
            conversations = ChatApp.Instance.Sync.Storage.GetAllConversations();

            contactsVM = ViewModelFactory.CreateContactsVM(ContactSource.Search);
        }

        /// <summary>
        /// Replaces Results completely and adds a translated header before each non-empty group, in
        /// the order contacts, messages, phone contacts. Example: two contacts, no messages and one
        /// phone contact give [contacts header, c1, c2, invite header, n1], so ItemCount is 5.
        /// </summary>
        public void SetNewResults(SearchResults sr)
        {
            this.searchResults = sr;
            Results = new List<object>();
            if (!this.searchResults.Contacts.IsEmpty<ContactSearchResult>())
            {
                Results.Add("ChatContacts".Tr());
                Results.AddRange(this.searchResults.Contacts);
            }
            if (!this.searchResults.Messages.IsEmpty<MessageSearchResult>())
            {
                Results.Add("ChatMessages".Tr());
                Results.AddRange(this.searchResults.Messages);
            }
            if (!this.searchResults.NativeContacts.IsEmpty<NativeContactSearchResult>())
            {
                Results.Add("invite_friends".Tr());
                Results.AddRange(this.searchResults.NativeContacts);
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns without effect if SetNewResults has not run yet, since Results is still null.
        /// </summary>
        public void AddMessage(MessageSearchResult result)
        {
            if (Results == null)
            {
                return;
            }

            // Example: with 5 entries and no messages header, start is 5 and header plus result
            // are added, so positions 5 and 6 are reported as inserted.
            var start = Results.Count;
            // A header is added only when Results does not hold the messages header yet.
            if (!Results.Contains("ChatMessages".Tr()))
            {
                // List<object>.Contains compares strings by value, so the freshly translated
                // header matches the one already stored.
                Results.Add("ChatMessages".Tr());
            }

            Results.Add(result);
            // The new items always go at the end, so only those positions are reported instead
            // of rebinding the whole list.
            NotifyItemRangeInserted(start, Results.Count - start);
        }

        /// <summary>
        /// Checks the entry's runtime type; the enterprise case must come before the plain
        /// ContactSearchResult case or enterprise contacts would never be matched.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var result = Results[position];
            switch (result)
            {
                case string _:
                    return ViewTypeHeader;
                case MessageSearchResult _:
                    return ViewTypeMessage;
                case ContactSearchResult cr when cr.IsEnterpriseContact:
                    return ViewTypeEnterpriseContact;
                case ContactSearchResult _:
                    return ViewTypeContact;
                case NativeContactSearchResult _:
                    return ViewTypeNativeContact;
            }

            // Reached only for an entry of a type not listed above.
            throw new Exception("Unknown result type");
        }

        /// <summary>
        /// The enterprise flag passed to InvitedContactViewHolder is the only difference between
        /// contact and enterprise contact rows.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ViewTypeHeader:
                    return new SearchAdapterHeaderViewHolder(inflater.Inflate(Resource.Layout.view_chat_header_top, parent, false));
                case ViewTypeMessage:
                    return new SearchAdapterMessageViewHolder(inflater.Inflate(Resource.Layout.view_search_message, parent, false), ItemClick);
                case ViewTypeContact:
                case ViewTypeEnterpriseContact:
                    return new InvitedContactViewHolder(inflater.Inflate(Resource.Layout.view_invited_contact, parent, false), ItemClick, OptionsClick, viewType == ViewTypeEnterpriseContact);
                case ViewTypeNativeContact:
                    return new SearchNativeContactHolder(inflater.Inflate(Resource.Layout.view_search_native_contact, parent, false), InviteNativeContactClick, ItemClick);
            }

            throw new Exception("Unknown view type");
        }

        /// <summary>
        /// Chooses how to bind by the holder's type rather than the view type; the entry at the
        /// position is cast to the result type that holder expects.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var result = Results[position];
            switch (viewHolder)
            {
                case SearchAdapterHeaderViewHolder headerViewHolder:
                    {
                        headerViewHolder.Text1.Text = result as string;
                        break;
                    }
                case SearchAdapterMessageViewHolder messageViewHolder:
                    {
                        var searchResult = (MessageSearchResult) result;
                        // Splits the message text around the searched text so HighlightCharacters
                        // can color the matching parts.
                        var partitions =  MessagePartitioner.SearchPartition(searchResult.Text, searchResult.SearchText);
                        var ssb = HighlightCharacters(partitions);

                        // Looks in the conversation list loaded in the constructor first, then
                        // reloads from storage for a conversation created later.
                        var c = conversations.FirstOrDefault(x => x.Id == searchResult.ConversationId)
                            ?? ChatApp.Instance.Sync.Storage.GetAllConversations().FirstOrDefault(x => x.Id == searchResult.ConversationId);
                        // A one-to-one conversation shows the other participant's avatar, looked
                        // up by public key hash first and by contact id only when no hash is set;
                        // with neither, contact stays null and is passed to SetAvatar as is.
                        if (c.ActiveParticipants.Length == 1)
                        {
                            CalraRen.Chat.Model.ChatContact contact = null;
                            if (!string.IsNullOrEmpty(c.ActiveParticipants[0].PublicKeyHash))
                            {
                                contact = ChatApp.Instance.Sync.Storage.GetContactByPubKeyHash(c.ActiveParticipants[0].PublicKeyHash);
                            }
                            else if (!string.IsNullOrEmpty(c.ActiveParticipants[0].ContactId))
                            {
                                contact = ChatApp.Instance.Sync.Storage.GetContact(c.ActiveParticipants[0].ContactId);
                            }
                            messageViewHolder.IvAvatar.SetAvatar(contact);
                        }
                        else
                        {
                            // Group conversations use the stored conversation extra; BorderAvatar
                            // is set before its Avatar is turned into a bitmap.
                            var extra = ChatApp.Instance.Sync.Storage.GetConversationExtra(c.Id);
                            extra.BorderAvatar = true;
                            messageViewHolder.IvAvatar.SetImageBitmap(extra.Avatar.ToBitmap());
                            messageViewHolder.TvPlus.SetGroupPlusCountAfterKnownValue(messageViewHolder.TvUsername, c);
                        }

                        // Show badge only if there are unread messages

                        messageViewHolder.IvUnreadCount.Visibility = c.NumberOfNewMessages == 0 ? ViewStates.Gone : ViewStates.Visible;
                        
                        // set time stamps and username

                        messageViewHolder.TvUsername.Text = c.ParticipantsAsString;

                        // set text after view is finished drawing setting its size for highlighting result

                        messageViewHolder.TvLastMessage.SetText(ssb,TextView.BufferType.Spannable);
                        // The spannable text set above is what the posted action below measures
                        // and may replace.
                        messageViewHolder.TvTimeStamp.Text = c.TimeStamp.ToChatListDateTime();

                        // Posted so it runs after layout, when the TextView has a real width; it
                        // works out how much of the first line is visible and moves the highlight
                        // into view if needed.
                        messageViewHolder.TvLastMessage.Post(() => {
                            messageViewHolder.TvLastMessage.Measure(0,0);
                            var viewPortWidth = messageViewHolder.TvLastMessage.Width;

                            // The character offset at the right edge of the first line, so
                            // displayed is the part of the text the row actually shows.
                            var lastVisiblePos = messageViewHolder.TvLastMessage.GetOffsetForPosition(viewPortWidth, 0);
                            var displayed = messageViewHolder.TvLastMessage.Text.Substring(0, lastVisiblePos);

                            // Example: 30 visible characters give a trimOffset of 25; if the text
                            // is cut off and the second partition first appears after index 25, or
                            // does not appear in the visible part at all, the text is
                            // re-partitioned with FormatPartition and set again.
                            var trimOffset = displayed.Length - 5;
                            if (partitions.Length > 1 && trimOffset > 0)
                            {

                                var index = displayed.IndexOf(partitions[1].Content, StringComparison.Ordinal);

                                // Index -1 triggers the re-partition even when the whole text
                                // fits.
                                if ((displayed.Length != searchResult.Text.Length && index > trimOffset) || index == -1)
                                {
                                    // partition only where the text is not visible
                                    partitions = MessagePartitioner.FormatPartition(partitions);
                                    ssb = HighlightCharacters(partitions);

                                    messageViewHolder.TvLastMessage.SetText(ssb, TextView.BufferType.Spannable);
                                }
                            }

                            Log.Debug($"tvWidth: {viewPortWidth}, displayed: {displayed}");
                        });

                        // Because && binds tighter than ||, the divider is hidden when the next
                        // entry is a header or when this is the last row, and shown otherwise.
                        messageViewHolder.VDivider.Visibility = position + 1 < ItemCount && Results[position + 1] is string || position + 1 == ItemCount ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    }
                case InvitedContactViewHolder invitedContactHolder:
                    {
                        invitedContactHolder.VDivider.Visibility = position + 1 < ItemCount && Results[position + 1] is string || position + 1 == ItemCount ? ViewStates.Invisible : ViewStates.Visible;
                        // The row root is used as a RelativeLayout for the check mark handling
                        // below.
                        var rl = invitedContactHolder.ItemView as RelativeLayout;
                        // Contact results without a ContactId only get their divider updated.
                        if (result is ContactSearchResult contactSearchResult && !string.IsNullOrEmpty(contactSearchResult.ContactId))
                        {
                            var contact = ChatApp.Instance.Sync.Storage.GetContact(contactSearchResult.ContactId);
                            // If storage no longer has the contact, the rest of the row keeps
                            // whatever a recycled holder showed before.
                            if (contact == null)
                            {
                                return;
                            }
                            var partitions = MessagePartitioner.SearchPartition(contact.DisplayName, contactSearchResult.SearchText);
                            var ssb = HighlightCharacters(partitions);

                            invitedContactHolder.ContactStatusMessage.Text = contact.ContactStatusString;

                            invitedContactHolder.ContactAvatar.SetAvatar(contact);
                            new ContactHelper().VerticalCenterName(invitedContactHolder.ItemView, contact.ContactStatusString);

                            // Contacts already chosen in the activity are drawn as selected; the
                            // others lose the check mark a recycled row may still show.
                            if (!contactIds.Where(x => x == contact.Id).Select(x => x).IsEmpty())
                            {
                                // Draws the row in its selected state with the theme's action
                                // color.
                                ApplicationUtilities.SetupContentItemView(context, rl, "cm", contact.DisplayName, false, ApplicationUtilities.GetInstance(invitedContactHolder.ItemView.Context).CurrentTheme.ActionBackgroundColor, ApplicationUtilities.SemiTransparentBlackThemeColor, true);
                            }
                            else
                            {
                                rl.FindViewById<ImageView>(Resource.Id.imgItemAvatar).SetImageBitmap(null);
                            }

                            invitedContactHolder.ContactName.SetText(ssb, TextView.BufferType.Spannable);
                            // The accepted-invite indicator follows the contact's online flag.
                            invitedContactHolder.ContactAcceptedInvite.Visibility = contact.IsOnline ? ViewStates.Visible : ViewStates.Invisible;
                            invitedContactHolder.IvMore.Visibility = ViewStates.Visible;
                        }
                        break;
                    }
                case SearchNativeContactHolder nativeContactHolder:
                    {
                        // The name is highlighted like contact names; the status line shows
                        // "Invited" for invited phone contacts and the formatted phone number
                        // otherwise.
                        if (result is NativeContactSearchResult nativeContactSearchResult)
                        {
                            var contact = nativeContactSearchResult.NativeContact;
                            var partitions = MessagePartitioner.SearchPartition(contact.DisplayName, nativeContactSearchResult.SearchText);
                            var ssb = HighlightCharacters(partitions);

                            nativeContactHolder.ContactName.SetText(ssb, TextView.BufferType.Spannable);
                            // Selected is reset on bind because the item click in
                            // SearchNativeContactHolder toggles it on both text views.
                            nativeContactHolder.ContactName.Selected = false;
                            nativeContactHolder.ContactStatusMessage.Text = nativeContactSearchResult.IsInvited ? "kfg_usr_status_invited".Tr("Invited") : contact.FormattedPhone;
                            nativeContactHolder.ContactStatusMessage.Selected = false;

                            nativeContactHolder.ContactAvatar.SetAvatar(contact);
                            // A phone contact not chosen in the activity gets back the avatar and
                            // loses the check mark that its recycled row may show for a chosen one.
                            if (contactIds.Where(x => x == contact.Id).Select(x => x).IsEmpty())
                            {
                                nativeContactHolder.ContactAvatar.Visibility = ViewStates.Visible;
                                nativeContactHolder.ItemView.FindViewById<ImageView>(Resource.Id.imgItemAvatar).SetImageBitmap(null);
                            }
                            // Only the last row's divider is changed in this branch.
                            if (position == ItemCount - 1)
                            {
                                nativeContactHolder.VDivider.Visibility = ViewStates.Invisible;
                            }
                            // Rows not yet invited get the invite button back and enabled, which
                            // undoes the disabling done in InviteNativeContactClick once the row
                            // is rebound.
                            if (nativeContactSearchResult.IsInvited)
                            {
                                nativeContactHolder.TvInvite.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                nativeContactHolder.TvInvite.Visibility = ViewStates.Visible;
                                nativeContactHolder.TvInvite.Enabled = true;
                                nativeContactHolder.TvInvite.StyleActionButtonSettings();
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Appends the partitions in order and colors each Colored partition with the theme's
        /// action color. Example: "Hel" plain then "lo" colored gives "Hello"; LastIndexOf("lo") is
        /// 3, so characters 3 to 5 are colored. The just-appended text sits at the end, which is
        /// why the last occurrence is searched.
        /// </summary>
        static SpannableStringBuilder HighlightCharacters(MessagePartition[] partitions)
        {
            var ssb = new SpannableStringBuilder();

            foreach (var partition in partitions)
            {
                ssb.Append(partition.Content);

                if (partition.Modifiers == MessagePartition.PartitionModifiers.Colored)
                {
                    var color = new ForegroundColorSpan(ApplicationUtilities.GetInstance(Android.App.Application.Context).CurrentTheme.ActionBackgroundColor.GetColor());

                    var index = ssb.ToString().LastIndexOf(partition.Content, StringComparison.Ordinal);

                    // ExclusiveExclusive keeps text appended after this partition from taking on
                    // the color.
                    ssb.SetSpan(color, index, ssb.Length(), SpanTypes.ExclusiveExclusive);
                }
            }

            return ssb;
        }

        /// <summary>
        /// Clears avatar images from rows leaving the screen; message and contact rows are handled,
        /// header and phone-contact rows fall through the null-conditional calls with no effect.
        /// </summary>
        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            base.OnViewRecycled(holder);

            var messageHolder = holder as SearchAdapterMessageViewHolder;
            var invitedHolder = holder as InvitedContactViewHolder;

            // only dispose the results, not native contacts that you can get from phone
            (messageHolder?.IvAvatar?.Drawable as BitmapDrawable)?.Bitmap?.Recycle();

            // set the avatars to null
            messageHolder?.IvAvatar?.SetImageBitmap(null);

            // release the contact bitmap
            if (invitedHolder?.AdapterPosition < 0) { return; }
            // A null invitedHolder makes the comparison above false, so for other holder types
            // execution reaches these calls, which then do nothing.
            invitedHolder?.ContactAvatar?.Drawable?.Dispose();
            invitedHolder?.ContactAvatar?.SetImageBitmap(null);
        }

        /// <summary>
        /// Opens the options menu anchored on the row's more button; invited contacts get a
        /// resend-invite option in front of the profile, edit and delete options.
        /// </summary>
        void OptionsClick(InvitedContactViewHolder.InvitedContactClickEventArgs args)
        {
            // Gets corresponding model class
            var position = args.Position;
            // The entry is read at the position carried by the click, which AdapterPosition
            // supplied when the click happened.
            var contact = Results[position] as ContactSearchResult;
            var anchor = ((InvitedContactViewHolder)args.ViewHolder).IvMore;

            var chatContact = ChatApp.Instance.Sync.Storage.GetContact(contact?.ContactId);
            var opts = new[]
            {
                "ViewProfile".Tr("View Profile"),
                "ChatEditContact".Tr(),
                "Delete".Tr()
            };

            if (chatContact.Status == ContactStatus.Invited)
            {
                opts = new[]
                {
                    "ChatResendInvite".Tr(),
                    "ViewProfile".Tr("View Profile"),
                    "ChatEditContact".Tr(),
                    "Delete".Tr()
                };
            }

            // The callback deletes the contact through the activity's view model and, if it was
            // among the activity's chosen contacts, passes it to SetSelectedBaseContact before the
            // whole list is rebound.
            context.ViewContactOptions(contactsVM, anchor, opts, contact?.ContactId, () =>
            {
                var activity = (SearchActivity) context;
                activity.SearchVM.Delete(contact?.ContactId);
                if (!string.IsNullOrEmpty(contactIds.FirstOrDefault(x => x == contact?.ContactId)))
                {
                    activity.SetSelectedBaseContact(args.ViewHolder.ItemView, chatContact);
                }
                NotifyDataSetChanged();
            }, null, null, false);
        }

        /// <summary>
        /// Shared by contact, message and phone-contact rows; header rows are ignored. Contact
        /// results are looked up and passed to SetSelectedBaseContact, phone contacts only when
        /// already invited; a phone contact not invited returns before any selection or launch.
        /// </summary>
        void ItemClick(InvitedContactViewHolder.InvitedContactClickEventArgs args)
        {
            var result = Results[args.Position];
            if (result is string)
            {
                return;
            }
            var activity = (SearchActivity)context;
            if (result is ContactSearchResult contactResult)
            {
                var contact = activity.SearchVM.LookupContactById(contactResult.ContactId);  
                activity.SetSelectedBaseContact(args.ViewHolder.ItemView, contact);
            }

            if (result is NativeContactSearchResult nativeResult)
            {
                if (!nativeResult.IsInvited)
                {
                    return;
                }

                activity.SetSelectedBaseContact(args.ViewHolder.ItemView, nativeResult.NativeContact);
            }

            // Outside multiple selection mode a tap also runs the activity's action for the result
            // and closes the activity.
            if (!activity.MultipleEnabled)
            {
                activity.LaunchCorrectAction(result);
                activity.Finish();
            }
        }

        /// <summary>
        /// Disables the button before calling Invite, then rebinds the row so the IsInvited check
        /// in OnBindViewHolder picks the new state.
        /// </summary>
        void InviteNativeContactClick(SearchNativeContactHolder.InviteClickEventArgs args)
        {
            // Avoid spamming this button
            args.ViewHolder.TvInvite.Enabled = false;

            var result = Results[args.Position] as NativeContactSearchResult;
            if (result != null)
            {
                ((SearchActivity)context).SearchVM.Invite(result);
                NotifyItemChanged(args.Position);
            }
        }

        /// <summary>
        /// Zero until SetNewResults has created Results.
        /// </summary>
        public override int ItemCount => Results?.Count ?? 0;
    }

    /// <summary>
    /// Header row whose single text view is filled with the header string and drawn in white.
    /// </summary>
    public class SearchAdapterHeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView Text1;

        public SearchAdapterHeaderViewHolder(View headerView) : base(headerView)
        {
            Text1 = headerView.FindViewById<TextView>(Resource.Id.text1);
            Text1.SetTextColor(Color.White);
        }
    }

    /// <summary>
    /// Message row; the click reports AdapterPosition at click time through
    /// InvitedContactClickEventArgs, so ItemClick handles these rows like contact rows.
    /// </summary>
    public class SearchAdapterMessageViewHolder : RecyclerView.ViewHolder
    {
        public TextView TvUnreadMessagesCount;
        public TextView TvUsername;
        public TextView TvLastMessage;
        public TextView TvTimeStamp;
        public TextView TvPlus;

        public ImageView IvUnreadCount, IvAvatar;
        public View VDivider;

        public SearchAdapterMessageViewHolder(View itemView, Action<InvitedContactViewHolder.InvitedContactClickEventArgs> viewClickAction) : base(itemView)
        {
            IvAvatar = itemView.FindViewById<ImageView>(Resource.Id.imageView1);
            IvUnreadCount = itemView.FindViewById<ImageView>(Resource.Id.img_unread_count);

            // The unread badge image is set once per holder; binding only changes its visibility.
            var bitmap = ApplicationUtilities.GetNotificationIcon();

            IvUnreadCount.SetImageBitmap(bitmap);

            TvUsername = itemView.FindViewById<TextView>(Resource.Id.textView1);
            TvPlus = itemView.FindViewById<TextView>(Resource.Id.tvPlus);
            TvLastMessage = itemView.FindViewById<TextView>(Resource.Id.textView3);
            TvTimeStamp = itemView.FindViewById<TextView>(Resource.Id.textView4);
            VDivider = itemView.FindViewById(Resource.Id.vDivider);

            itemView.Click += (sender, args) => viewClickAction.Invoke(new InvitedContactViewHolder.InvitedContactClickEventArgs { Position = AdapterPosition, ViewHolder = this });
        }
    }

    /// <summary>
    /// Phone-contact row with separate handlers for the invite button and for the row itself.
    /// </summary>
    public class SearchNativeContactHolder : RecyclerView.ViewHolder
    {
        public TextView ContactName, ContactStatusMessage, TvInvite;
        public ImageView ContactAvatar;

        public View VDivider;

        /// <summary>
        /// Dip values converted to pixels once per holder and applied as the invite button's
        /// padding.
        /// </summary>
        private readonly int invitePaddingVert = ApplicationUtilities.ConvertDpToPixels(5);
        private readonly int invitePaddingHoriz = ApplicationUtilities.ConvertDpToPixels(15);

        public SearchNativeContactHolder(View itemView, Action<InviteClickEventArgs> inviteClick, Action<InvitedContactViewHolder.InvitedContactClickEventArgs> navigateToConversation) : base(itemView)
        {
            ContactName = itemView.FindViewById<TextView>(Resource.Id.tvContactName);
            ContactStatusMessage = itemView.FindViewById<TextView>(Resource.Id.tvContactStatusString);
            ContactAvatar = itemView.FindViewById<ImageView>(Resource.Id.imgAvatar);

            TvInvite = itemView.FindViewById<TextView>(Resource.Id.textView3);
            TvInvite.SetPadding(invitePaddingHoriz, invitePaddingVert, invitePaddingHoriz, invitePaddingVert);

            VDivider = itemView.FindViewById(Resource.Id.vDivider);
            TvInvite.Click += (sender, args) => inviteClick.Invoke(new InviteClickEventArgs { Position = AdapterPosition, ViewHolder = this });
            // Besides reporting the click, flips the Selected state of the name and status text
            // views, which OnBindViewHolder resets to false.
            itemView.Click += (sender, args) => { navigateToConversation.Invoke(new InvitedContactViewHolder.InvitedContactClickEventArgs { Position = AdapterPosition, ViewHolder = this }); ContactName.Selected = !ContactName.Selected; ContactStatusMessage.Selected = !ContactStatusMessage.Selected; };
        }

        /// <summary>
        /// Carries the clicked position and holder to InviteNativeContactClick so it can disable
        /// the button on that holder.
        /// </summary>
        public class InviteClickEventArgs : EventArgs
        {
            public int Position;
            public SearchNativeContactHolder ViewHolder;
        }
    }
}
