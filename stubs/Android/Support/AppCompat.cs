// Part of the Android host stand-in: AppCompat (AppCompatActivity, its ActionBar, Toolbar, AlertDialog) and the platform ActionBar.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum ActionBarNavigationMode
    {
        Standard = 0,
        List = 1,
        Tabs = 2,
    }

    [Flags]
    public enum ActionBarDisplayOptions
    {
        UseLogo = 1,
        ShowHome = 2,
        HomeAsUp = 4,
        ShowTitle = 8,
        ShowCustom = 16,
    }

    /// <summary>The platform action bar: title, up button and custom view, kept as data.</summary>
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Context context)
        {
            Context = context;
        }

        public Context ThemedContext => Context;

        internal Context Context { get; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public View CustomView { get; private set; }

        public bool IsShowing { get; private set; } = true;

        public ActionBarDisplayOptions DisplayOptions { get; set; } = ActionBarDisplayOptions.ShowTitle | ActionBarDisplayOptions.ShowHome;

        public ActionBarNavigationMode NavigationMode { get; set; }

        public float Elevation { get; set; }

        /// <summary>
        /// A fixed 56 dp in pixels (density 2 gives 112) rather than the measured height of the
        /// shown bar. The AppCompat bar below computes it the same way.
        /// </summary>
        public int Height => (int)(56 * AndroidHost.DisplayMetrics.Density);

        public Drawable HomeAsUpIndicator { get; private set; }

        public void SetTitle(int resId) => Title = Context.GetString(resId);

        public void SetCustomView(View view) => CustomView = view;

        public void SetCustomView(View view, LayoutParams layoutParams)
        {
            view.LayoutParameters = layoutParams;
            CustomView = view;
        }

        public void SetCustomView(int resId) => CustomView = LayoutInflater.From(Context).Inflate(resId, null, false);

        private void Option(ActionBarDisplayOptions option, bool on) => DisplayOptions = on ? DisplayOptions | option : DisplayOptions & ~option;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => Option(ActionBarDisplayOptions.HomeAsUp, showHomeAsUp);

        public void SetDisplayShowCustomEnabled(bool showCustom) => Option(ActionBarDisplayOptions.ShowCustom, showCustom);

        public void SetDisplayShowTitleEnabled(bool showTitle) => Option(ActionBarDisplayOptions.ShowTitle, showTitle);

        public void SetDisplayShowHomeEnabled(bool showHome) => Option(ActionBarDisplayOptions.ShowHome, showHome);

        public void SetDisplayUseLogoEnabled(bool useLogo) => Option(ActionBarDisplayOptions.UseLogo, useLogo);

        /// <summary>
        /// This is empty, as are the icon, logo and background setters below, so these settings are
        /// dropped, where Android applies them to the bar.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetHomeAsUpIndicator(Drawable indicator) => HomeAsUpIndicator = indicator;

        public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = Context.Resources.GetDrawable(resId);

        public void SetIcon(int resId)
        {
        }

        public void SetIcon(Drawable icon)
        {
        }

        public void SetLogo(int resId)
        {
        }

        public void SetBackgroundDrawable(Drawable d)
        {
        }

        public void SetStackedBackgroundDrawable(Drawable d)
        {
        }

        public void Show() => IsShowing = true;

        public void Hide() => IsShowing = false;

        public class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(GravityFlags gravity) : base(WrapContent, MatchParent) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public GravityFlags Gravity { get; set; }
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private ActionBar supportActionBar;

        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The AppCompat action bar (or the one a toolbar provides after SetSupportActionBar).</summary>
        public ActionBar SupportActionBar => Window.Features.Contains(WindowFeatures.NoTitle) && supportActionBar == null ? null : supportActionBar ??= new ActionBar(this, null);

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            supportActionBar = toolbar == null ? null : new ActionBar(this, toolbar);
            if (toolbar != null)
            {
                toolbar.OwnerActivity = this;
                if (TitleText != null && toolbar.Title == null)
                {
                    toolbar.Title = TitleText;
                }
            }
            InvalidateOptionsMenu();
        }

        public override string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                if (supportActionBar != null)
                {
                    supportActionBar.Title = value;
                }
            }
        }

        public bool SupportRequestWindowFeature(int featureId) => RequestWindowFeature((WindowFeatures)featureId);

        /// <summary>
        /// Always goes back and returns true, whereas AppCompat navigates to a declared parent
        /// activity and returns false when there is none.
        /// </summary>
        public virtual bool OnSupportNavigateUp()
        {
            OnBackPressed();
            return true;
        }

        /// <summary>
        /// Returns a new object on every read, whereas AppCompat keeps one delegate per activity.
        /// </summary>
        public AppCompatDelegate Delegate => new AppCompatDelegate();
    }

    public class AppCompatDelegate : Java.Lang.Object
    {
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        /// <summary>
        /// The value is only stored and re-themes nothing, while AppCompat applies a changed night
        /// mode to running activities.
        /// </summary>
        public static int DefaultNightMode { get; set; } = ModeNightNo;

        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    /// <summary>The AppCompat action bar: it keeps title and flags, and mirrors the title on a toolbar when one backs it.</summary>
    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.Support.V7.Widget.Toolbar toolbar;
        private string title;

        internal ActionBar(Context context, Android.Support.V7.Widget.Toolbar toolbar)
        {
            Context = context;
            this.toolbar = toolbar;
        }

        internal Context Context { get; }

        public Context ThemedContext => Context;

        public string Title
        {
            get => toolbar != null ? toolbar.Title : title;
            set
            {
                title = value;
                if (toolbar != null)
                {
                    toolbar.Title = value;
                }
            }
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => Title == null ? null : new Java.Lang.String(Title);
            set => Title = value?.ToString();
        }

        public string Subtitle { get; set; }

        public View CustomView { get; private set; }

        public bool IsShowing { get; private set; } = true;

        public float Elevation { get; set; }

        public int Height => (int)(56 * AndroidHost.DisplayMetrics.Density);

        public Android.App.ActionBarDisplayOptions DisplayOptions { get; set; } = Android.App.ActionBarDisplayOptions.ShowTitle | Android.App.ActionBarDisplayOptions.ShowHome;

        public Drawable HomeAsUpIndicator { get; private set; }

        public void SetTitle(int resId) => Title = Context.GetString(resId);

        public void SetCustomView(View view)
        {
            CustomView = view;
            ShowOnToolbar();
        }

        public void SetCustomView(View view, LayoutParams layoutParams)
        {
            view.LayoutParameters = layoutParams;
            SetCustomView(view);
        }

        public void SetCustomView(int resId) => SetCustomView(LayoutInflater.From(Context).Inflate(resId, null, false));

        private void Option(Android.App.ActionBarDisplayOptions option, bool on)
        {
            DisplayOptions = on ? DisplayOptions | option : DisplayOptions & ~option;
            ShowOnToolbar();
        }

        /// <summary>A toolbar that serves as the action bar shows its title and custom view as the display options say.</summary>
        private void ShowOnToolbar()
        {
            if (toolbar == null)
            {
                return;
            }
            toolbar.TitleShown = (DisplayOptions & Android.App.ActionBarDisplayOptions.ShowTitle) != 0;
            // Clearing HomeAsUp later leaves the icon in place, and a later SetHomeAsUpIndicator
            // does not replace an icon already set. AppCompat's toolbar wrapper updates or clears
            // the navigation icon in both cases.
            if ((DisplayOptions & Android.App.ActionBarDisplayOptions.HomeAsUp) != 0 && toolbar.NavigationIcon == null)
            {
                // AppCompat shows the theme's up arrow as the toolbar's navigation icon.
                toolbar.NavigationIcon = HomeAsUpIndicator ?? new Android.Graphics.Drawables.ColorDrawable();
            }
            var custom = (DisplayOptions & Android.App.ActionBarDisplayOptions.ShowCustom) != 0 ? CustomView : null;
            if (toolbar.ShownCustomView != custom)
            {
                if (toolbar.ShownCustomView != null)
                {
                    toolbar.RemoveView(toolbar.ShownCustomView);
                }
                (custom?.Parent as ViewGroup)?.RemoveView(custom);
                if (custom != null)
                {
                    toolbar.AddView(custom);
                }
                toolbar.ShownCustomView = custom;
            }
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => Option(Android.App.ActionBarDisplayOptions.HomeAsUp, showHomeAsUp);

        public void SetDisplayShowCustomEnabled(bool showCustom) => Option(Android.App.ActionBarDisplayOptions.ShowCustom, showCustom);

        public void SetDisplayShowTitleEnabled(bool showTitle) => Option(Android.App.ActionBarDisplayOptions.ShowTitle, showTitle);

        public void SetDisplayShowHomeEnabled(bool showHome) => Option(Android.App.ActionBarDisplayOptions.ShowHome, showHome);

        public void SetDisplayUseLogoEnabled(bool useLogo) => Option(Android.App.ActionBarDisplayOptions.UseLogo, useLogo);

        /// <summary>
        /// Also empty, as are SetIcon, SetLogo and SetBackgroundDrawable below, so their values are
        /// dropped rather than shown on the bar.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetHomeAsUpIndicator(Drawable indicator) => HomeAsUpIndicator = indicator;

        public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = Context.Resources.GetDrawable(resId);

        public void SetIcon(int resId)
        {
        }

        public void SetIcon(Drawable icon)
        {
        }

        public void SetLogo(int resId)
        {
        }

        public void SetBackgroundDrawable(Drawable d)
        {
        }

        public void SetElevation(float elevation) => Elevation = elevation;

        public void Show() => IsShowing = true;

        public void Hide() => IsShowing = false;

        public class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, int gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(int gravity) : base(WrapContent, MatchParent) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public int Gravity { get; set; }
        }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        private readonly System.Collections.Generic.Dictionary<int, Button> buttons = new System.Collections.Generic.Dictionary<int, Button>();
        private readonly Android.App.AlertSpec spec;

        internal AlertDialog(Context context, Android.App.AlertSpec spec)
            : base(context)
        {
            this.spec = spec;
            base.SetTitle(spec.Title);
        }

        protected AlertDialog(Context context)
            : base(context)
        {
            spec = new Android.App.AlertSpec();
        }

        public ListView ListView => FindViewById<ListView>(Android.Resource.Id.List);

        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

        public void SetMessage(string message) => spec.Message = message;

        public void SetView(View view) => spec.View = view;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => spec.Buttons[whichButton] = (text, handler, null);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            spec.Apply(this, Context, which =>
            {
                var b = new Button(Context) { Id = Android.App.AlertSpec.ButtonId(which) };
                buttons[which] = b;
                return b;
            });
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.AlertDialog.Builder inner;

            public Builder(Context context)
            {
                inner = new Android.App.AlertDialog.Builder(context);
            }

            /// <summary>
            /// The theme id is ignored, so the dialog gets the context's default look.
            /// </summary>
            public Builder(Context context, int themeResId)
                : this(context)
            {
            }

            public Context Context => inner.Context;

            private Builder Do(Action a)
            {
                a();
                return this;
            }

            public Builder SetTitle(string title) => Do(() => inner.SetTitle(title));
            public Builder SetTitle(int titleId) => Do(() => inner.SetTitle(titleId));
            public Builder SetTitle(Java.Lang.ICharSequence title) => Do(() => inner.SetTitle(title));
            public Builder SetCustomTitle(View view) => Do(() => inner.SetCustomTitle(view));
            public Builder SetMessage(string message) => Do(() => inner.SetMessage(message));
            public Builder SetMessage(int messageId) => Do(() => inner.SetMessage(messageId));
            public Builder SetMessage(Java.Lang.ICharSequence message) => Do(() => inner.SetMessage(message));
            public Builder SetIcon(int iconId) => Do(() => inner.SetIcon(iconId));
            public Builder SetIcon(Drawable icon) => Do(() => inner.SetIcon(icon));
            public Builder SetView(View view) => Do(() => inner.SetView(view));
            public Builder SetView(int layoutResId) => Do(() => inner.SetView(layoutResId));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetPositiveButton(text, handler));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetPositiveButton(textId, handler));
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Do(() => inner.SetPositiveButton(text, listener));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetNegativeButton(text, handler));
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetNegativeButton(textId, handler));
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Do(() => inner.SetNegativeButton(text, listener));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetNeutralButton(text, handler));
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetNeutralButton(textId, handler));
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetItems(items, handler));
            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetItems(itemsId, handler));
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetSingleChoiceItems(items, checkedItem, handler));
            public Builder SetSingleChoiceItems(IListAdapter adapter, int checkedItem, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetSingleChoiceItems(adapter, checkedItem, handler));
            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) => Do(() => inner.SetAdapter(adapter, handler));
            public Builder SetCancelable(bool cancelable) => Do(() => inner.SetCancelable(cancelable));
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => Do(() => inner.SetOnDismissListener(listener));
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => Do(() => inner.SetOnCancelListener(listener));

            public AlertDialog Create() => new AlertDialog(inner.Context, inner.Spec);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        /// <summary>Whether the title shows, and the custom view shown, when it serves as the action bar.</summary>
        internal bool TitleShown { get; set; } = true;
        internal View ShownCustomView { get; set; }

        private readonly Menu menu;
        private string title;

        public Toolbar(Context context) : base(context) { menu = new Menu(context); }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            menu = new Menu(context);
            // Only the title attribute is read from layout XML; the subtitle, navigation icon,
            // logo and other toolbar attributes that Android reads are ignored.
            if (attrs is XmlAttributeSet xml && xml.Get("title") is string t)
            {
                title = AndroidHost.Current?.Resources.ResolveText(t) ?? t;
            }
        }

        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal Android.App.Activity OwnerActivity { get; set; }

        public string Title
        {
            get => title;
            set => title = value;
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => title == null ? null : new Java.Lang.String(title);
            set => title = value?.ToString();
        }

        public void SetTitle(int resId) => Title = Context.GetString(resId);

        public string Subtitle { get; set; }

        public Drawable NavigationIcon { get; set; }

        public Drawable OverflowIcon { get; set; }

        public Drawable Logo { get; set; }

        /// <summary>The toolbar's own menu (InflateMenu); the activity's options menu is kept by the host.</summary>
        public IMenu Menu => menu;

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        private IOnClickListener navigationListener;

        public void SetNavigationOnClickListener(IOnClickListener listener) => navigationListener = listener;

        public void SetNavigationIcon(Drawable icon) => NavigationIcon = icon;

        public void SetNavigationIcon(int resId) => NavigationIcon = resId == 0 ? null : Context.Resources.GetDrawable(resId);

        public int TitleTextColor { get; private set; }

        public void SetTitleTextColor(int color) => TitleTextColor = color;

        /// <summary>
        /// These styling and inset setters do nothing here, where Android's Toolbar applies them to
        /// its title and content.
        /// </summary>
        public void SetSubtitleTextColor(int color)
        {
        }

        public void SetTitleTextAppearance(Context context, int resId)
        {
        }

        public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight)
        {
        }

        public void SetContentInsetsRelative(int contentInsetStart, int contentInsetEnd)
        {
        }

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, menu);

        /// <summary>Presses the navigation (up) button: the toolbar's listener, else the activity's home item.</summary>
        public bool PerformNavigationClick()
        {
            if (navigationListener != null)
            {
                navigationListener.OnClick(this);
                return true;
            }
            if (NavigationClick != null)
            {
                NavigationClick(this, new NavigationClickEventArgs());
                return true;
            }
            return false;
        }

        public bool PerformMenuItemClick(IMenuItem item)
        {
            if (MenuItemClick == null)
            {
                return false;
            }
            var args = new MenuItemClickEventArgs(item);
            MenuItemClick(this, args);
            return args.Handled;
        }

        public class NavigationClickEventArgs : EventArgs
        {
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public bool Handled { get; set; } = true;

            public IMenuItem Item { get; }
        }

        public new class LayoutParams : Android.Support.V7.App.ActionBar.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int gravity) : base(gravity) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
    }
}
