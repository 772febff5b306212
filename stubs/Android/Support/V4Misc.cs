// Part of the Android host stand-in: support v4 pieces (ViewPager and pager adapters, DrawerLayout, SwipeRefreshLayout, compat helpers, notifications).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Support.V4.View
{
    using View = Android.Views.View;
    using ViewGroup = Android.Views.ViewGroup;

    public static class GravityCompat
    {
        public const int Start = (int) Android.Views.GravityFlags.Start;
        public const int End = (int) Android.Views.GravityFlags.End;
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        private readonly List<Action> observers = new List<Action>();

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.RuntimeException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new Java.Lang.RuntimeException("Required method destroyItem was not overridden");

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual void StartUpdate(ViewGroup container)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public virtual float GetPageWidth(int position) => 1f;

        public virtual IParcelable SaveState() => null;

        public virtual void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
        {
        }

        internal void RegisterObserver(Action onChanged) => observers.Add(onChanged);

        internal void UnregisterObserver(Action onChanged) => observers.Remove(onChanged);

        public virtual void NotifyDataSetChanged()
        {
            foreach (var o in observers.ToArray())
            {
                o();
            }
        }
    }

    /// <summary>A pager: it keeps the current page and one page either side (as OffscreenPageLimit 1 does) instantiated.</summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private int current;
        private readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
        private readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        private bool populating;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal event Action<int> PageSelectedInternal;

        internal event Action AdapterChangedInternal;

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public int OffscreenPageLimit { get; set; } = 1;

        public int PageMargin { get; set; }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.UnregisterObserver(DataSetChanged);
                    adapter.StartUpdate(this);
                    foreach (var pair in items.ToList())
                    {
                        adapter.DestroyItem(this, pair.Key, pair.Value);
                    }
                    adapter.FinishUpdate(this);
                    items.Clear();
                }
                adapter = value;
                current = 0;
                if (adapter != null)
                {
                    adapter.RegisterObserver(DataSetChanged);
                    Populate();
                }
                AdapterChangedInternal?.Invoke();
            }
        }

        public int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, true);
        }

        /// <summary>The view of the current page (host listings show only this page).</summary>
        public View CurrentPageView
        {
            get
            {
                if (adapter == null || !items.TryGetValue(current, out var obj))
                {
                    return null;
                }
                return Children.FirstOrDefault(c => adapter.IsViewFromObject(c, obj));
            }
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(adapter.Count - 1, item));
            if (item == current && items.ContainsKey(item))
            {
                return;
            }
            current = item;
            Populate();
            foreach (var l in listeners.ToArray())
            {
                l.OnPageSelected(item);
            }
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            PageSelectedInternal?.Invoke(item);
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => listeners.Remove(listener);

        private void DataSetChanged()
        {
            if (adapter == null)
            {
                return;
            }
            adapter.StartUpdate(this);
            foreach (var pair in items.ToList())
            {
                var newPosition = adapter.GetItemPosition(pair.Value);
                if (newPosition == PagerAdapter.PositionNone || pair.Key >= adapter.Count)
                {
                    items.Remove(pair.Key);
                    adapter.DestroyItem(this, pair.Key, pair.Value);
                }
            }
            adapter.FinishUpdate(this);
            current = Math.Max(0, Math.Min(current, adapter.Count - 1));
            Populate();
            AdapterChangedInternal?.Invoke();
        }

        private void Populate()
        {
            if (adapter == null || populating)
            {
                return;
            }
            populating = true;
            try
            {
                adapter.StartUpdate(this);
                var first = Math.Max(0, current - OffscreenPageLimit);
                var last = Math.Min(adapter.Count - 1, current + OffscreenPageLimit);
                foreach (var pair in items.ToList())
                {
                    if (pair.Key < first || pair.Key > last)
                    {
                        items.Remove(pair.Key);
                        adapter.DestroyItem(this, pair.Key, pair.Value);
                    }
                }
                for (var i = first; i <= last; i++)
                {
                    if (!items.ContainsKey(i))
                    {
                        items[i] = adapter.InstantiateItem(this, i);
                    }
                }
                if (items.TryGetValue(current, out var primary))
                {
                    adapter.SetPrimaryItem(this, current, primary);
                }
                adapter.FinishUpdate(this);
            }
            finally
            {
                populating = false;
            }
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public static class ViewCompat
    {
        public const int LayoutDirectionLtr = 0;
        public const int LayoutDirectionRtl = 1;

        public static void SetElevation(View view, float elevation) => view.Elevation = elevation;

        public static float GetElevation(View view) => view.Elevation;

        public static void SetNestedScrollingEnabled(View view, bool enabled) => view.NestedScrollingEnabled = enabled;

        public static int GetLayoutDirection(View view) => (int)view.LayoutDirection;

        public static void SetBackgroundTintList(View view, Android.Content.Res.ColorStateList tint) => view.BackgroundTintList = tint;

        public static void SetTranslationZ(View view, float z) => view.TranslationZ = z;

        public static bool IsAttachedToWindow(View view) => view.IsAttachedToWindow;

        public static bool IsLaidOut(View view) => view.IsLaidOut;
    }

    public static class MenuItemCompat
    {
        public static View GetActionView(Android.Views.IMenuItem item) => item.ActionView;

        public static Android.Views.IMenuItem SetActionView(Android.Views.IMenuItem item, View view) => item.SetActionView(view);

        public static bool ExpandActionView(Android.Views.IMenuItem item) => item.ExpandActionView();

        public static bool CollapseActionView(Android.Views.IMenuItem item) => item.CollapseActionView();
    }
}

