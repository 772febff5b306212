/*
 * Shows the conversation list in a RecyclerView from a snapshot list taken from IConversations,
 * and rebuilds that snapshot, animating the difference, whenever ConversationsUpdated is called.
 * The adapter must be attached to its RecyclerView before ConversationsUpdated runs, because that
 * method reads the stored Rv for its layout manager. Each bind fills a
 * ConversationsRecyclerViewHolder, swaps its click and long-press handlers for the current
 * conversation, and sets the avatar, name, last message, draft, time stamp and divider. The
 * long-press menu hands work to the host fragment and leaves AddPeople or CleanupConversation for
 * the caller to run afterwards.
 */
using Android.OS;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Views;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.Utils;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Helpers;
using chat.Droid.Framework;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Android.Widget;
using Java.Lang;
using SkiaSharp;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.Main.Adapters
{
	internal class ConversationsRecyclerAdapter : RecyclerView.Adapter
	{
		public IConversations Conversations;
		/// <summary>
		/// Snapshot the rows are bound from; positions index this list, not the live source, until
		/// ConversationsUpdated replaces it.
		/// </summary>
		private IList<CalraRen.Chat.Model.Conversation> conversationsEnumerable;
		private readonly Context context;
		private Android.Support.V4.App.Fragment fragment;

		/// <summary>
		/// Set by long-press option 0 and replaced on each such choice; it adds the given
		/// participants through a short-lived view model and does nothing for an empty array.
		/// </summary>
		public Action<string[]> AddPeople;
		/// <summary>
		/// Set by long-press option 1; it disposes the view model that was created for the detail
		/// screen.
		/// </summary>
		public Action CleanupConversation;

		public RecyclerView Rv;

		private readonly LayoutInflater inflater;

		public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
		{
			base.OnAttachedToRecyclerView(recyclerView);
			Rv = recyclerView;
			// No view types are declared, so every row is type 0, and the pool keeps up to ten
			// spare rows of it.
			Rv.GetRecycledViewPool().SetMaxRecycledViews(0, 10);
		}

		public void ConversationsUpdated()
		{
			// The scroll state is saved before the diff is dispatched and restored after it, so
			// the list returns to the scroll position it had before the changes.
			var state = Rv.GetLayoutManager().OnSaveInstanceState();
			// A copy of the old snapshot, which the diff compares against the new one.
			var oldConversationsEnumerable = conversationsEnumerable.ToList();
			conversationsEnumerable = Conversations.GetConversations().ToList();
			var diff = DiffUtil.CalculateDiff(new DiffUtilCallback<CalraRen.Chat.Model.Conversation>(oldConversationsEnumerable, conversationsEnumerable));
			diff.DispatchUpdatesTo(this);

			Rv.GetLayoutManager().OnRestoreInstanceState(state);
		}

		public ConversationsRecyclerAdapter(Context context, IConversations conversations)
		{
			Conversations = conversations;
			this.context = context;
			inflater = LayoutInflater.From(context);
			conversationsEnumerable = Conversations.GetConversations().ToList();
		}

		/// <summary>
		/// The fragment hosts the add-participants and detail screens opened from the long-press
		/// menu; until this is called, those calls get null.
		/// </summary>
		public void SetFragment(Android.Support.V4.App.Fragment fragment)
		{
			this.fragment = fragment;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
			new ConversationsRecyclerViewHolder(inflater.Inflate(Resource.Layout.conversations_card, parent, false));

		public CalraRen.Chat.Model.Conversation this[int position] => conversationsEnumerable[position];

		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			var conversation = conversationsEnumerable[position];
			if (!(viewHolder is ConversationsRecyclerViewHolder holder) || conversation == null)
			{
				return;
			}

			// The labels depend on participant count. With one participant, option 1 views the
			// profile, otherwise it opens the group details. With zero or one, option 3 leaves the
			// conversation, otherwise it leaves the group. For example, three participants give
			// Group Details and Leave Group.
			var longHoldOptions = new[]
			{
				"add_people".Tr("Add People"),
				conversation.AllParticipants.Count == 1 ? "ViewProfile".Tr("View Profile") : "ChatGroupDetails".Tr(),
				"RetractSentMessages".Tr("Retract Sent Messages"),
				conversation.AllParticipants.Count <= 1 ? "ChatLeaveConversation".Tr("Leave Conversation") : "ChatLeaveGroup".Tr("Leave Group")
			};

			// Handlers are swapped only while unsubscribed, because UnregisterClicks removes
			// whatever ClickHandler and LongClickHandler hold at that moment. Without this step, a
			// recycled row would keep firing for its previous conversation.
			holder.UnregisterClicks();
			holder.ClickHandler = (sender, e) => { ApplicationUtilities.ShowConversation(holder.ItemView.Context, conversation.Id); };
			// The long-press menu is left off only when the conversation is both read-only and a
			// evdavan channel.
			if (!conversation.IsReadOnly || !conversation.IsEvdavanChannel)
			{
				// The menu indexes match the order in longHoldOptions. Option 0 stores AddPeople
				// and option 1 stores CleanupConversation for the caller to invoke later. Option 3
				// takes the left conversation out of the snapshot, wherever its row is now.
				holder.LongClickHandler = (sender, e) => { ApplicationUtilities.ViewContactOptions(holder.ItemView.Context, null, holder.TvTimeStamp, longHoldOptions, null, null, null, (s, eventArgs) => { if (eventArgs.Which == 0) { ConversationsHelper.AddParticipants(false, null, fragment); AddPeople = newParticipants => { if (newParticipants.IsEmpty() == false) { using (var conversationVm = ViewModelFactory.CreateConversationVM(conversation.Id)) { conversationVm.AddContacts(newParticipants); } } }; } else if (eventArgs.Which == 1) { var conversationVm = ViewModelFactory.CreateConversationVM(conversation.Id); ConversationsHelper.NavigateToDetail(conversationVm, null, fragment); CleanupConversation = () => { conversationVm.Dispose(); }; } else if (eventArgs.Which == 2) { ViewModelFactory.CreateConversationVM(conversation.Id).RetractSentMessages(null); } else if (eventArgs.Which == 3) { Conversations.DeleteConversation(conversation.Id); ConversationsUpdated(); } }, false); };
			}
			else
			{
				holder.LongClickHandler = null;
			}

			holder.RegisterClicks();

			holder.TvUsername.Text = conversation.ParticipantsAsString;
			holder.TvPlus.Text = "";
			// A single participant shows that contact's avatar. A group shows its composed avatar
			// with a border, plus either its own name or the participant names with a plus count.
			if (conversation.AllParticipants.Count == 1)
			{
				var contact = Conversations.LookupContact(conversation.AllParticipants[0]);
				holder.IvAvatar.SetAvatar(contact);
			}
			else
			{
				var conversationExtra = Conversations.GetConversationExtra(conversation.Id);
				conversationExtra.BorderAvatar = true;
				holder.IvAvatar.SetImageBitmap(conversationExtra.Avatar.ToBitmap());
				if (!string.IsNullOrEmpty(conversation.Extra.Name))
				{
					holder.TvUsername.Text = conversation.Extra.Name;
					holder.TvPlus.Text = "";
				}
				else
				{
					ApplicationUtilities.SetGroupPlusCountAfterKnownValue(holder.TvPlus, holder.TvUsername, conversation);
				}
			}

			// The unread icon shows for any nonzero count and hides at zero.
			if (conversation.NumberOfNewMessages == 0)
			{
				holder.IvUnreadCount.Visibility = ViewStates.Gone;
			}
			else
			{
				holder.IvUnreadCount.Visibility = ViewStates.Visible;
			}

			// A single opacity from the conversation dims all four text views together.
			holder.TvUsername.Alpha=conversation.OpacityAlpha;
			holder.TvLastMessage.Alpha=conversation.OpacityAlpha;
			holder.TvTimeStamp.Alpha=conversation.OpacityAlpha;
			holder.TvPlus.Alpha=conversation.OpacityAlpha;

			// Cleared first because holders are reused; if nothing below sets it, the row shows no
			// last message.
			holder.TvLastMessage.Text = "";
			ChatInLineMessages alertInLine = default;
			if (conversation.LastMessage != null)
			{
				if (conversation.LastMessage.IsSticker())
				{
					var stickerKey = conversation.LastMessage.ParseStickerKey();
					// A sticker with no cached entry leaves the row with neither text nor picture.
					if (ChatApp.Instance.Cache.StickerCache.TryGetValue(stickerKey, out var stickerData))
					{
						if (string.IsNullOrEmpty(stickerData.Item1))
						{
							return;
						}
						var pic = ApplicationUtilities.GetPic(context, 35, SkiaSharp.SKBitmap.Decode(stickerData.Item1));
						holder.TvLastMessage.SetCompoundDrawablesWithIntrinsicBounds(pic, null, null, null);
					}
				}
				else if (conversation.IsEvdavanChannel && StringExtensions.IsInlineMessage(conversation.LastMessage, ref alertInLine))
				{
					holder.TvLastMessage.Text = alertInLine.InlineMessageTitle();
				}
				else
				{
					// Only the Decrypted and Encrypted states show the message text. Every other
					// state shows the fixed self-destruct phrase, and the two self-destruct states
					// also get the timer icon below.
					holder.TvLastMessage.Text = conversation.LastMessageProtectionState == ProtectionState.Decrypted || conversation.LastMessageProtectionState == ProtectionState.Encrypted ? conversation.LastMessage : "ChatSentSelfDestructMessage".Tr("Sent a self destruct message");
					holder.TvLastMessage.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, null);
					if (conversation.LastMessageProtectionState == ProtectionState.DecryptedSelfDestruct ||
						conversation.LastMessageProtectionState == ProtectionState.EncryptedSelfDestruct)
					{
						// Mutate gives this drawable its own state, so the theme tint does not
						// reach other users of the same resource.
						var drawable = ((BitmapDrawable)ApplicationUtilities.GetPic(context, 14,
							BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.ic_timer).ToSKBitmap())).Mutate();
						drawable.SetColorFilter(
							ApplicationUtilities.GetInstance(holder.ItemView.Context).CurrentTheme.ActionBackgroundColor.GetColor(),
							PorterDuff.Mode.SrcAtop);
						holder.TvLastMessage.SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);
						holder.TvLastMessage.CompoundDrawablePadding = ApplicationUtilities.ConvertDpToPixels(5);
					}
				}
			}

			// A draft replaces the last-message text, but not any icon set above.
			if (conversation.HasDraft)
			{
				holder.TvLastMessage.Text = conversation.Draft;
				holder.TvDraft.Text = "ChatDraft".Tr("Draft");
			}
			else
			{
				holder.TvDraft.Text = "";
			}

			holder.TvTimeStamp.Text = conversation.TimeStamp.ToChatListDateTime();
			// The last row hides its divider; with five rows, position 4 is that row.
			if (position == ItemCount - 1)
				holder.VDivider.Visibility = ViewStates.Invisible;
			else
				holder.VDivider.Visibility = ViewStates.Visible;

			holder.StealthModeExt.SetStealthMode();
		}

		public override int ItemCount => conversationsEnumerable.Count;

		/// <summary>
		/// Clears the sticker or timer icon and the click subscriptions, so the next conversation
		/// bound to this row starts without them.
		/// </summary>
		public override void OnViewRecycled(Java.Lang.Object holder)
		{
			base.OnViewRecycled(holder);
			var h = holder as ConversationsRecyclerViewHolder;
			switch (holder)
			{
				case ConversationsRecyclerViewHolder conversationsRecyclerViewHolder:
					conversationsRecyclerViewHolder.TvLastMessage.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, null);
					break;
			}

			if (h == null)
			{
				return;
			}

			h.UnregisterClicks();
		}
	}
}
