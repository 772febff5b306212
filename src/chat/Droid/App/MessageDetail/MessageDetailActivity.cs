/*
 * Shows who received a chat message and how far each has got with it, over a background drawable
 * handed over by the caller. The message, background and conversation view model arrive as string
 * keys, from the Intent on first launch or from the saved Bundle after recreation, and are turned
 * back into objects through ApplicationUtilities; OnSaveInstanceState stores fresh keys for the
 * same objects. OnCreate builds the view model and views first and then subscribes to its update
 * and removal streams, which refresh the recipients list and close the screen once all recipients
 * have read the message. Sticker messages are animated through an AnimationCoordinator that calls
 * DrawFrame with each frame.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using chat.Droid.App.MessageDetail.Adapters;
using chat.Droid.App.Common;
using chat.Shared.UI.Chat;
using CalraRen.Chat;
using Android.Widget;
using chat.Droid.Framework;
using CalraRen.Chat.Utils;
using chat.Droid.App.Common.Extensions;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using Android.Runtime;
using Android.Views;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Threading;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.MessageDetail
{
    [Activity(Label = "MessageDetailActivity", Theme = "@style/DraneNexTheme")]
    public class MessageDetailActivity : EvdavanBaseActivity, AnimationCoordinator<LinearLayout>.AnimationCallback
    {
        /// <summary>
        /// Names under which the object keys are passed, both in the launching Intent and in the
        /// saved Bundle.
        /// </summary>
        public const string BgKey = "bg";
        public const string MessageKey = "message";
        public const string ConversationVmKey = "conversationVm";
        /// <summary>
        /// Gathers the view model subscriptions so OnDestroy can end them together.
        /// </summary>
        readonly CompositeDisposable disposables = new CompositeDisposable();

        ChatMessage message;
        IConversation conversationVm;

        Drawable bgDrawable;

        RecyclerView rvRecipients;
        RecipientsAdapter recipientsAdapter;
        AnimationCoordinator<LinearLayout> coordinator;
        LinearLayout llTop;

        /// <summary>
        /// The message image view is held weakly; the attachment thumbnail setup and DrawFrame
        /// reach it through this reference.
        /// </summary>
        WeakReference<ImageView> wrIvMessage;
        WeakReference tempBd;
        /// <summary>
        /// Counts DrawFrame calls between forced garbage collections.
        /// </summary>
        int forceThrowOldCount;

        /// <summary>
        /// Read by RecipientsAdapter for both row content and row count, so it is set before the
        /// adapter is attached.
        /// </summary>
        internal IMessageDetail MessageDetailVm { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A null savedInstanceState means a fresh launch, so the key comes from the Intent
            // extras; otherwise it comes from the Bundle written by OnSaveInstanceState.
            var bgKey = savedInstanceState == null
                ? Intent.GetStringExtra(BgKey)
                : savedInstanceState.GetString(BgKey);

            bgDrawable = ApplicationUtilities.GetInstance(this).RetrieveObject<BitmapDrawable>(bgKey);

            var parent = LayoutInflater.From(this).Inflate(Resource.Layout.activity_message_detail, null);

            parent.Background = bgDrawable;

            SetContentView(parent);

            // Order matters: BuildSubscriptions uses MessageDetailVm and recipientsAdapter, both
            // created in SetupViewsAndViewModel.
            SetupViewsAndViewModel(savedInstanceState);
            BuildSubscriptions();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        void SetupViewsAndViewModel(Bundle savedInstanceState)
        {
            var messageKey = savedInstanceState == null
                ? Intent.GetStringExtra(MessageKey)
                : savedInstanceState.GetString(MessageKey);

            message = ApplicationUtilities.GetInstance(this).RetrieveObject<ChatMessage>(messageKey);

            MessageDetailVm = new MessageDetailVM(message);

            llTop = FindViewById<LinearLayout>(Resource.Id.ll_top);

            this.SetupToolbar(TranslationExtensions.Tr("ChatMessageDetail", "Message Detail"), Resource.Drawable.ic_nav_back, true);

            FindViewById<TextView>(Resource.Id.tv_recipients).SetTextColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor());

            var tvMessage = FindViewById<TextView>(Resource.Id.tv_message);
            tvMessage.SetTextColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor(128));
            tvMessage.Text = "\"" + message.Text + "\"";

            var tvRecipientsLabel = FindViewById<TextView>(Resource.Id.tv_recipients_label);
            tvRecipientsLabel.SetTextColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor());
            tvRecipientsLabel.Text = TranslationExtensions.Tr("Recipients", "Recipients");

            wrIvMessage = new WeakReference<ImageView>(FindViewById<ImageView>(Resource.Id.iv_message));
            wrIvMessage.TryGetTarget(out var ivMessage);

            // Stickers replace the quoted text with an animation; other messages keep the text
            // view and image view only when they have text or an attachment.
            if (message.IsSticker)
            {
                llTop.RemoveView(tvMessage);

                coordinator = new AnimationCoordinator<LinearLayout>(this);

                var stickerKey = ApplicationUtilities.ParseStickerKey(message.Text);

                coordinator.RegisterSticker(stickerKey, llTop);
            }
            else
            {
                if (string.IsNullOrEmpty(message.Text))
                {
                    llTop.RemoveView(tvMessage);
                }

                if (message.Attachment == null)
                {
                    llTop.RemoveView(ivMessage);
                }
                else
                {
                    // The thumbnail is capped to a square of 40 percent of screen width, e.g. a
                    // 1080 px wide screen gives at most 432 by 432 px.
                    var thumbHeightAndWidth = (int) (Resources.DisplayMetrics.WidthPixels / 2.5);
                    ivMessage.SetMaxWidth(thumbHeightAndWidth);
                    ivMessage.SetMaxHeight(thumbHeightAndWidth);

                    var convKey = savedInstanceState == null
                        ? Intent.GetStringExtra(ConversationVmKey)
                        : savedInstanceState.GetString(ConversationVmKey);

                    // The conversation view model is restored only on this path, where it supplies
                    // the thumbnail stream.
                    conversationVm = ApplicationUtilities.GetInstance(this).RetrieveObject<ConversationVM>(convKey);

                    // The thumbnail goes through the app's image cache keyed by the attachment's
                    // thumbnail name, with the conversation view model as the stream source.
                    ChatApp.Instance.Platform.ImageCache
                        .GetImageCacheTask<SkiaSharp.SKBitmap>(message.Attachment.ThumbnailImageName)
                        .LoadStream(() => conversationVm.GetThumbnail(message.Attachment))
                        .Consumer(x => ivMessage.SetImageBitmap(x.ToBitmap()));
                }
            }

            rvRecipients = FindViewById<RecyclerView>(Resource.Id.rv_recipients);
            recipientsAdapter = new RecipientsAdapter(this);
            rvRecipients.SetAdapter(recipientsAdapter);
            rvRecipients.SetLayoutManager(new LinearLayoutManager(this));
        }

        void BuildSubscriptions()
        {
            // The SynchronizationContext captured here, while OnCreate runs on the UI thread,
            // keeps adapter refreshes and Finish on that thread.
            MessageDetailVm.WhenUpdated
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    recipientsAdapter.NotifyDataSetChanged();

                    // Once all recipients have read the message there is nothing left to track, so
                    // the screen closes itself.
                    if (MessageDetailVm.AllRecipientsReadMessage)
                    {
                        Finish();
                    }
                })
                .AddToDisposable(disposables);

            MessageDetailVm.WhenRemoved
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    recipientsAdapter.NotifyDataSetChanged();
                })
                .AddToDisposable(disposables);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Each object is stored again and only its key goes into the Bundle; OnCreate reads
            // these keys back on recreation.
            outState.PutString(MessageKey, ApplicationUtilities.GetInstance(this).SaveObject(message));
            outState.PutString(ConversationVmKey, ApplicationUtilities.GetInstance(this).SaveObject(conversationVm));
            outState.PutString(BgKey, ApplicationUtilities.GetInstance(this).SaveObject(bgDrawable));

            base.OnSaveInstanceState(outState);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Stops sticker frames for the container, then ends the subscriptions and disposes the
            // view model.
            coordinator?.UnregisterSticker(llTop);
            disposables.Dispose();
            MessageDetailVm.Dispose();
        }

        /// <summary>
        /// Called by the AnimationCoordinator for each sticker frame; every view change is posted
        /// to the UI thread with RunOnUiThread.
        /// </summary>
        public void DrawFrame(LinearLayout container, SkiaSharp.SKBitmap frame)
        {
            wrIvMessage.TryGetTarget(out var iv);

            var frameWidth = frame.Width;
            var frameHeight = frame.Height;

            RunOnUiThread(() =>
            {
                var lp = iv.LayoutParameters;
                // Layout params are rewritten only when both width and height differ from the
                // frame's size.
                if (lp.Width != frameWidth && lp.Height != frameHeight)
                {
                    lp.Width = frameWidth;
                    lp.Height = frameHeight;
                    iv.LayoutParameters = lp;
                }
            });

            // The posted action reaches the new drawable only through this weak reference.
            var bd = new WeakReference(new BitmapDrawable(frame.ToBitmap()));

            RunOnUiThread(() =>
            {
                iv.SetImageDrawable((BitmapDrawable)bd.Target);
            });

            // Forces a collection periodically: the counter first reaches 25 on the 26th frame,
            // then after the reset and increment to 1 it reaches 25 again every 25 frames.
            if (forceThrowOldCount == 25)
            {
                GC.Collect();
                forceThrowOldCount = 0;
            }
            forceThrowOldCount++;
        }
    }
}
