// Part of the Android host stand-in: Activity, Application and their lifecycle hooks (driven by the host).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public enum TrimMemory
    {
        Complete = 80,
        Moderate = 60,
        Background = 40,
        UiHidden = 20,
        RunningCritical = 15,
        RunningLow = 10,
        RunningModerate = 5,
    }

    public enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    public class Activity : ContextThemeWrapper
    {
        private Window window;
        private Intent intent;
        private LayoutInflater inflater;
        private MenuInflater menuInflater;
        private FragmentManager fragmentManager;

        public Activity()
            : base(null)
        {
        }

        protected Activity(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>Where this activity is in its lifecycle (host bookkeeping).</summary>
        public ActivityState State { get; internal set; }

        internal Activity CallingActivityInstance { get; set; }
        internal int RequestCodeFromCaller { get; set; } = -1;
        /// <summary>Another app that started this one for a result, and where the result goes.</summary>
        internal (string Package, Action<Result, Intent> OnResult) OtherAppCaller { get; set; }
        internal Result ResultCode { get; set; } = Result.Canceled;
        internal Intent ResultData { get; set; }
        internal Menu OptionsMenu { get; set; }
        internal string TitleText { get; set; }
        internal bool NoHistoryFlag { get; set; }
        internal bool MenuInvalidated { get; set; }
        internal bool WindowAttached { get; set; }
        internal List<(int code, Result result, Intent data)> PendingResults { get; } = new List<(int, Result, Intent)>();

        public Window Window => window ??= new Window(this);

        public virtual Intent Intent
        {
            get => intent;
            set => intent = value;
        }

        public Application Application => Host?.Application;

        public override Context ApplicationContext => Host?.Application;

        public ComponentName ComponentName => new ComponentName(PackageName, GetType().FullName);

        /// <summary>
        /// When another app is the caller, the class name is made up as the package plus ".Caller",
        /// whereas Android reports the caller's real activity class.
        /// </summary>
        public ComponentName CallingActivity => OtherAppCaller.Package != null ? new ComponentName(OtherAppCaller.Package, OtherAppCaller.Package + ".Caller")
            : CallingActivityInstance == null || RequestCodeFromCaller < 0 ? null : CallingActivityInstance.ComponentName;

        public string CallingPackage => CallingActivity?.PackageName;

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed => State == ActivityState.Destroyed;

        /// <summary>
        /// This stub always returns false, unlike Android, where it is true while the activity is
        /// being destroyed so it can be recreated for a configuration change.
        /// </summary>
        public bool IsChangingConfigurations => false;

        public bool IsTaskRoot => Host?.IsTaskRoot(this) ?? true;

        public View CurrentFocus => Window.CurrentFocus;

        public IWindowManager WindowManager => Host?.WindowManager;

        public LayoutInflater LayoutInflater => inflater ??= new LayoutInflater(this);

        public virtual MenuInflater MenuInflater => menuInflater ??= new MenuInflater(this);

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        /// <summary>The platform action bar, there unless the activity asked for no title.</summary>
        public ActionBar ActionBar => Window.Features.Contains(WindowFeatures.NoTitle) ? null : actionBar ??= new ActionBar(this);

        private ActionBar actionBar;

        public virtual string Title
        {
            get => TitleText;
            set => TitleText = value;
        }

        public void SetTitle(int titleId) => Title = GetString(titleId);

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => TitleText == null ? null : new Java.Lang.String(TitleText);
            set => TitleText = value?.ToString();
        }

        public virtual View FindViewById(int id) => Window.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Android.Views.View.CastView<T>(FindViewById(id));

        public virtual void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);

        public virtual void SetContentView(View view) => Window.SetContentView(view);

        /// <summary>
        /// The layout parameters are ignored here, unlike Android, which applies them to the view.
        /// </summary>
        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params) => Window.SetContentView(view);

        public void AddContentView(View view, ViewGroup.LayoutParams @params) => Window.AddContentView(view);

        public bool RequestWindowFeature(WindowFeatures featureId) => Window.RequestFeature(featureId);

        public void SetProgressBarIndeterminateVisibility(bool visible)
        {
        }

        public void RunOnUiThread(Action action)
        {
            var looper = Looper.MainLooper;
            if (looper == null || looper.IsCurrentThread)
            {
                action();
            }
            else
            {
                looper.Post(action);
            }
        }

        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);

        public virtual void Finish() => Host.FinishActivity(this);

        public void FinishAffinity() => Host.FinishAffinity(this);

        public void FinishAndRemoveTask() => Host.FinishAffinity(this);

        public virtual void FinishActivity(int requestCode) => Host.FinishActivityForRequest(this, requestCode);

        /// <summary>
        /// This stub ignores nonRoot. In Android, false makes the call work only when this activity
        /// is the root of its task.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot) => Host.MoveTaskToBack();

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
            ResultData = null;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode, null);

        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => Host.StartActivity(this, intent, requestCode, options);

        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public void InvalidateOptionsMenu() => Host?.InvalidateOptionsMenu(this);

        public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(this, permissions, requestCode);

        /// <summary>
        /// This stub always returns false, unlike Android, which returns true after the user has
        /// denied the permission without choosing not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        /// <summary>A long press on the view (an item of a list) shows this activity's context menu.</summary>
        public void RegisterForContextMenu(View view) => view.ContextMenuActivity = this;

        /// <summary>A managed dialog is created once, until RemoveDialog dismisses and forgets it.</summary>
        public void ShowDialog(int id)
        {
            if (!managedDialogs.TryGetValue(id, out var dialog))
            {
                // A null from OnCreateDialog is cached and nothing is shown, unlike Android, which
                // throws IllegalArgumentException. This stub also never calls an OnPrepareDialog
                // step before each show.
                managedDialogs[id] = dialog = OnCreateDialog(id);
            }
            dialog?.Show();
        }

        public void RemoveDialog(int id)
        {
            if (managedDialogs.Remove(id, out var dialog))
            {
                dialog?.Dismiss();
            }
        }

        private readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();

        /// <summary>
        /// This stub has an empty body and does not update RequestedOrientation, unlike Android,
        /// where the setter changes the screen orientation and the getter returns it.
        /// </summary>
        public void SetRequestedOrientation(ScreenOrientation orientation)
        {
        }

        public ScreenOrientation RequestedOrientation { get; set; }

        public void SetFinishOnTouchOutside(bool finish)
        {
        }

        /// <summary>
        /// This stub has an empty body, unlike Android, which applies the theme to the activity.
        /// </summary>
        public void SetTheme(int resid)
        {
        }

        /// <summary>
        /// This stub does not check that a subclass calls the base method, unlike Android, which
        /// throws SuperNotCalledException when it is skipped.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Host?.NotifyActivityCreated(this, savedInstanceState);
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
            Host?.NotifyActivityLifecycle(this, ActivityState.Started);
            fragmentManager?.Dispatch(ActivityState.Started);
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            Host?.NotifyActivityLifecycle(this, ActivityState.Resumed);
            fragmentManager?.Dispatch(ActivityState.Resumed);
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
            Host?.NotifyActivityLifecycle(this, ActivityState.Paused);
            fragmentManager?.Dispatch(ActivityState.Paused);
        }

        protected virtual void OnStop()
        {
            Host?.NotifyActivityLifecycle(this, ActivityState.Stopped);
            fragmentManager?.Dispatch(ActivityState.Stopped);
        }

        protected virtual void OnDestroy()
        {
            Host?.NotifyActivityLifecycle(this, ActivityState.Destroyed);
            fragmentManager?.Dispatch(ActivityState.Destroyed);
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            Host?.NotifyActivitySaveInstanceState(this, outState);
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        protected virtual Dialog OnCreateDialog(int id) => null;

        protected virtual void OnUserLeaveHint()
        {
        }

        protected virtual void OnTitleChanged(Java.Lang.ICharSequence title, Android.Graphics.Color color)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        public virtual void OnDetachedFromWindow()
        {
        }

        public virtual void OnUserInteraction()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
        }

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        /// <summary>
        /// This stub returns false without passing the event to the window or to OnTouchEvent,
        /// unlike Android, which dispatches it.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

        public virtual bool DispatchKeyEvent(KeyEvent e) => false;

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformPostCreate(Bundle state) => OnPostCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPostResume() => OnPostResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent newIntent) => OnNewIntent(newIntent);
        internal void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);
        internal void PerformUserLeaveHint() => OnUserLeaveHint();

        internal virtual void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal virtual void PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) => OnRequestPermissionsResult(requestCode, permissions, grantResults);

        /// <summary>Runs after OnStart; FragmentActivity brings its fragments along.</summary>
        internal virtual void AfterLifecycle(ActivityState state)
        {
        }
    }

    public class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
            : base(null)
        {
        }

        protected Application(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public static Context Context => AndroidHost.Current?.Application;

        public static System.Threading.SynchronizationContext SynchronizationContext => AndroidHost.Current?.SynchronizationContext;

        public override Context ApplicationContext => this;

        internal IReadOnlyList<IActivityLifecycleCallbacks> LifecycleCallbacks => callbacks.ToArray();

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }
}

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper(Context @base)
            : base(@base)
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId)
            : base(@base)
        {
            ThemeResId = themeResId;
        }

        protected ContextThemeWrapper(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public int ThemeResId { get; }
    }
}
