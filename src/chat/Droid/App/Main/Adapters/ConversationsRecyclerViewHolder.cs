/*
 * Holds the views of one conversation row and lets the adapter swap its click and long-press
 * handlers. RegisterClicks and UnregisterClicks subscribe and unsubscribe whatever ClickHandler
 * and LongClickHandler hold when they run, so a handler must be unregistered before its field is
 * replaced, or it stays attached. These subscriptions go on the inflated view, while ItemView is
 * replaced by the view from StealthModeRecyclerViewHolderExtensions, which gets click handlers of
 * its own.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Helpers;
using chat.Droid.Framework;

namespace chat.Droid.App.Main.Adapters
{
	public class ConversationsRecyclerViewHolder : RecyclerView.ViewHolder
	{
		public TextView TvUnreadMessagesCount;
		public TextView TvUsername;
		public TextView TvLastMessage;
		public TextView TvTimeStamp;
		public TextView TvPlus;
		public TextView TvDraft;
		public ImageView IvUnreadCount;
		public ImageView IvAvatar;
		public View VDivider;
		internal StealthModeRecyclerViewHolderExtensions StealthModeExt;

		internal EventHandler ClickHandler;
		internal EventHandler<View.LongClickEventArgs> LongClickHandler;
		internal Action RegisterClicks;

		internal Action UnregisterClicks;

		public ConversationsRecyclerViewHolder(View itemView) : base(itemView)
		{
			IvAvatar = itemView.FindViewById<ImageView>(Resource.Id.iv_avatar);
			IvUnreadCount = itemView.FindViewById<ImageView>(Resource.Id.iv_unreadcount);
			// The unread marker is a fixed icon: rows show or hide it, with no number drawn.
			var unreadCountIcon = ApplicationUtilities.GetNotificationIcon(15, true);
			IvUnreadCount.SetImageBitmap(unreadCountIcon);
			TvUsername = itemView.FindViewById<TextView>(Resource.Id.tv_username);
			TvPlus = itemView.FindViewById<TextView>(Resource.Id.tv_plus);
			TvLastMessage = itemView.FindViewById<TextView>(Resource.Id.tv_lastmessage);
			TvTimeStamp = itemView.FindViewById<TextView>(Resource.Id.tv_timestamp);
			TvDraft = itemView.FindViewById<TextView>(Resource.Id.tv_draft);
			VDivider = itemView.FindViewById(Resource.Id.v_divider);
			StealthModeExt = new StealthModeRecyclerViewHolderExtensions(itemView);
			ItemView = StealthModeExt.GetView();

			RegisterClicks += () =>
			{
				itemView.Click += ClickHandler;
				itemView.LongClick += LongClickHandler;
			};
			UnregisterClicks += () =>
			{
				itemView.Click -= ClickHandler;
				itemView.LongClick -= LongClickHandler;
			};

			// These handlers only read IsBlurred on each click and drop the value.
			ItemView.Click += (object sender, EventArgs e) => {
				_ = StealthModeExt.IsBlurred;
			};
			ItemView.LongClick += (object sender, View.LongClickEventArgs e) => {
				_ = StealthModeExt.IsBlurred;
			};
		}
	}
}
