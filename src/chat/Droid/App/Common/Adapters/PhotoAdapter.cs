/*
 * Supplies photo cells to a RecyclerView in one of two modes, picked by constructor: gallery mode,
 * driven by an IGallery view model, shows date headers and thumbnails with selection ticks or
 * favourite stars; media mode shows a flat IMedia list whose cells open the attachment saver when
 * tapped. GalleryVM and Medias are each set by only one constructor and are checked to pick the
 * branch. In both modes, cells are square and sized to the screen width divided by the span count.
 * Thumbnails load asynchronously through the shared image cache, keyed by the ImageView hash code
 * through one TaskGuard. The refresh methods diff the old and new lists and keep the scroll state,
 * and they need Rv, which is set on attach.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Gallery;
using Plugin.CurrentActivity;
using SkiaSharp.Views.Android;
using chat.Droid.App.AttachmentSaver;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Conversation;
using chat.Droid.App.Main.Fragments;
using chat.Droid.App.ViewProfile;
using chat.Droid.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace chat.Droid.App.Common.Adapters
{
    internal class PhotoAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type codes that GetItemViewType returns and that OnCreateViewHolder and
        /// OnBindViewHolder switch on in gallery mode.
        /// </summary>
        private const int ViewTypeItem = 0;
        private const int ViewTypeHeader = 1;

        Logger log = new Logger(typeof(PhotoAdapter));

        /// <summary>
        /// Non-null only in gallery mode, and tested throughout to choose that branch.
        /// </summary>
        internal readonly IGallery GalleryVM;
        /// <summary>
        /// Passed to GetImages each time the gallery list is rebuilt in LoadGalleryItems.
        /// </summary>
        internal GalleryFilter GalleryFilter;
        /// <summary>
        /// Side of a square cell in pixels: screen width divided by spans with integer division,
        /// e.g. 1081 / 4 = 270.
        /// </summary>
        private readonly int widthBySpan;
        private readonly ImageCache<SkiaSharp.SKBitmap> imageCache;
        /// <summary>
        /// One guard shared by every cell; each load is keyed by the hash code of its ImageView.
        /// </summary>
        private readonly TaskGuard guard = new TaskGuard();

        /// <summary>
        /// Non-null only in media mode; kept as passed in, and RefreshMedias diffs against it.
        /// </summary>
        internal IList<IMedia> Medias;
        public bool IsFavorite;
        public bool IsSelect;

        /// <summary>
        /// Set on attach; LoadGalleryItems and RefreshMedias dereference it, so they need the
        /// adapter to be attached first.
        /// </summary>
        public RecyclerView Rv;

        /// <summary>
        /// Headers and items flattened into one list, so an index here is the adapter position.
        /// </summary>
        public List<GroupedListElement<GalleryGroupHeader, GalleryItem>> GalleryItems { get; private set; }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            Rv = recyclerView;
        }

        /// <summary>
        /// Gallery mode: builds the initial grouped list straight away.
        /// </summary>
        public PhotoAdapter(IGallery galleryVM, int spans) : this(spans)
        {
            GalleryVM = galleryVM;
            GalleryItems = GroupedList.FromItemGroups(GalleryVM.GetImages(GalleryFilter)).ToList();
        }

        public PhotoAdapter(IList<IMedia> medias, int spans) : this(spans)
        {
            Medias = medias;
        }

        /// <summary>
        /// Shared sizing setup; it reads display metrics from the current activity, so one must
        /// exist when the adapter is built.
        /// </summary>
        private PhotoAdapter(int spans)
        {
            var displaymetrics = CrossCurrentActivity.Current.Activity.Resources.DisplayMetrics;
            var width = displaymetrics.WidthPixels;
            widthBySpan = width / spans;
            imageCache = ChatApp.Instance.Platform.ImageCache;
        }

        /// <summary>
        /// Saves the layout manager state, snapshots the old list into an array, rebuilds the list,
        /// then dispatches the diff and restores the state so the scroll position survives.
        /// GalleryItems is replaced before dispatch, so any rebinds it triggers read the new list.
        /// </summary>
        public void LoadGalleryItems()
        {
            var parcelable = Rv.GetLayoutManager().OnSaveInstanceState();
            var old = GalleryItems.ToArray();
            GalleryItems = GroupedList.FromItemGroups(GalleryVM.GetImages(GalleryFilter)).ToList();

            DiffUtil.CalculateDiff(new DiffUtilCallback<GroupedListElement<GalleryGroupHeader, GalleryItem>>(old, GalleryItems)).DispatchUpdatesTo(this);
            Rv.GetLayoutManager().OnRestoreInstanceState(parcelable);
        }

        /// <summary>
        /// The diff is computed against the old Medias before the field is swapped; the swap comes
        /// before dispatch so rebinds see the new list.
        /// </summary>
        public void RefreshMedias(IList<IMedia> medias)
        {
            var parcelable = Rv.GetLayoutManager().OnSaveInstanceState();
            var diffResult = DiffUtil.CalculateDiff(new DiffUtilCallback<IMedia>(Medias, medias));
            Medias = medias;
            diffResult.DispatchUpdatesTo(this);
            Rv.GetLayoutManager().OnRestoreInstanceState(parcelable);
        }

        private static WeakReference<ImageView> ImageItem(ImageView iv)
        {
            return new WeakReference<ImageView>(iv);
        }

        /// <summary>
        /// The gallery and media blocks are independent, and position indexes GalleryItems in one
        /// mode and Medias in the other.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (GalleryVM != null)
            {
                switch (holder.ItemViewType)
                {
                    case ViewTypeItem:
                        var msg = this.GalleryItems[position].Element;

                        // A holder of the wrong type is left unbound.
                        if (!(holder is PhotoViewHolder viewHolder)) return;

                        var wrIV = ImageItem(viewHolder.IvGallery);
                        var cbTick = viewHolder.CbTickSelect;
                        var cbTickLParams = cbTick.LayoutParameters as RelativeLayout.LayoutParams;
                        // Select mode: zero margins, the theme's multiple-choice indicator on a
                        // translucent white background, tinted with the action foreground colour.
                        // Checked is reset to false before the lookup because holders are reused,
                        // and only positions in GalleryFragment.SelectedMessages are ticked.
                        if (IsSelect)
                        {
                            cbTickLParams.SetMargins(0, 0, 0, 0);
                            var typedValue = new TypedValue();
                            holder.ItemView.Context.Theme.ResolveAttribute(Android.Resource.Attribute.ListChoiceIndicatorMultiple, typedValue, true);
                            cbTick.Background = new Android.Graphics.Drawables.ColorDrawable(Color.ParseColor("#e6ffffff"));
                            cbTick.SetButtonDrawable(typedValue.ResourceId);
                            cbTick.ButtonTintList = Android.Content.Res.ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(holder.ItemView.Context).CurrentTheme.ActionForegroundColor));
                            cbTick.Visibility = ViewStates.Visible;
                            cbTick.Checked = false;
                            if (GalleryFragment.SelectedMessages.ContainsKey(position))
                            {
                                cbTick.Checked = true;
                            }
                        }
                        else
                        {
                            // Not selecting: a 5 dp margin, and the box shows a star tinted with
                            // the action background colour only for favourites; otherwise it is
                            // hidden.
                            var margin = ApplicationUtilities.ConvertDpToPixels(5);
                            cbTick.Background = null;
                            cbTickLParams.SetMargins(margin, margin, margin, margin);
                            if (msg.IsFavorite)
                            {
                                cbTick.Visibility = ViewStates.Visible;
                                cbTick.SetButtonDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(holder.ItemView.Context, Resource.Drawable.star));
                                cbTick.ButtonTintList = Android.Content.Res.ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(holder.ItemView.Context).CurrentTheme.ActionBackgroundColor));
                            }
                            else
                            {
                                cbTick.Visibility = ViewStates.Gone;
                            }
                        }
                        // Reassigning the params applies the margin change to the view.
                        cbTick.LayoutParameters = cbTickLParams;

                        wrIV.TryGetTarget(out ImageView ivGallery);
                        // The same hash code is registered here and passed to the cache task
                        // below.
                        guard.LockPasscode(ivGallery.GetHashCode());

                        // The "Thumbnail:" prefix keeps these cache entries apart from the plain
                        // file-name keys used in media mode. The consumer converts the SKBitmap to
                        // an Android Bitmap and then reapplies stealth mode to the cell.
                        imageCache.GetImageCacheTask<SkiaSharp.SKBitmap>("Thumbnail:" + msg.ThumbnailImageName)
                            .ImageWidth(200)
                            .TaskGuard(guard, ivGallery.GetHashCode())
                            .LoadStream(() => GalleryVM.GetThumbnail(msg))
                            .Consumer(x =>
                            {
                                // A null result leaves the current image in place.
                                if (x == null) return;
                                var bmp = x.ToBitmap();
                                ivGallery.SetImageBitmap(bmp);
                                viewHolder.StealthModeExt.SetStealthMode();
                            });

                        break;
                    case ViewTypeHeader:
                        if (!(holder is TextViewHolder textViewHolder)) return;
                        // Header rows show the group's day as a short date in the navigation
                        // foreground colour.
                        var header = this.GalleryItems[position].Header;
                        textViewHolder.Text1.Text = header.Day.ToShortDateString();
                        textViewHolder.Text1.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(holder.ItemView.Context).CurrentTheme.NavigationForegroundColor));
                        break;
                }
            }

            if (Medias != null)
            {
                // Media mode: position indexes Medias directly.
                var media = Medias[position];
                if (holder is PhotoViewHolder viewHolder)
                {
                    var wrIV = ImageItem(viewHolder.IvGallery);
                    guard.LockPasscode(viewHolder.IvGallery.GetHashCode());
                    // Keyed by attachment file name; the stream is read from the gallery cache
                    // with the attachment's key bytes.
                    imageCache.GetImageCacheTask<SkiaSharp.SKBitmap>(media.Attachment.FileName())
                        .TaskGuard(guard, viewHolder.IvGallery.GetHashCode())
                        .LoadStream(() => media.GalleryCache.LoadAttachment(media.Attachment.FileName(), media.Attachment.KeyBytes()))
                        .ImageWidth(200)
                        .Consumer(x =>
                        {
                            if (x == null) return;
                            // Resolves the weak reference again when the load finishes, and skips
                            // the update if the view has been collected.
                            wrIV.TryGetTarget(out ImageView iv);
                            if (iv == null) return;
                            iv.SetImageBitmap(x.ToBitmap());
                        });
                }
            }
        }

        /// <summary>
        /// Recycles and disposes the bitmap shown in the cell, then clears it; when no drawable is
        /// set, the null-conditional calls do nothing.
        /// </summary>
        public override void OnViewRecycled(Java.Lang.Object o)
        {
            if (o is PhotoViewHolder holder)
            {
                var iv = holder.IvGallery;
                ((BitmapDrawable)iv.Drawable)?.Bitmap.Recycle();
                ((BitmapDrawable)iv.Drawable)?.Bitmap.Dispose();
                iv.SetImageBitmap(null);
            }
        }

        /// <summary>
        /// Media mode returns -1, which OnCreateViewHolder ignores because it builds a photo holder
        /// there regardless of type.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (GalleryVM != null)
            {
                if (GalleryItems[position].IsHeader)
                    return ViewTypeHeader;
                else
                    return ViewTypeItem;
            }

            return -1;
        }

        /// <summary>
        /// Gallery mode inflates the photo layout or Android's SimpleListItem1 by type; media mode
        /// always inflates a photo holder wired to ItemClick.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            RecyclerView.ViewHolder viewHolder = null;
            if (GalleryVM != null)
            {
                switch (viewType)
                {
                    case ViewTypeItem:
                        viewHolder = new PhotoViewHolder(inflater.Inflate(Resource.Layout.gallery_photo, parent, false), widthBySpan);
                        break;
                    case ViewTypeHeader:
                        viewHolder = new TextViewHolder(inflater.Inflate(Android.Resource.Layout.SimpleListItem1, parent, false));
                        break;
                }
            }

            if (Medias != null)
            {
                viewHolder = new PhotoViewHolder(
                    inflater.Inflate(Resource.Layout.gallery_photo, parent, false), widthBySpan, ItemClick);
            }

            return viewHolder;
        }

        /// <summary>
        /// Looks up the tapped media and takes the conversation from the current activity; only the
        /// group details and view profile activities are handled, and any other returns without
        /// action. A snapshot of the activity's container view goes into the
        /// AttachmentSaverActivity intent.
        /// </summary>
        private void ItemClick(PhotoViewHolder.PhotoClickArgs obj)
        {
            var media = Medias[obj.Position];
            var activity = CrossCurrentActivity.Current.Activity;

            IConversation conversation = null;
            View view = null;

            if (activity is ChatGroupDetailsActivity chat)
            {
                conversation = chat.GroupDetailsVm.ConversationVm;
                view = activity.Window.DecorView.RootView.FindViewById<LinearLayout>(Resource.Id.groupdetails_container);
            }
            else if (activity is ViewProfileActivity viewProfile)
            {
                conversation = viewProfile.ContactProfileVm.ConversationVm;
                view = activity.Window.DecorView.RootView.FindViewById<LinearLayout>(Resource.Id.activity_view_profile_top_linear_layout);
            }

            if (conversation == null) return;

            BitmapDrawable bitmap = ApplicationUtilities.SnapBackgroundView(activity, view);

            var intent = AttachmentSaverActivity.NewIntent(activity, media.AsChatMessageData, conversation, bitmap);
            activity.StartActivity(intent);
        }

        /// <summary>
        /// GalleryItems takes precedence, then Medias; with neither set the count is 0.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (GalleryItems != null)
                    return GalleryItems.Count;
                if (Medias != null)
                    return Medias.Count;
                return 0;
            }
        }


        /// <summary>
        /// Square cell of viewSize pixels, wrapped by a stealth-mode extension whose view becomes
        /// the holder's ItemView.
        /// </summary>
        public class PhotoViewHolder : RecyclerView.ViewHolder
        {
            public class PhotoClickArgs : EventArgs
            {
                /// <summary>
                /// Adapter position read when the click happens.
                /// </summary>
                public int Position;
            }

            public View Container;
            public ImageView IvGallery;
            public CheckBox CbTickSelect;

            internal WeakReference<StealthModeRecyclerViewHolderExtensions> StealthModeExtWR;
            internal StealthModeRecyclerViewHolderExtensions StealthModeExt;
            internal int IterateRenders;

            public PhotoViewHolder(View itemView, int viewSize) : base(itemView)
            {
                Container = itemView;
                IvGallery = itemView.FindViewById<ImageView>(Resource.Id.iv_gallery);
                CbTickSelect = itemView.FindViewById<CheckBox>(Resource.Id.cb_select);
                var container = itemView.FindViewById<RelativeLayout>(Resource.Id.container);
                // If the container's params are not RecyclerView params, the constructor returns
                // here and the stealth fields stay unset.
                if (!(container.LayoutParameters is RecyclerView.LayoutParams lParams)) return;
                lParams.Height = viewSize;
                lParams.Width = viewSize;
                container.LayoutParameters = lParams;

                StealthModeExt = new StealthModeRecyclerViewHolderExtensions(itemView);
                StealthModeExtWR = new WeakReference<StealthModeRecyclerViewHolderExtensions>(StealthModeExt);
                // ItemView is replaced with the view that the stealth extension returns.
                ItemView = StealthModeExt.GetView();
            }

            /// <summary>
            /// Media-mode cells hide the tick. AdapterPosition is read at click time, so the
            /// position stays current after items move.
            /// </summary>
            public PhotoViewHolder(View itemView, int viewSize, Action<PhotoClickArgs> itemClick) : this(itemView, viewSize)
            {
                CbTickSelect.Visibility = ViewStates.Gone;
                IvGallery.Click += (object sender, EventArgs args) =>
                {
                    itemClick(new PhotoClickArgs() { Position = AdapterPosition });
                };
            }
        }

        /// <summary>
        /// Holder for Android's built-in one-line list item, which exposes its text1 view.
        /// </summary>
        public class TextViewHolder : RecyclerView.ViewHolder
        {
            public TextView Text1;

            public TextViewHolder(View itemView) : base(itemView)
            {
                Text1 = itemView.FindViewById<TextView>(Android.Resource.Id.Text1);
            }
        }
    }
}
