/*
 * Binds the participant list of a group conversation's details screen to RecyclerView rows and
 * handles the actions on each row. RefreshData swaps in a view model whose PeopleInGroup list
 * drives ItemCount and every bind. OnCreateViewHolder gives each holder callbacks for the invite
 * text and the more icon, and these find the row through the holder's AdapterPosition.
 * Long-pressing a row toggles it in SelectedParticipants and publishes the whole set to
 * ChatGroupDetailsActivity.whenParticipantsChange. After each row is laid out, an estimated height
 * for the whole list is pushed through WhenHeight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Conversation;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;

namespace chat.Droid.App.Common.Adapters
{
    internal class ParticipantsAdapter : RecyclerView.Adapter
    {
        private readonly Activity activity;
        
        /// <summary>
        /// Holds the participants picked by long press. Two entries count as the same person when
        /// their non-empty ContactId values match or their non-empty PublicKeyHash values match.
        /// This same set instance is published after every toggle.
        /// </summary>
        internal readonly HashSet<GroupConversationParticipant> SelectedParticipants = new HashSet<GroupConversationParticipant>();
        /// <summary>
        /// Emits an estimated height for the whole list once for every bound row, not once per
        /// refresh.
        /// </summary>
        private readonly Subject<int> whenHeight = new Subject<int>();
        public IObservable<int> WhenHeight => whenHeight;
        
        private static readonly Logger Log = new Logger(typeof(ParticipantsAdapter));
        /// <summary>
        /// This is the only view type used, so every row inflates the same layout.
        /// </summary>
        private const int ParticipantListItemView = 2;

        public ParticipantsAdapter(Activity activity, IGroupDetails groupDetailsVm)
        {
            this.activity = activity;
            groupDetailsVM = groupDetailsVm;
        }

        private IGroupDetails groupDetailsVM;

        /// <summary>
        /// Replaces the view model and rebinds all rows. Every later bind and click reads
        /// PeopleInGroup from the new model.
        /// </summary>
        public void RefreshData(IGroupDetails groupDetailsVm)
        {
            groupDetailsVM = groupDetailsVm;
            NotifyDataSetChanged();
        }

        public override int GetItemViewType(int position)
        {
            return ParticipantListItemView;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The callbacks receive the holder rather than a position, so the row is looked up
            // when the tap happens and follows any moves made since binding.
            return new ParticipantsItemViewHolder(LayoutInflater.From(activity).Inflate(Resource.Layout.conversation_details_listview, parent, false),
                (holder => OnParticipantInviteClick(holder)), (vh => OnMoreActions(vh)));
        }

        /// <summary>
        /// Shows a two-item menu anchored on the row's more icon. The chosen index selects the
        /// action, so the order of the labels array must match the switch cases below.
        /// </summary>
        private void OnMoreActions(ParticipantsItemViewHolder vh)
        {
            // The participant is resolved before the menu opens, so the menu acts on whoever was
            // in that row when the icon was tapped.
            var groupParticipant = groupDetailsVM.PeopleInGroup[vh.AdapterPosition];
            ApplicationUtilities.ViewContactOptions(vh.ItemView.Context, null, vh.IvMore, new[]{"ViewProfile".Tr("View Profile"), "Remove".Tr()}, null, null, null, (sender, args) =>
            {
                switch (args.Which)
                {
                    // View Profile builds a profile intent for the participant's looked-up contact
                    // within this conversation and starts it from the hosting activity.
                    case 0:
                        var  intent =  ApplicationUtilities.ViewProfile(vh.ItemView.Context, groupDetailsVM.ConversationVm.Conversation.Id,  groupDetailsVM.ConversationVm.LookupContact(groupParticipant.ConversationParticipant));
                        activity.StartActivity(intent);
                        break;
                    // Remove takes the participant out of the group, sets the static
                    // ConversationActivity flag and rebinds the list with the same view model. It
                    // then hands the conversation view model back to the hosting activity, which
                    // must be a ChatGroupDetailsActivity or the cast throws.
                    case 1:
                        groupParticipant.RemoveFromGroup();
                        ConversationActivity.DidDeleteParticipant = true;
                        this.RefreshData(groupDetailsVM);
                        ((ChatGroupDetailsActivity)activity).ConversationVm = groupDetailsVM.ConversationVm;
                        break;
                }
            });
        }

        /// <summary>
        /// Resolves the row's contact and draws its avatar and selection image. It then chooses
        /// between the invite text and the more icon, and reports the list height once the row is
        /// laid out.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var groupParticipant = groupDetailsVM.PeopleInGroup[position];
            var participant = groupParticipant.ConversationParticipant;
            BaseContact contact;
            // A participant with a ContactId is looked up as a contact. One without a ContactId is
            // looked up by its public key hash.
            if (!string.IsNullOrEmpty(participant.ContactId))
            {
                contact = groupDetailsVM.ConversationVm.LookupContact(participant);
            }
            else
            {
                contact = groupDetailsVM.ConversationVm.LookupContactByHash(participant.PublicKeyHash);
            }

            // When neither lookup finds a contact, the row shows a placeholder with the localized
            // Unknown name instead of failing on null.
            if (contact == null)
            {
                contact = new PseudoContact("???", "download_evdavan_unknown".Tr("Unknown"));
            }


            if (viewHolder is ParticipantsItemViewHolder vh)
            {

                ApplicationUtilities.SetAvatar(vh.IvParticipant, contact);
                // A fully transparent colour filter clears any tint left on a recycled image view.
                vh.IvParticipant.SetColorFilter(Color.ParseColor("#00ffffff"), PorterDuff.Mode.SrcAtop);

                // Uses the same matching rule as OnParticipantClick: an equal non-empty ContactId
                // or an equal non-empty PublicKeyHash.
                var isSelected = SelectedParticipants.FirstOrDefault(x => !string.IsNullOrEmpty(participant.ContactId) && x.ConversationParticipant.ContactId == participant.ContactId
                                                                          || !string.IsNullOrEmpty(participant.PublicKeyHash) && x.ConversationParticipant.PublicKeyHash == participant.PublicKeyHash);
                var isSelectedByHash = SelectedParticipants.FirstOrDefault(x => x.ConversationParticipant.ContactId == participant.PublicKeyHash);
                // A selected row gets the same bordered generated image that OnParticipantClick
                // draws on selection, so the selection still shows after the holder is recycled.
                if (isSelected != null || isSelectedByHash != null)
                {
                    ApplicationUtilities.SetUserPicImage(
                            "cm".UserpicImage(ApplicationUtilities.ConvertDpToPixels(30),
                                ApplicationUtilities.AndroidImage,
                                backgroundColor: ApplicationUtilities.GetInstance(vh.ItemView.Context).CurrentTheme.ActionBackgroundColor,
                                textColor: ApplicationUtilities.SemiTransparentBlackThemeColor, alpha: 0.75f)
                            .BorderedBitmap(), vh.IvParticipant);
                }


                vh.TvDisplayName.Text = contact.DisplayName;
                // There are three cases. A contact that is not a registered ChatContact shows only
                // the more icon. A registered contact that can still be invited shows the Invite
                // action and hides the more icon. Otherwise the text reads Invited but stays
                // Invisible, keeping its space, and the more icon shows.
                if (!(contact is ChatContact user) || user.Status != ContactStatus.Registered)
                {
                    vh.TvInvite.Visibility = ViewStates.Gone;
                    vh.IvMore.Visibility = ViewStates.Visible;
                }
                else if (groupParticipant.CanInvite)
                {
                    vh.TvInvite.Text = "family_plan_invite_action".Tr("Invite");
                    vh.TvInvite.SetTextColor(ApplicationUtilities.GetInstance(vh.ItemView.Context).CurrentTheme
                        .ActionBackgroundColor.GetColor());
                    vh.TvInvite.Visibility = ViewStates.Visible;
                    vh.IvMore.Visibility = ViewStates.Gone;
                }
                else
                {
                    vh.TvInvite.Text = "kfg_usr_status_invited".Tr("Invited");
                    vh.TvInvite.SetTextColor(ApplicationUtilities.GetInstance(vh.ItemView.Context).CurrentTheme
                        .TextColor.GetColor());
                    vh.TvInvite.Visibility = ViewStates.Invisible;
                    vh.IvMore.Visibility = ViewStates.Visible;
                }

                // Keeps the name to the left of the more icon so a long name does not run under
                // it. The old LeftOf rule is removed first because the same layout params are
                // reused on every rebind.
                if (vh.IvMore.Visibility == ViewStates.Visible)
                {
                    var lp = (RelativeLayout.LayoutParams) vh.TvDisplayName.LayoutParameters;
                    lp.RemoveRule(LayoutRules.LeftOf);
                    lp.AddRule(LayoutRules.LeftOf, vh.IvMore.Id);
                }

                // A long press toggles selection for the position captured when the row was bound.
                vh.ItemView.SetOnLongClickListener(new ViewClickListener(() =>
                {
                    OnParticipantClick(position, vh.IvParticipant);
                }));
                // Posted so that it runs after layout, when ItemView.Height has been measured.
                vh.ItemView.Post(() =>
                {
                    // Assumes every row has this row's height plus 21 dp of spacing. For example,
                    // a 150 px row, 21 dp converting to 63 px, and 4 items give (150 + 63) * 4 =
                    // 852 px.
                    var height = (vh.ItemView.Height + ApplicationUtilities.ConvertDpToPixels(21)) * ItemCount;
                    whenHeight.OnNext(height);
                });

                // Reset first, because a recycled holder may still carry the hidden divider of an
                // earlier last row.
                vh.VDivider.Visibility = ViewStates.Visible;
                // With fewer than five active participants, the last row hides its divider.
                // Invisible is used rather than Gone so the row height does not change.
                if (groupDetailsVM.ConversationVm.Conversation.ActiveParticipants.Length < 5 && position == ItemCount - 1)
                {
                    vh.VDivider.Visibility = ViewStates.Invisible;
                }
            }
        }

        /// <summary>
        /// Follows the current view model's list, so calling RefreshData with a longer or shorter
        /// list changes the row count.
        /// </summary>
        public override int ItemCount => groupDetailsVM.PeopleInGroup.Count;

        /// <summary>
        /// Toggles the participant at position in SelectedParticipants, updates the avatar image to
        /// match, and then publishes the set.
        /// </summary>
        private void OnParticipantClick(int position, ImageView ivParticipant)
        {
            var participant = groupDetailsVM.PeopleInGroup[position];
            // When no selected entry matches by non-empty ContactId or non-empty PublicKeyHash,
            // the participant is added and its avatar is replaced with the selection image.
            if (SelectedParticipants.Where(x => x.ConversationParticipant.ContactId == participant.ConversationParticipant.ContactId && !string.IsNullOrEmpty(x.ConversationParticipant.ContactId)
                                                && !string.IsNullOrEmpty(participant.ConversationParticipant.ContactId) ||
                                                x.ConversationParticipant.PublicKeyHash == participant.ConversationParticipant.PublicKeyHash && !string.IsNullOrEmpty(x.ConversationParticipant.PublicKeyHash)
                                                && !string.IsNullOrEmpty(participant.ConversationParticipant.PublicKeyHash)).Select(x=>x).IsEmpty())
            {
                Log.Debug("adding " + participant.ConversationParticipant.ContactId + " || " + participant.ConversationParticipant.PublicKeyHash);
                SelectedParticipants.Add(participant);
                    ApplicationUtilities.SetUserPicImage(
                        "cm".UserpicImage(ApplicationUtilities.ConvertDpToPixels(30),
                            ApplicationUtilities.AndroidImage,
                            backgroundColor: ApplicationUtilities.GetInstance(ivParticipant.Context).CurrentTheme.ActionBackgroundColor,
                            textColor: ApplicationUtilities.SemiTransparentBlackThemeColor, alpha: 0.75f)
                            .BorderedBitmap(), ivParticipant);
            }
            else
            {
                Log.Debug("removing " + participant.ConversationParticipant.ContactId + " || " + participant.ConversationParticipant.PublicKeyHash);
                // Removes every entry that matches by either key. It then restores the normal
                // avatar using the same lookup order as OnBindViewHolder.
                SelectedParticipants.RemoveWhere(x =>
                    !string.IsNullOrEmpty(x.ConversationParticipant.ContactId) && !string.IsNullOrEmpty(participant.ConversationParticipant.ContactId) && x.ConversationParticipant.ContactId == participant.ConversationParticipant.ContactId ||
                    !string.IsNullOrEmpty(x.ConversationParticipant.PublicKeyHash) && !string.IsNullOrEmpty(participant.ConversationParticipant.PublicKeyHash) && x.ConversationParticipant.PublicKeyHash == participant.ConversationParticipant.PublicKeyHash);
                var contact = !string.IsNullOrEmpty(participant.ConversationParticipant.ContactId) ? groupDetailsVM.ConversationVm.LookupContact(participant.ConversationParticipant) : groupDetailsVM.ConversationVm.LookupContactByHash(participant.ConversationParticipant.PublicKeyHash);
                ApplicationUtilities.SetAvatar(ivParticipant, contact);
            }

            // Publishes after both an add and a remove, passing the live set itself rather than a
            // copy.
            ChatGroupDetailsActivity.whenParticipantsChange.OnNext(SelectedParticipants);
        }

        /// <summary>
        /// Invites the row's participant. On the first WhenCanInvite value it shows an Invite Sent
        /// snackbar and rebinds the row.
        /// </summary>
        private void OnParticipantInviteClick(RecyclerView.ViewHolder holder)
        {
            var pos = holder.AdapterPosition;
            // AdapterPosition is negative when the holder is not bound to a row, and the list may
            // have shrunk since binding, so such taps are ignored.
            if (pos < 0 || pos >= groupDetailsVM.PeopleInGroup.Count)
            {
                return;
            }

            var groupParticipant = groupDetailsVM.PeopleInGroup[pos];
            groupParticipant.Invite();
            // Take(1) ends the subscription after the first value, whatever that value is.
            // ObserveOn with the current context runs the snackbar and NotifyItemChanged on the
            // thread that handled the tap.
            groupParticipant.WhenCanInvite.ObserveOn(SynchronizationContext.Current).Take(1).Subscribe((yes) =>
            {
                var result = Snackbar.Make(activity.Window.DecorView, "ChatInviteSent".Tr("Invite Sent"), Snackbar.LengthShort);
                var v = result.View;
                var p = ApplicationUtilities.ConvertDpToPixels(5);
                var p1 = ApplicationUtilities.ConvertDpToPixels(16);
                v.SetBackgroundColor(Color.ParseColor("#e6000000"));
                v.SetPadding(p1, p, 0, p);

                result.Show();
                // Rebinds the row at the position captured before the invite, so it picks up the
                // new CanInvite state.
                NotifyItemChanged(pos);
            });
        }
    }
}