namespace Android.Support.V4.App
{
    using View = Android.Views.View;
    using ViewGroup = Android.Views.ViewGroup;

    /// <summary>Pages are fragments added to the pager (its id is the container), tagged android:switcher:ID:POSITION.</summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager manager;
        private FragmentTransaction transaction;
        private Fragment primary;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        public override void StartUpdate(ViewGroup container)
        {
            if (container.Id == View.NoId)
            {
                throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            transaction ??= manager.BeginTransaction();
            var name = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = manager.FindFragmentByTag(name);
            if (fragment != null && fragment.IsDetached)
            {
                transaction.Attach(fragment);
            }
            else if (fragment == null)
            {
                fragment = GetItem(position);
                transaction.Add(container.Id, fragment, name);
            }
            if (fragment != primary)
            {
                fragment.SetMenuVisibility(false);
                fragment.UserVisibleHint = false;
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            transaction ??= manager.BeginTransaction();
            transaction.Detach((Fragment)@object);
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = @object as Fragment;
            if (fragment == primary)
            {
                return;
            }
            if (primary != null)
            {
                primary.SetMenuVisibility(false);
                primary.UserVisibleHint = false;
            }
            if (fragment != null)
            {
                fragment.SetMenuVisibility(true);
                fragment.UserVisibleHint = true;
            }
            primary = fragment;
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (transaction != null)
            {
                var t = transaction;
                transaction = null;
                t.CommitNowAllowingStateLoss();
            }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;

        public override IParcelable SaveState() => null;

        public override void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
        {
        }
    }

    /// <summary>
    /// Only the constructor is added here, so this class keeps and reuses fragments exactly as
    /// FragmentPagerAdapter does: pages are detached, not removed, and SaveState gives null. In
    /// Android, FragmentStatePagerAdapter removes fragments that leave the kept range and saves
    /// their state so that they can be rebuilt.
    /// </summary>
    public abstract class FragmentStatePagerAdapter : FragmentPagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm)
            : base(fm)
        {
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);

        /// <summary>
        /// This stub always gives false. In Android the answer depends on whether the user has
        /// already denied the permission and whether the app may still ask for it.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;

        /// <summary>
        /// Every permission counts as granted in this stub, whatever the manifest or the user says.
        /// Android reports Denied until the permission is actually held.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;

        public static void FinishAffinity(Android.App.Activity activity) => activity.FinishAffinity();

        /// <summary>
        /// The options bundle is dropped here. ActivityCompat in Android passes it on to the
        /// activity start.
        /// </summary>
        public static void StartActivityForResult(Android.App.Activity activity, Intent intent, int requestCode, Bundle options) => activity.StartActivityForResult(intent, requestCode);
    }

    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;
        public const int PriorityDefault = 0;
        public const int PriorityLow = -1;
        public const int VisibilityPublic = 1;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification n = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                n.ChannelId = channelId;
            }

            private Builder Set(Action a)
            {
                a();
                return this;
            }

            public Builder SetSmallIcon(int icon) => Set(() => n.SmallIcon = icon);
            public Builder SetLargeIcon(Bitmap icon) => Set(() => n.LargeIcon = icon);
            public Builder SetContentTitle(string title) => Set(() => n.Title = title);
            public Builder SetContentTitle(Java.Lang.ICharSequence title) => Set(() => n.Title = title?.ToString());
            public Builder SetContentText(string text) => Set(() => n.Text = text);
            public Builder SetContentText(Java.Lang.ICharSequence text) => Set(() => n.Text = text?.ToString());
            public Builder SetSubText(string text) => Set(() => n.SubText = text);
            public Builder SetSubText(Java.Lang.ICharSequence text) => Set(() => n.SubText = text?.ToString());
            public Builder SetNumber(int number) => Set(() => n.Number = number);
            public Builder SetAutoCancel(bool autoCancel) => Set(() => n.AutoCancel = autoCancel);
            public Builder SetOngoing(bool ongoing) => Set(() => n.Ongoing = ongoing);
            public Builder SetContentIntent(PendingIntent intent) => Set(() => n.ContentIntent = intent);
            public Builder SetDefaults(int defaults) => Set(() => n.Defaults = defaults);
            public Builder SetSound(Android.Net.Uri sound) => Set(() => n.Sound = sound);
            public Builder SetVisibility(int visibility) => Set(() => n.Visibility = visibility);
            public Builder SetPriority(int priority) => Set(() => n.Priority = priority);
            public Builder SetChannelId(string channelId) => Set(() => n.ChannelId = channelId);
            public Builder SetWhen(long when) => Set(() => n.When = when);
            /// <summary>
            /// SetColor, SetStyle, SetVibrate and SetLights return the builder without recording
            /// anything, so none of these values reaches the Notification. The Android builder
            /// stores each one.
            /// </summary>
            public Builder SetColor(int argb) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;

            public Notification Build() => n;
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            /// <summary>
            /// The text is ignored and nothing is kept. Android's BigTextStyle shows this text when
            /// the notification is expanded.
            /// </summary>
            public BigTextStyle BigText(string text) => this;
        }
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;
    using ViewGroup = Android.Views.ViewGroup;
    using GravityFlags = Android.Views.GravityFlags;

    /// <summary>A drawer: opening and closing take effect at once; the listener hears it on the UI thread's next turn.</summary>
    public class DrawerLayout : ViewGroup
    {
        public const int StateIdle = 0;
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;

        private readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        private readonly HashSet<View> open = new HashSet<View>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

        public void RemoveDrawerListener(IDrawerListener listener) => listeners.Remove(listener);

        public void SetDrawerListener(IDrawerListener listener)
        {
            listeners.Clear();
            if (listener != null)
            {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// Lock modes have no effect in this stub, so a drawer can still be opened and closed.
        /// Android's DrawerLayout refuses user swipes while a drawer is locked.
        /// </summary>
        public void SetDrawerLockMode(int lockMode)
        {
        }

        /// <summary>The drawer child for a gravity: a child with android:layout_gravity start/left (or end/right).</summary>
        public View FindDrawer(int gravity)
        {
            var end = (gravity & (int)GravityFlags.End) == (int)GravityFlags.End || (gravity & (int)GravityFlags.Right) == (int)GravityFlags.Right;
            foreach (var child in Children)
            {
                if (child.LayoutParameters is LayoutParams lp && lp.Gravity != 0)
                {
                    var childEnd = (lp.Gravity & (int)GravityFlags.End) == (int)GravityFlags.End || (lp.Gravity & (int)GravityFlags.Right) == (int)GravityFlags.Right;
                    if (childEnd == end)
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        public bool IsDrawerOpen(int gravity) => FindDrawer(gravity) is View v && open.Contains(v);

        public bool IsDrawerOpen(View drawer) => open.Contains(drawer);

        /// <summary>
        /// This is the same test as IsDrawerOpen because drawers move at once here. In Android a
        /// drawer also counts as visible while it is partly slid in.
        /// </summary>
        public bool IsDrawerVisible(int gravity) => IsDrawerOpen(gravity);

        public void OpenDrawer(int gravity) => OpenDrawer(FindDrawer(gravity) ?? throw new Java.Lang.IllegalArgumentException("No drawer view found with gravity " + gravity));

        public void OpenDrawer(View drawer)
        {
            if (!open.Add(drawer))
            {
                return;
            }
            Android.OS.Looper.MainLooper?.Post(() =>
            {
                foreach (var l in listeners.ToArray())
                {
                    l.OnDrawerStateChanged(StateSettling);
                    l.OnDrawerSlide(drawer, 1f);
                    l.OnDrawerOpened(drawer);
                    l.OnDrawerStateChanged(StateIdle);
                }
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
            });
        }

        /// <summary>
        /// If no child matches the gravity, this stub does nothing. Android's DrawerLayout throws
        /// IllegalArgumentException in that case, as OpenDrawer(int) does here.
        /// </summary>
        public void CloseDrawer(int gravity)
        {
            if (FindDrawer(gravity) is View v)
            {
                CloseDrawer(v);
            }
        }

        public void CloseDrawer(View drawer)
        {
            if (!open.Remove(drawer))
            {
                return;
            }
            Android.OS.Looper.MainLooper?.Post(() =>
            {
                foreach (var l in listeners.ToArray())
                {
                    l.OnDrawerStateChanged(StateSettling);
                    l.OnDrawerSlide(drawer, 0f);
                    l.OnDrawerClosed(drawer);
                    l.OnDrawerStateChanged(StateIdle);
                }
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
            });
        }

        public void CloseDrawers()
        {
            foreach (var v in open.ToList())
            {
                CloseDrawer(v);
            }
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, int gravity) : base(width, height) { Gravity = gravity; }

            public LayoutParams(Context c, IAttributeSet attrs)
                : base(c, attrs)
            {
                switch ((attrs as XmlAttributeSet)?.Get("layout_gravity"))
                {
                    case "start":
                        Gravity = (int)GravityFlags.Start;
                        break;
                    case "left":
                        Gravity = (int)GravityFlags.Left;
                        break;
                    case "end":
                        Gravity = (int)GravityFlags.End;
                        break;
                    case "right":
                        Gravity = (int)GravityFlags.Right;
                        break;
                }
            }

            public int Gravity { get; set; }
        }
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        private IOnRefreshListener listener;

        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        public void SetOnRefreshListener(IOnRefreshListener l) => listener = l;

        /// <summary>
        /// None of the three colour-scheme setters stores its argument, so the spinner colours stay
        /// unset. Android's SwipeRefreshLayout applies them to the progress indicator.
        /// </summary>
        public void SetColorSchemeColors(params int[] colors)
        {
        }

        public void SetColorSchemeResources(params int[] colorResIds)
        {
        }

        public void SetProgressBackgroundColorSchemeColor(int color)
        {
        }

        /// <summary>A pull-down: shows the spinner and asks the app to refresh.</summary>
        public void PerformRefresh()
        {
            Refreshing = true;
            listener?.OnRefresh();
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        public interface IOnRefreshListener : IJavaObject
        {
            void OnRefresh();
        }
    }

    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected NestedScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool FillViewport { get; set; }

        /// <summary>
        /// The view jumps to the position at once, with no animation as in Android.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

        /// <summary>
        /// This does no scrolling and always returns true. Android scrolls to the top or bottom
        /// edge and returns whether the view actually moved.
        /// </summary>
        public bool FullScroll(int direction) => true;
    }
}

namespace Android.Support.V4.Text
{
    public static class TextUtilsCompat
    {
        public static int GetLayoutDirectionFromLocale(Java.Util.Locale locale)
        {
            if (locale == null)
            {
                return 0;
            }
            try
            {
                return new System.Globalization.CultureInfo(locale.ToLanguageTag()).TextInfo.IsRightToLeft ? 1 : 0;
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                return 0;
            }
        }
    }
}

namespace Android.Support.V4.Graphics.Drawable
{
    public static class DrawableCompat
    {
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;

        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint) => drawable.SetTint(new Color(tint));

        public static void SetTintList(Android.Graphics.Drawables.Drawable drawable, Android.Content.Res.ColorStateList tint) => drawable.SetTintList(tint);
    }
}

namespace Android.Support.Annotation
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue | AttributeTargets.Method)]
    public sealed class DrawableResAttribute : Attribute
    {
    }
}
