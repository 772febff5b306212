// Part of the Android host stand-in: the Material (design support) widgets: TextInputLayout, FAB, TabLayout, NavigationView, Snackbar, bottom sheets.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    public class TextInputLayout : LinearLayout
    {
        private string hint;

        // The hint colours under the support library's own field names, which apps set by reflection.
        private ColorStateList mDefaultTextColor;
        private ColorStateList mFocusedTextColor;

        public TextInputLayout(Context context) : this(context, null) { }

        public TextInputLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Orientation = Android.Widget.Orientation.Vertical;
            if (attrs is XmlAttributeSet xml)
            {
                if (xml.Get("hint") is string h)
                {
                    hint = AndroidHost.Current?.Resources.ResolveText(h) ?? h;
                }
                PasswordVisibilityToggleEnabled = xml.Get("passwordToggleEnabled") == "true";
            }
        }

        public TextInputLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The edit text inside (the first EditText child).</summary>
        public EditText EditText => AndroidHost.FindViews(this).OfType<EditText>().FirstOrDefault();

        /// <summary>The floating hint: the layout's own, else the edit text's (moved up here as on a phone).</summary>
        public string Hint
        {
            get => hint ?? EditText?.Hint;
            set => hint = value;
        }

        public Java.Lang.ICharSequence HintFormatted
        {
            get => Hint == null ? null : new Java.Lang.String(Hint);
            set => Hint = value?.ToString();
        }

        public bool HintEnabled { get; set; } = true;

        public bool HintAnimationEnabled { get; set; } = true;

        public string Error { get; set; }

        public bool ErrorEnabled { get; set; }

        public bool CounterEnabled { get; set; }

        public int CounterMaxLength { get; set; }

        public bool PasswordVisibilityToggleEnabled { get; set; }

        public Drawable PasswordVisibilityToggleDrawable { get; set; }

        public ColorStateList DefaultHintTextColor { get; set; }

        /// <summary>
        /// This does nothing in this stub, unlike the design library, which applies the style to
        /// the floating hint; the error text appearance and toggle tint setters below are empty
        /// too.
        /// </summary>
        public void SetHintTextAppearance(int resId)
        {
        }

        public void SetErrorTextAppearance(int resId)
        {
        }

        public void SetPasswordVisibilityToggleTintList(ColorStateList tintList)
        {
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FloatingActionButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int Size { get; set; }

        public bool UseCompatPadding { get; set; }

        public float CompatElevation { get; set; }

        public ColorStateList RippleColor { get; set; }

        public void Show() => Show(null);

        /// <summary>Shows at once (no animation) and tells the listener.</summary>
        public void Show(OnVisibilityChangedListener listener)
        {
            Visibility = ViewStates.Visible;
            listener?.OnShown(this);
        }

        public void Hide() => Hide(null);

        /// <summary>
        /// The button is set to Gone at once and OnHidden runs straight away; the design library
        /// animates the button out first and calls the listener when that animation ends.
        /// </summary>
        public void Hide(OnVisibilityChangedListener listener)
        {
            Visibility = ViewStates.Gone;
            listener?.OnHidden(this);
        }

        public abstract class OnVisibilityChangedListener : Java.Lang.Object
        {
            public virtual void OnShown(FloatingActionButton fab)
            {
            }

            public virtual void OnHidden(FloatingActionButton fab)
            {
            }
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { Orientation = Android.Widget.Orientation.Vertical; }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Android.Widget.Orientation.Vertical; }
        protected AppBarLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Both overloads do nothing in this stub; the design library scrolls the app bar open or
        /// shut, with or without animation.
        /// </summary>
        public void SetExpanded(bool expanded)
        {
        }

        public void SetExpanded(bool expanded, bool animate)
        {
        }
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context) : base(context) { }
        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
    }

    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CoordinatorLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        internal override int WrapHeight => Children.Where(c => c.Visibility != ViewStates.Gone).Select(c => c.Height).DefaultIfEmpty(0).Max();

        public abstract class Behavior : Java.Lang.Object
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public LayoutParams(Context c, IAttributeSet attrs)
                : base(c, attrs)
            {
                if (attrs is XmlAttributeSet xml)
                {
                    BehaviorName = xml.Get("layout_behavior");
                    // A behavior object is made here only for a name ending in
                    // BottomSheetBehavior, so any other app:layout_behavior leaves Behavior null;
                    // the design library instantiates whatever Behavior class the XML names.
                    if (BehaviorName != null && BehaviorName.EndsWith("BottomSheetBehavior"))
                    {
                        Behavior = new BottomSheetBehavior();
                    }
                }
            }

            public int Gravity { get; set; }

            public int AnchorId { get; set; }

            public int AnchorGravity { get; set; }

            /// <summary>The app:layout_behavior named in the layout XML.</summary>
            public string BehaviorName { get; }

            public Behavior Behavior { get; set; }

            public void SetBehavior(Behavior behavior) => Behavior = behavior;
        }
    }

    /// <summary>A bottom sheet: setting State changes it at once and tells the callback on the UI thread's next turn.</summary>
    public class BottomSheetBehavior : CoordinatorLayout.Behavior
    {
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;
        public const int PeekHeightAuto = -1;

        private int state = StateCollapsed;
        private BottomSheetCallback callback;

        public BottomSheetBehavior()
        {
        }

        public BottomSheetBehavior(Context context, IAttributeSet attrs)
        {
        }

        internal View Sheet { get; set; }

        public int PeekHeight { get; set; } = PeekHeightAuto;

        public bool Hideable { get; set; } = true;

        public bool SkipCollapsed { get; set; }

        public int State
        {
            get => state;
            // This stub accepts any value, while the design library throws
            // IllegalArgumentException for StateDragging and StateSettling. During settling the
            // library also calls OnSlide many times with changing offsets, not once with a fixed
            // 1, 0 or -1.
            set
            {
                if (state == value)
                {
                    return;
                }
                state = value;
                var sheet = Sheet;
                if (sheet != null)
                {
                    sheet.MovedOffScreen = value == StateHidden;
                }
                Looper.MainLooper?.Post(() =>
                {
                    callback?.OnSlide(sheet, value == StateExpanded ? 1f : value == StateHidden ? -1f : 0f);
                    callback?.OnStateChanged(sheet, value);
                });
            }
        }

        public void SetBottomSheetCallback(BottomSheetCallback cb) => callback = cb;

        public static BottomSheetBehavior From(View view)
        {
            if (!(view.LayoutParameters is CoordinatorLayout.LayoutParams lp))
            {
                throw new Java.Lang.IllegalArgumentException("The view is not a child of CoordinatorLayout");
            }
            if (!(lp.Behavior is BottomSheetBehavior b))
            {
                throw new Java.Lang.IllegalArgumentException("The view is not associated with BottomSheetBehavior");
            }
            b.Sheet = view;
            return b;
        }

        public abstract class BottomSheetCallback : Java.Lang.Object
        {
            public abstract void OnSlide(View bottomSheet, float slideOffset);

            public abstract void OnStateChanged(View bottomSheet, int newState);
        }
    }

    public class TabLayout : HorizontalScrollView
    {
        private readonly List<Tab> tabs = new List<Tab>();
        private readonly List<IOnTabSelectedListener> listeners = new List<IOnTabSelectedListener>();
        private readonly LinearLayout strip;
        private Android.Support.V4.View.ViewPager pager;
        private Tab selected;

        public TabLayout(Context context) : this(context, null) { }

        public TabLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            strip = new LinearLayout(context) { Orientation = Android.Widget.Orientation.Horizontal };
            AddView(strip);
        }

        public TabLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        protected TabLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const int ModeScrollable = 0;
        public const int ModeFixed = 1;
        public const int GravityFill = 0;
        public const int GravityCenter = 1;

        public int TabCount => tabs.Count;

        public int SelectedTabPosition => selected?.Position ?? -1;

        public int TabMode { get; set; } = ModeFixed;

        public int TabGravity { get; set; }

        public ColorStateList TabTextColors { get; set; }

        public void SetTabTextColors(int normalColor, int selectedColor) => TabTextColors = new ColorStateList(new[] { new[] { Android.Resource.Attribute.StateSelected }, new int[0] }, new[] { selectedColor, normalColor });

        /// <summary>
        /// Both indicator setters do nothing in this stub; the design library uses them to paint
        /// the underline beneath the selected tab.
        /// </summary>
        public void SetSelectedTabIndicatorColor(int color)
        {
        }

        public void SetSelectedTabIndicatorHeight(int height)
        {
        }

        public Tab NewTab() => new Tab(this);

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public void AddTab(Tab tab) => AddTab(tab, tabs.Count == 0);

        public void AddTab(Tab tab, bool setSelected)
        {
            tab.Position = tabs.Count;
            tabs.Add(tab);
            strip.AddView(tab.View);
            if (setSelected)
            {
                SelectTab(tab);
            }
        }

        public void RemoveAllTabs()
        {
            tabs.Clear();
            strip.RemoveAllViews();
            selected = null;
        }

        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) => listeners.Add(listener);

        public void RemoveOnTabSelectedListener(IOnTabSelectedListener listener) => listeners.Remove(listener);

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public event EventHandler<TabUnselectedEventArgs> TabUnselected;

        public event EventHandler<TabReselectedEventArgs> TabReselected;

        /// <summary>Tabs follow the pager: one tab per page titled GetPageTitleFormatted; selecting a tab turns the page and back.</summary>
        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            Populate();
            if (viewPager != null)
            {
                viewPager.PageSelectedInternal += position =>
                {
                    var tab = GetTabAt(position);
                    if (tab != null && tab != selected)
                    {
                        SelectTab(tab);
                    }
                };
                viewPager.AdapterChangedInternal += Populate;
            }
        }

        private void Populate()
        {
            RemoveAllTabs();
            var adapter = pager?.Adapter;
            if (adapter == null)
            {
                return;
            }
            for (var i = 0; i < adapter.Count; i++)
            {
                var tab = NewTab();
                tab.SetText(adapter.GetPageTitleFormatted(i));
                AddTab(tab, false);
            }
            var current = GetTabAt(pager.CurrentItem);
            if (current != null)
            {
                SelectTab(current);
            }
        }

        internal void SelectTab(Tab tab)
        {
            if (tab == selected)
            {
                if (tab != null)
                {
                    foreach (var l in listeners.ToArray())
                    {
                        l.OnTabReselected(tab);
                    }
                    TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                }
                return;
            }
            var old = selected;
            selected = tab;
            foreach (var t in tabs)
            {
                t.View.Selected = t == tab;
            }
            if (old != null)
            {
                foreach (var l in listeners.ToArray())
                {
                    l.OnTabUnselected(old);
                }
                TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old));
            }
            if (tab != null)
            {
                foreach (var l in listeners.ToArray())
                {
                    l.OnTabSelected(tab);
                }
                TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
                if (pager != null && pager.CurrentItem != tab.Position)
                {
                    pager.CurrentItem = tab.Position;
                }
            }
        }

        public sealed class Tab : Java.Lang.Object
        {
            private readonly TabLayout parent;
            private readonly TextView label;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
                View = new LinearLayout(parent.Context) { Orientation = Android.Widget.Orientation.Vertical, Clickable = true };
                label = new TextView(parent.Context) { Id = Android.Resource.Id.Text1 };
                View.AddView(label);
                View.Click += (s, e) => Select();
            }

            /// <summary>The tab's own view (what a finger taps).</summary>
            public LinearLayout View { get; }

            public int Position { get; internal set; }

            public string Text => label.Text;

            public Java.Lang.ICharSequence TextFormatted => label.TextFormatted;

            public Drawable Icon { get; private set; }

            public View CustomView { get; private set; }

            public Java.Lang.Object Tag { get; set; }

            public bool IsSelected => parent.selected == this;

            public Tab SetText(string text)
            {
                label.Text = text ?? "";
                return this;
            }

            public Tab SetText(Java.Lang.ICharSequence text) => SetText(text?.ToString());

            public Tab SetText(int resId) => SetText(parent.Context.GetString(resId));

            /// <summary>
            /// The icon is only stored here, because the stub's tab view shows just its label; the
            /// design library draws the icon inside the tab.
            /// </summary>
            public Tab SetIcon(Drawable icon)
            {
                Icon = icon;
                return this;
            }

            public Tab SetIcon(int resId) => SetIcon(parent.Context.Resources.GetDrawable(resId));

            public Tab SetCustomView(View view)
            {
                if (CustomView != null)
                {
                    View.RemoveView(CustomView);
                }
                CustomView = view;
                label.Visibility = view == null ? ViewStates.Visible : ViewStates.Gone;
                if (view != null)
                {
                    (view.Parent as ViewGroup)?.RemoveView(view);
                    View.AddView(view);
                    // As on a phone, the custom view's text1 shows the tab's text.
                    if (view.FindViewById(Android.Resource.Id.Text1) is TextView text)
                    {
                        text.Text = Text;
                    }
                }
                return this;
            }

            public Tab SetCustomView(int layoutResId) => SetCustomView(LayoutInflater.From(parent.Context).Inflate(layoutResId, View, false));

            public void Select() => parent.SelectTab(this);
        }

        public interface IOnTabSelectedListener : IJavaObject
        {
            void OnTabReselected(Tab tab);
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }
    }

    /// <summary>A navigation drawer's view: the header layouts and the menu named by app:headerLayout and app:menu.</summary>
    public class NavigationView : FrameLayout
    {
        private readonly Menu menu;
        private readonly LinearLayout headers;
        /// <summary>
        /// The menu's items are never drawn into this column in this stub, while the design library
        /// lists them under the headers as tappable rows.
        /// </summary>
        private readonly LinearLayout items;
        private IOnNavigationItemSelectedListener listener;

        public NavigationView(Context context) : this(context, null) { }

        public NavigationView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            menu = new Menu(context);
            var column = new LinearLayout(context) { Orientation = Android.Widget.Orientation.Vertical };
            headers = new LinearLayout(context) { Orientation = Android.Widget.Orientation.Vertical };
            items = new LinearLayout(context) { Orientation = Android.Widget.Orientation.Vertical };
            column.AddView(headers);
            column.AddView(items);
            AddView(column);
            if (attrs is XmlAttributeSet xml && AndroidHost.Current != null)
            {
                if (xml.Get("headerLayout") is string header)
                {
                    InflateHeaderView(AndroidHost.Current.Resources.ResolveReference(header));
                }
                if (xml.Get("menu") is string m)
                {
                    InflateMenu(AndroidHost.Current.Resources.ResolveReference(m));
                }
            }
        }

        public NavigationView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        protected NavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IMenu Menu => menu;

        public int HeaderCount => headers.ChildCount;

        public ColorStateList ItemIconTintList { get; set; }

        public ColorStateList ItemTextColor { get; set; }

        public Drawable ItemBackground { get; set; }

        public View GetHeaderView(int index) => headers.GetChildAt(index);

        public View InflateHeaderView(int res)
        {
            var view = LayoutInflater.From(Context).Inflate(res, headers, false);
            headers.AddView(view);
            return view;
        }

        public void AddHeaderView(View view) => headers.AddView(view);

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, menu);

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener l) => listener = l;

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void SetCheckedItem(int id)
        {
            foreach (var item in menu.Items)
            {
                item.SetChecked(item.ItemId == id);
            }
        }

        /// <summary>Selects a menu item, as a tap on it in the drawer does.</summary>
        public bool PerformItemSelected(IMenuItem item)
        {
            var handled = listener?.OnNavigationItemSelected(item) ?? false;
            if (NavigationItemSelected != null)
            {
                var args = new NavigationItemSelectedEventArgs(true, item);
                NavigationItemSelected(this, args);
                handled |= args.Handled;
            }
            return handled;
        }

        public interface IOnNavigationItemSelectedListener : IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                MenuItem = item;
            }

            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }
    }

    public abstract class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        protected BaseTransientBottomBar()
        {
        }

        /// <summary>The bar's own view (a frame with the message text and the action button).</summary>
        public View View { get; protected set; }

        public int Duration { get; set; }

        public bool IsShown { get; protected set; }

        public abstract void Show();

        public abstract void Dismiss();
    }

    /// <summary>A snackbar: Show records it with the host, which can press its action.</summary>
    public class Snackbar : BaseTransientBottomBar
    {
        private readonly TextView text;
        private readonly Button action;

        private Snackbar(View parent, string message, int duration)
        {
            var context = parent.Context;
            var layout = new SnackbarLayout(context);
            layout.LayoutParameters = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            text = new TextView(context) { Text = message ?? "", Id = SnackbarTextId };
            action = new Button(context) { Id = SnackbarActionId, Visibility = ViewStates.Gone };
            layout.AddView(text);
            layout.AddView(action);
            View = layout;
            Duration = duration;
            Parent = parent;
        }

        /// <summary>Ids of the message and action views inside View.</summary>
        public static readonly int SnackbarTextId = Android.Views.View.GenerateViewId();
        public static readonly int SnackbarActionId = Android.Views.View.GenerateViewId();

        internal View Parent { get; }

        public string Text => text.Text;

        public string ActionText => action.Visibility == ViewStates.Visible ? action.Text : null;

        /// <summary>
        /// The given view itself becomes the parent here. The design library instead walks up from
        /// the view to a CoordinatorLayout or the window's content frame, and throws only when it
        /// finds neither.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration)
        {
            if (view == null)
            {
                throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            }
            return new Snackbar(view, text, duration);
        }

        public static Snackbar Make(View view, Java.Lang.ICharSequence text, int duration) => Make(view, text?.ToString(), duration);

        public static Snackbar Make(View view, int resId, int duration) => Make(view, view.Context.GetString(resId), duration);

        public Snackbar SetText(string message)
        {
            text.Text = message ?? "";
            return this;
        }

        public Snackbar SetAction(string label, Action<View> clickHandler)
        {
            action.Text = label;
            action.Visibility = string.IsNullOrEmpty(label) || clickHandler == null ? ViewStates.Gone : ViewStates.Visible;
            action.Click += (s, e) =>
            {
                clickHandler?.Invoke(action);
                Dismiss();
            };
            return this;
        }

        public Snackbar SetAction(string label, Android.Views.View.IOnClickListener listener) => SetAction(label, v => listener.OnClick(v));

        public Snackbar SetAction(int resId, Action<View> clickHandler) => SetAction(action.Context.GetString(resId), clickHandler);

        public Snackbar SetActionTextColor(Color color)
        {
            action.SetTextColor(color);
            return this;
        }

        public Snackbar SetActionTextColor(ColorStateList colors)
        {
            action.SetTextColor(colors);
            return this;
        }

        public Snackbar SetDuration(int duration)
        {
            Duration = duration;
            return this;
        }

        /// <summary>
        /// Nothing times the bar out in this stub. Duration only decides, in the host, whether the
        /// next snackbar replaces this one, while the design library dismisses short and long bars
        /// by itself after their time.
        /// </summary>
        public override void Show()
        {
            IsShown = true;
            AndroidHost.Current?.SnackbarShown(this);
        }

        public override void Dismiss()
        {
            IsShown = false;
            AndroidHost.Current?.SnackbarDismissed(this);
        }

        /// <summary>Presses the action button.</summary>
        public bool PerformAction() => action.Visibility == ViewStates.Visible && action.PerformClick();

        public class SnackbarLayout : LinearLayout
        {
            public SnackbarLayout(Context context) : base(context) { }
            public SnackbarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        }
    }
}

namespace Android.App
{
    public sealed partial class AndroidHost
    {
        private readonly List<Android.Support.Design.Widget.Snackbar> snackbars = new List<Android.Support.Design.Widget.Snackbar>();

        /// <summary>Snackbars now shown (an indefinite one stays until dismissed; the others until the next one).</summary>
        public IReadOnlyList<Android.Support.Design.Widget.Snackbar> Snackbars => snackbars.ToArray();

        internal void SnackbarShown(Android.Support.Design.Widget.Snackbar bar)
        {
            snackbars.RemoveAll(s => s.Duration != Android.Support.Design.Widget.BaseTransientBottomBar.LengthIndefinite);
            snackbars.Add(bar);
            AddMessage("snackbar", bar.Text, bar.ActionText);
        }

        internal void SnackbarDismissed(Android.Support.Design.Widget.Snackbar bar) => snackbars.Remove(bar);
    }
}
