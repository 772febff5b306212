/*
 * Holds the views of one participant row and colours the name with the theme's navigation
 * foreground colour. Taps on the invite text and the more icon are forwarded to callbacks supplied
 * by the adapter, passing the holder itself so the adapter can find the row when the tap happens.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using CalraRen.Chat;

namespace chat.Droid.App.Common.Adapters
{
    public class ParticipantsItemViewHolder : RecyclerView.ViewHolder
    {
        internal readonly ImageView IvParticipant;
        internal readonly TextView TvDisplayName;
        internal readonly TextView TvInvite;
        internal readonly ImageView IvMore;

        internal readonly View VDivider;

        /// <summary>
        /// The handlers are attached once here, so a recycled holder keeps the same callbacks
        /// across every rebind.
        /// </summary>
        public ParticipantsItemViewHolder(View itemView, Action<RecyclerView.ViewHolder> onInviteClicked, Action<ParticipantsItemViewHolder> onMoreActions) : base(itemView)
        {
            var theme = ChatApp.Instance.ThemeManager.CurrentTheme;
            IvParticipant = itemView.FindViewById<ImageView>(Resource.Id.ivParticipant);
            TvDisplayName = itemView.FindViewById<TextView>(Resource.Id.tvDisplayName);
            TvDisplayName.SetTextColor(theme.NavigationForegroundColor.GetColor());

            TvInvite = itemView.FindViewById<TextView>(Resource.Id.tvInvite);
            IvMore = itemView.FindViewById<ImageView>(Resource.Id.ivMore);
            VDivider = itemView.FindViewById(Resource.Id.vDivider);

            // The invite callback may be null, in which case invite taps do nothing.
            TvInvite.Click += (sender, e) => { onInviteClicked?.Invoke(this); };
            IvMore.Click += (sender, args) =>
            {
                onMoreActions(this);
            };
        }
    }
}
