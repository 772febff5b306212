// Part of the Android host stand-in: RecyclerView, its adapter, view holders, layout managers and DiffUtil.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// A list that binds a holder for every item of its adapter on a layout pass (the UI thread's next turn
    /// after the adapter is set or notified). Items are stacked (or put in a grid) with their sizes, so
    /// FindChildViewUnder and the visible-position queries answer from that geometry. A paged list (one with
    /// a PagerSnapHelper) binds and attaches to the window only the page shown, as a phone does.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;
        private LayoutManager layoutManager;
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly List<Rect> rects = new List<Rect>();
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        private readonly List<IOnItemTouchListener> touchListeners = new List<IOnItemTouchListener>();
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        private readonly List<Action<ViewHolder>> pendingOps = new List<Action<ViewHolder>>();
        private readonly RecycledViewPool pool = new RecycledViewPool();
        private bool fullRebind;
        private bool layoutPosted;
        private IOnItemTouchListener activeTouchListener;
        private int scrollOffset;
        private int pendingScrollPosition = -1;
        private readonly HashSet<ViewHolder> unbound = new HashSet<ViewHolder>();
        private bool laying;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const int NoPosition = -1;
        public const int HorizontalConst = 0;
        public const int VerticalConst = 1;
        public const int ScrollStateIdle = 0;

        public OnFlingListener OnFlingListenerValue { get; private set; }

        /// <summary>
        /// Defaults to an ItemAnimator that animates nothing, whereas Android defaults to a
        /// DefaultItemAnimator that animates item changes.
        /// </summary>
        public ItemAnimator ItemAnimatorValue { get; private set; } = new ItemAnimator();

        public bool HasFixedSize { get; private set; }

        /// <summary>
        /// Always idle in this stub, since no scroll here ever changes the state; Android reports
        /// dragging and settling while the list moves.
        /// </summary>
        public int ScrollState => ScrollStateIdle;

        /// <summary>The bound holders, in adapter order (after the last layout pass).</summary>
        public IReadOnlyList<ViewHolder> Holders => holders;

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter newAdapter)
        {
            if (adapter != null)
            {
                adapter.Detach(this);
                adapter.OnDetachedFromRecyclerView(this);
            }
            RecycleAll();
            adapter = newAdapter;
            if (adapter != null)
            {
                adapter.Attach(this);
                adapter.OnAttachedToRecyclerView(this);
            }
            RequestFullRebind();
        }

        /// <summary>
        /// The flag is ignored and the swap is a plain SetAdapter, so the current views are always
        /// recycled; Android can keep the existing views when the flag is false.
        /// </summary>
        public void SwapAdapter(Adapter newAdapter, bool removeAndRecycleExistingViews) => SetAdapter(newAdapter);

        public LayoutManager GetLayoutManager() => layoutManager;

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            if (layout != null)
            {
                layout.RecyclerView = this;
            }
            RequestLayoutPass();
        }

        public void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;

        public void SetItemAnimator(ItemAnimator animator) => ItemAnimatorValue = animator;

        public ItemAnimator GetItemAnimator() => ItemAnimatorValue;

        public RecycledViewPool GetRecycledViewPool() => pool;

        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        public void RemoveItemDecoration(ItemDecoration decor) => decorations.Remove(decor);

        public void AddOnItemTouchListener(IOnItemTouchListener listener) => touchListeners.Add(listener);

        public void RemoveOnItemTouchListener(IOnItemTouchListener listener) => touchListeners.Remove(listener);

        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

        public void RemoveOnScrollListener(OnScrollListener listener) => scrollListeners.Remove(listener);

        public void ClearOnScrollListeners() => scrollListeners.Clear();

        public void SetOnFlingListener(OnFlingListener listener) => OnFlingListenerValue = listener;

        public OnFlingListener GetOnFlingListener() => OnFlingListenerValue;

        // ---------------------------------------------------------------- positions and geometry

        public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < holders.Count && !NeedsLayout && holders[position]?.ItemView.Parent == this ? holders[position] : null;

        /// <summary>
        /// Layout and adapter positions are the same in this stub; on Android they can differ while
        /// adapter changes wait for the next layout pass.
        /// </summary>
        public ViewHolder FindViewHolderForLayoutPosition(int position) => FindViewHolderForAdapterPosition(position);

        /// <summary>
        /// Searches the holders even when the adapter has no stable ids; Android returns null in
        /// that case.
        /// </summary>
        public ViewHolder FindViewHolderForItemId(long id) => holders.FirstOrDefault(h => h.ItemId == id);

        public ViewHolder GetChildViewHolder(View child) => holders.FirstOrDefault(h => h.ItemView == child);

        public ViewHolder FindContainingViewHolder(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                var h = GetChildViewHolder(v);
                if (h != null)
                {
                    return h;
                }
            }
            return null;
        }

        public int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;

        public int GetChildLayoutPosition(View child) => GetChildAdapterPosition(child);

        public long GetChildItemId(View child) => GetChildViewHolder(child)?.ItemId ?? NoPosition;

        private bool NeedsLayout => fullRebind || pendingOps.Count > 0;

        /// <summary>A list that a PagerSnapHelper turns into pages, one shown at a time.</summary>
        private bool Paged => OnFlingListenerValue is PagerSnapHelper;

        /// <summary>The item rectangle in this view's coordinates (scroll applied), or null.</summary>
        internal Rect ItemRect(int position)
        {
            if (position < 0 || position >= rects.Count)
            {
                return null;
            }
            var r = rects[position];
            var horizontal = layoutManager is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal;
            return horizontal ? new Rect(r.Left - scrollOffset, r.Top, r.Right - scrollOffset, r.Bottom) : new Rect(r.Left, r.Top - scrollOffset, r.Right, r.Bottom - scrollOffset);
        }

        public View FindChildViewUnder(float x, float y)
        {
            for (var i = holders.Count - 1; i >= 0; i--)
            {
                var r = ItemRect(i);
                if (r != null && x >= r.Left && x < r.Right && y >= r.Top && y < r.Bottom && holders[i].ItemView.Visibility == ViewStates.Visible)
                {
                    return holders[i].ItemView;
                }
            }
            return null;
        }

        internal IEnumerable<int> VisiblePositions(bool completely)
        {
            var horizontal = layoutManager is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal;
            var extent = horizontal ? Width : Height;
            if (extent <= 0)
            {
                extent = horizontal ? AndroidHost.ScreenWidth : AndroidHost.ScreenHeight;
            }
            for (var i = 0; i < rects.Count; i++)
            {
                var r = ItemRect(i);
                var start = horizontal ? r.Left : r.Top;
                var end = horizontal ? r.Right : r.Bottom;
                var visible = completely ? start >= 0 && end <= extent : end > 0 && start < extent;
                if (visible)
                {
                    yield return i;
                }
            }
        }

        public void ScrollToPosition(int position)
        {
            if (NeedsLayout || rects.Count == 0)
            {
                pendingScrollPosition = position;
                return;
            }
            ScrollToRect(position);
        }

        /// <summary>
        /// Jumps at once in this stub, as does SmoothScrollBy; Android animates the scroll.
        /// </summary>
        public void SmoothScrollToPosition(int position) => ScrollToPosition(position);

        public void SmoothScrollBy(int dx, int dy) => ScrollBy(dx, dy);

        public new void ScrollBy(int x, int y)
        {
            var horizontal = layoutManager is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal;
            var delta = horizontal ? x : y;
            SetScrollOffset(scrollOffset + delta);
        }

        private void ScrollToRect(int position)
        {
            if (position < 0 || position >= rects.Count)
            {
                return;
            }
            var horizontal = layoutManager is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal;
            var r = rects[position];
            var extent = horizontal ? (Width > 0 ? Width : AndroidHost.ScreenWidth) : (Height > 0 ? Height : AndroidHost.ScreenHeight);
            var start = horizontal ? r.Left : r.Top;
            var end = horizontal ? r.Right : r.Bottom;
            if (start < scrollOffset)
            {
                SetScrollOffset(start);
            }
            else if (end > scrollOffset + extent)
            {
                SetScrollOffset(end - extent);
            }
        }

        internal void SetScrollOffset(int offset)
        {
            var horizontal = layoutManager is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal;
            var extent = horizontal ? (Width > 0 ? Width : AndroidHost.ScreenWidth) : (Height > 0 ? Height : AndroidHost.ScreenHeight);
            var total = rects.Count == 0 ? 0 : (horizontal ? rects.Max(r => r.Right) : rects.Max(r => r.Bottom));
            var clamped = Math.Max(0, Math.Min(offset, Math.Max(0, total - extent)));
            var delta = clamped - scrollOffset;
            scrollOffset = clamped;
            if (delta != 0 && Paged && !laying)
            {
                SyncChildren();
            }
            if (delta != 0)
            {
                foreach (var s in scrollListeners.ToArray())
                {
                    s.OnScrolled(this, horizontal ? delta : 0, horizontal ? 0 : delta);
                }
            }
        }

        internal int ScrollOffsetValue => scrollOffset;

        /// <summary>Delivers a fling to the fling listener, as a fast swipe does.</summary>
        public bool Fling(int velocityX, int velocityY) => OnFlingListenerValue?.OnFling(velocityX, velocityY) ?? false;

        /// <summary>
        /// A touch at an item, as a finger gives it: the item touch listeners see it first; when none takes it,
        /// a tap (Up) clicks the item view.
        /// </summary>
        public bool DispatchItemTouch(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                activeTouchListener = null;
            }
            if (activeTouchListener != null)
            {
                activeTouchListener.OnTouchEvent(this, e);
                return true;
            }
            foreach (var l in touchListeners.ToArray())
            {
                if (l.OnInterceptTouchEvent(this, e))
                {
                    activeTouchListener = l;
                    return true;
                }
            }
            return false;
        }

        // ---------------------------------------------------------------- layout pass

        internal void RequestFullRebind()
        {
            // As on Android, the holders shown no longer map to an item until they are bound again.
            foreach (var h in holders.Where(h => h != null))
            {
                h.AdapterPositionValue = NoPosition;
            }
            fullRebind = true;
            pendingOps.Clear();
            RequestLayoutPass();
        }

        internal void AddOp(Action<ViewHolder> op)
        {
            if (!fullRebind)
            {
                pendingOps.Add(op);
            }
            RequestLayoutPass();
        }

        private void RequestLayoutPass()
        {
            if (layoutPosted)
            {
                return;
            }
            layoutPosted = true;
            var looper = Looper.MainLooper;
            if (looper == null)
            {
                layoutPosted = false;
                return;
            }
            looper.Post(() =>
            {
                layoutPosted = false;
                LayoutPass();
            });
        }

        /// <summary>Binds what changed since the last pass (the host runs it on the UI thread).</summary>
        public void LayoutPass()
        {
            if (adapter == null || layoutManager == null)
            {
                return;
            }
            laying = true;
            try
            {
                Lay();
            }
            finally
            {
                laying = false;
            }
        }

        private void Lay()
        {
            if (fullRebind)
            {
                fullRebind = false;
                pendingOps.Clear();
                RecycleAll();
                for (var i = 0; i < adapter.ItemCount; i++)
                {
                    holders.Add(CreateAndBind(i));
                }
            }
            else if (pendingOps.Count > 0)
            {
                var ops = pendingOps.ToArray();
                pendingOps.Clear();
                foreach (var op in ops)
                {
                    op(null);
                }
                if (holders.Count == adapter.ItemCount)
                {
                    BindDirty();
                }
                else
                {
                    dirty.Clear();
                    payloads.Clear();
                    RecycleAll();
                    for (var i = 0; i < adapter.ItemCount; i++)
                    {
                        holders.Add(CreateAndBind(i));
                    }
                }
            }
            else
            {
                return;
            }
            var paged = Paged;
            if (paged)
            {
                // Pages take the list's width wherever they are: the page to show follows from the scroll.
                ComputeRects();
            }
            else
            {
                SyncChildren();
            }
            if (pendingScrollPosition >= 0)
            {
                var p = pendingScrollPosition;
                pendingScrollPosition = -1;
                ScrollToRect(p);
            }
            else if (layoutManager.PendingState is Bundle state)
            {
                layoutManager.PendingState = null;
                SetScrollOffset(state.GetInt("offset"));
            }
            if (paged)
            {
                SetScrollOffset(scrollOffset);
                SyncChildren();
            }
            foreach (var s in scrollListeners.ToArray())
            {
                s.OnScrolled(this, 0, 0);
            }
        }

        private readonly HashSet<ViewHolder> dirty = new HashSet<ViewHolder>();
        private readonly Dictionary<ViewHolder, Java.Lang.Object> payloads = new Dictionary<ViewHolder, Java.Lang.Object>();

        internal void OpInsert(int start, int count)
        {
            AddOp(_ =>
            {
                var at = Math.Max(0, Math.Min(start, holders.Count));
                for (var i = 0; i < count; i++)
                {
                    holders.Insert(at + i, null);
                }
            });
        }

        internal void OpRemove(int start, int count)
        {
            AddOp(_ =>
            {
                for (var i = 0; i < count && start < holders.Count; i++)
                {
                    var h = holders[start];
                    holders.RemoveAt(start);
                    dirty.Remove(h);
                    if (h != null)
                    {
                        // A removed item's holder maps to none while it goes.
                        h.AdapterPositionValue = NoPosition;
                    }
                    Recycle(h);
                }
            });
        }

        internal void OpChange(int start, int count, Java.Lang.Object payload)
        {
            AddOp(_ =>
            {
                for (var i = start; i < start + count && i < holders.Count; i++)
                {
                    if (holders[i] != null)
                    {
                        dirty.Add(holders[i]);
                        if (payload != null)
                        {
                            payloads[holders[i]] = payload;
                        }
                    }
                }
            });
        }

        internal void OpMove(int from, int to)
        {
            AddOp(_ =>
            {
                if (from < holders.Count && to < holders.Count)
                {
                    var h = holders[from];
                    holders.RemoveAt(from);
                    holders.Insert(to, h);
                }
            });
        }

        /// <summary>After the queued changes: new slots get holders, changed holders are bound again, all at their final positions.</summary>
        private void BindDirty()
        {
            Renumber();
            for (var i = 0; i < holders.Count && i < adapter.ItemCount; i++)
            {
                var h = holders[i];
                if (h == null)
                {
                    holders[i] = CreateAndBind(i);
                }
                else if (dirty.Contains(h))
                {
                    if (adapter.GetItemViewType(i) != h.ItemViewType)
                    {
                        Recycle(h);
                        holders[i] = CreateAndBind(i);
                    }
                    else if (Paged && h.ItemView.Parent != this)
                    {
                        unbound.Add(h);
                    }
                    else
                    {
                        var list = payloads.TryGetValue(h, out var p) ? new List<Java.Lang.Object> { p } : new List<Java.Lang.Object>();
                        adapter.BindViewHolderInternal(h, i, list);
                    }
                }
            }
            dirty.Clear();
            payloads.Clear();
        }

        private void Renumber()
        {
            for (var i = 0; i < holders.Count; i++)
            {
                if (holders[i] != null)
                {
                    holders[i].OldPositionValue = holders[i].AdapterPositionValue;
                    holders[i].AdapterPositionValue = i;
                }
            }
        }

        private ViewHolder CreateAndBind(int position)
        {
            var type = adapter.GetItemViewType(position);
            var holder = pool.GetRecycledView(type) ?? adapter.CreateViewHolderInternal(this, type);
            holder.ItemViewTypeValue = type;
            holder.AdapterPositionValue = position;
            holder.Owner = this;
            if (Paged)
            {
                // A page is bound when it comes into view.
                unbound.Add(holder);
            }
            else
            {
                adapter.BindViewHolderInternal(holder, position, new List<Java.Lang.Object>());
            }
            return holder;
        }

        private void Recycle(ViewHolder holder)
        {
            if (holder == null)
            {
                return;
            }
            if (holder.ItemView.Parent == this)
            {
                RemoveView(holder.ItemView);
                adapter?.OnViewDetachedFromWindow(holder);
            }
            holder.AdapterPositionValue = NoPosition;
            unbound.Remove(holder);
            adapter?.OnViewRecycled(holder);
            if (holder.IsRecyclable)
            {
                pool.PutRecycledView(holder);
            }
        }

        private void RecycleAll()
        {
            foreach (var h in holders.ToArray())
            {
                Recycle(h);
            }
            holders.Clear();
            rects.Clear();
        }

        /// <summary>Attaches the items shown (all, or a paged list's page in view) and detaches the others.</summary>
        private void SyncChildren()
        {
            var shown = Paged ? new HashSet<int>(VisiblePositions(false)) : null;
            var wanted = holders.Where((h, i) => h != null && (shown == null || shown.Contains(i))).Select(h => h.ItemView).ToList();
            foreach (var child in Children.ToArray())
            {
                if (!wanted.Contains(child))
                {
                    RemoveView(child);
                    if (GetChildViewHolder(child) is ViewHolder hidden)
                    {
                        adapter.OnViewDetachedFromWindow(hidden);
                    }
                }
            }
            for (var i = 0; i < holders.Count; i++)
            {
                var h = holders[i];
                if (h == null || !wanted.Contains(h.ItemView))
                {
                    continue;
                }
                if (h.ItemView.Parent == null)
                {
                    if (unbound.Remove(h))
                    {
                        adapter.BindViewHolderInternal(h, i, new List<Java.Lang.Object>());
                    }
                    AddView(h.ItemView, Math.Min(i, ChildCount), h.ItemView.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
                    adapter.OnViewAttachedToWindow(h);
                }
            }
            ComputeRects();
        }

        private void ComputeRects()
        {
            rects.Clear();
            var width = Width > 0 ? Width : AndroidHost.ScreenWidth;
            var spans = (layoutManager as GridLayoutManager)?.SpanCount ?? 1;
            var horizontal = layoutManager is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal;
            var lookup = (layoutManager as GridLayoutManager)?.SpanSizeLookupValue;
            var cell = width / Math.Max(1, spans);
            var x = 0;
            var y = 0;
            var column = 0;
            var rowHeight = 0;
            for (var i = 0; i < holders.Count; i++)
            {
                var v = holders[i].ItemView;
                var offsets = new Rect();
                foreach (var d in decorations)
                {
                    d.GetItemOffsets(offsets, v, this, new State());
                }
                var h = Math.Max(1, (v.Visibility == ViewStates.Gone ? 0 : v.Height) + offsets.Top + offsets.Bottom);
                if (horizontal)
                {
                    var w = Math.Max(1, v.Width + offsets.Left + offsets.Right);
                    rects.Add(new Rect(x, 0, x + w, h));
                    x += w;
                    continue;
                }
                var span = Math.Max(1, Math.Min(spans, lookup?.GetSpanSize(i) ?? 1));
                if (column + span > spans)
                {
                    y += rowHeight;
                    column = 0;
                    rowHeight = 0;
                }
                rects.Add(new Rect(column * cell, y, (column + span) * cell, y + h));
                rowHeight = Math.Max(rowHeight, h);
                column += span;
                if (column >= spans)
                {
                    y += rowHeight;
                    column = 0;
                    rowHeight = 0;
                }
            }
        }

        // ---------------------------------------------------------------- nested types

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> views = new List<RecyclerView>();
            private readonly List<AdapterDataObserver> observers = new List<AdapterDataObserver>();

            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public abstract int ItemCount { get; }

            public bool HasStableIds { get; private set; }

            /// <summary>
            /// The flag can change at any time here; Android throws IllegalStateException when the
            /// adapter already has registered observers.
            /// </summary>
            public void SetHasStableIds(bool hasStableIds) => HasStableIds = hasStableIds;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => NoPosition;

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder)
            {
            }

            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder)
            {
            }

            public virtual void OnViewRecycled(Java.Lang.Object holder)
            {
            }

            public virtual bool OnFailedToRecycleView(Java.Lang.Object holder) => false;

            internal ViewHolder CreateViewHolderInternal(RecyclerView parent, int viewType)
            {
                var holder = OnCreateViewHolder(parent, viewType) ?? throw new Java.Lang.IllegalStateException("OnCreateViewHolder returned null");
                return holder;
            }

            internal void BindViewHolderInternal(ViewHolder holder, int position, IList<Java.Lang.Object> payloads)
            {
                holder.AdapterPositionValue = position;
                if (HasStableIds)
                {
                    holder.ItemIdValue = GetItemId(position);
                }
                OnBindViewHolder(holder, position, payloads);
            }

            internal void Attach(RecyclerView rv) => views.Add(rv);

            internal void Detach(RecyclerView rv) => views.Remove(rv);

            public void RegisterAdapterDataObserver(AdapterDataObserver observer) => observers.Add(observer);

            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) => observers.Remove(observer);

            public bool HasObservers => views.Count > 0 || observers.Count > 0;

            public void NotifyDataSetChanged()
            {
                foreach (var v in views.ToArray())
                {
                    v.RequestFullRebind();
                }
                foreach (var o in observers.ToArray())
                {
                    o.OnChanged();
                }
            }

            public void NotifyItemChanged(int position) => NotifyItemRangeChanged(position, 1);

            public void NotifyItemChanged(int position, Java.Lang.Object payload) => NotifyItemRangeChanged(position, 1, payload);

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => NotifyItemRangeChanged(positionStart, itemCount, null);

            public void NotifyItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload)
            {
                foreach (var v in views.ToArray())
                {
                    v.OpChange(positionStart, itemCount, payload);
                }
                foreach (var o in observers.ToArray())
                {
                    o.OnItemRangeChanged(positionStart, itemCount);
                }
            }

            public void NotifyItemInserted(int position) => NotifyItemRangeInserted(position, 1);

            public void NotifyItemRangeInserted(int positionStart, int itemCount)
            {
                foreach (var v in views.ToArray())
                {
                    v.OpInsert(positionStart, itemCount);
                }
                foreach (var o in observers.ToArray())
                {
                    o.OnItemRangeInserted(positionStart, itemCount);
                }
            }

            public void NotifyItemRemoved(int position) => NotifyItemRangeRemoved(position, 1);

            public void NotifyItemRangeRemoved(int positionStart, int itemCount)
            {
                foreach (var v in views.ToArray())
                {
                    v.OpRemove(positionStart, itemCount);
                }
                foreach (var o in observers.ToArray())
                {
                    o.OnItemRangeRemoved(positionStart, itemCount);
                }
            }

            public void NotifyItemMoved(int fromPosition, int toPosition)
            {
                foreach (var v in views.ToArray())
                {
                    v.OpMove(fromPosition, toPosition);
                }
                foreach (var o in observers.ToArray())
                {
                    o.OnItemRangeMoved(fromPosition, toPosition, 1);
                }
            }
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged()
            {
            }

            public virtual void OnItemRangeChanged(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeInserted(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeRemoved(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount)
            {
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            private bool recyclable = true;

            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public View ItemView { get; set; }

            internal RecyclerView Owner { get; set; }

            internal int AdapterPositionValue { get; set; } = NoPosition;

            internal int OldPositionValue { get; set; } = NoPosition;

            internal int ItemViewTypeValue { get; set; }

            internal long ItemIdValue { get; set; } = NoPosition;

            public int AdapterPosition => AdapterPositionValue;

            public int LayoutPosition => AdapterPositionValue;

            public int OldPosition => OldPositionValue;

            public int Position => AdapterPositionValue;

            public int ItemViewType => ItemViewTypeValue;

            public long ItemId => ItemIdValue;

            public bool IsRecyclable => recyclable;

            public void SetIsRecyclable(bool value) => recyclable = value;

            public override string ToString() => GetType().Name + "{position=" + AdapterPosition + " type=" + ItemViewType + "}";
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            internal Bundle PendingState { get; set; }

            public int ChildCount => RecyclerView?.ChildCount ?? 0;

            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;

            public View GetChildAt(int index) => RecyclerView?.GetChildAt(index);

            public View FindViewByPosition(int position) => RecyclerView?.FindViewHolderForAdapterPosition(position)?.ItemView;

            public int GetPosition(View view) => RecyclerView?.GetChildAdapterPosition(view) ?? NoPosition;

            public virtual bool CanScrollHorizontally() => false;

            public virtual bool CanScrollVertically() => false;

            public virtual void ScrollToPosition(int position) => RecyclerView?.ScrollToPosition(position);

            /// <summary>
            /// The base class jumps to the position in this stub; Android's base LayoutManager only
            /// logs an error, and LinearLayoutManager animates the scroll.
            /// </summary>
            public virtual void SmoothScrollToPosition(RecyclerView recyclerView, State state, int position) => recyclerView.ScrollToPosition(position);

            /// <summary>The scroll position, as a Bundle.</summary>
            public virtual IParcelable OnSaveInstanceState()
            {
                var b = new Bundle();
                b.PutInt("offset", RecyclerView?.ScrollOffsetValue ?? 0);
                return b;
            }

            public virtual void OnRestoreInstanceState(IParcelable state)
            {
                if (!(state is Bundle b))
                {
                    return;
                }
                if (RecyclerView != null && !RecyclerView.NeedsLayout)
                {
                    RecyclerView.SetScrollOffset(b.GetInt("offset"));
                }
                else
                {
                    PendingState = b;
                }
            }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
            {
            }

            public virtual void OnDraw(Canvas c, RecyclerView parent, State state)
            {
            }

            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state)
            {
            }
        }

        public class ItemAnimator : Java.Lang.Object
        {
        }

        public class State : Java.Lang.Object
        {
            /// <summary>
            /// Stays 0 in the State this stub passes to decorations; Android gives the adapter's
            /// item count.
            /// </summary>
            public int ItemCount { get; internal set; }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }

        public abstract class OnFlingListener : Java.Lang.Object
        {
            public abstract bool OnFling(int velocityX, int velocityY);
        }

        public interface IOnItemTouchListener : IJavaObject
        {
            bool OnInterceptTouchEvent(RecyclerView rv, MotionEvent e);
            void OnRequestDisallowInterceptTouchEvent(bool disallowIntercept);
            void OnTouchEvent(RecyclerView rv, MotionEvent e);
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            private readonly Dictionary<int, Stack<ViewHolder>> scrap = new Dictionary<int, Stack<ViewHolder>>();
            private readonly Dictionary<int, int> max = new Dictionary<int, int>();

            /// <summary>
            /// Only caps later additions: scrap already above the new limit is kept. Android trims
            /// the existing scrap down to the new maximum.
            /// </summary>
            public void SetMaxRecycledViews(int viewType, int maxRecycledViews) => max[viewType] = maxRecycledViews;

            public void Clear() => scrap.Clear();

            internal ViewHolder GetRecycledView(int viewType) => scrap.TryGetValue(viewType, out var s) && s.Count > 0 ? s.Pop() : null;

            internal void PutRecycledView(ViewHolder holder)
            {
                if (!scrap.TryGetValue(holder.ItemViewType, out var s))
                {
                    s = new Stack<ViewHolder>();
                    scrap[holder.ItemViewType] = s;
                }
                var limit = max.TryGetValue(holder.ItemViewType, out var m) ? m : 5;
                if (s.Count < limit)
                {
                    s.Push(holder);
                }
            }
        }

        /// <summary>
        /// A row inflated against the list gets the list's own params, as on the phone.
        /// </summary>
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context)
            : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }

        /// <summary>
        /// ReverseLayout and StackFromEnd are stored but ignored by this stub's layout; on Android
        /// they reverse the item order or fill from the end.
        /// </summary>
        public bool ReverseLayout { get; set; }

        public bool StackFromEnd { get; set; }

        public override bool CanScrollHorizontally() => Orientation == Horizontal;

        public override bool CanScrollVertically() => Orientation == Vertical;

        public int FindFirstVisibleItemPosition() => RecyclerView?.VisiblePositions(false).DefaultIfEmpty(RecyclerView.NoPosition).First() ?? RecyclerView.NoPosition;

        public int FindLastVisibleItemPosition() => RecyclerView?.VisiblePositions(false).DefaultIfEmpty(RecyclerView.NoPosition).Last() ?? RecyclerView.NoPosition;

        public int FindFirstCompletelyVisibleItemPosition() => RecyclerView?.VisiblePositions(true).DefaultIfEmpty(RecyclerView.NoPosition).First() ?? RecyclerView.NoPosition;

        public int FindLastCompletelyVisibleItemPosition() => RecyclerView?.VisiblePositions(true).DefaultIfEmpty(RecyclerView.NoPosition).Last() ?? RecyclerView.NoPosition;

        /// <summary>
        /// The offset is ignored and the call only scrolls the item into view; Android places the
        /// item's start at that offset from the list's edge.
        /// </summary>
        public void ScrollToPositionWithOffset(int position, int offset) => ScrollToPosition(position);
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount)
            : base(context)
        {
            SpanCount = spanCount;
        }

        /// <summary>
        /// With a horizontal orientation, this stub lays items in a single row and ignores
        /// SpanCount; Android uses the spans as rows.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout)
            : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }

        internal SpanSizeLookup SpanSizeLookupValue { get; private set; }

        public SpanSizeLookup GetSpanSizeLookup() => SpanSizeLookupValue;

        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => SpanSizeLookupValue = spanSizeLookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);

            /// <summary>
            /// Always returns 0 in this stub; Android works out the index from the span sizes of
            /// the items before the position.
            /// </summary>
            public virtual int GetSpanIndex(int position, int spanCount) => 0;
        }
    }

    public abstract class SnapHelper : RecyclerView.OnFlingListener
    {
        protected RecyclerView Attached { get; private set; }

        public virtual void AttachToRecyclerView(RecyclerView recyclerView)
        {
            Attached = recyclerView;
            // Replaces any fling listener already set; Android throws IllegalStateException when
            // the list has another OnFlingListener, and it also snaps after a drag ends, which
            // this stub does not do.
            recyclerView?.SetOnFlingListener(this);
        }

        /// <summary>
        /// Never snaps in this stub; Android's SnapHelper uses the fling to choose a target item
        /// and scrolls to it.
        /// </summary>
        public override bool OnFling(int velocityX, int velocityY) => false;
    }

    /// <summary>Snaps one page per fling: a fling moves to the next or previous item.</summary>
    public class PagerSnapHelper : SnapHelper
    {
        public override bool OnFling(int velocityX, int velocityY)
        {
            var lm = Attached?.GetLayoutManager() as LinearLayoutManager;
            if (lm == null)
            {
                return false;
            }
            var velocity = lm.Orientation == LinearLayoutManager.Horizontal ? velocityX : velocityY;
            var current = lm.FindFirstVisibleItemPosition();
            var target = Math.Max(0, Math.Min((Attached.GetAdapter()?.ItemCount ?? 1) - 1, current + Math.Sign(velocity)));
            Attached.ScrollToPosition(target);
            return true;
        }
    }
}

