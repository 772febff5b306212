/*
 * Holds an invited contact's row views and wires its taps. Taps on the overflow icon, and on the
 * whole row when a row action is given, report the holder and its current adapter position.
 * OptionsClick shows resend, edit and delete options for a contact through a shared helper,
 * anchored to the overflow icon.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.UI.Contacts;

namespace chat.Droid.App.Common.Holders
{
    public class InvitedContactViewHolder : RecyclerView.ViewHolder
    {
        public TextView ContactName;
        public TextView ContactStatusMessage;
        public ImageView ContactAvatar;
        public ImageView IvMore;
        public ImageView ContactAcceptedInvite;
        public View VDivider;

        public InvitedContactViewHolder(View itemView, Action<InvitedContactClickEventArgs> viewClickAction,
            Action<InvitedContactClickEventArgs> ivMoreClick, bool showEnterpriseContacts = false) : base(itemView)
        {
            ContactName = itemView.FindViewById<TextView>(Resource.Id.item_name);
            ContactStatusMessage = itemView.FindViewById<TextView>(Resource.Id.status_message);
            ContactAvatar = itemView.FindViewById<ImageView>(Resource.Id.item_avatar);
            ContactAcceptedInvite = itemView.FindViewById<ImageView>(Resource.Id.online_status);
            IvMore = itemView.FindViewById<ImageView>(Resource.Id.iv_more);
            VDivider = itemView.FindViewById(Resource.Id.v_divider);
            // AdapterPosition is read at tap time, not construction time, so the reported position
            // follows the item after inserts, removals and moves.
            IvMore.Click += (sender, args) => ivMoreClick(new InvitedContactClickEventArgs
                {Position = AdapterPosition, ViewHolder = this});

            // With no row action, whole-row taps are not handled here.
            if (viewClickAction != null)
            {
                itemView.Click += (sender, args) => viewClickAction(new InvitedContactClickEventArgs
                    { Position = AdapterPosition, ViewHolder = this });
            }

            if (showEnterpriseContacts)
            {
                ApplicationUtilities.ShowEnterpriseContacts(itemView.Context, itemView as RelativeLayout, IvMore);
            }
        }

        /// <summary>
        /// The three labels are localized with Tr and passed, with the optional delete callbacks
        /// and custom handler, to ViewContactOptions, which shows them against IvMore.
        /// </summary>
        public void OptionsClick(Android.Content.Context context, string contactId, IChatContacts vm,
            Action beforeDeleteAction = null, Action afterDeleteAction = null,
            EventHandler<Android.Content.DialogClickEventArgs> customEventHandler = null)
        {
            ApplicationUtilities.ViewContactOptions(context, vm, IvMore, new[]
            {
                "ChatResendInvite".Tr(), "ChatEditContact".Tr("Edit Contact"),
                "ChatDeleteContactNoQuestion".Tr()
            }, contactId, beforeDeleteAction, afterDeleteAction, customEventHandler, false);
        }     
        /// <summary>
        /// Carries the tapped row's adapter position and its holder.
        /// </summary>
        public class InvitedContactClickEventArgs : EventArgs
        {
            public int Position;
            public RecyclerView.ViewHolder ViewHolder;
        }
    }
}
