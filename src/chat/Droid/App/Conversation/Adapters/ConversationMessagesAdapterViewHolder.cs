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
    /// One message row: date header, avatar, sender name, the message parts in LlMessage, the
    /// timestamp and the sent indicator.
    /// </summary>
    public class ConversationMessagesAdapterViewHolder : RecyclerView.ViewHolder
    {
        internal StealthModeRecyclerViewHolderExtensions StealthModeExt;

        public ConversationMessagesAdapterViewHolder(View itemView) : base(itemView)
        {
            // The row's views come from the item_message layout of the conversation job.
            throw new NotImplementedException();
        }

        public TextView TvHeaderDate { get; private set; }

        public ImageView ContactAvatar { get; private set; }

        public TextView TvUsername { get; private set; }

        public ViewGroup LlMessage { get; private set; }

        public View RlMessageContent { get; private set; }

        public View LlTimestampContainer { get; private set; }

        public TextView TvTimestamp { get; private set; }

        public ImageView IvSentIndicator { get; private set; }

        /// <summary>
        /// The image part of a message (sticker, GIF or attachment); ImageCanvasView draws into it.
        /// </summary>
        public View ImageMessageView { get; private set; }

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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears the parts of the previous message; a countdown view goes back to progressReuse.
        /// </summary>
        public void ResetContent(Stack<View> progressReuse)
        {
            throw new NotImplementedException();
        }
    }
}