namespace Android.Support.V7.Util
{
    public static class DiffUtil
    {
        public abstract class Callback : Java.Lang.Object
        {
            public abstract int OldListSize { get; }
            public abstract int NewListSize { get; }
            public abstract bool AreItemsTheSame(int oldItemPosition, int newItemPosition);
            public abstract bool AreContentsTheSame(int oldItemPosition, int newItemPosition);

            public virtual Java.Lang.Object GetChangePayload(int oldItemPosition, int newItemPosition) => null;
        }

        public abstract class ItemCallback<T> : Java.Lang.Object
        {
            public abstract bool AreItemsTheSame(T oldItem, T newItem);
            public abstract bool AreContentsTheSame(T oldItem, T newItem);
        }

        public static DiffResult CalculateDiff(Callback cb) => CalculateDiff(cb, true);

        /// <summary>Matches items with the longest common subsequence of AreItemsTheSame (moves count as remove + insert).</summary>
        public static DiffResult CalculateDiff(Callback cb, bool detectMoves)
        {
            // detectMoves is never read, so no call ever reaches OnMoved; Android reports moved
            // items through OnMoved when detectMoves is true.
            var n = cb.OldListSize;
            var m = cb.NewListSize;
            var lcs = new int[n + 1, m + 1];
            for (var i = n - 1; i >= 0; i--)
            {
                for (var j = m - 1; j >= 0; j--)
                {
                    lcs[i, j] = cb.AreItemsTheSame(i, j) ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
                }
            }
            var matches = new List<(int oldPos, int newPos)>();
            int a = 0, b = 0;
            while (a < n && b < m)
            {
                if (cb.AreItemsTheSame(a, b) && lcs[a, b] == lcs[a + 1, b + 1] + 1)
                {
                    matches.Add((a, b));
                    a++;
                    b++;
                }
                else if (lcs[a + 1, b] >= lcs[a, b + 1])
                {
                    a++;
                }
                else
                {
                    b++;
                }
            }
            return new DiffResult(cb, matches, n, m);
        }

