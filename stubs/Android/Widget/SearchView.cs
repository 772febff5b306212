// Part of the Android host stand-in: SearchView (with its framework child views) and PopupWindow.
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// A search field. Its children carry the framework ids the app looks up (search_edit_frame, search_mag_icon,
    /// search_plate, search_src_text, search_close_btn). Typing into search_src_text raises QueryTextChange;
    /// its IME action submits.
    /// </summary>
    public class SearchView : LinearLayout
    {
        private IOnQueryTextListener queryListener;
        private IOnCloseListener closeListener;
        private bool iconified = true;
        private bool iconifiedByDefault = true;
        private readonly SearchAutoComplete text;
        private readonly ImageView closeButton;
        private readonly ImageView searchButton;

        public SearchView(Context context)
            : this(context, null)
        {
        }

        public SearchView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            searchButton = new ImageView(context) { Id = Android.Resource.Id.SearchButton };
            searchButton.Click += (s, e) => OnSearchClicked();
            AddView(searchButton);
            var frame = new LinearLayout(context) { Id = Android.Resource.Id.SearchEditFrame };
            frame.AddView(new ImageView(context) { Id = Android.Resource.Id.SearchMagIcon });
            var plate = new LinearLayout(context) { Id = Android.Resource.Id.SearchPlate };
            text = new SearchAutoComplete(context) { Id = Android.Resource.Id.SearchSrcText };
            text.TextChanged += (s, e) => OnTextChanged();
            text.EditorAction += (s, e) => OnSubmit();
            plate.AddView(text);
            closeButton = new ImageView(context) { Id = Android.Resource.Id.SearchCloseBtn };
            closeButton.Click += (s, e) => OnCloseClicked();
            plate.AddView(closeButton);
            frame.AddView(plate);
            AddView(frame);
            UpdateViews();
        }

        protected SearchView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string Query => text.Text;

        public Java.Lang.ICharSequence QueryFormatted => new Java.Lang.String(text.Text);

        public string QueryHint
        {
            get => text.Hint;
            set => text.Hint = value;
        }

        public bool Iconified
        {
            get => iconified;
            set
            {
                if (value)
                {
                    OnCloseClicked();
                }
                else
                {
                    OnSearchClicked();
                }
            }
        }

        public bool IsIconfiedByDefault => iconifiedByDefault;

        public int MaxWidth { get; set; }

        public SearchableInfo SearchableInfo { get; private set; }

        public bool SubmitButtonEnabled { get; set; }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public event EventHandler<CloseEventArgs> Close;

        public event EventHandler SearchClick;

        public void SetOnQueryTextListener(IOnQueryTextListener listener) => queryListener = listener;

        public void SetOnCloseListener(IOnCloseListener listener) => closeListener = listener;

        public void SetOnSearchClickListener(IOnClickListener listener) => searchButton.SetOnClickListener(listener);

        public void SetIconifiedByDefault(bool iconified)
        {
            iconifiedByDefault = iconified;
            this.iconified = iconified;
            UpdateViews();
        }

        public void SetSearchableInfo(SearchableInfo searchable) => SearchableInfo = searchable;

        public void SetQuery(string query, bool submit)
        {
            text.Text = query ?? "";
            // This submits even when the query is empty, unlike Android, which submits only a
            // non-empty query.
            if (submit)
            {
                OnSubmit();
            }
        }

        public void SetQuery(Java.Lang.ICharSequence query, bool submit) => SetQuery(query?.ToString(), submit);

        public void ClearFocus() => text.ClearFocus();

        public virtual void OnActionViewExpanded()
        {
            iconified = false;
            UpdateViews();
            text.RequestFocus();
        }

        public virtual void OnActionViewCollapsed()
        {
            text.Text = "";
            iconified = iconifiedByDefault;
            UpdateViews();
        }

        private void OnSearchClicked()
        {
            iconified = false;
            UpdateViews();
            text.RequestFocus();
            SearchClick?.Invoke(this, EventArgs.Empty);
        }

        private void OnCloseClicked()
        {
            if (text.Text.Length > 0)
            {
                text.Text = "";
                return;
            }
            if (!iconifiedByDefault)
            {
                return;
            }
            var handled = closeListener?.OnClose() ?? false;
            if (Close != null)
            {
                var args = new CloseEventArgs(false);
                Close(this, args);
                handled |= args.Handled;
            }
            if (!handled)
            {
                iconified = true;
                UpdateViews();
            }
        }

        private void OnTextChanged()
        {
            var handled = queryListener?.OnQueryTextChange(text.Text) ?? false;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(handled, text.Text));
        }

        private void OnSubmit()
        {
            // A blank query is passed to the listener too. Android skips a blank query, and if the
            // listener does not handle the query it starts a search.
            var handled = queryListener?.OnQueryTextSubmit(text.Text) ?? false;
            QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(handled, text.Text));
        }

        private void UpdateViews()
        {
            if (text == null)
            {
                return;
            }
            searchButton.Visibility = iconified ? ViewStates.Visible : ViewStates.Gone;
            FindViewById(Android.Resource.Id.SearchEditFrame).Visibility = iconified ? ViewStates.Gone : ViewStates.Visible;
        }

        public interface IOnQueryTextListener : IJavaObject
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }

        public interface IOnCloseListener : IJavaObject
        {
            bool OnClose();
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }
            public string Query { get; }
        }

        public class CloseEventArgs : EventArgs
        {
            public CloseEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class SearchAutoComplete : EditText
        {
            public SearchAutoComplete(Context context)
                : base(context)
            {
            }

            public SearchAutoComplete(Context context, IAttributeSet attrs)
                : base(context, attrs)
            {
            }
        }
    }

    /// <summary>A popup: shown, it is listed by the host like a dialog window.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        private Window window;

        public PopupWindow()
        {
        }

        public PopupWindow(Context context)
        {
            Context = context;
        }

        public PopupWindow(View contentView, int width, int height)
        {
            ContentView = contentView;
            Width = width;
            Height = height;
        }

        public PopupWindow(View contentView, int width, int height, bool focusable)
            : this(contentView, width, height)
        {
            Focusable = focusable;
        }

        public PopupWindow(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal Context Context { get; private set; }

        public View ContentView { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool Focusable { get; set; }

        public bool Touchable { get; set; } = true;

        public bool OutsideTouchable { get; set; }

        public bool IsShowing { get; private set; }

        public Drawable Background { get; private set; }

        public float Elevation { get; set; }

        public int AnimationStyle { get; set; }

        /// <summary>The window that holds the content view while the popup shows.</summary>
        public Window Window => window;

        public event EventHandler DismissEvent;

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        /// <summary>
        /// The gravity and offset arguments here and in ShowAsDropDown are ignored, so the popup is
        /// not placed as Android would place it.
        /// </summary>
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => ShowIn(parent);

        public void ShowAsDropDown(View anchor) => ShowIn(anchor);

        public void ShowAsDropDown(View anchor, int xoff, int yoff) => ShowIn(anchor);

        public void ShowAsDropDown(View anchor, int xoff, int yoff, GravityFlags gravity) => ShowIn(anchor);

        public void Update()
        {
        }

        /// <summary>
        /// x and y are ignored and only the size is stored, unlike Android, which also moves the
        /// popup.
        /// </summary>
        public void Update(int x, int y, int width, int height)
        {
            Width = width;
            Height = height;
        }

        private void ShowIn(View anchor)
        {
            if (IsShowing || ContentView == null)
            {
                return;
            }
            Context ??= anchor?.Context ?? ContentView.Context;
            (ContentView.Parent as ViewGroup)?.RemoveView(ContentView);
            window = new Window(Context);
            window.SetContentView(ContentView);
            IsShowing = true;
            AndroidHost.Current?.PopupShown(this);
            window.DecorView.DispatchAttached(true);
            window.DecorView.DispatchLayout();
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            AndroidHost.Current?.PopupHidden(this);
            window.DecorView.DispatchAttached(false);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
