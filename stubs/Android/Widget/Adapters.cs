// Part of the Android host stand-in: adapters and adapter views (ListView, Spinner, GridView) that bind a view per item.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }

        public virtual void OnInvalidated()
        {
        }
    }

    internal sealed class ActionObserver : DataSetObserver
    {
        private readonly Action action;

        public ActionObserver(Action action)
        {
            this.action = action;
        }

        public override void OnChanged() => action();

        public override void OnInvalidated() => action();
    }

    /// <summary>Holds a .NET object where Java code wants a Java.Lang.Object (BaseAdapter&lt;T&gt;.GetItem).</summary>
    public sealed class JavaHolder : Java.Lang.Object
    {
        public JavaHolder(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }

        public override string ToString() => Instance?.ToString();
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract int Count { get; }

        public virtual bool HasStableIds => false;

        public virtual bool IsEmpty => Count == 0;

        public virtual int ViewTypeCount => 1;

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public virtual int GetItemViewType(int position) => 0;

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        public virtual bool AreAllItemsEnabled() => true;

        public virtual bool IsEnabled(int position) => true;

        public virtual void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);

        public virtual void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);

        public virtual void NotifyDataSetChanged()
        {
            foreach (var o in observers.ToArray())
            {
                o.OnChanged();
            }
        }

        public virtual void NotifyDataSetInvalidated()
        {
            foreach (var o in observers.ToArray())
            {
                o.OnInvalidated();
            }
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            var value = this[position];
            return value as Java.Lang.Object ?? (value == null ? null : new JavaHolder(value));
        }
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly List<object> items;
        private readonly int resource;
        private readonly int textViewResourceId;
        private int dropDownResource;

        public ArrayAdapter(Context context, int resource)
            : this(context, resource, 0, new List<object>())
        {
        }

        internal ArrayAdapter(Context context, int resource, int textViewResourceId, List<object> items)
        {
            Context = context;
            this.resource = resource;
            dropDownResource = resource;
            this.textViewResourceId = textViewResourceId;
            this.items = items;
        }

        public Context Context { get; }

        public override int Count => items.Count;

        internal object Raw(int position) => items[position];

        internal List<object> Items => items;

        public override Java.Lang.Object GetItem(int position) => items[position] as Java.Lang.Object ?? (items[position] == null ? null : new JavaHolder(items[position]));

        public override long GetItemId(int position) => position;

        public void SetDropDownViewResource(int resource) => dropDownResource = resource;

        public void Clear()
        {
            items.Clear();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Ignored here, so Add, AddAll, Insert, Remove and Clear always notify. On Android,
        /// passing false stops them from notifying until NotifyDataSetChanged is called.
        /// </summary>
        public void SetNotifyOnChange(bool notifyOnChange)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent) => Bind(position, convertView, parent, resource);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Bind(position, convertView, parent, dropDownResource);

        private View Bind(int position, View convertView, ViewGroup parent, int layout)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(layout, parent, false);
            var text = textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(textViewResourceId);
            if (text == null)
            {
                throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            }
            var item = items[position];
            text.Text = item is Java.Lang.ICharSequence cs ? cs.ToString() : item?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource)
            : base(context, resource, 0, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, IList<T> objects)
            : base(context, resource, 0, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int resource, T[] objects)
            : base(context, resource, 0, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
            : base(context, resource, textViewResourceId, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects)
            : base(context, resource, textViewResourceId, objects.Cast<object>().ToList())
        {
        }

        public new T GetItem(int position) => (T)Raw(position);

        public int GetPosition(T item) => Items.IndexOf(item);

        public void Add(T item)
        {
            Items.Add(item);
            NotifyDataSetChanged();
        }

        public void AddAll(ICollection<T> collection)
        {
            Items.AddRange(collection.Cast<object>());
            NotifyDataSetChanged();
        }

        public void Insert(T item, int index)
        {
            Items.Insert(index, item);
            NotifyDataSetChanged();
        }

        public void Remove(T item)
        {
            Items.Remove(item);
            NotifyDataSetChanged();
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }

    /// <summary>An adapter view: its children are the bound item views (one per item, all of them).</summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public const long InvalidRowId = long.MinValue;

        private IOnItemClickListener itemClickListener;
        private IOnItemLongClickListener itemLongClickListener;
        private IOnItemSelectedListener itemSelectedListener;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        public IOnItemClickListener OnItemClickListener
        {
            get => itemClickListener;
            set => itemClickListener = value;
        }

        public IOnItemLongClickListener OnItemLongClickListener
        {
            get => itemLongClickListener;
            set => itemLongClickListener = value;
        }

        public IOnItemSelectedListener OnItemSelectedListener
        {
            get => itemSelectedListener;
            set => itemSelectedListener = value;
        }

        /// <summary>
        /// Only stored, whereas Android's adapter view shows this view in its place when the
        /// adapter is empty.
        /// </summary>
        public View EmptyView { get; set; }

        /// <summary>
        /// Because every item is a child, the first and last visible positions are 0 and Count - 1,
        /// unlike Android, where they follow the scroll position.
        /// </summary>
        public virtual int FirstVisiblePosition => 0;

        public virtual int LastVisiblePosition => Count - 1;

        public abstract int Count { get; }

        public abstract int SelectedItemPosition { get; }

        public abstract Java.Lang.Object SelectedItem { get; }

        public abstract long SelectedItemId { get; }

        public abstract View SelectedView { get; }

        public abstract void SetSelection(int position);

        public abstract Java.Lang.Object GetItemAtPosition(int position);

        /// <summary>The adapter, whatever its interface.</summary>
        public abstract IAdapter RawAdapter { get; }

        /// <summary>The item views bound for each position (headers excluded).</summary>
        internal abstract View ViewForPosition(int position);

        /// <summary>The bound view of an item (host use).</summary>
        public View ViewForPositionPublic(int position) => ViewForPosition(position);

        public virtual int GetPositionForView(View view)
        {
            for (var i = 0; i < Count; i++)
            {
                var v = ViewForPosition(i);
                for (var p = view; p != null; p = p.Parent as View)
                {
                    if (p == v)
                    {
                        return i;
                    }
                }
            }
            return InvalidPosition;
        }

        /// <summary>Raises the item click listener and ItemClick, as a tap on the item does.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            var handled = false;
            if (itemClickListener != null)
            {
                itemClickListener.OnItemClick(this, view, position, id);
                handled = true;
            }
            if (ItemClick != null)
            {
                ItemClick(this, new ItemClickEventArgs(this, view, position, id));
                handled = true;
            }
            return handled;
        }

        public bool PerformItemLongClick(View view, int position, long id)
        {
            var handled = false;
            if (itemLongClickListener != null)
            {
                handled |= itemLongClickListener.OnItemLongClick(this, view, position, id);
            }
            if (ItemLongClick != null)
            {
                var args = new ItemLongClickEventArgs(true, this, view, position, id);
                ItemLongClick(this, args);
                handled |= args.Handled;
            }
            if (!handled && ContextMenuActivity != null)
            {
                handled = Android.App.AndroidHost.Current.ShowContextMenu(ContextMenuActivity, this, new AdapterContextMenuInfo(view, position, id));
            }
            return handled;
        }

        internal void RaiseItemSelected(View view, int position, long id)
        {
            if (position < 0)
            {
                itemSelectedListener?.OnNothingSelected(this);
                NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
                return;
            }
            itemSelectedListener?.OnItemSelected(this, view, position, id);
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
        }

        public interface IOnItemClickListener : IJavaObject
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemLongClickListener : IJavaObject
        {
            bool OnItemLongClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemSelectedListener : IJavaObject
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent)
            {
                Parent = parent;
            }

            public AdapterView Parent { get; }
        }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id)
            {
                TargetView = targetView;
                Position = position;
                Id = id;
            }

            public View TargetView { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T adapter;
        private ActionObserver observer;
        private readonly List<View> itemViews = new List<View>();
        private int selectedPosition = InvalidPosition;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Setting the adapter binds a view for every item.</summary>
        public virtual T Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null && observer != null)
                {
                    adapter.UnregisterDataSetObserver(observer);
                }
                adapter = value;
                if (adapter != null)
                {
                    observer = new ActionObserver(Rebind);
                    adapter.RegisterDataSetObserver(observer);
                }
                Rebind();
            }
        }

        public override int Count => adapter?.Count ?? 0;

        public override IAdapter RawAdapter => adapter;

        public override int SelectedItemPosition => selectedPosition;

        public override long SelectedItemId => selectedPosition < 0 || adapter == null ? InvalidRowId : adapter.GetItemId(selectedPosition);

        public override Java.Lang.Object SelectedItem => selectedPosition < 0 || adapter == null || selectedPosition >= adapter.Count ? null : adapter.GetItem(selectedPosition);

        public override View SelectedView => selectedPosition < 0 ? null : ViewForPosition(selectedPosition);

        public override Java.Lang.Object GetItemAtPosition(int position) => adapter?.GetItem(position);

        public long GetItemIdAtPosition(int position) => adapter?.GetItemId(position) ?? InvalidRowId;

        /// <summary>Selects an item; a change raises ItemSelected on the UI thread's next turn, as a phone does.</summary>
        public override void SetSelection(int position)
        {
            if (position == selectedPosition)
            {
                return;
            }
            selectedPosition = position;
            OnSelectionChanged();
            var view = ViewForPosition(position);
            var id = position < 0 || adapter == null ? InvalidRowId : adapter.GetItemId(position);
            Looper.MainLooper?.Post(() =>
            {
                if (selectedPosition == position)
                {
                    RaiseItemSelected(view, position, id);
                }
            });
        }

        /// <summary>
        /// animate is ignored.
        /// </summary>
        public void SetSelection(int position, bool animate) => SetSelection(position);

        internal virtual void OnSelectionChanged()
        {
        }

        internal IReadOnlyList<View> ItemViews => itemViews;

        internal override View ViewForPosition(int position) => position >= 0 && position < itemViews.Count ? itemViews[position] : null;

        /// <summary>Headers added with AddHeaderView stay before the items.</summary>
        internal virtual int HeaderCount => 0;

        internal virtual void Rebind()
        {
            foreach (var v in itemViews)
            {
                RemoveView(v);
            }
            itemViews.Clear();
            if (adapter == null)
            {
                selectedPosition = InvalidPosition;
                return;
            }
            for (var i = 0; i < adapter.Count; i++)
            {
                var view = BindItem(i);
                if (view == null)
                {
                    continue;
                }
                itemViews.Add(view);
                if (view.Parent == null)
                {
                    AddView(view);
                }
            }
            if (selectedPosition >= adapter.Count)
            {
                selectedPosition = adapter.Count - 1;
            }
            if (selectedPosition < 0 && adapter.Count > 0 && SelectsFirstItem)
            {
                SetSelection(0);
            }
        }

        /// <summary>A spinner selects its first item when it gets data (and raises ItemSelected for it).</summary>
        internal virtual bool SelectsFirstItem => false;

        /// <summary>
        /// convertView is always null, so an adapter never gets a view to reuse, unlike Android,
        /// which recycles rows that scroll out.
        /// </summary>
        internal virtual View BindItem(int position) => adapter.GetView(position, null, this);
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly HashSet<int> checkedPositions = new HashSet<int>();

        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ChoiceMode ChoiceMode { get; set; }

        public int CheckedItemPosition => ChoiceMode == ChoiceMode.Single && checkedPositions.Count > 0 ? checkedPositions.First() : InvalidPosition;

        public int CheckedItemCount => checkedPositions.Count;

        public bool FastScrollEnabled { get; set; }

        public bool SmoothScrollbarEnabled { get; set; }

        public bool IsItemChecked(int position) => checkedPositions.Contains(position);

        public void SetItemChecked(int position, bool value)
        {
            // Positions are recorded in any choice mode, including None, where Android's
            // SetItemChecked does nothing.
            if (ChoiceMode == ChoiceMode.Single && value)
            {
                // The row checked before is unchecked.
                foreach (var p in checkedPositions)
                {
                    if (p != position && ViewForPosition(p) is ICheckable before)
                    {
                        before.Checked = false;
                    }
                }
                checkedPositions.Clear();
            }
            if (value)
            {
                checkedPositions.Add(position);
            }
            else
            {
                checkedPositions.Remove(position);
            }
            if (ViewForPosition(position) is ICheckable c)
            {
                c.Checked = value;
            }
        }

        public void ClearChoices() => checkedPositions.Clear();

        private IOnScrollListener scrollListener;

        /// <summary>As all the rows show, the list is at its top: the listener hears so after each layout of the rows.</summary>
        public void SetOnScrollListener(IOnScrollListener l) => scrollListener = l;

        internal override void Rebind()
        {
            base.Rebind();
            if (scrollListener is IOnScrollListener l)
            {
                // OnScrollStateChanged is never called here.
                Post(() => l.OnScroll(this, FirstVisiblePosition, Count, Count));
            }
        }

        /// <summary>
        /// Does nothing, since every row is already laid out, while Android scrolls the list.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
        }

        public interface IOnScrollListener : IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
        }
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }

    public class ListView : AbsListView
    {
        private readonly List<View> headers = new List<View>();
        private readonly List<View> footers = new List<View>();

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Android.Graphics.Drawables.Drawable Divider { get; set; }

        public int DividerHeight { get; set; }

        public int HeaderViewsCount => headers.Count;

        public int FooterViewsCount => footers.Count;

        public bool ItemsCanFocus { get; set; }

        public void AddHeaderView(View v) => AddHeaderView(v, null, true);

        /// <summary>
        /// data and isSelectable are ignored.
        /// </summary>
        public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable)
        {
            headers.Add(v);
            AddView(v, headers.Count - 1);
        }

        public bool RemoveHeaderView(View v)
        {
            if (!headers.Remove(v))
            {
                return false;
            }
            RemoveView(v);
            return true;
        }

        public void AddFooterView(View v)
        {
            footers.Add(v);
            AddView(v);
        }

        /// <summary>
        /// The y offset is ignored.
        /// </summary>
        public void SetSelectionFromTop(int position, int y) => SetSelection(position);

        public void SetSelectionAfterHeaderView() => SetSelection(0);

        internal override void Rebind()
        {
            foreach (var f in footers)
            {
                RemoveView(f);
            }
            base.Rebind();
            foreach (var f in footers)
            {
                AddView(f);
            }
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ColumnWidth { get; private set; }

        public int NumColumns { get; set; } = 1;

        public int HorizontalSpacing { get; set; }

        public int VerticalSpacing { get; set; }

        public void SetColumnWidth(int columnWidth) => ColumnWidth = columnWidth;
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>A spinner: every item is bound (only the selected one is visible); the first item is selected when data arrives.</summary>
    public class Spinner : AbsSpinner
    {
        // A phone's spinner has its theme's background (the underline and arrow) unless the layout sets one.
        public Spinner(Context context) : base(context) { Background = new Android.Graphics.Drawables.StateListDrawable(); }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { Background ??= new Android.Graphics.Drawables.StateListDrawable(); }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Background ??= new Android.Graphics.Drawables.StateListDrawable(); }
        /// <summary>
        /// mode is ignored, while on Android it chooses between a dialog and a drop-down.
        /// </summary>
        public Spinner(Context context, SpinnerMode mode) : this(context) { }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int DropDownWidth { get; set; }

        public int DropDownHorizontalOffset { get; set; }

        public int DropDownVerticalOffset { get; set; }

        public string Prompt { get; set; }

        public Android.Graphics.Drawables.Drawable PopupBackground { get; private set; }

        public void SetPopupBackgroundDrawable(Android.Graphics.Drawables.Drawable background) => PopupBackground = background;

        /// <summary>
        /// Does nothing, so PopupBackground is unchanged, while Android loads the resource as the
        /// popup background.
        /// </summary>
        public void SetPopupBackgroundResource(int resId)
        {
        }

        public GravityFlags Gravity { get; set; }

        internal override bool SelectsFirstItem => true;

        internal override void OnSelectionChanged()
        {
            for (var i = 0; i < ItemViews.Count; i++)
            {
                ItemViews[i].Visibility = i == SelectedItemPosition ? ViewStates.Visible : ViewStates.Gone;
            }
            // As a phone lays out the selected item's view last, before it tells the listener.
            if (SelectedItemPosition >= 0 && SelectedItemPosition < ItemViews.Count)
            {
                Adapter.GetView(SelectedItemPosition, ItemViews[SelectedItemPosition], this);
            }
        }

        internal override void Rebind()
        {
            base.Rebind();
            OnSelectionChanged();
        }

        /// <summary>The drop-down rows as the open spinner shows them.</summary>
        public IList<View> DropDownViews()
        {
            var list = new List<View>();
            for (var i = 0; i < Count; i++)
            {
                list.Add(Adapter.GetDropDownView(i, null, this));
            }
            return list;
        }
    }

    public enum SpinnerMode
    {
        Dialog = 0,
        Dropdown = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast: Show records it with the host.</summary>
    public class Toast : Java.Lang.Object
    {
        public Toast(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string Text { get; private set; }

        public ToastLength Duration { get; set; }

        public View View { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { Text = text, Duration = duration };

        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.GetString(resId), duration);

        public void SetText(string text) => Text = text;

        public void SetText(int resId) => Text = Context.GetString(resId);

        /// <summary>
        /// Ignored here, while Android places the toast by the gravity and offsets.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show() => AndroidHost.Current?.AddMessage("toast", Text ?? DescribeView(View));

        private static string DescribeView(View view) => view == null ? "" : string.Join(" ", AndroidHost.FindViews(view).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));

        /// <summary>
        /// Does nothing, while Android hides the toast if it is showing or keeps it from showing.
        /// </summary>
        public void Cancel()
        {
        }
    }
}