        public class DiffResult : Java.Lang.Object
        {
            private readonly Callback callback;
            private readonly List<(int oldPos, int newPos)> matches;
            private readonly int oldSize;
            private readonly int newSize;

            internal DiffResult(Callback callback, List<(int, int)> matches, int oldSize, int newSize)
            {
                this.callback = callback;
                this.matches = matches;
                this.oldSize = oldSize;
                this.newSize = newSize;
            }

            public void DispatchUpdatesTo(Android.Support.V7.Widget.RecyclerView.Adapter adapter) => DispatchUpdatesTo(new AdapterListUpdateCallback(adapter));

            public void DispatchUpdatesTo(IListUpdateCallback updateCallback)
            {
                var prevOld = oldSize;
                var prevNew = newSize;
                for (var k = matches.Count; k >= 0; k--)
                {
                    var (o, nw) = k == 0 ? (-1, -1) : matches[k - 1];
                    var removed = prevOld - o - 1;
                    var inserted = prevNew - nw - 1;
                    if (removed > 0)
                    {
                        updateCallback.OnRemoved(o + 1, removed);
                    }
                    if (inserted > 0)
                    {
                        updateCallback.OnInserted(o + 1, inserted);
                    }
                    if (k > 0 && !callback.AreContentsTheSame(o, nw))
                    {
                        updateCallback.OnChanged(o, 1, callback.GetChangePayload(o, nw));
                    }
                    prevOld = o;
                    prevNew = nw;
                }
            }
        }
    }

    public interface IListUpdateCallback : Android.Runtime.IJavaObject
    {
        void OnChanged(int position, int count, Java.Lang.Object payload);
        void OnInserted(int position, int count);
        void OnMoved(int fromPosition, int toPosition);
        void OnRemoved(int position, int count);
    }

    public sealed class AdapterListUpdateCallback : Java.Lang.Object, IListUpdateCallback
    {
        private readonly Android.Support.V7.Widget.RecyclerView.Adapter adapter;

        public AdapterListUpdateCallback(Android.Support.V7.Widget.RecyclerView.Adapter adapter)
        {
            this.adapter = adapter;
        }

        public void OnChanged(int position, int count, Java.Lang.Object payload) => adapter.NotifyItemRangeChanged(position, count, payload);

        public void OnInserted(int position, int count) => adapter.NotifyItemRangeInserted(position, count);

        public void OnMoved(int fromPosition, int toPosition) => adapter.NotifyItemMoved(fromPosition, toPosition);

        public void OnRemoved(int position, int count) => adapter.NotifyItemRangeRemoved(position, count);
    }
}
