// Part of the Android host stand-in: View, the plain view object (properties, events, tree walk).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
        Inherit = 2,
        Locale = 3,
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 256,
        LayoutHideNavigation = 512,
        LayoutFullscreen = 1024,
        Immersive = 2048,
        ImmersiveSticky = 4096,
        LightStatusBar = 8192,
    }

    public enum ImportantForAccessibility
    {
        Auto = 0,
        Yes = 1,
        No = 2,
        NoHideDescendants = 4,
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private static int nextGeneratedId = 1;

        private ViewStates visibility;
        private bool enabled = true;
        private ViewGroup.LayoutParams layoutParameters;
        private ViewTreeObserver viewTreeObserver;
        private readonly List<IOnLayoutChangeListener> layoutChangeListeners = new List<IOnLayoutChangeListener>();
        private IOnClickListener onClickListener;
        private IOnLongClickListener onLongClickListener;
        private IOnTouchListener onTouchListener;
        private IOnFocusChangeListener onFocusChangeListener;
        private Dictionary<int, Java.Lang.Object> keyedTags;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
            ApplyAttributes(attrs);
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context, attrs)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Context Context { get; internal set; }

        public int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        public Java.Lang.Object GetTag(int key) => keyedTags != null && keyedTags.TryGetValue(key, out var v) ? v : null;

        public void SetTag(int key, Java.Lang.Object tag) => (keyedTags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;

        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }
                return view;
            }
        }

        public virtual ViewStates Visibility
        {
            get => visibility;
            set => visibility = value;
        }

        /// <summary>
        /// Host only: true while the view or a parent is moved out of the window (a hidden bottom
        /// sheet); such views are neither drawn nor shown on the screen's description.
        /// </summary>
        public bool IsOffScreen
        {
            get
            {
                for (var view = this; view != null; view = view.Parent as View)
                {
                    if (view.MovedOffScreen)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool MovedOffScreen { get; set; }

        /// <summary>True when this view and all its parents are visible.</summary>
        public bool IsShown
        {
            get
            {
                View view = this;
                while (view != null)
                {
                    if (view.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                    view = view.Parent as View;
                }
                return true;
            }
        }

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public virtual bool Selected { get; set; }

        public bool Pressed { get; set; }

        /// <summary>The activity that registered the view for its context menu.</summary>
        internal Android.App.Activity ContextMenuActivity { get; set; }

        public bool Activated { get; set; }

        public bool SoundEffectsEnabled { get; set; } = true;

        public bool HapticFeedbackEnabled { get; set; } = true;

        public bool DrawingCacheEnabled { get; set; }

        public bool NestedScrollingEnabled { get; set; }

        public bool ClipToOutline { get; set; }

        public float Alpha { get; set; } = 1f;

        public float Rotation { get; set; }

        public float ScaleX { get; set; } = 1f;

        public float ScaleY { get; set; } = 1f;

        public float TranslationX { get; set; }

        public float TranslationY { get; set; }

        public float TranslationZ { get; set; }

        public float Elevation { get; set; }

        public float PivotX { get; set; }

        public float PivotY { get; set; }

        public int ScrollX { get; set; }

        public int ScrollY { get; set; }

        public int MinimumWidth { get; private set; }

        public int MinimumHeight { get; private set; }

        public string ContentDescription { get; set; }

        public ImportantForAccessibility ImportantForAccessibility { get; set; }

        public LayoutDirection LayoutDirection { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public int SystemUiVisibility { get; set; }

        public StatusBarVisibility SystemUiVisibilityFlags { get; set; }

        public virtual Drawable Background { get; set; }

        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }

        public Android.Animation.StateListAnimator StateListAnimator { get; set; }

        public Android.Views.Animations.Animation Animation { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        /// <summary>
        /// These return the left and right padding even when LayoutDirection is Rtl; on Android
        /// they swap. SetPaddingRelative maps the same way.
        /// </summary>
        public int PaddingStart => PaddingLeft;

        public int PaddingEnd => PaddingRight;

        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParameters;
            set
            {
                layoutParameters = value;
            }
        }

        /// <summary>The size a phone would give the view: its fixed layout size, else the 1080x1920 screen.</summary>
        public int Width => MeasureAxis(layoutParameters?.Width ?? ViewGroup.LayoutParams.MatchParent, AndroidHost.ScreenWidth, true);

        public int Height => MeasureAxis(layoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent, AndroidHost.ScreenHeight, false);

        /// <summary>
        /// Measure and OnMeasure are never run, and SetMeasuredDimension is ignored in this stub.
        /// So the measured size always equals Width and Height; on Android it comes from the last
        /// measure pass.
        /// </summary>
        public int MeasuredWidth => Width;

        public int MeasuredHeight => Height;

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right => Left + Width;

        public int Bottom => Top + Height;

        private int MeasureAxis(int spec, int screen, bool horizontal)
        {
            if (spec >= 0)
            {
                return spec;
            }
            if (spec == ViewGroup.LayoutParams.MatchParent)
            {
                return Parent is View parent ? parent.Available(horizontal) : screen;
            }
            return horizontal ? Math.Max(MinimumWidth, 0) : Math.Max(MinimumHeight, WrapHeight);
        }

        /// <summary>The room this view gives its children: its fixed size, else what its own parent gives (the screen at the top).</summary>
        internal int Available(bool horizontal)
        {
            var spec = horizontal ? layoutParameters?.Width ?? ViewGroup.LayoutParams.MatchParent : layoutParameters?.Height ?? ViewGroup.LayoutParams.MatchParent;
            if (spec >= 0)
            {
                return spec;
            }
            return Parent is View parent ? parent.Available(horizontal) : horizontal ? AndroidHost.ScreenWidth : AndroidHost.ScreenHeight;
        }

        /// <summary>Height a wrap_content view takes (one line of text or an icon).</summary>
        internal virtual int WrapHeight => 0;

        public bool HasFocus => IsFocused || (this is ViewGroup group && group.FindFocus() != null);

        public bool IsFocused { get; internal set; }

        /// <summary>
        /// This is always false in this stub; on Android it is true during a layout pass.
        /// </summary>
        public bool IsInLayout => false;

        public bool IsAttachedToWindow => RootView?.Parent is ViewRoot;

        public bool IsLaidOut => IsAttachedToWindow;

        public bool HasOnClickListeners => onClickListener != null || Click != null;

        internal bool HasOnLongClickListeners => onLongClickListener != null || LongClick != null;

        public IBinder WindowToken => IsAttachedToWindow ? WindowTokenBinder.Instance : null;

        /// <summary>
        /// A new Handler on the main looper is returned on every read, even when the view is
        /// detached. Android returns the window's handler, or null while detached.
        /// </summary>
        public Handler Handler => new Handler(Looper.MainLooper);

        /// <summary>
        /// Nothing is drawn, so the cache, while enabled, is a blank bitmap of the view's size.
        /// </summary>
        public Bitmap DrawingCache => DrawingCacheEnabled ? Bitmap.CreateBitmap(Math.Max(1, Width), Math.Max(1, Height), Bitmap.Config.Argb8888) : null;

        public ViewTreeObserver ViewTreeObserver => viewTreeObserver ??= new ViewTreeObserver(this);

        public float GetX() => Left + TranslationX;

        public float GetY() => Top + TranslationY;

        public void SetX(float x) => TranslationX = x - Left;

        public void SetY(float y) => TranslationY = y - Top;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public event EventHandler<KeyEventArgs> KeyPress;

        public event EventHandler ViewAttachedToWindow;

        public event EventHandler ViewDetachedFromWindow;

        public void SetOnClickListener(IOnClickListener l)
        {
            onClickListener = l;
            Clickable = true;
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            onLongClickListener = l;
            LongClickable = true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => onTouchListener = l;

        public void SetOnFocusChangeListener(IOnFocusChangeListener l) => onFocusChangeListener = l;

        public IOnFocusChangeListener OnFocusChangeListener
        {
            get => onFocusChangeListener;
            set => onFocusChangeListener = value;
        }

        /// <summary>Raises the click listener and Click event, as a tap does. Returns true when something handled it.</summary>
        public virtual bool PerformClick()
        {
            var handled = false;
            if (onClickListener != null)
            {
                onClickListener.OnClick(this);
                handled = true;
            }
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
                handled = true;
            }
            return handled;
        }

        public virtual bool PerformLongClick()
        {
            var handled = false;
            if (onLongClickListener != null)
            {
                handled |= onLongClickListener.OnLongClick(this);
            }
            if (LongClick != null)
            {
                var args = new LongClickEventArgs(true);
                LongClick(this, args);
                handled |= args.Handled;
            }
            return handled;
        }

        public bool CallOnClick() => PerformClick();

        /// <summary>Delivers a touch event to the touch listener and Touch event.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (onTouchListener != null && onTouchListener.OnTouch(this, e))
            {
                return true;
            }
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (KeyPress != null)
            {
                var args = new KeyEventArgs(true, e.KeyCode, e);
                KeyPress(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        /// <summary>
        /// Focus is always granted here, and true is returned, even for a view that is not
        /// focusable or not visible; Android refuses such views and returns false.
        /// </summary>
        public bool RequestFocus()
        {
            if (IsFocused)
            {
                return true;
            }
            var root = RootView;
            var old = root is ViewGroup g ? g.FindFocus() : null;
            old?.SetFocused(false);
            SetFocused(true);
            return true;
        }

        public void ClearFocus() => SetFocused(false);

        internal void SetFocused(bool focused)
        {
            if (IsFocused == focused)
            {
                return;
            }
            IsFocused = focused;
            OnFocusChanged(focused, FocusSearchDirection.Forward, null);
            onFocusChangeListener?.OnFocusChange(this, focused);
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true, focused));
        }

        protected virtual void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
        }

        public View FindFocus()
        {
            if (IsFocused)
            {
                return this;
            }
            if (this is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    var f = child.FindFocus();
                    if (f != null)
                    {
                        return f;
                    }
                }
            }
            return null;
        }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        /// <summary>FindViewById&lt;T&gt;: null when no view has the id, InvalidCastException when it is not a T (as Xamarin's JavaCast does).</summary>
        public static T CastView<T>(View view) where T : View
        {
            if (view == null || view is T)
            {
                return (T)view;
            }
            throw new InvalidCastException($"Unable to convert instance of type '{view.GetType().FullName}' to type '{typeof(T).FullName}'.");
        }

        public T FindViewById<T>(int id) where T : View => Android.Views.View.CastView<T>(FindViewById(id));

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag);

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => tag != null && tag.Equals(Tag) ? this : null;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Context?.Resources?.GetDrawable(resid);

        public void SetBackgroundDrawable(Drawable d) => Background = d;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

        public void SetLayerType([GeneratedEnum] LayerType layerType, Paint paint)
        {
        }

        public void SetOutlineProvider(ViewOutlineProvider provider)
        {
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        /// <summary>
        /// Invalidating and layout requests do nothing in this stub, so nothing is redrawn or laid
        /// out again.
        /// </summary>
        public void Invalidate()
        {
        }

        public void PostInvalidate()
        {
        }

        public void RequestLayout()
        {
        }

        public void ForceLayout()
        {
        }

        public void BringToFront()
        {
        }

        public void BuildDrawingCache()
        {
        }

        public void BuildDrawingCache(bool autoScale)
        {
        }

        public void DestroyDrawingCache()
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        /// <summary>
        /// The right and bottom arguments are ignored, and OnSizeChanged is never called. The size
        /// keeps coming from the layout params, while Android sets it from these bounds.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top;
            Left = l;
            Top = t;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>The keyboard's link to the view; views that take no text have none.</summary>
        public virtual Android.Views.InputMethods.IInputConnection OnCreateInputConnection(Android.Views.InputMethods.EditorInfo outAttrs) => null;

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// Only OnDraw runs here; Android's draw also paints the background and the children.
        /// </summary>
        public virtual void Draw(Canvas canvas) => OnDraw(canvas);

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnFinishInflate()
        {
        }

        public virtual void OnWindowFocusChanged(bool hasWindowFocus)
        {
        }

        internal void PerformFinishInflate() => OnFinishInflate();

        /// <summary>Called by the host when the view's root is shown in a window or taken from it.</summary>
        internal virtual void DispatchAttached(bool attached)
        {
            if (attached)
            {
                OnAttachedToWindow();
                ViewAttachedToWindow?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnDetachedFromWindow();
                ViewDetachedFromWindow?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Raises the layout-change listeners once, as the first layout pass on a phone does.</summary>
        internal virtual void DispatchLayout()
        {
            Layout(Left, Top, Right, Bottom);
            foreach (var l in layoutChangeListeners.ToArray())
            {
                l.OnLayoutChange(this, Left, Top, Right, Bottom, Left, Top, Right, Bottom);
            }
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(Left, Top, Right, Bottom, Left, Top, Right, Bottom));
        }

        public bool Post(Action action)
        {
            Looper.MainLooper.Post(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable action) => Post(action.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.MainLooper.Post(action, delayMillis);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => PostDelayed(action.Run, delayMillis);

        /// <summary>
        /// Nothing is removed in this stub, so a posted action still runs; Android cancels pending
        /// posts of the runnable.
        /// </summary>
        public bool RemoveCallbacks(Java.Lang.IRunnable action) => true;

        public void AddOnLayoutChangeListener(IOnLayoutChangeListener listener) => layoutChangeListeners.Add(listener);

        public void RemoveOnLayoutChangeListener(IOnLayoutChangeListener listener) => layoutChangeListeners.Remove(listener);

        /// <summary>
        /// Parents' ScrollX and ScrollY are not subtracted here, unlike on Android.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            var x = 0;
            var y = 0;
            View view = this;
            while (view != null)
            {
                x += (int)view.GetX();
                y += (int)view.GetY();
                view = view.Parent as View;
            }
            location[0] = x;
            location[1] = y;
        }

        public void GetLocationInWindow(int[] location) => GetLocationOnScreen(location);

        /// <summary>
        /// The rect is not clipped to the parents here; Android clips it and returns false when
        /// nothing is visible.
        /// </summary>
        public bool GetGlobalVisibleRect(Rect r)
        {
            var loc = new int[2];
            GetLocationOnScreen(loc);
            r.Set(loc[0], loc[1], loc[0] + Width, loc[1] + Height);
            return IsShown;
        }

        public void GetHitRect(Rect outRect) => outRect.Set(Left, Top, Right, Bottom);

        public void GetDrawingRect(Rect outRect) => outRect.Set(ScrollX, ScrollY, ScrollX + Width, ScrollY + Height);

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            Animation = animation;
            animation?.RunOn(this);
        }

        public void ClearAnimation() => Animation = null;

        /// <summary>
        /// True is returned with no feedback given.
        /// </summary>
        public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => true;

        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener)
        {
        }

        public void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);

        /// <summary>
        /// These always report no room to scroll, whatever ScrollX, ScrollY or the content hold.
        /// </summary>
        public bool CanScrollVertically(int direction) => false;

        public bool CanScrollHorizontally(int direction) => false;

        public static int GenerateViewId() => 0x00FFFFFF & System.Threading.Interlocked.Increment(ref nextGeneratedId);

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        /// <summary>Applies the attributes the host's inflater read from layout XML (id, visibility, enabled, ...).</summary>
        protected virtual void ApplyAttributes(IAttributeSet attrs)
        {
            if (attrs is Android.Util.XmlAttributeSet xml)
            {
                xml.ApplyTo(this);
            }
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnFocusChangeListener : IJavaObject
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public interface IOnKeyListener : IJavaObject
        {
            bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e);
        }

        public interface IOnLayoutChangeListener : IJavaObject
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        public interface IOnAttachStateChangeListener : IJavaObject
        {
            void OnViewAttachedToWindow(View attachedView);
            void OnViewDetachedFromWindow(View detachedView);
        }

        public interface IOnApplyWindowInsetsListener : IJavaObject
        {
            WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool handled, bool hasFocus)
            {
                Handled = handled;
                HasFocus = hasFocus;
            }

            public bool Handled { get; set; }

            public bool HasFocus { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, [GeneratedEnum] MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;

            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }

    public enum FocusSearchDirection
    {
        Backward = 1,
        Forward = 2,
        Left = 17,
        Up = 33,
        Right = 66,
        Down = 130,
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3,
        ContextClick = 6,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }

    public class WindowInsets : Java.Lang.Object
    {
        /// <summary>
        /// Every inset is 0 in this stub; on Android they reflect the system bars.
        /// </summary>
        public int SystemWindowInsetTop => 0;
        public int SystemWindowInsetBottom => 0;
        public int SystemWindowInsetLeft => 0;
        public int SystemWindowInsetRight => 0;
    }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        /// <summary>
        /// This is null in this stub; on Android it is a provider that takes the outline from the
        /// background.
        /// </summary>
        public static ViewOutlineProvider Background => null;

        public abstract void GetOutline(View view, Outline outline);
    }

    public interface IViewParent : IJavaObject
    {
        IViewParent Parent { get; }
        void RequestChildFocus(View child, View focused);
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    /// <summary>The top of a window's view tree (an activity, dialog or popup shows through one).</summary>
    public sealed class ViewRoot : Java.Lang.Object, IViewParent
    {
        public IViewParent Parent => null;

        public void RequestChildFocus(View child, View focused)
        {
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }
    }

    internal sealed class WindowTokenBinder : Java.Lang.Object, IBinder
    {
        public static readonly WindowTokenBinder Instance = new WindowTokenBinder();
    }
}
