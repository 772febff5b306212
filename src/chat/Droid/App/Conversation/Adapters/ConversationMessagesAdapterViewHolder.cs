// The row holder of ConversationMessagesAdapter (missing from the first commit; only the members that adapter uses, written from it).
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;

namespace chat.Droid.App.Conversation.Adapters
{
    /// <summary>
    /// One message row (item_message): date header, avatar, sender name, the message parts in
    /// LlMessage, the timestamp and the sent indicator.
    /// </summary>
    public class ConversationMessagesAdapterViewHolder : RecyclerView.ViewHolder
    {
        internal StealthModeRecyclerViewHolderExtensions StealthModeExt;
        private View imageMessageView;

        public ConversationMessagesAdapterViewHolder(View itemView) : base(itemView)
        {
            TvHeaderDate = itemView.FindViewById<TextView>(Resource.Id.tv_header_date);
            ContactAvatar = itemView.FindViewById<ImageView>(Resource.Id.item_avatar);
            TvUsername = itemView.FindViewById<TextView>(Resource.Id.tv_username);
            LlMessage = itemView.FindViewById<ViewGroup>(Resource.Id.ll_message);
            RlMessageContent = itemView.FindViewById(Resource.Id.rl_message_content);
            LlTimestampContainer = itemView.FindViewById(Resource.Id.ll_timestamp_container);
            TvTimestamp = itemView.FindViewById<TextView>(Resource.Id.tv_timestamp);
            IvSentIndicator = itemView.FindViewById<ImageView>(Resource.Id.iv_sent_indicator);
        }

        public TextView TvHeaderDate { get; }

        public ImageView ContactAvatar { get; }

        public TextView TvUsername { get; }

        public ViewGroup LlMessage { get; }

        public View RlMessageContent { get; }

        public View LlTimestampContainer { get; }

        public TextView TvTimestamp { get; }

        public ImageView IvSentIndicator { get; }

        /// <summary>
        /// The image part of a message (sticker, GIF or attachment), made once per row;
        /// ImageCanvasView draws into it.
        /// </summary>
        public View ImageMessageView
        {
            get
            {
                if (imageMessageView == null)
                {
                    imageMessageView = LayoutInflater.From(ItemView.Context).Inflate(Resource.Layout.item_message_image, null);
                    ImageCanvasView = imageMessageView.FindViewById(Resource.Id.skcvAnimation);
                }
                return imageMessageView;
            }
        }

        public View ImageCanvasView { get; private set; }

        /// <summary>
        /// The "tap to view" button or the countdown view added under the last message part.
        /// </summary>
        public View ExtraView { get; set; }

        /// <summary>
        /// The frame ImageCanvasView draws, held weakly.
        /// </summary>
        public WeakReference WrBmp { get; set; }

        public View CreateTextMessageView()
        {
            return LayoutInflater.From(ItemView.Context).Inflate(Resource.Layout.item_message_text, null);
        }

        /// <summary>
        /// Clears the parts of the previous message; a countdown view goes back to progressReuse.
        /// </summary>
        public void ResetContent(Stack<View> progressReuse)
        {
            if (ExtraView?.FindViewById(Resource.Id.tvTimeLeft) != null)
            {
                (ExtraView.Parent as ViewGroup)?.RemoveView(ExtraView);
                progressReuse.Push(ExtraView);
            }
            ExtraView = null;
            foreach (var part in new[] {imageMessageView})
            {
                (part?.Parent as ViewGroup)?.RemoveView(part);
            }
            LlMessage.RemoveAllViews();
        }
    }
}
