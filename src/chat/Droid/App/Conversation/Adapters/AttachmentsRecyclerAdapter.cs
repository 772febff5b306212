/*
 * Feeds the attachment pickers of a conversation screen into RecyclerView grids, with one adapter
 * serving several sources chosen by an integer type. The adapter picks a layout and view holder
 * per type. On bind it loads device gallery images on a background thread, chat album thumbnails
 * through the image cache, sticker files by direct decoding, and gif view models through the
 * animation holder. The animation holder subscribes to a gif view model's frame events and
 * repaints its SKCanvasView, detaching its paint handler while drawing is stopped. Attach, detach
 * and recycle callbacks suspend and resume gifs by adapter position. A separate holder for queued
 * attachments draws a cancel icon and reports its position through a callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using SkiaSharp;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.Conversation.Adapters
{
    /// <summary>
    /// Holder for an attachment already queued for sending, shown as a square cell with a cancel
    /// button overlaid.
    /// </summary>
    public class ToBeSentAttachmentsRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView IvPreparedAttachment;
        public ImageView IvCancel;

        public ToBeSentAttachmentsRecyclerAdapterViewHolder(View itemView, Context context, Action<CancelClickEventArgs> cancelEvent) :
            base(itemView)
        {
            IvPreparedAttachment = itemView.FindViewById<ImageView>(Resource.Id.ivPreparedAttachment);
            IvCancel = itemView.FindViewById<ImageView>(Resource.Id.ivCancel);
            // The cancel icon is an "x" drawn as a 30dp userpic in the theme's navigation colours,
            // then wrapped in a 4dp white border.
            var cancelIconBmp = SkiaImageExtensions
                .BorderedBitmapDeterminedThickness(SkiaImageExtensions
                .UserpicImage(
                        "x", 
                        ApplicationUtilities.ConvertDpToPixels(30),
                        ApplicationUtilities.AndroidImage, 
                        ApplicationUtilities.GetInstance(itemView.Context).CurrentTheme.NavigationForegroundColor,
                        ApplicationUtilities.GetInstance(itemView.Context).CurrentTheme.NavigationBackgroundColor), 
                    ApplicationUtilities.ConvertDpToPixels(4), 
                    SKColors.White);

            IvCancel.SetImageBitmap(cancelIconBmp.ToBitmap());
            // AdapterPosition is read when the click happens, not when the holder is built, so the
            // reported position follows later inserts and removals.
            IvCancel.Click += (sender, e) =>
            {
                cancelEvent.Invoke(new CancelClickEventArgs
                {
                    Position = AdapterPosition
                });
            };

            var rlRoot = itemView.FindViewById<RelativeLayout>(Resource.Id.rlRoot);
            // If the root's layout params are not RecyclerView params, both the sizing and the
            // image margin steps below are skipped.
            if (!(rlRoot.LayoutParameters is RecyclerView.LayoutParams layoutParams)) return;

            // Cell side is the shorter screen side divided by 7 on tablets or 4 otherwise. For a
            // 1080x2340 phone in portrait this is 1080 / 4 = 270 px, and in landscape the height
            // of 1080 is used, giving the same 270 px.
            var numberOfRows = context.Resources.GetBoolean(Resource.Boolean.isTablet) ? 7 : 4;
            var isHorizontal = context.Resources.DisplayMetrics.WidthPixels > context.Resources.DisplayMetrics.HeightPixels;
            var viewSize = (isHorizontal ? context.Resources.DisplayMetrics.HeightPixels : context.Resources.DisplayMetrics.WidthPixels) / numberOfRows;
            
            layoutParams.Height = viewSize;
            layoutParams.Width = viewSize;
            rlRoot.LayoutParameters = layoutParams;

            var image = IvPreparedAttachment.LayoutParameters as RelativeLayout.LayoutParams;
            // Margins are applied only when the image sits in a RelativeLayout.
            if (!(image is { })) return;
            var pixels = ApplicationUtilities.ConvertDpToPixels(4);
            image.SetMargins(pixels, pixels, pixels, pixels);
            IvPreparedAttachment.LayoutParameters = image;
        }
    }

    /// <summary>
    /// Carries the adapter position of the cell whose cancel icon was tapped.
    /// </summary>
    public class CancelClickEventArgs : EventArgs
    {
        public int Position;
    }

    public class AttachmentsRecyclerAdapter : RecyclerView.Adapter
    {
        private static readonly Logger Log = new Logger(typeof(AttachmentsRecyclerAdapter));
        public override int ItemCount => CountForType();

        /// <summary>
        /// Untyped; its runtime type must match the type field: GalleryImageDataSource for 0,
        /// GalleryItem[] for 1, List&lt;KeyValuePair&lt;string, string&gt;&gt; for 2,
        /// ObservableCollection&lt;GifViewModel&gt; for 4. The direct casts elsewhere throw on a
        /// mismatch.
        /// </summary>
        public object Attachments;
        private readonly int type;
        //0 = device gallery
        //1 = chat album gallery
        //2 = stickers
        //4 = gifs
        private readonly Context context;
        /// <summary>
        /// Shared by all binds: locked with the holder's hash in OnBindViewHolder and passed to
        /// chat album cache tasks keyed by the image view's hash.
        /// </summary>
        private readonly TaskGuard taskGuard = new TaskGuard();
        private readonly ToBeSentAttachmentsRecyclerAdapter toBeSentAttachmentsRecyclerAdapter;

        public AttachmentsRecyclerAdapter(Context context, int attachmentType, object attachments, ToBeSentAttachmentsRecyclerAdapter toBeSentAttachmentsRecyclerAdapter)
        {
            this.toBeSentAttachmentsRecyclerAdapter = toBeSentAttachmentsRecyclerAdapter;
            this.context = context;
            type = attachmentType;
            // For stickers the attachments argument is ignored. The list is built from the
            // activity's StickerCache as key to sticker path, so the context must be a
            // ConversationActivity. Other type values leave Attachments null, which makes
            // ItemCount 0.
            switch (type)
            {
                case 0: 
                case 1:
                case 4:
                    Attachments = attachments;
                    break;
                case 2:
                    Attachments = ((ConversationActivity)context).StickerCache
                        .Select(x => new KeyValuePair<string, string>(x.Key, x.Value.stickerPath)).ToList();  
                    break;
            }
        }

        /// <summary>
        /// Replaces the source without checking it against the type and rebinds every visible cell.
        /// </summary>
        public void RefreshData(object attachments)
        {
            Attachments = attachments;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Cell size is screen width divided by the column span count. Gif cells take 8dp less, so
        /// with 1080 px and 3 spans they are 360 px minus 8dp. Stickers and gifs share the gif
        /// layout and animation holder.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var width = context.Resources.DisplayMetrics.WidthPixels;
            switch (type)
            {
                case 0:
                case 1:
                case 3:
                    return new AttachmentsRecyclerAdapterViewHolder(
                        LayoutInflater.From(context)
                            .Inflate(Resource.Layout.layout_horizontal_recycler_attachments_galleries, parent,
                                false), width / ApplicationUtilities.NumberOfColumnSpans(context));
                case 2:
                    return new AnimationRecyclerAdapterViewHolder(
                        LayoutInflater.From(context)
                            .Inflate(Resource.Layout.layout_recycler_attachments_gifs, parent,
                                false), width / ApplicationUtilities.NumberOfColumnSpans(context));
                case 4:
                    return new AnimationRecyclerAdapterViewHolder(
                        LayoutInflater.From(context)
                            .Inflate(Resource.Layout.layout_recycler_attachments_gifs, parent,
                                false), width / ApplicationUtilities.NumberOfColumnSpans(context) - ApplicationUtilities.ConvertDpToPixels(8));
                default:
                    return new AttachmentsRecyclerAdapterViewHolder(
                        LayoutInflater.From(context)
                            .Inflate(Resource.Layout.layout_horizontal_recycler_attachments_galleries, parent,
                                false), width / ApplicationUtilities.NumberOfColumnSpans(context));
            }
        }

        /// <summary>
        /// Only gifs react. A negative AdapterPosition means the holder no longer has a position
        /// and would index the collection out of range, so it is skipped.
        /// </summary>
        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            base.OnViewDetachedFromWindow(holder);
            switch (type)
            {
                case 4:
                    if (!(holder is AnimationRecyclerAdapterViewHolder viewGifHolder) || viewGifHolder.AdapterPosition < 0) return;
                    ((ObservableCollection<GifViewModel>) Attachments)[viewGifHolder.AdapterPosition].Suspend();
                    break;
            }
        }

        /// <summary>
        /// Restarts the gif at this holder's position when its cell becomes visible again.
        /// </summary>
        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);
            switch (type)
            {
                case 4:
                    if (!(holder is AnimationRecyclerAdapterViewHolder viewGifHolder) || viewGifHolder.AdapterPosition < 0) return;
                    ((ObservableCollection<GifViewModel>) Attachments)[viewGifHolder.AdapterPosition].Resume();
                    break;
            }
        }

        /// <summary>
        /// Stickers drop their bitmap and repaint, and gifs suspend their view model. Both return
        /// early, so only gallery types reach the bitmap release below.
        /// </summary>
        public override void OnViewRecycled(Java.Lang.Object o)
        {
            switch (type)
            {
                case 2:
                    (o as AnimationRecyclerAdapterViewHolder).Image = null;
                    (o as AnimationRecyclerAdapterViewHolder).SkcvAnimation.Invalidate();
                    return;
                case 4:
                    if (!(o is AnimationRecyclerAdapterViewHolder viewGifHolder) || viewGifHolder.AdapterPosition < 0) return;
                    ((ObservableCollection<GifViewModel>) Attachments)[viewGifHolder.AdapterPosition].Suspend();
                    return;
            }

            var galleryViewHolder = o as AttachmentsRecyclerAdapterViewHolder;
            // Rotation is reset only for device gallery cells, the one type whose bind also sets
            // it.
            if (type == 0 && galleryViewHolder is { } ivHolder && ivHolder.IvGallery is { })
            {
                galleryViewHolder.IvGallery.Rotation = 0;
            }

            (galleryViewHolder?.IvGallery?.Drawable as BitmapDrawable)?.Bitmap?.Recycle();
            (galleryViewHolder?.IvGallery?.Drawable as BitmapDrawable)?.Bitmap?.Dispose();
            galleryViewHolder?.IvGallery?.SetImageBitmap(null);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // Called with the holder's hash before any type-specific work.
            taskGuard.LockPasscode(viewHolder.GetHashCode());
            
            switch (type)
            {
                case 0:
                    if (!(viewHolder is AttachmentsRecyclerAdapterViewHolder deviceGalleryViewHolder)) return;
                    var dataSource = (GalleryImageDataSource) Attachments;
                    var mediaData = dataSource.Data[position];
                    deviceGalleryViewHolder.IvGallery.Rotation = 0;
                    // A fresh token per bind is stored in the view's Tag. If the holder is
                    // rebound, for example from position 3 to 12 while 3's load is running, the
                    // Tag then holds 12's token, so 3's late bitmap fails the check and is
                    // dropped.
                    var bindToken = new Java.Lang.Object();
                    deviceGalleryViewHolder.IvGallery.Tag = bindToken;
                    
                    // Loading runs on the thread pool. Setting the bitmap has to go through
                    // RunOnUiThread, which needs the context to be an Activity.
                    Task.Run(() =>
                    {
                        var bm = ApplicationUtilities.LoadFromDeviceOrganically(context, mediaData, deviceGalleryViewHolder.IvGallery);
                        ((Activity) context).RunOnUiThread(() =>
                        {
                            if (!bindToken.Equals(deviceGalleryViewHolder.IvGallery.Tag)) return;
                            deviceGalleryViewHolder.IvGallery.SetImageBitmap(bm);
                        });
                    });

                    // Ticks the box when this position is already queued for sending under this
                    // type.
                    deviceGalleryViewHolder.CbTickSelect.Checked = ToggleCheckboxForPreparedAttm(position);
                    break;
                case 1:
                    if (!(viewHolder is AttachmentsRecyclerAdapterViewHolder chatGalleryViewHolder)) return;
                    // A null entry skips loading, but the checkbox is still set.
                    var chatGalleryImg = ((GalleryItem[]) Attachments)[position];
                    if (chatGalleryImg != null)
                    {
                        // Thumbnails are cached under "Thumbnail:" plus the image name at width
                        // 200, streamed from the conversation view model, and guarded per image
                        // view. A null result leaves the view unchanged.
                        ChatApp.Instance.Platform.ImageCache
                            .GetImageCacheTask<SKBitmap>("Thumbnail:" + chatGalleryImg.ThumbnailImageName)
                            .ImageWidth(200)
                            .LoadStream(() => ((ConversationActivity) context).ConversationVm.GetThumbnail(chatGalleryImg))
                            .TaskGuard(taskGuard, chatGalleryViewHolder.IvGallery.GetHashCode())
                            .Consumer(skBmp =>
                            {
                                if (skBmp == null) return;
                                chatGalleryViewHolder.IvGallery.SetImageBitmap(skBmp.ToBitmap());
                            });
                    }

                    chatGalleryViewHolder.CbTickSelect.Checked = ToggleCheckboxForPreparedAttm(position);
                    break;
                case 2:
                    if (!(viewHolder is AnimationRecyclerAdapterViewHolder stickerViewHolder)) return;
                    var chatStickerEntry = ((List<KeyValuePair<string, string>>) Attachments)[position];
                    // Decodes the sticker file synchronously on the UI thread on every bind.
                    stickerViewHolder.Image = SKBitmap.Decode(chatStickerEntry.Value);
                    stickerViewHolder.SkcvAnimation.Invalidate();
                    break;
                case 4:
                    if (!(viewHolder is AnimationRecyclerAdapterViewHolder gifViewHolder)) return;
                    var gifVm = ((ObservableCollection<GifViewModel>) Attachments)[position];
                    gifViewHolder.SetupGif(gifVm);
                    break;
            }
        }
        
        /// <summary>
        /// Reads rather than toggles. Queued entries are keyed by attachment type, with Value.Key
        /// as the position. Sorting is required for BinarySearch: queued positions {5, 2} become
        /// [2, 5], so position 5 gives index 1 and returns true, while 3 gives a negative result
        /// and returns false.
        /// </summary>
        private bool ToggleCheckboxForPreparedAttm(int viewPosition)
        {
            var queryResults = toBeSentAttachmentsRecyclerAdapter.ToBeSentMessages.Where(x => x.Key == type)
                .OrderBy(x => x.Value.Key).Select(x => x.Value.Key).ToList();

            return queryResults.BinarySearch(viewPosition) >= 0;
        }

        /// <summary>
        /// Null sources and unhandled types count as zero. Only the chat album uses a safe cast.
        /// </summary>
        private int CountForType()
        {
            if(Attachments is null) return 0;
            switch (type)
            {
                case 0:
                    return ((GalleryImageDataSource) Attachments).Count;
                case 1:
                    return (Attachments as GalleryItem[])?.Length ?? 0;
                case 2:
                    return ((List<KeyValuePair<string, string>>) Attachments).Count;
                case 4:
                    return ((ObservableCollection<GifViewModel>) Attachments).Count;
                    
            }

            return 0;
            
        }
    }

    /// <summary>
    /// Square gallery cell with an always-visible selection checkbox on a mostly opaque white
    /// background, tinted with the theme's action colour.
    /// </summary>
    public class AttachmentsRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView IvGallery;
        public CheckBox CbTickSelect;

        public AttachmentsRecyclerAdapterViewHolder(View itemView, int viewSize) : base(itemView)
        {
            IvGallery = itemView.FindViewById<ImageView>(Resource.Id.ivGallery);
            CbTickSelect = itemView.FindViewById<CheckBox>(Resource.Id.cbTickSelect);
            CbTickSelect.Background = new ColorDrawable(Color.ParseColor("#e6ffffff"));
            CbTickSelect.ButtonTintList = ColorStateList.ValueOf(ApplicationUtilities.GetInstance(itemView.Context).CurrentTheme.ActionForegroundColor.GetColor());
            CbTickSelect.Visibility = ViewStates.Visible;

            var rlRoot = itemView.FindViewById<RelativeLayout>(Resource.Id.rlParent);
            if (!(rlRoot.LayoutParameters is RecyclerView.LayoutParams layoutParams)) return;
            layoutParams.Height = viewSize;
            layoutParams.Width = viewSize;
            rlRoot.LayoutParameters = layoutParams;
        }
    }
    
    /// <summary>
    /// Draws Image onto an SKCanvasView. Stickers set it directly, and gifs feed it frames from
    /// their view model.
    /// </summary>
    public class AnimationRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public SKBitmap Image;
        public bool AspectFill;
        public SKCanvasView SkcvAnimation;
        /// <summary>
        /// Starts false because Painter is subscribed in the constructor. StopDraws and StartDraws
        /// flip the flag together with the subscription, so Painter is never attached twice.
        /// </summary>
        private bool hasDrawsStopped;
        public bool InitializedFrameUpdates;
        public EventHandler<SKPaintSurfaceEventArgs> Painter;
        private GifViewModel gifVm;
        /// <summary>
        /// High for stickers. SetupGif switches it to None.
        /// </summary>
        private SKFilterQuality FilterQuality = SKFilterQuality.High;
        public AnimationRecyclerAdapterViewHolder(View itemView, int viewSize) : base(itemView)
        {
            SkcvAnimation = itemView.FindViewById<SKCanvasView>(Resource.Id.skcvAnimation);
            // A suspended gif drops its frame reference before drawing, so no stale frame is
            // painted.
            Painter = (sender, e) =>
            {
                if (gifVm != null && gifVm.IsSuspended)
                {
                    Image = null;
                }
                ApplicationUtilities.DrawImage(e, Image, false, false, AspectFill, FilterQuality);
            };
            SkcvAnimation.PaintSurface += Painter;
            var rlRoot = itemView.FindViewById<RelativeLayout>(Resource.Id.rlRoot);
            if (!(rlRoot.LayoutParameters is RecyclerView.LayoutParams layoutParams)) return;
            layoutParams.Height = viewSize;
            layoutParams.Width = viewSize;
            rlRoot.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Before switching, the holder unsubscribes from and suspends any previous gif, so a
        /// reused holder stops receiving the old gif's frames. Drawing stays stopped until the new
        /// gif's first frame or next frame event restarts it.
        /// </summary>
        public void SetupGif(GifViewModel gifAttm)
        {
            FilterQuality = SKFilterQuality.None;
            if (gifVm is { })
            {
                gifVm.OnFirstFrameLoaded -= GifAttm_OnFirstFrameLoaded;
                gifVm.OnUpdateFrame -= ListenToFrame;
                gifVm.Suspend();
            }

            if (gifAttm.IsSuspended)
            {
                gifAttm.Resume();
            }
            StopDraws();
            gifVm = gifAttm;
            gifAttm.OnFirstFrameLoaded += GifAttm_OnFirstFrameLoaded;
            gifAttm.OnUpdateFrame += ListenToFrame;
            AspectFill = true;
        }

        /// <summary>
        /// First frame: show it, reattach Painter and request a repaint.
        /// </summary>
        private void GifAttm_OnFirstFrameLoaded(SKBitmap frame)
        {
            Image = frame;
            StartDraws();
            SkcvAnimation.Invalidate();
        }

        /// <summary>
        /// On each frame, a suspended gif or a holder with no position unsubscribes and stops
        /// drawing; otherwise drawing is resumed. The frame index is bounds-checked, so an index
        /// past the array or missing bitmaps yield no image.
        /// </summary>
        private void ListenToFrame()
        {
            if (gifVm.IsSuspended || AdapterPosition < 0)
            {
                gifVm.OnFirstFrameLoaded -= GifAttm_OnFirstFrameLoaded;
                gifVm.OnUpdateFrame -= ListenToFrame;
                StopDraws();
            }
            else
            {
                StartDraws();
            }

            Image = gifVm.IsSuspended || gifVm.Bitmaps == null || gifVm.CurrentFrame >= gifVm.Bitmaps.Length 
                ? null 
                : gifVm.Bitmaps[gifVm.CurrentFrame];
            
            SkcvAnimation.Invalidate();
        }

        /// <summary>
        /// Guarded by the flag, so repeated calls detach Painter once.
        /// </summary>
        private void StopDraws()
        {
            if (!hasDrawsStopped)
            {
                hasDrawsStopped = true;
                SkcvAnimation.PaintSurface -= Painter;
            }
        }

        /// <summary>
        /// Mirror of StopDraws; reattaches Painter only when it was detached.
        /// </summary>
        private void StartDraws()
        {
            if (hasDrawsStopped)
            {
                hasDrawsStopped = false;
                SkcvAnimation.PaintSurface += Painter;
            }
        }
    }
}
