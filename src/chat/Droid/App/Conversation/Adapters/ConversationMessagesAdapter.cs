/*
 * Binds a list of ChatMessage entries to RecyclerView rows and builds each row's content on bind.
 * Each row gets a date header, avatar and sender name, a timestamp and a send-status icon. It then
 * gets one or more of a sticker, an inline markdown block, a text bubble, an attachment thumbnail
 * or an animated GIF, or a placeholder when the message is not viewable. New lists arrive through
 * ReceiveMostRecentUpdates, which diffs on a pool thread and applies the result on the UI thread;
 * it reads the RecyclerView stored by OnAttachedToRecyclerView, so attachment must come first.
 * Stickers are registered with an animation coordinator that calls DrawFrame back, GIF view models
 * are kept per adapter position, and attachment thumbnails are matched to the list given to
 * ResetContentAttachments by a counter that each load advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Text.Util;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;
using chat.Droid.App.AttachmentSaver;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Helpers;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.API;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.Utils;
using chat.Shared.ViewModels;
using SkiaSharp;

namespace chat.Droid.App.Conversation.Adapters
{
    /// <summary>
    /// This adapter is use for bind ChatMessage to the corresponding ViewHolder
    /// </summary>
    public class ConversationMessagesAdapter :
        RecyclerView.Adapter, AnimationCoordinator<ConversationMessagesAdapterViewHolder>.AnimationCallback
    {
        private static Logger Log = new Logger(typeof(ConversationMessagesAdapter));

        /// <summary>
        /// Null until OnAttachedToRecyclerView stores it; ReceiveMostRecentUpdates reads its layout
        /// manager.
        /// </summary>
        RecyclerView recyclerView;
        private readonly Context context;
        /// <summary>
        /// Shared platform cache; TryLoadImage asks it for a load task keyed by the attachment's
        /// thumbnail name.
        /// </summary>
        readonly ImageCache<SKBitmap> imageCache = ChatApp.Instance.Platform.ImageCache;

        readonly IConversation conversationVM;
        /// <summary>
        /// Rows are read from this list by position. It is replaced whole on the UI thread, and
        /// ItemCount reports 0 while it is null.
        /// </summary>
        public List<ChatMessage> ChatMessages;
        // The list the last diff led to. ChatMessages takes it only on the UI thread, so an update
        // that starts before the previous one reaches the list is diffed from this one.
        List<ChatMessage> diffedMessages;
        readonly LayoutInflater inflater;

        //so we know when each holder is attempting to load a file-attachment, all the attachments load thumbnails in
        //sequential order simulatenously and for some reason cannot maintain the correct view/attachment relationship
        //wo this!!!
        int contentAttmPosition;
        readonly List<IAttachment> contentAttachments = new List<IAttachment>();

        /// <summary>
        /// Maps an adapter position to the GIF view model animating in that row. A rebind at the
        /// same position suspends the old model before replacing it, and recycling a row suspends
        /// and removes its model.
        /// </summary>
        readonly Dictionary<int, GifViewModel> gifVms = new Dictionary<int, GifViewModel>();

        /// <summary>
        /// Built with this adapter as its callback, so frames for a registered sticker come back
        /// through DrawFrame with the holder that registered it.
        /// </summary>
        internal readonly AnimationCoordinator<ConversationMessagesAdapterViewHolder> coordinator;

        /// <summary>
        /// Pool of timer header views. ResetContent receives it on every bind, and a row in the
        /// Viewing state pops from it before inflating a new header.
        /// </summary>
        readonly Stack<View> progressReuse = new Stack<View>();

        /// <summary>
        /// Tint for the forward icon once OpenedBy has at least one entry.
        /// </summary>
        readonly Color evdavanGold;

        public ConversationMessagesAdapter(Context context, IConversation conversationVM)
        {
            this.context = context;
            // Read once here by parsing the resource's string form, rather than on every bind.
            evdavanGold = Color.ParseColor(context.Resources.GetString(Resource.Color.EvdavanAppGoldColor));
            this.conversationVM = conversationVM;
            coordinator = new AnimationCoordinator<ConversationMessagesAdapterViewHolder>(this);

            inflater = LayoutInflater.From(context);
        }

        /// <summary>
        /// Copies the previous diffed list, diffs it against newList and records newList as the new
        /// base, all on a pool thread. Then, on the UI thread, it swaps ChatMessages, dispatches
        /// the changes, restores the saved scroll state and runs afterUpdate. The returned task
        /// finishes once the UI work is queued, not when it has run.
        /// </summary>
        public async System.Threading.Tasks.Task ReceiveMostRecentUpdates(List<ChatMessage> newList, Action afterUpdate = null)
        {
            await Task.Run(() =>
            {
                // Saved before the diff and restored after the changes are dispatched, so the
                // layout manager returns to the state it had before this update.
                var rvState = recyclerView.GetLayoutManager().OnSaveInstanceState();
                // The copy is the snapshot to diff from. newList itself is stored, not copied, so
                // later changes the caller makes to it also show in diffedMessages.
                var prevList = diffedMessages?.ToList();
                diffedMessages = newList;

                DiffUtil.DiffResult res = DiffUtil.CalculateDiff(new chat.Droid.App.Common.DiffUtilCallback<ChatMessage>(prevList, newList));

                ((Activity)context).RunOnUiThread(() =>
                {
                    // The list swap and the dispatch happen in the same UI-thread step, so the
                    // positions RecyclerView is told about always match ChatMessages.
                    this.ChatMessages = newList;
                    res.DispatchUpdatesTo(this);
                    recyclerView.GetLayoutManager().OnRestoreInstanceState(rvState);
                    afterUpdate?.Invoke();
                });
            });
        }

        /// <summary>
        /// Wired to the timestamp tap. The bounds check covers a holder that has no position
        /// (AdapterPosition is -1) or a list that has shrunk. Only a message in the Error state
        /// triggers RetrySend, which takes no message argument.
        /// </summary>
        void MessageStatusClicked(RecyclerView.ViewHolder holder)
        {
            if (holder.AdapterPosition >= 0 &&
                holder.AdapterPosition < this.ChatMessages.Count)
            {
                if (this.ChatMessages[holder.AdapterPosition].Status == MessageStatus.Error)
                {
                    this.conversationVM.RetrySend();
                }
            }
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Kept for ReceiveMostRecentUpdates, which saves and restores the layout manager state
            // through it.
            this.recyclerView = recyclerView;
        }

        /// <summary>
        /// Passed to InlineHelper.FromMarkDown as the handler for actions in inline messages; the
        /// action string goes unchanged to the view model.
        /// </summary>
        void InlineAction(string action)
        {
            conversationVM.PerformStandardAction(action);
        }

        /// <summary>
        /// Every row inflates the same layout, whatever the viewType. Listeners are attached once
        /// per holder and read the holder's position when clicked, so they stay correct after the
        /// holder is rebound.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = inflater.Inflate(Resource.Layout.item_message, parent, false);
            var vh = new ConversationMessagesAdapterViewHolder(view);

            vh.TvTimestamp.SetOnClickListener(new Framework.ViewClickListener(() =>
            {
                this.MessageStatusClicked(vh);
            }));
            // A long press opens the message through ConversationActivity, so the adapter's
            // context must be that activity or the cast throws.
            vh.ItemView.LongClick += (sender, e) =>
            {
                if (vh.AdapterPosition >= 0 && vh.AdapterPosition < ChatMessages.Count)
                {
                    ((ConversationActivity)context).OpenMessage(ChatMessages[vh.AdapterPosition]);
                }
            };

            return vh;
        }

        /// <summary>
        /// Rebuilds the whole row on every bind, because the holder may still carry content from
        /// another message. The steps run in this order: reset the holder, then the header and
        /// avatar, then the timestamp and status icon, then the content views for the protection
        /// state, and finally the layout parameters of every content child plus any protection
        /// extra view.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var message = this.ChatMessages[position];
            var protectionStatus = conversationVM.GetProtectionStatus(message);
            var chatTheme = ChatApp.Instance.ThemeManager.CurrentTheme;
            if (holder is ConversationMessagesAdapterViewHolder messageHolder)
            {
                // Unregistering comes before the reset, so a reused holder stops getting sticker
                // frames meant for its previous message.
                coordinator.UnregisterSticker(messageHolder);
                messageHolder.ResetContent(this.progressReuse);

                var isMessageFromMe = conversationVM.IsMessageFromMe(message);
                var sender = conversationVM.LookupContactByHash(message.SenderPubHash);
                var textOutgoingColor = chatTheme.NavigationForegroundColor;
                var textColor = ThemeHelper.GetColor(textOutgoingColor, 0);
                // The same RGB as the text colour with alpha 0xAA (170 of 255, about 67% opacity),
                // used for the timestamp on non-regular messages and for muted text.
                var secondaryColor = ThemeHelper.GetColor(new ThemeColor(textOutgoingColor.R, textOutgoingColor.G, textOutgoingColor.B, 0xAA), 0);
                // Dimension resources resolve to pixels as floats; casting to int truncates them,
                // so 16.8 becomes 16.
                var horizMargin = (int)context.Resources.GetDimension(Resource.Dimension.chat_messages_adapter_horiz_margin);
                var vertMargin = (int)context.Resources.GetDimension(Resource.Dimension.chat_messages_adapter_vert_margin);
                var imageMessageDim = (int)context.Resources.GetDimension(Resource.Dimension.chat_image_width_height);
                var imageCanvasDim = (int)context.Resources.GetDimension(Resource.Dimension.chat_image_canvas_width_height);

                if (!string.IsNullOrEmpty(message.DateHeader))
                {
                    messageHolder.TvHeaderDate.Visibility = ViewStates.Visible;
                    messageHolder.TvHeaderDate.SetTextColor(textColor);
                    messageHolder.TvHeaderDate.Text = message.DateHeader;
                }
                else
                {
                    messageHolder.TvHeaderDate.Visibility = ViewStates.Gone;
                }

                // Both are hidden first, so a reused row never keeps the avatar or name of the
                // message it showed before.
                messageHolder.ContactAvatar.Visibility = ViewStates.Gone;
                messageHolder.TvUsername.Visibility = ViewStates.Gone;

                // Only incoming Regular messages show an avatar. When IsAvatar is set the avatar
                // is shown, and the name is shown too if the sender hash resolves to a contact.
                if (!isMessageFromMe && message.Data.MessageType == MessageType.Regular)
                {
                    if (message.IsAvatar)
                    {
                        ApplicationUtilities.SetAvatar(messageHolder.ContactAvatar, sender);
                        messageHolder.ContactAvatar.Visibility = ViewStates.Visible;

                        if (sender != null)
                        {
                            messageHolder.TvUsername.Visibility = ViewStates.Visible;
                            messageHolder.TvUsername.SetTextColor(textColor);
                            messageHolder.TvUsername.Text = sender.DisplayName;
                        }
                    }
                    else
                    {
                        // Invisible rather than Gone keeps the avatar's width, so this bubble
                        // lines up with the one above that shows the avatar.
                        messageHolder.ContactAvatar.Visibility = ViewStates.Invisible;
                    }
                }

                // Cast with as: if the container's parameters are not LinearLayout.LayoutParams,
                // this is null and the gravity assignment below throws.
                var layoutParams = messageHolder.LlTimestampContainer.LayoutParameters as LinearLayout.LayoutParams;
                // System (Evdavan) messages are centred. Otherwise the timestamp row follows the
                // side of the bubble.
                if (message.Data.MessageType == MessageType.Evdavan)
                {
                    layoutParams.Gravity = GravityFlags.CenterHorizontal;
                }
                else if (!isMessageFromMe)
                {
                    layoutParams.Gravity = GravityFlags.Start;
                }
                else
                {
                    layoutParams.Gravity = GravityFlags.End;
                }

                this.ShowSentIndicatorType(message, messageHolder, chatTheme);

                // Regular messages use the full text colour and other types use the faded one. The
                // text becomes "Sending" or a tap-to-retry prompt for those states, and the
                // message's TimeString otherwise; tapping in the Error state reaches
                // MessageStatusClicked.
                messageHolder.TvTimestamp.SetTextColor(message.Data.MessageType == MessageType.Regular ? textColor : secondaryColor);
                messageHolder.TvTimestamp.Text = message.Status == MessageStatus.Sending ? "sending_pause".Tr("Sending") :
                     message.Status == MessageStatus.Error ? "ChatErrorSendingMessage".Tr("Message Not Sent. Tap To Retry.") : message.TimeString;

                // The tailed bubble is used only for incoming messages that show an avatar. The
                // sticker and inline branches turn it off, and an attachment uses it only when it
                // is the first content child.
                var showingTip = !isMessageFromMe && message.IsAvatar;
                // The side the content hugs. Inline and Evdavan text messages change it to centre,
                // and the loop below applies it to every child.
                var messageGravity = isMessageFromMe ? GravityFlags.End : GravityFlags.Start;

                // A viewable message gets its real content, and any other message gets one
                // placeholder bubble with the status text.
                if (protectionStatus.IsViewable)
                {
                    // Filled through the ref argument when IsInlineMessage recognises the message.
                    ChatInLineMessages inline = default(ChatInLineMessages);
                    if (message.IsSticker)
                    {
                        showingTip = false;
                        // The sticker shows in the image view as a square canvas of
                        // chat_image_width_height with no bubble. Its frames do not load here: the
                        // key parsed from the message text goes to the coordinator, which later
                        // drives DrawFrame.
                        var _ = messageHolder.ImageMessageView;
                        var lp = messageHolder.ImageCanvasView.LayoutParameters;
                        if (lp != null)
                        {
                            lp.Width = imageMessageDim;
                            lp.Height = imageMessageDim;
                        }
                        SetMessageItemBackground(_, isMessageFromMe, false, noBg: true);
                        ((LinearLayout)messageHolder.LlMessage).AddView(_);

                        var key = ApplicationUtilities.ParseStickerKey(message.Text);
                        coordinator.RegisterSticker(key, messageHolder);
                    }
                    else if (message.IsInlineMessage(ref inline))
                    {
                        // The markdown is rendered into a fresh LinearLayout whose actions route
                        // to InlineAction. The avatar is hidden even if it was shown above, and
                        // the block gets the incoming-style bubble and is centred.
                        showingTip = false;
                        messageHolder.ContactAvatar.Visibility = ViewStates.Gone;

                        var markdown = inline.InLineMessageMarkdown();
                        var bcg = new LinearLayout(context);
                        global::chat.Droid.App.Common.Helpers.InlineHelper.FromMarkDown(bcg, markdown, InlineAction);

                        SetMessageItemBackground(bcg, false, false, false);

                        // Double the side pad on every edge; a chat_side_pad of 8px gives 16px of
                        // padding on each side.
                        var pad = (int)context.Resources.GetDimension(Resource.Dimension.chat_side_pad) * 2;
                        bcg.SetPadding(pad, pad, pad, pad);

                        ((LinearLayout)messageHolder.LlMessage).AddView(bcg);
                        messageGravity = GravityFlags.CenterHorizontal;
                    }
                    else if (!string.IsNullOrEmpty(message.Text) && !message.IsGif)
                    {
                        var messageView = messageHolder.CreateTextMessageView();
                        var messageTextView = messageView.FindViewById<TextView>(Resource.Id.chat_message_view);
                        var messageForwardView = messageView.FindViewById<ImageView>(Resource.Id.message_forward_view);
                        // Hidden by default; only the Preview state below shows it.
                        messageForwardView.Visibility = ViewStates.Gone;

                        // System messages get the muted colour, the timestamp's size, no
                        // auto-linking and centred placement.
                        if (message.Data.MessageType == MessageType.Evdavan)
                        {
                            messageTextView.SetTextColor(secondaryColor);
                            messageTextView.SetTextSize(ComplexUnitType.Px, messageHolder.TvTimestamp.TextSize);
                            messageTextView.Visibility = ViewStates.Visible;
                            messageTextView.AutoLinkMask = 0;
                            messageGravity = GravityFlags.CenterHorizontal;
                        }
                        else
                        {
                            messageTextView.SetTextColor(textColor);
                            // Regular text uses the date header's size and links every pattern
                            // kind that Linkify knows.
                            messageTextView.SetTextSize(ComplexUnitType.Px, messageHolder.TvHeaderDate.TextSize);
                            messageTextView.Visibility = ViewStates.Visible;
                            messageTextView.AutoLinkMask = MatchOptions.All;

                            // In Preview the forward icon is shown gold once anyone has opened the
                            // message, and in the text colour before that.
                            if (protectionStatus.State == ProtectionState.Preview)
                            {
                                if (message.Data.OpenedBy != null && message.Data.OpenedBy.Any())
                                    messageForwardView.Drawable?.SetColorFilter(evdavanGold, PorterDuff.Mode.SrcAtop);
                                else
                                    messageForwardView.Drawable?.SetColorFilter(textColor, PorterDuff.Mode.SrcAtop);
                                messageForwardView.Visibility = ViewStates.Visible;
                            }
                        }

                        // The Evdavan flag goes in as noBg, so system messages draw with no bubble
                        // and no padding.
                        SetMessageItemBackground(messageView, isMessageFromMe, showingTip, 
                            message.Data.MessageType == MessageType.Evdavan);

                        // Text lines are only ever centred or start-aligned; a bubble placed at
                        // the end still starts its lines at the start edge.
                        messageTextView.Gravity = messageGravity == GravityFlags.CenterHorizontal ? GravityFlags.CenterHorizontal : GravityFlags.Start;
                        ((LinearLayout)messageHolder.LlMessage).AddView(messageView);
                        if (messageView.LayoutParameters is LinearLayout.LayoutParams ll)
                        {
                            ll.Gravity = messageGravity;
                        }
                        messageTextView.Text = message.Text;
                        messageView.RequestLayout();

                        // Posted so the resize runs after this layout pass, when the content's
                        // measured height is known.
                        messageView.Post(() =>
                        {
                            this.ResizeMessageContentWhereAppropriate(messageHolder);
                        });
                    }

                    // Can run after the text branch, so one row may hold a text bubble and then
                    // the attachment. The image canvas is set to the square
                    // chat_image_canvas_width_height.
                    if (message.Attachment != null)
                    {
                        var _ = messageHolder.ImageMessageView;
                        var messageAttachmentLayoutParams = messageHolder.ImageCanvasView.LayoutParameters;
                        if (messageAttachmentLayoutParams != null)
                        {
                            messageAttachmentLayoutParams.Width = imageCanvasDim;
                            messageAttachmentLayoutParams.Height = imageCanvasDim;
                        }
                        var messageForwardView = _.FindViewById<ImageView>(Resource.Id.image_forward_view);
                        messageForwardView.Visibility = ViewStates.Gone;
                        if (protectionStatus.State == ProtectionState.Preview)
                        {
                            if (message.Data.OpenedBy != null && message.Data.OpenedBy.Any())
                                messageForwardView.Drawable?.SetColorFilter(evdavanGold, PorterDuff.Mode.SrcAtop);
                            else
                                messageForwardView.Drawable?.SetColorFilter(textColor, PorterDuff.Mode.SrcAtop);
                            messageForwardView.Visibility = ViewStates.Visible;
                        }
                        // The tail goes on the attachment only if it is the first content child.
                        // For example, with text plus an attachment the text bubble is already
                        // added, ChildCount is 1, and the attachment gets the default bubble.
                        SetMessageItemBackground(_, isMessageFromMe, showingTip && messageHolder.LlMessage.ChildCount == 0);

                        ((LinearLayout)messageHolder.LlMessage).AddView(_);
                        messageHolder.ImageCanvasView.SetOnClickListener(new Framework.ViewClickListener(() =>
                        {
                            ShowImage(message);
                        }));

                        // Starts the asynchronous thumbnail load, which draws into the holder when
                        // it completes.
                        TryLoadImage(message, messageHolder);
                    }

                    // Sets the platform's GIF quality to Medium, a shared setting, whenever any
                    // GIF row binds and the platform is an AndroidPlatform.
                    if (message.IsGif)
                    {
                        var platform = ChatApp.Instance.Platform as AndroidPlatform;
                        if (platform != null)
                        {
                            platform.GifSearchQuality = GifQuality.Medium;
                        }

                        var vm = new GifViewModel(message.Text, 100, 30);
                        // TryAdd fails when an earlier bind left a model at this position. That
                        // model is suspended before it is replaced, so two models never animate
                        // one row.
                        if (!gifVms.TryAdd(position, vm))
                        {
                            gifVms.TryGetValue(position, out var prevVm);
                            prevVm?.Suspend(true);
                            gifVms.Remove(position);
                            gifVms.Add(position, vm);
                        }

                        var _ = messageHolder.ImageMessageView;
                        _.FindViewById<ImageView>(Resource.Id.image_forward_view).Visibility = ViewStates.Gone;
                        SetMessageItemBackground(_, isMessageFromMe, false, noBg: true);
                        ((LinearLayout)messageHolder.LlMessage).AddView(_);

                        var lp = messageHolder.ImageCanvasView.LayoutParameters;
                        if (lp != null)
                        {
                            // The width is half the screen's short side: the height in landscape,
                            // the width otherwise. A 1080x1920 portrait screen gives 540px. A
                            // height of -2 (wrap content) holds until the first frame sets a real
                            // one.
                            lp.Width = (int)((((ConversationActivity)context).IsLandscape ? context.Resources.DisplayMetrics.HeightPixels : context.Resources.DisplayMetrics.WidthPixels) * 0.5);
                            lp.Height = -2;

                            // Runs on each new frame. It ignores frames once the holder shows
                            // another position or the model is suspending. It keeps the frame's
                            // aspect ratio: height = frameHeight * width / frameWidth, so a
                            // 200x150 frame at width 540 gives 150*540/200 = 405, with integer
                            // division truncating.
                            vm.OnUpdateFrame += () =>
                            {
                                if (position != messageHolder.AdapterPosition) return;
                                if (vm.IsSuspended || vm.IsSuspending) return;
                                if (vm.Bitmaps != null)
                                {
                                    var dstWidth = vm.Bitmaps[0].Height * lp.Width / vm.Bitmaps[0].Width;
                                    if (lp.Height != dstWidth)
                                    {
                                        lp.Height = dstWidth;
                                        messageHolder.ImageCanvasView.RequestLayout();
                                    }
                                    this.ResizeMessageContentWhereAppropriate(messageHolder);
                                }
                                // The holder keeps only a weak reference to the current frame, and
                                // invalidating the canvas makes it redraw from that reference.
                                messageHolder.WrBmp = vm.Bitmaps != null ? new WeakReference(vm.Bitmaps[vm.CurrentFrame]) : null;
                                if (vm.Bitmaps != null)
                                {
                                    messageHolder.ImageCanvasView.Invalidate();
                                }
                            };
                        }
                    }
                }
                else
                {
                    // Placeholder for a message that is not viewable. It shows the protection
                    // status text in muted colour at 14sp, with the forward icon tinted and an
                    // incoming-style bubble.
                    var messageView = messageHolder.CreateTextMessageView();
                    var messageTextView = messageView.FindViewById<TextView>(Resource.Id.chat_message_view);
                    var forwardMessageImageView = messageView.FindViewById<ImageView>(Resource.Id.message_forward_view);
                    this.SetMessageItemBackground(messageView, false, showingTip);
                    forwardMessageImageView.Visibility = ViewStates.Visible;
                    forwardMessageImageView.Drawable?.SetColorFilter(textColor, PorterDuff.Mode.SrcAtop);
                    messageTextView.SetTextColor(secondaryColor);
                    // Scaled pixels are converted by hand: with a ScaledDensity of 3.0 this gives
                    // 42px.
                    messageTextView.SetTextSize(ComplexUnitType.Px, 14 * context.Resources.DisplayMetrics.ScaledDensity);
                    messageTextView.Gravity = GravityFlags.Start;

                    ((LinearLayout)messageHolder.LlMessage).AddView(messageView);
                    if (messageView.LayoutParameters is LinearLayout.LayoutParams ll)
                    {
                        ll.Gravity = GravityFlags.Start;
                    }
                    messageTextView.Text = protectionStatus.StatusText;
                }

                // Normalises every content child: wrap-content size, the chosen gravity, and a
                // margin only on the side away from the bubble's edge. Children after the first
                // are spaced by vertMargin.
                var numChildren = messageHolder.LlMessage.ChildCount;
                if (numChildren > 0)
                {
                    for (var i = 0; i < numChildren; i++)
                    {
                        if (messageHolder.LlMessage.GetChildAt(i).LayoutParameters is LinearLayout.LayoutParams child)
                        {
                            child.Width = -2;
                            child.Height = -2;
                            child.Gravity = messageGravity;
                            // An end-aligned child gets horizMargin at its start. The first child
                            // of a tailed bubble is pulled 20px toward the start edge, and
                            // everything else gets 0.
                            child.MarginStart = messageGravity == GravityFlags.End ? horizMargin :
                                (showingTip && i == 0) ? -20 : 0;
                            child.MarginEnd = messageGravity == GravityFlags.Start ? horizMargin : 0;

                            if (i > 0) {
                                child.TopMargin = vertMargin;
                            }
                        }
                    }

                    // A Protected message gets a borderless "tap to view" button inside its last
                    // content child, which must be a ViewGroup for the cast to work.
                    if (protectionStatus.State == ProtectionState.Protected)
                    {
                        var button = new Button(context);
                        button.Background = null;
                        button.SetPadding(vertMargin, vertMargin, vertMargin, 0);
                        button.SetMinHeight(0);
                        button.SetMinimumHeight(0);
                        button.Text = "ChatTapToView".Tr();
                        button.SetTextColor(ThemeHelper.GetColor(chatTheme.ActionBackgroundColor, 0));
                        button.SetTextSize(ComplexUnitType.Px, 14 * context.Resources.DisplayMetrics.ScaledDensity);
                        button.Click += (object s, EventArgs args) =>
                        {
                            // The click uses the message this button was bound for, so it stays
                            // right when the list shifts after this bind.
                            var _message = message;
                            conversationVM.DisplayProtectedMessage(_message);
                        };

                        (messageHolder.LlMessage.GetChildAt(numChildren - 1) as ViewGroup).AddView(button);
                        // Records the added view on the holder as its extra view.
                        messageHolder.ExtraView = button;
                        if (button.LayoutParameters is LinearLayout.LayoutParams child)
                        {
                            child.Width = -2;
                            child.Height = -2;
                            child.Gravity = GravityFlags.CenterHorizontal;
                        }
                    }
                    else if (protectionStatus.State == ProtectionState.Viewing && !isMessageFromMe)
                    {
                        View covView = null;

                        if (!progressReuse.TryPop(out covView))
                        {
                            covView = inflater.Inflate(Resource.Layout.item_message_chat_header_view, null);
                            var view = covView.FindViewById<ImageView>(Resource.Id.ivTimer);
                            // Mutate gives this view its own drawable state, so the colour filter
                            // does not carry over to other drawables loaded from ic_round_clock.
                            var drawable = ContextCompat.GetDrawable(context, Resource.Drawable.ic_round_clock).Mutate();
                            drawable.SetColorFilter(ThemeHelper.GetColor(chatTheme.ActionBackgroundColor, 0), PorterDuff.Mode.SrcAtop);
                            view.SetImageDrawable(drawable);
                        }

                        var pbTimeLeft = covView.FindViewById<ProgressBar>(Resource.Id.progressBar);
                        pbTimeLeft.ProgressBackgroundTintList = ColorStateList.ValueOf(secondaryColor);
                        var tvTimeLeft = covView.FindViewById<TextView>(Resource.Id.tvTimeLeft);
                        tvTimeLeft.SetTextColor(textColor);

                        var parent = messageHolder.LlMessage.GetChildAt(numChildren - 1) as ViewGroup;
                        parent.AddView(covView);
                        if (covView.LayoutParameters is LinearLayout.LayoutParams layout)
                        {
                            // Full width of the content child (-1 is match parent); the parent
                            // also takes the header's minimum width so the countdown is not
                            // squeezed.
                            layout.Width = -1;
                            layout.Height = -2;
                            layout.TopMargin = vertMargin;
                            var minw = covView.MinimumWidth;
                            parent.SetMinimumWidth(minw);
                        }
                        this.SetProgress(tvTimeLeft, pbTimeLeft, protectionStatus);
                        covView.RequestLayout();

                        messageHolder.ExtraView = covView;
                    }
                }
            }
        }

        /// <summary>
        /// Applies only when the conversation has more than one active participant, and only for a
        /// Preview message or your own message in the Viewing state. It then appends a "View
        /// Detail" row to the given group. The row reuses the timer header layout with the progress
        /// bar removed and the text centred vertically.
        /// </summary>
        void MakeViewDetailIfIsGroupAndMyMessage(View viewGroupAsView, ChatMessage message)
        {
            var prot = conversationVM.GetProtectionStatus(message);
            if (conversationVM.Conversation.ActiveParticipants.Length > 1)
            {
                if (prot.State == ProtectionState.Preview ||
                    (conversationVM.IsMessageFromMe(message) && prot.State == ProtectionState.Viewing))
                {
                    if (viewGroupAsView is ViewGroup vg)
                    {
                        // The timerContainer id marks a row that was added earlier, so repeated
                        // calls add it once.
                        if (vg.FindViewById(Resource.Id.timerContainer) != null) return;
                        var containerBottomMargin = ApplicationUtilities.ConvertDpToPixels(5);
                        var view = inflater.Inflate(Resource.Layout.item_message_chat_header_view, null);
                        var tvTimeLeft = view.FindViewById<TextView>(Resource.Id.tvTimeLeft);

                        var container = view.FindViewById<RelativeLayout>(Resource.Id.timerContainer);

                        var ivTimer = view.FindViewById<ImageView>(Resource.Id.ivTimer);
                        ivTimer.SetImageResource(Resource.Drawable.ic_round_clock);
                        ivTimer.SetColorFilter(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(viewGroupAsView.Context).CurrentTheme.TextColor, 0), PorterDuff.Mode.SrcAtop);

                        tvTimeLeft.SetSingleLine(true);
                        ((RelativeLayout.LayoutParams)tvTimeLeft.LayoutParameters).RemoveRule(LayoutRules.AlignParentTop);
                        ((RelativeLayout.LayoutParams)tvTimeLeft.LayoutParameters).AddRule(LayoutRules.CenterVertical);

                        tvTimeLeft.Text = "ChatViewDetail".Tr("View Detail");
                        tvTimeLeft.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(viewGroupAsView.Context).CurrentTheme.TextColor, 0));

                        var pbTimeLeft = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
                        container.RemoveView(pbTimeLeft);
                        view.SetPadding(0, containerBottomMargin, 0, containerBottomMargin);
                        vg.AddView(view);

                        ((LinearLayout.LayoutParams)view.LayoutParameters).SetMargins(0, ApplicationUtilities.ConvertDpToPixels(5), 0, 0);

                        vg.Post(() =>
                        {
                            string tex;
                            // Posted so the text can be measured after layout. The needed width is
                            // the text width plus the icon's intrinsic width plus 20dp: 120px of
                            // text, a 48px icon and 60px (20dp at density 3) need 228px, and a
                            // narrower group is widened to that.
                            float expectedWidth = tvTimeLeft.Paint.MeasureText(tex = tvTimeLeft.Text, 0, tex.Length) + ivTimer.Drawable.IntrinsicWidth + ApplicationUtilities.ConvertDpToPixels(20);
                            if (vg.Width < expectedWidth)
                                vg.SetMinimumWidth((int)expectedWidth);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The load task fetches the thumbnail stream from the view model. OnLoad then picks the
        /// bitmap to show, and Consumer hands it to the holder. Any attachment that is not a
        /// ContentAttachment yields null.
        /// </summary>
        void TryLoadImage(ChatMessage message, ConversationMessagesAdapterViewHolder messageHolder)
        {
            //we try to load the message image
            var imageKey = message.Attachment.ThumbnailImageName;
            // This message takes its place in contentAttachments here, in the order the messages
            // ask for their thumbnails, whatever order the loads finish in. Places past the end
            // of the list load null.
            var attmPosition = contentAttmPosition++;
            imageCache.GetImageCacheTask(imageKey).LoadStream(() => conversationVM.GetThumbnail(message.Attachment))
                .OnLoad(() => {
                    if (attmPosition < contentAttachments.Count)
                    {
                        IAttachment attachment = contentAttachments[attmPosition];
                        if (attachment is ContentAttachment _ca)
                        {
                            // Non-image attachments return their thumbnail at once. An image
                            // returns it at once only if the gallery cache already holds the file;
                            // otherwise the download is started and waited on.
                            if (message.Attachment.AttachmentType() == ChatAttachmentType.Image)
                            {
                                var cache = conversationVM.GalleryCache;
                                if (cache.HasLocalAttachment(message.Attachment.Id))
                                {
                                    return _ca.Thumbnail;
                                }
                                else
                                {
                                    SKBitmap bitmap = null;

                                    //we will download the image now
                                    var imageDownloadTask = cache.DownloadAttachment(message.Attachment.Id);
                                    if (imageDownloadTask != null)
                                    {
                                        // TakeWhile ends the sequence at the first completed
                                        // status. Only a status of exactly Completed sets the
                                        // bitmap, and any other completed status leaves it null.
                                        // If the very first update is already completed, the
                                        // sequence is empty, and DefaultIfEmpty keeps Wait from
                                        // throwing on an empty sequence.
                                        cache.GetTransferProgress(imageDownloadTask)
                                                .Select(x =>
                                                {
                                                    if (x.Status.IsCompleted() && x.Status == StorageTransferStatus.Completed)
                                                    {
                                                        bitmap = _ca.Thumbnail;
                                                    }
                                                    else
                                                    {
                                                        bitmap = null;
                                                    }
                                                    return x;
                                                })
                                                //we want to keep receiving updates until we finish downloading, so
                                                //we only exit when the result is a completed state
                                            .TakeWhile(x => !x.Status.IsCompleted())
                                            .DefaultIfEmpty().Wait();
                                    }

                                    // The loader runs off the UI thread, so it waits above for the
                                    // download to end; bitmap is set only if it completed.
                                    return bitmap;
                                }
                            }
                            else
                            {
                                return _ca.Thumbnail;
                            }
                        }
                    }

                    return null;
                })
                .Consumer(x => {
                    // The result, which may be null, is held weakly, and the canvas is invalidated
                    // to redraw from it.
                    messageHolder.WrBmp = new WeakReference(x);
                    messageHolder.ImageCanvasView.Invalidate();
                });
        }

        /// <summary>
        /// Restarts the counter at 0 and replaces the list. Thumbnail loads started after this take
        /// places from the start of the new list, and with null the list is left empty, so every
        /// such load yields null.
        /// </summary>
        public void ResetContentAttachments(List<IAttachment> attachments)
        {
            contentAttmPosition = 0;
            contentAttachments.Clear();
            if (attachments != null)
                contentAttachments.AddRange(attachments);
        }

        /// <summary>
        /// The activity's IsOpeningAttachment flag blocks repeated taps: this sets it before
        /// launching the viewer, and while it stays set further taps return at once. The intent
        /// carries a snapshot of the container view as a background.
        /// </summary>
        void ShowImage(ChatMessage message)
        {
            if (message.Attachment != null)
            {
                if (((ConversationActivity)context).IsOpeningAttachment)
                    return;
                ((ConversationActivity)context).IsOpeningAttachment = true;
                var activity = context as Activity;
                Intent intent = AttachmentSaverActivity.NewIntent(activity, message.Data, conversationVM, ApplicationUtilities.SnapBackgroundView(activity, activity.Window.DecorView.RootView.FindViewById<CoordinatorLayout>(Resource.Id.container)));
                context.StartActivity(intent);
            }
        }

        // We do this because the message view can change dimensions as the user zooms or rotates the phone itself post layout pass,
        // we don't want to show empty space
        // (simply check if the message and attachment layout heights are un-matched, then match if needed)
        void ResizeMessageContentWhereAppropriate(ConversationMessagesAdapterViewHolder messageHolder)
        {
            // Child 1 of the content layout takes the measured height of child 0. For example, a
            // child 0 of 240px with child 1 set to 200 makes child 1 240 and requests layout. When
            // the heights already match nothing is requested, so calling this on every GIF frame
            // costs little.
            if (((RelativeLayout)messageHolder.RlMessageContent).GetChildAt(1).LayoutParameters is RelativeLayout.LayoutParams _lp)
            {
                if (_lp.Height != ((RelativeLayout)messageHolder.RlMessageContent).GetChildAt(0).Height)
                {
                    _lp.Height = ((RelativeLayout)messageHolder.RlMessageContent).GetChildAt(0).Height;
                    ((RelativeLayout)messageHolder.RlMessageContent).GetChildAt(1).RequestLayout();
                }
            }
        }

        /// <summary>
        /// Only your own non-system messages show an icon, one per status (sent, delivered, error,
        /// sending). Any other status hides it.
        /// </summary>
        void ShowSentIndicatorType(ChatMessage message, ConversationMessagesAdapterViewHolder holder, ITheme theme)
        {
            if (!conversationVM.IsMessageFromMe(message) || message.Data.MessageType == MessageType.Evdavan)
            {
                holder.IvSentIndicator.Visibility = ViewStates.Gone;

                return;
            }

            var ivSentIndicator = holder.IvSentIndicator;
            ivSentIndicator.Visibility = ViewStates.Visible;
            switch (message.Status)
            {
                case MessageStatus.Sent:
                    ivSentIndicator.SetImageResource(Resource.Drawable.arrow_done);
                    break;
                case MessageStatus.Delivered:
                    ivSentIndicator.SetImageResource(Resource.Drawable.arrow_done_all);
                    break;
                case MessageStatus.Error:
                    ivSentIndicator.SetImageResource(Resource.Drawable.ic_exclamation_circle);
                    break;
                case MessageStatus.Sending:
                    ivSentIndicator.SetImageResource(Resource.Drawable.sand_clock);
                    break;
                default:
                    ivSentIndicator.Visibility = ViewStates.Gone;
                    break;

            }
            // Tinted in the navigation foreground colour in every branch. Drawable can be null
            // when no image was ever set, hence the null-conditional call.
            ivSentIndicator.Drawable?.SetColorFilter(ThemeHelper.GetColor(theme.NavigationForegroundColor, 0), PorterDuff.Mode.SrcAtop);
        }

        /// <summary>
        /// Chooses one of three looks. With noBg there is no background and no padding. With
        /// showTip the bubble has a tail and 15dp of padding on the start side instead of 10dp.
        /// Otherwise the bubble has 10dp on every side. At density 2, 10dp is 20px and 15dp is
        /// 30px.
        /// </summary>
        void SetMessageItemBackground(View messageItem, bool isMessageFromMe, bool showTip = false, bool noBg = false)
        {
            var padHoriz = ApplicationUtilities.ConvertDpToPixels(10);
            var padHorizExtra = ApplicationUtilities.ConvertDpToPixels(15);
            var padVert = ApplicationUtilities.ConvertDpToPixels(10);
            if (noBg)
            {
                messageItem.Background = null;
                messageItem.SetPadding(0, 0, 0, 0);
            }
            else
                if (showTip)
            {
                messageItem.Background = ContextCompat.GetDrawable(context, Resource.Drawable.chatmsg_outline_tip);
                // The wider padding goes on the left in left-to-right layouts and on the right in
                // right-to-left ones.
                if (context.Resources.Configuration.LayoutDirection == LayoutDirection.Rtl)
                {
                    messageItem.SetPadding(
                        padHoriz,
                        padVert,
                        padHorizExtra,
                        padVert
                    );
                }
                else
                {
                    messageItem.SetPadding(
                        padHorizExtra,
                        padVert,
                        padHoriz,
                        padVert
                    );
                }
            }
            else
            {
                messageItem.Background = ContextCompat.GetDrawable(context, Resource.Drawable.chatmsg_outline_default);
                messageItem.SetPadding(
                    padHoriz,
                    padVert,
                    padHoriz,
                    padVert
                );
            }

            if (messageItem.Background != null)
            {
                // Bubbles are filled black and made translucent: alpha 64 of 255 (about 25%) for
                // your own messages and 128 (about 50%) for others.
                messageItem.Background.SetColorFilter(Color.Black, PorterDuff.Mode.SrcAtop);
                messageItem.Background.SetAlpha(isMessageFromMe ? 64 : 128);
            }
        }

        public void SetProgress(TextView tvTimeLeft, ProgressBar pbTimeLeft, ProtectionStatus protectionStatus)
        {
            // The fraction becomes a whole percentage truncated toward zero: 0.456 gives 45. The
            // bar's tint is picked from the same fraction.
            pbTimeLeft.Progress = (int)(protectionStatus.RemainingTimeFraction * 100);
            var progressColor = ((float)protectionStatus.RemainingTimeFraction).ProgressColor();
            pbTimeLeft.ProgressTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(progressColor, 0));
            tvTimeLeft.Text = protectionStatus.StatusText;
        }

        /// <summary>
        /// Holds, for each attached row's adapter position, a callback that reapplies stealth mode
        /// to that row.
        /// </summary>
        public Dictionary<int, Action> StealthActions = new Dictionary<int, Action>();

        void RemoveStealthActions(ConversationMessagesAdapterViewHolder vh)
        {
            // Removes the entry under the holder's current position, if there is one.
            if (this.StealthActions.TryGetValue(vh.AdapterPosition, out var _))
                this.StealthActions.Remove(vh.AdapterPosition);
        }

        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);
            if (holder is ConversationMessagesAdapterViewHolder vh)
            {
                // A positive position is required, so row 0 and holders with no position (-1) get
                // no entry and no stealth call.
                if (vh.AdapterPosition > 0)
                {
                    // Removing first lets the Add below succeed when a key for this position
                    // already exists; Dictionary.Add throws on a duplicate key.
                    RemoveStealthActions(vh);

                    this.StealthActions.Add(vh.AdapterPosition, () =>
                    {
                        vh.StealthModeExt?.SetStealthMode();
                    });
                    // Stealth mode is applied right away as well as being stored for later calls.
                    vh.StealthModeExt?.SetStealthMode();
                }
            }
        }

        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            base.OnViewDetachedFromWindow(holder);

            if (holder is ConversationMessagesAdapterViewHolder vh)
            {
                RemoveStealthActions(vh);
            }
        }

        public override void OnViewRecycled(Java.Lang.Object o)
        {
            // Stops sticker frames for this holder, then suspends and drops the GIF model stored
            // under the holder's current position.
            if (o is ConversationMessagesAdapterViewHolder vh)
            {
                coordinator.UnregisterSticker(vh);

                gifVms.TryGetValue(vh.AdapterPosition, out var vm);
                if (vm != null)
                {
                    vm.Suspend(true);
                    gifVms.Remove(vh.AdapterPosition);
                }
            }
        }

        /// <summary>
        /// Reports 0 while no list has been received.
        /// </summary>
        public override int ItemCount => this.ChatMessages?.Count ?? 0;

        /// <summary>
        /// Coordinator callback for sticker frames. The frame is held weakly and the canvas is
        /// redrawn with PostInvalidate, which can be called from any thread. The canvas is resized
        /// to the frame on the UI thread only when both its width and height differ: a 300x300
        /// canvas with a 256x256 frame is resized, but with a 300x256 frame it is not.
        /// </summary>
        public void DrawFrame(ConversationMessagesAdapterViewHolder container, SKBitmap frame)
        {
            container.WrBmp = new WeakReference(frame);
            container.ImageCanvasView?.PostInvalidate();
            var lp = container.ImageCanvasView?.LayoutParameters;
            if (lp != null && lp.Width != frame.Width && lp.Height != frame.Height)
                ((Activity)container.ItemView.Context).RunOnUiThread(() =>
                {
                    lp.Width = frame.Width;
                    lp.Height = frame.Height;
                    container.ImageCanvasView.RequestLayout();
                    ResizeMessageContentWhereAppropriate(container);
                });
        }
    }
}
