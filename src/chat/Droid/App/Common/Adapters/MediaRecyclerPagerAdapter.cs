/*
 * Shows chat or gallery media as a horizontally paged RecyclerView, one page per GalleryItem or
 * ChatMessageData. OnBindViewHolder fills each page's header with the sender's name, a date, a
 * favorite marker and an avatar drawn with SkiaSharp. When a page is attached to the window, the
 * item is pushed into the shared media view model and a fresh WebView is built in the page's
 * frame. That WebView loads a localhost URL, served by an HttpListener whose CryptoFileProcessor
 * reads the cached encrypted attachment. Videos are downloaded before the URL is loaded, while
 * images load at once. A TouchWebViewClient retries the load every second until the page becomes
 * visible, and tracks zoom so that paging is blocked while an image is zoomed in.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Timers;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using chat.Droid.App.AttachmentSaver;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Common.Views;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Gallery;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Android;
using Utils = chat.Shared.Utils;
using chat.Shared.Crypto;
using CalraRen.Chat;
using CalraRen.Chat.Utils;

namespace chat.Droid.App.Common.Adapters
{
    /// <summary>
    /// Pager adapter over a list whose items may be GalleryItem or ChatMessageData; items of any
    /// other type get no header text or avatar.
    /// </summary>
    internal class MediaRecylerPagerAdapter<T> : RecyclerView.Adapter
    {
        private static readonly CalraRen.Chat.Logging.Logger Log = new CalraRen.Chat.Logging.Logger(typeof(MediaRecylerPagerAdapter<T>));

        /// <summary>
        /// Must be an AttachmentSaverActivity whenever ChatMessageData pages are attached, because
        /// OnViewAttachedToWindow casts it to report the scrolled position.
        /// </summary>
        public EvdavanBaseActivity Activity;

        private IList<T> msgData;
        /// <summary>
        /// Only one of galleryVm and conversationVm is set, depending on the constructor used; the
        /// other stays null, so the item type must match the constructor.
        /// </summary>
        private readonly IGallery galleryVm;
        private readonly IConversation conversationVm;
        private readonly IMedia mediaVm;

        private readonly ImageCache<SKBitmap> imageCache;
        private readonly TaskGuard taskGuard;
        private RecyclerView recyclerView;
        /// <summary>
        /// Only one play delegate is held per adapter, so each video attach redirects playback to
        /// the most recently attached page's WebView.
        /// </summary>
        private Action<string> playVideo;
        /// <summary>
        /// Set to true by OnBindViewHolder whenever it skips a position while waiting for
        /// AtReceivedPosition.
        /// </summary>
        public bool LoadCorrectData;

        /// <summary>
        /// At most one listener exists per adapter; GetUriFromHttpListener aborts and disposes the
        /// previous one before starting another.
        /// </summary>
        private chat.Shared.Utils.HttpListener listener;

        /// <summary>
        /// Holds the subscriptions of the current video page; it is disposed and replaced on each
        /// video attach, so earlier downloads stop reporting.
        /// </summary>
        private CompositeDisposable videoDisposable = new CompositeDisposable();

        /// <summary>
        /// While not -1, binding and web view setup happen only for this position; binding that
        /// position resets the value to -1.
        /// </summary>
        public int AtReceivedPosition = -1;

        private MediaRecylerPagerAdapter(IList<T> data, IMedia mediaVm)
        {
            this.mediaVm = mediaVm;
            this.msgData = data;
            this.imageCache = CalraRen.Chat.ChatApp.Instance.Platform.ImageCache;
            this.taskGuard = new TaskGuard();
        }

        public MediaRecylerPagerAdapter(IList<T> data, IGallery galleryVm, IMedia mediaVm) : this(data, mediaVm)
        {
            this.galleryVm = galleryVm;
        }

        public MediaRecylerPagerAdapter(IList<T> data, IConversation conversationVm, IMedia mediaVm) : this(data, mediaVm)
        {
            this.conversationVm = conversationVm;
        }

        public void ReloadData(IList<T> data)
        {
            // The diff is computed against the old list, and msgData is swapped before
            // dispatching, so rebinds triggered by the dispatch read the new items.
            DiffUtil.DiffResult diffResult = DiffUtil.CalculateDiff(new DiffUtilCallback<T>(this.msgData, data));
            this.msgData = data;
            diffResult.DispatchUpdatesTo(this);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var v = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.image_recyler_pager_adapter_item, parent, false);

            return new ImageRecylerPagerAdapterViewHolder(v);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // While a target position is pending, every other position is left unbound, so
            // recycled holders keep their old content.
            if (AtReceivedPosition != -1 && AtReceivedPosition != position)
            {
                LoadCorrectData = true;
                return;
            }
            else if (AtReceivedPosition != -1)
                AtReceivedPosition = -1;
            if (!(viewHolder is ImageRecylerPagerAdapterViewHolder holder)) return;

            var item = msgData[position];
            // Clears the recycled holder's previous avatar, so the canvas draws empty until the
            // new picture arrives.
            holder.avatarImage = null;

            var avatarCanvasRef = ImageCanvas(holder.skcvAvatar);

            // Theme colors are reapplied on every bind because holders are reused across pages.
            var theme = ApplicationUtilities.GetInstance(holder.ItemView.Context).CurrentTheme;
            holder.TvContactName.SetTextColor(ColorStateList.ValueOf(theme.TextColor.GetColor()));
            holder.TvContactStatusMessage.SetTextColor(ColorStateList.ValueOf(theme.TextColor.GetColor()));
            holder.IvFavorite.SetColorFilter(theme.ActionBackgroundColor.GetColor());

            BaseContact contact = null;

            switch (item)
            {
                case GalleryItem galleryItem:
                {
                    // The "g" format gives the short date plus short time.
                    holder.TvContactStatusMessage.Text = galleryItem.Created.ToString("g");
                    holder.IvFavorite.Visibility = galleryItem.IsFavorite ? ViewStates.Visible : ViewStates.Invisible;
                    contact = galleryVm.LookupContact(galleryItem);
                    break;
                }
                case ChatMessageData data:
                {
                    var account = ChatApp.Instance.AccountManager.CurrentAccount;
                    // The current account shows as itself, built from the stored profile; every
                    // other sender is looked up by the sender's public key hash.
                    if (data.SenderPubHash == account.PublicKeyHash)
                        contact = ChatApp.Instance.AccountManager.CurrentAccount
                            .AsChatContact(ChatApp.Instance.Sync.Storage.Profile);
                    else
                        contact = ChatApp.Instance.Sync.Storage.GetContactByPubKeyHash(data.SenderPubHash);
                    // Both fields get the date here, but the name field is then replaced by the
                    // contact's display name or by an empty string below.
                    holder.TvContactName.Text = holder.TvContactStatusMessage.Text = data.Created.ToLongDateString();
                    break;
                }
            }

            avatarCanvasRef.TryGetTarget(out var avatarCanvas);

            // Keys the guard by the canvas's hash code, the same key passed with the avatar load
            // in UpdateAvatar.
            taskGuard.LockPasscode(avatarCanvas.GetHashCode());

            void UpdateAvatar(BaseContact c)
            {
                holder.TvContactName.Text = c.DisplayName;

                // When the picture arrives it is stored on the holder, and Invalidate triggers the
                // holder's PaintSurface handler, which draws it.
                imageCache.LoadUserPicTask(c)
                    .TaskGuard(taskGuard, avatarCanvas.GetHashCode())
                    .Consumer(x =>
                    {
                        holder.avatarImage = x;
                        avatarCanvas.Invalidate();
                    });
            }

            if (contact != null)
            {
                UpdateAvatar(contact);
            }
            else
            {
                holder.TvContactName.Text = "";
                avatarCanvas.Invalidate();
            }
        }

        public void ToggleFavoriteVisibility(RecyclerView.ViewHolder viewHolder)
        {
            if (!(viewHolder is ImageRecylerPagerAdapterViewHolder holder)) return;
            // Reads the favorite flag from the shared media view model, which holds the item set
            // most recently in OnViewAttachedToWindow.
            holder.IvFavorite.Visibility = this.mediaVm.IsFavorite ? ViewStates.Visible : ViewStates.Invisible;
        }

        private void ShowProgress(float progress)
        {
        }

        private void ShowError(Exception e)
        {
            // Error callback of the video download; it shows a localized dialog saying the video
            // is unavailable.
            ChatApp.Instance.Platform.Dialogs.MessageDialog("Error".Tr(), "ChatVideoUnavailable".Tr())
                .Subscribe();
        }

        private void ShowPlayer()
        {
            // The URL is built on the calling thread, then the WebView load is posted to the main
            // thread.
            var videoUrl = GetUriFromHttpListener();
            (CalraRen.Chat.ChatApp.Instance.Platform as AndroidPlatform).BeginInvokeOnMainThread(() =>
            {
                // Plays into whichever page last set playVideo in OnViewAttachedToWindow.
                playVideo(videoUrl);
            });
        }

        private string GetUriFromHttpListener()
        {
            // Stopping the old listener first means only the newest URL is served; each timer
            // reload therefore replaces the previous server.
            this.listener?.Abort();
            this.listener?.Dispose();

            var localFileName = mediaVm.GalleryCache.CachedAttachmentFileName(mediaVm.Attachment.Id);
            var mimeType = this.mediaVm.Attachment.MediaType;
            // The listener is constructed with port 0, and the URL uses the Port value read after
            // Start.
            listener = new Utils.HttpListener(0)
            {
                Router = new CryptoFileProcessor(localFileName, mimeType, this.mediaVm.Attachment.KeyBytes()),
            };
            listener.Start();

            var videoUrl = $"http://localhost:{listener.Port}/{mediaVm.Attachment.Id}";
            return videoUrl;
        }

        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);
            // Only item layouts with a webView_frame get media.
            if (holder is ImageRecylerPagerAdapterViewHolder vh && vh.ItemView.FindViewById<RelativeLayout>(Resource.Id.webView_frame) != null)
            {
                if (AtReceivedPosition != -1 && AtReceivedPosition != vh.AdapterPosition)
                    return;
                var item = msgData[vh.AdapterPosition];
                // Defaults to Image, so an item of any other type takes the image path.
                var attachmentType = ChatAttachmentType.Image;
                // Captures attachmentType by reference, so it sees the type chosen by the switch
                // below. For images, paging is allowed only when the current scale equals the
                // smallest scale seen (fully zoomed out); for videos it is always allowed. The
                // RecyclerView's layout manager must be a MediaLayoutManager.
                void SmallestScaleBlockSwipe(float smallestScale, float newScale)
                {
                    var layoutManager = (ImageRecylerPagerAdapterViewHolder.MediaLayoutManager)this.recyclerView.GetLayoutManager();
                    layoutManager.IsScrollEnabled = attachmentType == ChatAttachmentType.Image
                        ? smallestScale == newScale
                        : true;
                }
                switch (item)
                {
                    case GalleryItem galleryItem:
                        attachmentType = galleryItem.AttachmentType();
                        // Points the shared media view model at this page, which
                        // GetUriFromHttpListener and ToggleFavoriteVisibility then read.
                        this.mediaVm.SetGalleryItem(galleryItem);
                        if (attachmentType == ChatAttachmentType.Image)
                        {
                            this.galleryVm.GetMedia(galleryItem);
                        }
                        break;
                    case ChatMessageData data:
                        {
                            attachmentType = data.Attachment.AttachmentType();
                            mediaVm.SetMessage(data);
                            ((AttachmentSaverActivity)this.Activity).SetOnScrolledPosition(vh.AdapterPosition, data);
                            vh.IvFavorite.Visibility = this.mediaVm.IsFavorite ? ViewStates.Visible : ViewStates.Invisible;

                            if (attachmentType == ChatAttachmentType.Image)
                            {
                                conversationVm.GetImage(data.Attachment);
                            }

                            break;
                        }
                }
                if (attachmentType == ChatAttachmentType.Image)
                {
                    vh.BuildWebViewForImage(vh.ItemView, SmallestScaleBlockSwipe);
                    if (vh.TouchWebViewClientRef != null)
                    {
                        // Timer retries arrive on a timer thread, so the reload marshals to the
                        // main thread and loads a URL from a newly started listener.
                        vh.TouchWebViewClientRef.Reload = () =>
                        {
                            (CalraRen.Chat.ChatApp.Instance.Platform as AndroidPlatform).BeginInvokeOnMainThread(() =>
                            {
                                vh.wvMedia.LoadUrl(GetUriFromHttpListener());
                            });
                        };
                    }
                    // First load; the client's timer keeps calling Reload once a second until the
                    // page becomes visible or the view is cleared.
                    string imageUrl = GetUriFromHttpListener();
                    vh.wvMedia.LoadUrl(imageUrl);
                }
                else if (attachmentType == ChatAttachmentType.Video)
                {
                    this.videoDisposable.Dispose();
                    this.videoDisposable = new CompositeDisposable();
                    vh.BuildWebViewForVideo(vh.ItemView, SmallestScaleBlockSwipe);
                    this.playVideo = (val) =>
                    {
                        vh.wvMedia.LoadUrl(val);
                    };
                    if (vh.TouchWebViewClientRef != null)
                    {
                        vh.TouchWebViewClientRef.Reload = () =>
                        {
                            ShowPlayer();
                        };
                    }
                    // Subscriptions observe on the context current at attach time and are
                    // collected so the next video attach can drop them.
                    this.mediaVm.WhenMediaRemoved
                        .ObserveOn(System.Threading.SynchronizationContext.Current)
                        .Subscribe(_ => { })
                        .AddToDisposable(this.videoDisposable);
                    // ShowPlayer is the completion callback, so the video URL is loaded only after
                    // the download finishes.
                    this.mediaVm.DownloadMedia()
                        .ObserveOn(System.Threading.SynchronizationContext.Current)
                        .Subscribe(ShowProgress, ShowError, ShowPlayer)
                        .AddToDisposable(this.videoDisposable);
                }
            }
        }

        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            base.OnViewDetachedFromWindow(holder);
            if (holder is ImageRecylerPagerAdapterViewHolder vh)
                vh.ClearWebView(vh.ItemView);
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Stored so SmallestScaleBlockSwipe can reach the layout manager.
            this.recyclerView = recyclerView;
        }

        /// <summary>
        /// The weak reference is resolved right away in OnBindViewHolder, while the holder still
        /// holds the canvas.
        /// </summary>
        private static WeakReference<SKCanvasView> ImageCanvas(SKCanvasView skcv)
        {
            return new WeakReference<SKCanvasView>(skcv);
        }


        public override int ItemCount => this.msgData.Count;
    }

    public class ImageRecylerPagerAdapterViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// The PaintSurface handler set in the constructor draws avatarImage onto this canvas.
        /// </summary>
        internal SKCanvasView skcvAvatar;
        internal WebView wvMedia;

        public TextView TvContactName;
        public TextView TvContactStatusMessage;
        public ImageView IvFavorite;

        internal SKBitmap avatarImage;

        public class AttachmentClickEventArgs {
            public int Position;
        }

        /// <summary>
        /// IDs given to the WebView and progress overlay created in code, so ClearWebView and
        /// TouchWebChromeClient can find them again in the frame.
        /// </summary>
        private const int WebViewId = 107;
        private const int ProgressViewId = 108;

        public TouchWebViewClient TouchWebViewClientRef;

        public ImageRecylerPagerAdapterViewHolder(View itemView) : base(itemView)
        {
            this.TvContactName = itemView.FindViewById<TextView>(Resource.Id.chatContactName);
            this.TvContactStatusMessage = itemView.FindViewById<TextView>(Resource.Id.chatContactStatusMessage);
            this.IvFavorite = itemView.FindViewById<ImageView>(Resource.Id.iv_favorite);

            this.skcvAvatar = itemView.FindViewById<SKCanvasView>(Resource.Id.chatContactAvatar);

            // Each paint clears the surface and draws the avatar unscaled at the top-left corner,
            // if one is set.
            skcvAvatar.PaintSurface += (sender, e) =>
            {
                var canvas = e.Surface.Canvas;
                canvas.Clear();

                if (avatarImage != null)
                {
                    canvas.DrawBitmap(avatarImage, 0, 0);
                }
                canvas.Flush();
            };
        }

        public void ClearWebView(View itemView)
        {
            var frame = itemView.FindViewById<RelativeLayout>(Resource.Id.webView_frame);
            if (frame != null)
            {
                // The progress overlay is removed only when a WebView was found.
                var web = frame.FindViewById<WebView>(ImageRecylerPagerAdapterViewHolder.WebViewId);
                frame.RemoveView(web);
                if (web != null)
                {
                    if (TouchWebViewClientRef != null)
                    {
                        TouchWebViewClientRef.Cleanup();
                    }
                    var p = frame.FindViewById(ImageRecylerPagerAdapterViewHolder.ProgressViewId);
                    if (p != null)
                    {
                        frame.RemoveView(p);
                    }
                }
            }
        }

        private void BuildWebViewBase(View itemView, System.Action<float,float> swipeAction)
        {
            // Clearing first keeps at most one WebView and one overlay in the frame.
            ClearWebView(itemView);

            this.wvMedia = new WebView(itemView.Context) { Id = ImageRecylerPagerAdapterViewHolder.WebViewId };
            this.wvMedia.ResumeTimers();
            // The new client is chained to the holder's previous client, which OnReceivedError
            // later disposes.
            this.TouchWebViewClientRef = new TouchWebViewClient(swipeAction, this.TouchWebViewClientRef);
            this.wvMedia.SetWebViewClient(this.TouchWebViewClientRef);
            this.wvMedia.SetWebChromeClient(new TouchWebChromeClient(ImageRecylerPagerAdapterViewHolder.ProgressViewId));
            var v = itemView.FindViewById<View>(Resource.Id.item_placeholder);
            var frame = itemView.FindViewById<RelativeLayout>(Resource.Id.webView_frame);
            if (frame != null)
            {
                this.wvMedia.LayoutParameters = v.LayoutParameters;
                // Inserted at index 0 so it sits beneath the placeholder and the overlay, sized
                // with the placeholder's layout parameters.
                frame.AddView(this.wvMedia, 0);
                
                v.Background = new ColorDrawable(Android.Graphics.Color.Transparent);

                var progress = new ProgressOverlay(itemView.Context) { Id = ImageRecylerPagerAdapterViewHolder.ProgressViewId };
                frame.AddView(progress);
                progress.LayoutParameters = v.LayoutParameters;
                // The overlay stays until TouchWebChromeClient sees the page reach 100 percent.
                progress.Show(true);
            }

        }

        public void BuildWebViewForImage(View itemView, Action<float,float> swipeAction)
        {
            BuildWebViewBase(itemView, swipeAction);
            this.wvMedia.Settings.JavaScriptEnabled = true;
            this.wvMedia.Settings.LoadWithOverviewMode = true;
            this.wvMedia.Settings.UseWideViewPort = true;
            this.wvMedia.Settings.SetSupportZoom(true);
            this.wvMedia.Settings.BuiltInZoomControls = true;
            this.wvMedia.Settings.DomStorageEnabled = true;
            // Starts at the smallest zoom, so the image is fully zoomed out; OnReceivedError
            // reapplies this for views with built-in zoom.
            this.wvMedia.SetInitialScale(1);
            this.wvMedia.SetBackgroundColor(Android.Graphics.Color.Transparent);
            this.wvMedia.SetLayerType(LayerType.Software, null);
        }

        public void BuildWebViewForVideo(View itemView, Action<float, float> swipeAction)
        {
            BuildWebViewBase(itemView, swipeAction);
            this.wvMedia.Settings.JavaScriptEnabled = true;
            this.wvMedia.Settings.SetPluginState(WebSettings.PluginState.On);
            this.wvMedia.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            // Lets the video start without a tap once the download completes.
            this.wvMedia.Settings.MediaPlaybackRequiresUserGesture = false;
            this.wvMedia.Settings.SetAppCacheEnabled(false);
        }

        public class TouchWebViewClient : WebViewClient
        {
            private Action<float, float> swipe;
            public Action Reload;
            private float smallestScale = 0;
            private TouchWebViewClient touchWebViewClient;

            /// <summary>
            /// One-second retry timer, started in the constructor; Cleanup detaches and disposes
            /// it.
            /// </summary>
            Timer timer = new Timer(1000);

            public TouchWebViewClient(Action<float, float> swipeAction, TouchWebViewClient webViewClient)
            {
                this.swipe = swipeAction;
                this.touchWebViewClient = webViewClient;

                timer.Elapsed += this.ReloadHttp;
                timer.Start();
            }

            private void ReloadHttp(object sender, ElapsedEventArgs e)
            {
                // Reload is assigned after construction, so early ticks do nothing.
                this.Reload?.Invoke();
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
            }

            public override void OnScaleChanged(WebView view, float oldScale, float newScale)
            {

                // Zero means no scale seen yet, so the first callback seeds it with oldScale.
                // Example: old 1.0 and new 2.0 give smallest 1.0, so paging is blocked; a later
                // return to 1.0 gives equal values and paging resumes.
                if (smallestScale == 0f)
                    smallestScale = oldScale;
                if (smallestScale > newScale)
                    smallestScale = newScale;
                else if (smallestScale > oldScale)
                    smallestScale = oldScale;
                base.OnScaleChanged(view, oldScale, newScale);
                this.swipe?.Invoke(this.smallestScale, newScale);
            }

            /// <summary>
            /// On a load error this client stops its own timer, disposes the client it was chained
            /// to, and installs a new client with a fresh timer. The new client takes this one's
            /// Reload, so its timer goes on retrying until the content shows.
            /// </summary>
            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);
                this.Cleanup();
                this.touchWebViewClient?.Dispose();
                this.touchWebViewClient = new TouchWebViewClient(this.swipe, this.touchWebViewClient) { Reload = this.Reload };
                view.SetWebViewClient(this.touchWebViewClient);
                if (view.Settings.BuiltInZoomControls)
                {
                    view.SetInitialScale(1);
                }
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
            }
            public override void OnPageCommitVisible(WebView view, string url)
            {
                base.OnPageCommitVisible(view, url);
                // Stops retrying once the page is visible.
                this.Cleanup();
            }

            public void Cleanup()
            {
                timer.Elapsed -= this.ReloadHttp;
                timer.Stop();
                timer.Close();
                timer.Dispose();
            }
        }

        public class TouchWebChromeClient : WebChromeClient
        {
            int progressViewId;
            public TouchWebChromeClient(int progressViewId)
            {
                this.progressViewId = progressViewId;
            }
            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                // The WebView stays invisible until loading reaches 100; only then is the progress
                // overlay removed from the parent.
                view.Visibility = newProgress == 100 ? ViewStates.Visible : ViewStates.Invisible;
                if (view.Parent is ViewGroup parentView)
                {
                    var progressView = parentView.FindViewById(progressViewId);
                    if (progressView != null && view.Visibility == ViewStates.Visible)
                    {
                        parentView.RemoveView(progressView);
                    }
                }
            }
        }

        public class MediaLayoutManager : LinearLayoutManager {

            public bool IsScrollEnabled;

            public MediaLayoutManager(Context context) : base(context)
            {
            }

            public MediaLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
            {
            }

            /// <summary>
            /// Horizontal scrolling needs both this flag and a horizontal base orientation.
            /// </summary>
            public override bool CanScrollHorizontally() => IsScrollEnabled && base.CanScrollHorizontally();
        }
    }

    class DateHeader
    {
        public string DateString { get; }

        public DateHeader(IComparable key)
        {
            // Stores the key's ToString text; a null key throws a NullReferenceException.
            this.DateString = key.ToString();
        }
    }
}
