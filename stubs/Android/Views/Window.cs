// Part of the Android host stand-in: Window, LayoutInflater, menus, input events and other Android.Views pieces.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
        Center = 17,
        FillHorizontal = 7,
        Fill = 119,
        Start = 8388611,
        End = 8388613,
        ClipHorizontal = 8,
        ClipVertical = 128,
    }

    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        Progress = 2,
        LeftIcon = 3,
        RightIcon = 4,
        IndeterminateProgress = 5,
        ContextMenu = 6,
        CustomTitle = 7,
        ActionBar = 8,
        ActionBarOverlay = 9,
        ActionModeOverlay = 10,
        ContentTransitions = 12,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        NotFocusable = 8,
        NotTouchable = 16,
        KeepScreenOn = 128,
        LayoutNoLimits = 512,
        Fullscreen = 1024,
        ForceNotFullscreen = 2048,
        Secure = 8192,
        ShowWhenLocked = 524288,
        TranslucentStatus = 67108864,
        TranslucentNavigation = 134217728,
        DrawsSystemBarBackgrounds = int.MinValue,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams()
            : base(MatchParent, MatchParent)
        {
        }

        public int X { get; set; }
        public int Y { get; set; }
        public GravityFlags Gravity { get; set; }
        public float DimAmount { get; set; }
        public float Alpha { get; set; } = 1f;
        public WindowManagerFlags Flags { get; set; }
        public SoftInput SoftInputMode { get; set; }
        public float ScreenBrightness { get; set; } = -1f;
        public float ButtonBrightness { get; set; } = -1f;
        public int WindowAnimations { get; set; }

        /// <summary>
        /// Returns 0 whatever was copied, unlike Android, whose copyFrom returns a bit mask of the
        /// fields that changed.
        /// </summary>
        public int CopyFrom(WindowManagerLayoutParams o)
        {
            Width = o.Width;
            Height = o.Height;
            X = o.X;
            Y = o.Y;
            Gravity = o.Gravity;
            DimAmount = o.DimAmount;
            Alpha = o.Alpha;
            Flags = o.Flags;
            SoftInputMode = o.SoftInputMode;
            ScreenBrightness = o.ScreenBrightness;
            ButtonBrightness = o.ButtonBrightness;
            WindowAnimations = o.WindowAnimations;
            return 0;
        }
    }

    /// <summary>A window: the decor view with the content frame (android.R.id.content) the activity or dialog fills.</summary>
    public class Window : Java.Lang.Object
    {
        private readonly FrameLayout decor;
        private readonly FrameLayout content;

        public Window(Context context)
        {
            Context = context;
            decor = new FrameLayout(context);
            content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            decor.AddView(content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            decor.Parent = new ViewRoot();
        }

        public Context Context { get; }

        public View DecorView => decor;

        /// <summary>The content frame the layout goes into.</summary>
        public ViewGroup ContentParent => content;

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public Drawable BackgroundDrawable { get; private set; }

        public Color StatusBarColor { get; private set; }

        public Color NavigationBarColor { get; private set; }

        public View CurrentFocus => decor.FindFocus();

        public ISet<WindowFeatures> Features { get; } = new HashSet<WindowFeatures>();

        public View FindViewById(int id) => decor.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Android.Views.View.CastView<T>(FindViewById(id));

        public void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, content, true);
        }

        public void SetContentView(View view)
        {
            content.RemoveAllViews();
            content.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public void AddContentView(View view) => content.AddView(view);

        /// <summary>
        /// Always returns true and never throws, unlike Android, where requesting a feature after
        /// content has been added throws an AndroidRuntimeException.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => Features.Add(featureId) || true;

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }

        public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;

        public void SetBackgroundDrawable(Drawable drawable) => BackgroundDrawable = drawable;

        public void SetBackgroundDrawableResource(int resId) => BackgroundDrawable = Context.Resources.GetDrawable(resId);

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);

        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;

        public void SetStatusBarColor(Color color) => StatusBarColor = color;

        public void SetNavigationBarColor(Color color) => NavigationBarColor = color;

        public void SetDimAmount(float amount) => Attributes.DimAmount = amount;

        public void SetWindowAnimations(int resId) => Attributes.WindowAnimations = resId;

        /// <summary>
        /// The title is ignored here, while Android's window takes it as its title.
        /// </summary>
        public void SetTitle(Java.Lang.ICharSequence title)
        {
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
    }

    public class Display : Java.Lang.Object
    {
        public int Width => AndroidHost.ScreenWidth;

        public int Height => AndroidHost.ScreenHeight;

        /// <summary>
        /// Always 0, unlike Android, which reports the display's current rotation.
        /// </summary>
        public int Rotation => 0;

        public void GetSize(Point outSize)
        {
            outSize.X = AndroidHost.ScreenWidth;
            outSize.Y = AndroidHost.ScreenHeight;
        }

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) => outMetrics.SetTo(AndroidHost.DisplayMetrics);

        /// <summary>
        /// Gives the same metrics as GetMetrics, whereas on Android the real metrics also count the
        /// area that system decorations take.
        /// </summary>
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics) => outMetrics.SetTo(AndroidHost.DisplayMetrics);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext) { Factory = Factory };

        /// <summary>Asked first to create each view this inflater inflates; a null answer lets the host create it.</summary>
        public IFactory Factory { get; set; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Reads layout/NAME.xml and builds the views (see the host's LayoutInflation for the tag mapping).</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => AndroidHost.Current.Inflation.Inflate(Context, resource, root, attachToRoot, Factory);

        /// <summary>Creates the view that prefix + name names, as inflation does.</summary>
        public View CreateView(string name, string prefix, Android.Util.IAttributeSet attrs) => AndroidHost.Current.Inflation.CreateView(Context, prefix + name, attrs);

        public interface IFactory : IJavaObject
        {
            View OnCreateView(string name, Context context, Android.Util.IAttributeSet attrs);
        }

        /// <summary>
        /// Throws NotImplementedException, unlike Android, which inflates from the parser.
        /// </summary>
        public View Inflate(System.Xml.XmlReader parser, ViewGroup root) => throw new NotImplementedException();
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Reads menu/NAME.xml into the menu.</summary>
        public void Inflate(int menuRes, IMenu menu) => AndroidHost.Current.Inflation.InflateMenu(Context, menuRes, menu);
    }

    public interface IMenu : IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        void RemoveItem(int id);
        void Clear();
        bool HasVisibleItems { get; }
        void SetGroupVisible(int group, bool visible);
    }

    public interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    public interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
        IContextMenu SetHeaderTitle(int titleRes);
    }

    public interface IContextMenuContextMenuInfo : IJavaObject
    {
    }

    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        Drawable Icon { get; }
        View ActionView { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        bool IsEnabled { get; }
        bool IsCheckable { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        IContextMenuContextMenuInfo MenuInfo { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetTitle(Java.Lang.ICharSequence title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetActionView(View view);
        IMenuItem SetActionView(int resId);
        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);
        void SetShowAsAction(ShowAsAction actionEnum);
        bool ExpandActionView();
        bool CollapseActionView();
    }

    /// <summary>A plain menu as an options menu, popup or navigation view keeps it.</summary>
    public class Menu : Java.Lang.Object, IContextMenu
    {
        private readonly List<MenuItem> items = new List<MenuItem>();

        public Menu(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public IReadOnlyList<MenuItem> Items => items;

        public string HeaderTitle { get; private set; }

        public int Size() => items.Count;

        public IMenuItem GetItem(int index) => items[index];

        public IMenuItem FindItem(int id)
        {
            foreach (var item in items)
            {
                if (item.ItemId == id)
                {
                    return item;
                }
                if (item.SubMenu?.FindItem(id) is IMenuItem sub)
                {
                    return sub;
                }
            }
            return null;
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        /// <summary>
        /// Items stay in the order they are added and the order argument is only stored, unlike
        /// Android, whose menu places each item by its order value.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, groupId, itemId, order, title);
            items.Add(item);
            return item;
        }

        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title) => Add(groupId, itemId, order, title?.ToString());

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (MenuItem)Add(groupId, itemId, order, title);
            item.SubMenuValue = new SubMenu(Context, item);
            return item.SubMenuValue;
        }

        /// <summary>
        /// Removes every item with the id, unlike Android, which removes only the first match.
        /// </summary>
        public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);

        public void Clear() => items.Clear();

        public bool HasVisibleItems => items.Any(i => i.IsVisible);

        public void SetGroupVisible(int group, bool visible)
        {
            foreach (var i in items.Where(i => i.GroupId == group))
            {
                i.SetVisible(visible);
            }
        }

        public IContextMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }

        public IContextMenu SetHeaderTitle(int titleRes) => SetHeaderTitle(Context.GetString(titleRes));
    }

    public class SubMenu : Menu, ISubMenu
    {
        public SubMenu(Context context, IMenuItem item)
            : base(context)
        {
            Item = item;
        }

        public IMenuItem Item { get; }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu menu;

        public MenuItem(Menu menu, int groupId, int itemId, int order, string title)
        {
            this.menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            Title = title;
        }

        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public string Title { get; private set; }
        public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);
        public Drawable Icon { get; private set; }
        public View ActionView { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public bool IsCheckable { get; private set; }
        public bool HasSubMenu => SubMenuValue != null;
        public ISubMenu SubMenu => SubMenuValue;
        internal SubMenu SubMenuValue { get; set; }
        public IContextMenuContextMenuInfo MenuInfo { get; set; }
        public ShowAsAction ShowAsAction { get; private set; }
        public string ActionViewClass { get; set; }

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public IMenuItem SetTitle(int title) => SetTitle(menu.Context.GetString(title));

        public IMenuItem SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }

        public IMenuItem SetCheckable(bool checkable)
        {
            IsCheckable = checkable;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            Icon = iconRes == 0 ? null : menu.Context.Resources.GetDrawable(iconRes);
            return this;
        }

        public IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            return this;
        }

        public IMenuItem SetActionView(View view)
        {
            ActionView = view;
            return this;
        }

        public IMenuItem SetActionView(int resId)
        {
            ActionView = LayoutInflater.From(menu.Context).Inflate(resId, null, false);
            return this;
        }

        public IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum)
        {
            ShowAsAction = actionEnum;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;

        public bool ExpandActionView()
        {
            (ActionView as Android.Widget.SearchView)?.OnActionViewExpanded();
            // Returns true even when there is no action view, while Android returns false when
            // there is nothing to expand.
            return true;
        }

        public bool CollapseActionView()
        {
            (ActionView as Android.Widget.SearchView)?.OnActionViewCollapsed();
            // Returns true even when there is no action view, while Android returns false when
            // there is nothing to collapse.
            return true;
        }

        public override string ToString() => Title;
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        private MotionEvent(MotionEventActions action, float x, float y, long downTime, long eventTime)
        {
            Action = action;
            this.x = x;
            this.y = y;
            DownTime = downTime;
            EventTime = eventTime;
        }

        public MotionEventActions Action { get; set; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public long DownTime { get; }

        public long EventTime { get; }

        /// <summary>
        /// Only one pointer is modelled, so the index given to GetX and GetY is ignored, while
        /// Android reads the coordinate of that pointer.
        /// </summary>
        public int PointerCount => 1;

        /// <summary>
        /// RawX and RawY give the same coordinates as GetX and GetY, whereas on Android the raw
        /// values are screen coordinates and the others are relative to the view.
        /// </summary>
        public float RawX => x;

        public float RawY => y;

        public float GetX() => x;

        public float GetY() => y;

        public float GetX(int pointerIndex) => x;

        public float GetY(int pointerIndex) => y;

        /// <summary>
        /// metaState is dropped.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, [GeneratedEnum] MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y, downTime, eventTime);

        /// <summary>
        /// Does nothing here, while Android returns the event to its pool, after which the event
        /// must not be used.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Num0 = 7,
        Num1 = 8,
        Num2 = 9,
        Num3 = 10,
        Num4 = 11,
        Num5 = 12,
        Num6 = 13,
        Num7 = 14,
        Num8 = 15,
        Num9 = 16,
        DpadUp = 19,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
        DpadCenter = 23,
        A = 29,
        Tab = 61,
        Space = 62,
        Enter = 66,
        Del = 67,
        Menu = 82,
        Search = 84,
        Escape = 111,
        ForwardDel = 112,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent([GeneratedEnum] KeyEventActions action, [GeneratedEnum] Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        /// <summary>
        /// Always 0 and false here, while Android reports the key's repeat count and shift state.
        /// </summary>
        public int RepeatCount => 0;

        public bool IsShiftPressed => false;
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly View view;
        private readonly List<IOnGlobalLayoutListener> globalLayout = new List<IOnGlobalLayoutListener>();
        private readonly List<IOnPreDrawListener> preDraw = new List<IOnPreDrawListener>();

        internal ViewTreeObserver(View view)
        {
            this.view = view;
        }

        /// <summary>
        /// Always true, whereas Android's observer can stop being alive and then must not be used.
        /// </summary>
        public bool IsAlive => true;

        public event EventHandler GlobalLayout;

        public event EventHandler<PreDrawEventArgs> PreDraw;

        /// <summary>Adds the listener; like a phone's first layout pass, it runs once on the UI thread soon after.</summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            globalLayout.Add(listener);
            Looper.MainLooper?.Post(DispatchGlobalLayout);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => globalLayout.Remove(victim);

        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim) => globalLayout.Remove(victim);

        public void AddOnPreDrawListener(IOnPreDrawListener listener)
        {
            preDraw.Add(listener);
            // The listener runs once and its return value is ignored, unlike Android, which calls
            // it before every draw and cancels the draw when it returns false.
            Looper.MainLooper?.Post(() =>
            {
                if (preDraw.Contains(listener))
                {
                    listener.OnPreDraw();
                }
            });
        }

        public void RemoveOnPreDrawListener(IOnPreDrawListener victim) => preDraw.Remove(victim);

        internal void DispatchGlobalLayout()
        {
            foreach (var l in globalLayout.ToArray())
            {
                if (globalLayout.Contains(l))
                {
                    l.OnGlobalLayout();
                }
            }
            GlobalLayout?.Invoke(view, EventArgs.Empty);
        }

        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }

        public interface IOnPreDrawListener : IJavaObject
        {
            bool OnPreDraw();
        }

        public class PreDrawEventArgs : EventArgs
        {
            public bool Handled { get; set; } = true;
        }
    }

    /// <summary>Animations end at once: the final values are set and the end action runs on the UI thread.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View view;
        private readonly List<Action<View>> changes = new List<Action<View>>();
        private Action endAction;
        private Action startAction;
        private Android.Animation.Animator.IAnimatorListener listener;
        private bool started;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
            Looper.MainLooper?.Post(Start);
        }

        private ViewPropertyAnimator Add(Action<View> change)
        {
            changes.Add(change);
            return this;
        }

        public ViewPropertyAnimator Alpha(float value) => Add(v => v.Alpha = value);
        public ViewPropertyAnimator AlphaBy(float value) => Add(v => v.Alpha += value);
        public ViewPropertyAnimator TranslationX(float value) => Add(v => v.TranslationX = value);
        public ViewPropertyAnimator TranslationY(float value) => Add(v => v.TranslationY = value);
        public ViewPropertyAnimator TranslationYBy(float value) => Add(v => v.TranslationY += value);
        public ViewPropertyAnimator X(float value) => Add(v => v.SetX(value));
        public ViewPropertyAnimator Y(float value) => Add(v => v.SetY(value));
        public ViewPropertyAnimator ScaleX(float value) => Add(v => v.ScaleX = value);
        public ViewPropertyAnimator ScaleY(float value) => Add(v => v.ScaleY = value);
        public ViewPropertyAnimator Rotation(float value) => Add(v => v.Rotation = value);
        public ViewPropertyAnimator RotationBy(float value) => Add(v => v.Rotation += value);
        /// <summary>
        /// Duration, start delay, interpolator and layer are ignored, since Start applies the
        /// changes at once.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetStartDelay(long delay) => this;
        public ViewPropertyAnimator SetInterpolator(Android.Animation.ITimeInterpolator interpolator) => this;

        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener l)
        {
            listener = l;
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Action runnable)
        {
            endAction = runnable;
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) => WithEndAction(runnable.Run);

        public ViewPropertyAnimator WithStartAction(Action runnable)
        {
            startAction = runnable;
            return this;
        }

        public ViewPropertyAnimator WithLayer() => this;

        public void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            startAction?.Invoke();
            // The listener gets null where Android passes the Animator.
            listener?.OnAnimationStart(null);
            foreach (var change in changes)
            {
                change(view);
            }
            listener?.OnAnimationEnd(null);
            endAction?.Invoke();
        }

        /// <summary>
        /// Only stops a start that has not yet run. Changes already applied stay, and no cancel
        /// callback is raised, unlike Android.
        /// </summary>
        public void Cancel() => started = true;
    }

    public class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener listener;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public const int LongPressTimeout = 500;

        private bool longPressed;

        public bool IsLongpressEnabled { get; set; } = true;

        /// <summary>
        /// Down starts the long-press timer (500 ms on the UI thread); Up before it is a single tap,
        /// Up after it ends the long press.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    longPressed = false;
                    Looper.MainLooper?.RemoveAll(this);
                    if (IsLongpressEnabled)
                    {
                        Looper.MainLooper?.Enqueue(() =>
                        {
                            longPressed = true;
                            listener.OnLongPress(e);
                        }, LongPressTimeout, this);
                    }
                    return listener.OnDown(e);
                case MotionEventActions.Up:
                    Looper.MainLooper?.RemoveAll(this);
                    if (longPressed)
                    {
                        longPressed = false;
                        return false;
                    }
                    return listener.OnSingleTapUp(e);
                case MotionEventActions.Cancel:
                    Looper.MainLooper?.RemoveAll(this);
                    longPressed = false;
                    return false;
                // Move and other actions return false, and no OnScroll, OnFling or OnShowPress
                // call is ever made, unlike Android's detector, which reports scrolls and flings
                // from moves.
                default:
                    return false;
            }
        }

        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e)
            {
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e)
            {
            }

            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }
}
