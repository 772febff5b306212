// Part of the Android host stand-in: the host engine (boot, activity stack, services, permissions, the UI thread).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// The stand-in phone. Create one per run with a data folder, call <see cref="Boot"/>, then drive it:
    /// <see cref="WaitForIdle"/>, <see cref="Tap"/>, <see cref="TypeText"/>, <see cref="Back"/>, <see cref="PressDialogButton"/>, ...
    /// Everything app-facing runs on one UI thread (<see cref="MainLooper"/>); the public methods marshal onto it.
    /// </summary>
    public sealed partial class AndroidHost : IDisposable
    {
        public const int ScreenWidth = 1080;
        public const int ScreenHeight = 1920;

        /// <summary>
        /// The screen is fixed at 1080 by 1920 pixels at 480 dpi with a density of 3, unlike
        /// Android, where DisplayMetrics report the actual device's display.
        /// </summary>
        public static readonly DisplayMetrics DisplayMetrics = new DisplayMetrics
        {
            WidthPixels = ScreenWidth,
            HeightPixels = ScreenHeight,
            Density = 3f,
            ScaledDensity = 3f,
            DensityDpi = 480,
            Xdpi = 480f,
            Ydpi = 480f,
        };

        private readonly List<Activity> stack = new List<Activity>();
        private readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        private readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private readonly List<Assembly> appAssemblies = new List<Assembly>();
        private PackageManager packageManager;
        private ContentResolver contentResolver;
        private AssetManager assets;
        private WindowManager windowManager;

        /// <param name="dataDir">The device's data folder (preferences, files, cache, keys).</param>
        /// <param name="appAssembly">The app assembly (holds the [Application] class, the activities and chat.Droid.Resource).</param>
        /// <param name="resourceType">The app's Resource class, when it is not found by scanning loaded assemblies.</param>
        /// <param name="resourcesDir">The app's Resources folder; by default Resources/ next to the app assembly.</param>
        public AndroidHost(string dataDir, Assembly appAssembly, Type resourceType = null, string resourcesDir = null, string packageName = "com.calraren.chat")
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            AppAssembly = appAssembly;
            appAssemblies.Add(appAssembly);
            PackageName = packageName;
            Current = this;
            Resources = new Resources(this, resourceType ?? FindResourceType(appAssembly), resourcesDir ?? Path.Combine(Path.GetDirectoryName(appAssembly.Location) ?? AppContext.BaseDirectory, "Resources"));
            Inflation = new LayoutInflation(this);
            MainLooper = Looper.StartMainLooper();
            MainLooper.UnhandledException += e => OnUiException(e);
            SynchronizationContext = MainLooper.Invoke(() => SynchronizationContext.Current);
            Fingerprint = new FingerprintSensor(this);
        }

        /// <summary>The running host (the one most recently created).</summary>
        public static AndroidHost Current { get; private set; }

        public string DataDir { get; }

        public Assembly AppAssembly { get; }

        public string PackageName { get; }

        public Looper MainLooper { get; }

        public SynchronizationContext SynchronizationContext { get; }

        public Application Application { get; private set; }

        public Resources Resources { get; }

        public LayoutInflation Inflation { get; }

        /// <summary>The fingerprint sensor (no finger enrolled unless the device starts with --fingerprint).</summary>
        public FingerprintSensor Fingerprint { get; }

        /// <summary>Write Android.Util.Log lines to standard error.</summary>
        public bool LogToConsole { get; set; }

        /// <summary>Exceptions thrown by code on the UI thread (a phone would crash the app).</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>Raised on the UI thread when UI code throws; by default the exception is kept in Crashes and printed.</summary>
        public event Action<Exception> Crashed;

        /// <summary>The activity back stack, bottom first.</summary>
        public IReadOnlyList<Activity> Activities => stack.ToArray();

        public Activity TopActivity => stack.Count == 0 ? null : stack[stack.Count - 1];

        /// <summary>True after MoveTaskToBack or when the last activity finished.</summary>
        public bool InBackground { get; private set; }

        public PackageManager PackageManager => packageManager ??= new PackageManager(this);

        public ContentResolver ContentResolver => contentResolver ??= new ContentResolver(this);

        /// <summary>The app's assets: the Assets (or assets) folder next to the app assembly.</summary>
        public AssetManager Assets
        {
            get
            {
                if (assets == null)
                {
                    var dir = Path.GetDirectoryName(AppAssembly.Location) ?? AppContext.BaseDirectory;
                    var upper = Path.Combine(dir, "Assets");
                    assets = new AssetManager(Directory.Exists(upper) ? upper : Path.Combine(dir, "assets"));
                }
                return assets;
            }
        }

        public IWindowManager WindowManager => windowManager ??= new WindowManager();

        /// <summary>The assemblies the host looks in for activities, services and views (the app's first).</summary>
        public IReadOnlyList<Assembly> AppAssemblies => appAssemblies.ToArray();

        /// <summary>Adds an assembly whose activities, services and views the host may create.</summary>
        public void AddAssembly(Assembly assembly)
        {
            if (!appAssemblies.Contains(assembly))
            {
                appAssemblies.Add(assembly);
            }
        }

        private void OnUiException(Exception e)
        {
            if (e is ProcessEndedException)
            {
                return;
            }
            if (Android.Runtime.AndroidEnvironment.RaiseUnhandled(e))
            {
                return;
            }
            Crashes.Add(e);
            if (Crashed != null)
            {
                Crashed(e);
            }
            else
            {
                Console.Error.WriteLine("UI thread exception: " + e);
            }
        }

        /// <summary>Drops the UI thread's queued work (activities are left as they are, as when a phone's process is killed).</summary>
        public void Dispose()
        {
            MainLooper.Reset();
            if (Current == this)
            {
                Current = null;
            }
        }

        // ---------------------------------------------------------------- UI thread

        /// <summary>Queues an action on the UI thread.</summary>
        public void Post(Action action, long delayMillis = 0) => MainLooper.Post(action, delayMillis);

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Invoke(Action action) => MainLooper.Invoke(action);

        public T Invoke<T>(Func<T> func) => MainLooper.Invoke(func);

        /// <summary>Waits until the UI thread has nothing to do (nothing due within settleMillis) or the timeout passes.</summary>
        public bool WaitForIdle(int timeoutMillis = 10000, int settleMillis = 100) => MainLooper.WaitForIdle(timeoutMillis, settleMillis);

        /// <summary>Lets time pass (delayed posts and background work run), then waits for idle.</summary>
        public void Wait(int millis)
        {
            Thread.Sleep(millis);
            WaitForIdle();
        }

        // ---------------------------------------------------------------- boot

        /// <summary>Creates the [Application] class and runs OnCreate, then starts the MainLauncher activity.</summary>
        public void Boot()
        {
            Invoke(StartLauncher);
            WaitForIdle();
        }

        private void StartLauncher()
        {
            CreateApplication();
            var launcher = FindTypes<Activity>().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new InvalidOperationException("No activity has [Activity(MainLauncher = true)].");
            }
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.SetClass(Application, launcher);
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(Application, intent, -1, null);
        }

        /// <summary>Creates the [Application] class (or a plain Application) and runs OnCreate, once.</summary>
        public Application CreateApplication()
        {
            if (Application != null)
            {
                return Application;
            }
            var type = FindTypes<Application>().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            var app = (Application)Construct(type);
            Application = app;
            app.AttachBase(null);
            app.OnCreate();
            return app;
        }

        internal static object Construct(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                return ctor.Invoke(null);
            }
            ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            if (ctor != null)
            {
                return ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
            }
            throw new MissingMethodException(type.FullName + " has neither a default constructor nor (IntPtr, JniHandleOwnership).");
        }

        internal IEnumerable<Type> FindTypes<T>()
        {
            foreach (var asm in appAssemblies)
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var t in types)
                {
                    if (typeof(T).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        yield return t;
                    }
                }
            }
        }

        internal static Type FindResourceType(Assembly preferred)
        {
            bool IsResource(Type t) => t.Name == "Resource" && t.Namespace != "Android" && t.GetNestedType("Id") != null && t.GetNestedType("Layout") != null;
            var found = preferred?.GetTypes().FirstOrDefault(IsResource);
            if (found != null)
            {
                return found;
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    found = asm.GetTypes().FirstOrDefault(IsResource);
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // ---------------------------------------------------------------- activities

        /// <summary>Intents no activity here handles (a browser, mail, the store, a chooser, ...), newest last.</summary>
        public List<Intent> ExternalIntents { get; } = new List<Intent>();

        internal static readonly string[] PickActions =
        {
            Intent.ActionGetContent, Intent.ActionPick, Intent.ActionOpenDocument, Android.Provider.MediaStore.ActionImageCapture, Android.Provider.MediaStore.ActionVideoCapture,
        };

        /// <summary>Picks and captures started for a result, waiting for the picker or camera, newest last.</summary>
        private readonly List<(Activity caller, int requestCode, Intent intent)> waitingPicks = new List<(Activity, int, Intent)>();

        /// <summary>
        /// Answers the newest waiting pick or capture with Ok, as the system picker or camera would: a pick gets content://
        /// URIs of the files (the media store's for a file in DCIM, else of a copy), one as Data, several as ClipData (when
        /// it allows multiple); a capture gets the first file written to its output Uri, and no data. The activity that
        /// asked gets the result as it resumes.
        /// </summary>
        public void Pick(params string[] files)
        {
            if (files.Length == 0)
            {
                throw new ArgumentException("Pick takes at least one file.");
            }
            Invoke(() =>
            {
                var (caller, requestCode, intent) = waitingPicks.Count > 0 ? waitingPicks[^1] : throw new InvalidOperationException("No pick or capture is waiting.");
                Intent data = null;
                if (intent.Action.StartsWith("android.media.action."))
                {
                    var output = ContentResolver.LocalPath(intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri);
                    File.Copy(files[0], output ?? throw new InvalidOperationException("The capture names no output Uri."), true);
                }
                else
                {
                    if (files.Length != 1 && !intent.GetBooleanExtra(Intent.ExtraAllowMultiple, false))
                    {
                        throw new InvalidOperationException("The pick takes one file.");
                    }
                    // A photo or video of the phone's own (in DCIM) comes as the media store's URI, as the phone's media picker gives it.
                    var uris = files.Select(f => ContentResolver.MediaUri(f) ?? CopyUri(f)).ToList();
                    Android.Net.Uri CopyUri(string f)
                    {
                        var copy = new Java.IO.File(GetDir(Path.Combine("picked", Guid.NewGuid().ToString("N"))), Path.GetFileName(f));
                        File.Copy(f, copy.AbsolutePath);
                        return Android.Support.V4.Content.FileProvider.GetUriForFile(Application, "com.android.providers.media.documents", copy);
                    }
                    data = new Intent();
                    if (uris.Count == 1)
                    {
                        data.Data = uris[0];
                    }
                    else
                    {
                        data.ClipData = ClipData.NewRawUri(null, uris[0]);
                        uris.Skip(1).ToList().ForEach(u => data.ClipData.AddItem(new ClipData.Item(u)));
                    }
                }
                waitingPicks.RemoveAt(waitingPicks.Count - 1);
                caller.PendingResults.Add((requestCode, Result.Ok, data));
                if (caller.State == ActivityState.Resumed)
                {
                    caller.PerformPause();
                    caller.State = ActivityState.Paused;
                    ResumeActivity(caller);
                }
            });
            WaitForIdle();
        }

        internal Type ResolveActivityType(Intent intent)
        {
            if (intent.ComponentType != null)
            {
                return typeof(Activity).IsAssignableFrom(intent.ComponentType) ? intent.ComponentType : null;
            }
            var activities = FindTypes<Activity>().ToList();
            if (intent.Component != null)
            {
                var name = intent.Component.ClassName;
                return activities.FirstOrDefault(t => t.FullName == name || t.GetCustomAttribute<ActivityAttribute>()?.Name == name
                    || (name.StartsWith(".") && t.GetCustomAttribute<ActivityAttribute>()?.Name == PackageName + name));
            }
            if (intent.Action == null || (intent.Package != null && intent.Package != PackageName))
            {
                return null;
            }
            foreach (var t in activities)
            {
                foreach (var filter in t.GetCustomAttributes<IntentFilterAttribute>())
                {
                    if (filter.Actions.Contains(intent.Action) && MimeMatches(filter, intent.Type) && (filter.DataScheme == null || filter.DataScheme == intent.Data?.Scheme))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        private static bool MimeMatches(IntentFilterAttribute filter, string type)
        {
            var types = (filter.DataMimeTypes ?? new string[0]).Concat(filter.DataMimeType == null ? new string[0] : new[] { filter.DataMimeType }).ToList();
            if (types.Count == 0)
            {
                return type == null;
            }
            if (type == null)
            {
                return false;
            }
            return types.Any(t => t == type || t == "*/*" || (t.EndsWith("/*") && type.StartsWith(t.Substring(0, t.Length - 1))) || (type.EndsWith("/*") && t.StartsWith(type.Substring(0, type.Length - 1))));
        }

        /// <summary>Context.StartActivity and StartActivityForResult land here; the launch runs on the UI thread's next turn.</summary>
        internal void StartActivity(Context from, Intent intent, int requestCode, Bundle options)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }
            // The home screen takes a HOME intent: the app goes to the background.
            if (intent.HasCategory(Intent.CategoryHome))
            {
                MoveTaskToBack();
                return;
            }
            var type = ResolveActivityType(intent);
            if (type == null)
            {
                lock (ExternalIntents)
                {
                    ExternalIntents.Add(intent);
                }
                if (OtherAppFor(intent) is OtherApp app)
                {
                    StartInOtherApp(app, from as Activity, new Intent(intent), requestCode);
                    return;
                }
                // Its file viewer shows a file that an app hands out through its content provider.
                if (intent.Action == Intent.ActionView && ProviderFor(intent.Data)?.OpenFile(intent.Data, "r") is ParcelFileDescriptor shown)
                {
                    AddMessage("viewer", $"shows {Path.GetFileName(shown.Path)} ({new FileInfo(shown.Path).Length} bytes)");
                    return;
                }
                // The phone's picker and camera take a pick or capture started for a result (also
                // in a chooser); here it waits for Pick.
                var target = intent.Action == Intent.ActionChooser ? intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent : intent;
                if (requestCode >= 0 && from is Activity requester && PickActions.Contains(target.Action))
                {
                    waitingPicks.Add((requester, requestCode, target));
                    return;
                }
                // Its browser opens web addresses, its store app the market: ones, its
                // authenticator app otpauth: ones, its mail app writes to mailto: ones, its messages app to sms: ones, and its contacts app adds a contact.
                if (intent.Action == Intent.ActionChooser || intent.Action == "android.intent.action.INSERT" || (intent.Action == Intent.ActionView &&
                    (intent.Data?.Scheme?.StartsWith("http") == true || intent.Data?.Scheme == "market" || intent.Data?.Scheme == "otpauth" || intent.Data?.Scheme == "mailto"))
                    || (intent.Action == Intent.ActionSendto && (intent.Data?.Scheme == "mailto" || intent.Data?.Scheme == "sms")))
                {
                    // A chooser, an insert, or a web, market, otpauth, mailto or sms intent ends
                    // here, leaving only its entry in ExternalIntents. On a phone, the chooser
                    // dialog or another app would come to the front and pause this activity.
                    return;
                }
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            var caller = from as Activity;
            if (caller == null && !(from is Application) && !(from is Service) && (intent.Flags & ActivityFlags.NewTask) == 0)
            {
                caller = null;
            }
            var copy = new Intent(intent);
            Post(() => Launch(caller, copy, type, requestCode));
        }

        /// <summary>Starts an activity as another app or the launcher would (a share, a deep link): the intent goes to the activity it names or whose [IntentFilter] matches.</summary>
        public void StartFromOutside(Intent intent)
        {
            Invoke(() =>
            {
                CreateApplication();
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(Application, intent, -1, null);
            });
            WaitForIdle();
        }

        private void Launch(Activity caller, Intent intent, Type type, int requestCode, (string Package, Action<Result, Intent> OnResult) otherCaller = default)
        {
            InBackground = false;
            // An activity started after the app's process ended (e.g. just before it ended itself) starts a new one.
            CreateApplication();
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            var flags = intent.Flags;
            var launchMode = attr?.LaunchMode ?? LaunchMode.Multiple;
            if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
            {
                keptTask.Clear();
                FinishRange(0, null);
            }
            else
            {
                var existing = stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null && ((flags & ActivityFlags.ClearTop) != 0 || launchMode == LaunchMode.SingleTask || launchMode == LaunchMode.SingleInstance))
                {
                    FinishRange(stack.IndexOf(existing) + 1, existing);
                    var reuse = launchMode != LaunchMode.Multiple || (flags & ActivityFlags.SingleTop) != 0;
                    if (reuse)
                    {
                        DeliverNewIntent(existing, intent);
                        return;
                    }
                    FinishNow(existing, resumeBelow: false);
                }
                else if (TopActivity != null && TopActivity.GetType() == type && !TopActivity.IsFinishing && ((flags & ActivityFlags.SingleTop) != 0 || launchMode == LaunchMode.SingleTop))
                {
                    DeliverNewIntent(TopActivity, intent);
                    return;
                }
            }

            var previous = stack.LastOrDefault(a => !a.IsFinishing && a.State != ActivityState.Destroyed);
            if (previous != null && previous.State == ActivityState.Resumed)
            {
                previous.PerformUserLeaveHint();
                previous.PerformPause();
                previous.State = ActivityState.Paused;
            }

            var activity = (Activity)Construct(type);
            activity.AttachBase(Application);
            activity.Intent = intent;
            activity.CallingActivityInstance = caller;
            activity.RequestCodeFromCaller = requestCode;
            activity.OtherAppCaller = otherCaller;
            activity.NoHistoryFlag = (attr?.NoHistory ?? false) || (flags & ActivityFlags.NoHistory) != 0;
            if (attr?.Label != null)
            {
                activity.TitleText = Resources.ResolveText(attr.Label);
            }
            stack.Add(activity);

            activity.PerformCreate(null);
            activity.State = ActivityState.Created;
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.State = ActivityState.Started;
                activity.PerformPostCreate(null);
            }
            if (!activity.IsFinishing)
            {
                DeliverPendingResults(activity);
                activity.PerformResume();
                activity.State = ActivityState.Resumed;
                activity.PerformPostResume();
                AttachWindow(activity);
                BuildOptionsMenu(activity);
            }

            if (previous != null && previous != activity && previous.State != ActivityState.Destroyed)
            {
                if (previous.NoHistoryFlag && !previous.IsFinishing)
                {
                    previous.IsFinishing = true;
                    FinishNow(previous, resumeBelow: false);
                }
                else if (previous.State == ActivityState.Paused)
                {
                    previous.PerformSaveInstanceState(new Bundle());
                    previous.PerformStop();
                    previous.State = ActivityState.Stopped;
                }
            }
            if (activity.IsFinishing)
            {
                FinishNow(activity, resumeBelow: true);
            }
        }

        private void DeliverNewIntent(Activity activity, Intent intent)
        {
            var wasResumed = activity.State == ActivityState.Resumed;
            if (wasResumed)
            {
                activity.PerformPause();
                activity.State = ActivityState.Paused;
            }
            activity.PerformNewIntent(intent);
            ResumeActivity(activity);
        }

        private void AttachWindow(Activity activity)
        {
            if (!activity.WindowAttached)
            {
                activity.WindowAttached = true;
                activity.Window.DecorView.DispatchAttached(true);
                activity.Window.DecorView.DispatchLayout();
                activity.OnAttachedToWindow();
                activity.OnWindowFocusChanged(true);
            }
        }

        private void ResumeActivity(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformRestart();
                activity.PerformStart();
                activity.State = ActivityState.Started;
            }
            if (activity.State != ActivityState.Resumed && !activity.IsFinishing)
            {
                DeliverPendingResults(activity);
                activity.PerformResume();
                activity.State = ActivityState.Resumed;
                activity.PerformPostResume();
                AttachWindow(activity);
                if (activity.OptionsMenu == null)
                {
                    BuildOptionsMenu(activity);
                }
            }
        }

        private void DeliverPendingResults(Activity activity)
        {
            while (activity.PendingResults.Count > 0)
            {
                var (code, result, data) = activity.PendingResults[0];
                activity.PendingResults.RemoveAt(0);
                activity.PerformActivityResult(code, result, data);
            }
        }

        /// <summary>Finishes the activities from index up (top first), leaving keep alone.</summary>
        private void FinishRange(int index, Activity keep)
        {
            for (var i = stack.Count - 1; i >= index; i--)
            {
                var a = stack[i];
                if (a != keep)
                {
                    a.IsFinishing = true;
                    FinishNow(a, resumeBelow: false);
                }
            }
        }

        internal void FinishActivity(Activity activity)
        {
            if (activity.IsFinishing && !stack.Contains(activity))
            {
                return;
            }
            activity.IsFinishing = true;
            Post(() => FinishNow(activity, resumeBelow: true));
        }

        internal void FinishAffinity(Activity activity)
        {
            foreach (var a in stack.ToArray())
            {
                a.IsFinishing = true;
            }
            Post(() => FinishRange(0, null));
        }

        internal void FinishActivityForRequest(Activity caller, int requestCode)
        {
            foreach (var a in stack.Where(a => a.CallingActivityInstance == caller && a.RequestCodeFromCaller == requestCode).ToArray())
            {
                FinishActivity(a);
            }
        }

        internal bool MoveTaskToBack()
        {
            Post(() =>
            {
                var top = TopActivity;
                if (top != null && top.State == ActivityState.Resumed)
                {
                    top.PerformPause();
                    top.State = ActivityState.Paused;
                    top.PerformSaveInstanceState(new Bundle());
                    top.PerformStop();
                    top.State = ActivityState.Stopped;
                }
                InBackground = true;
            });
            return true;
        }

        /// <summary>Presses Home: the task goes to the background, its top activity paused and stopped.</summary>
        public void Home()
        {
            MoveTaskToBack();
            WaitForIdle();
        }

        /// <summary>
        /// Taps the app's icon: brings the task back to the front, creating its top activity anew when the system ended the
        /// app's process, or starts the app from its launcher when no task is left (Back closed it).
        /// </summary>
        public void BringToFront()
        {
            Invoke(() =>
            {
                InBackground = false;
                if (TopActivity != null)
                {
                    ResumeActivity(TopActivity);
                }
                else if (!RecreateKeptActivity())
                {
                    StartLauncher();
                }
            });
            WaitForIdle();
        }

        internal bool IsTaskRoot(Activity activity) => stack.Count > 0 && stack[0] == activity;

        private void FinishNow(Activity activity, bool resumeBelow)
        {
            if (!stack.Contains(activity) || activity.State == ActivityState.Destroyed)
            {
                return;
            }
            var wasTop = activity == TopActivity;
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
                activity.State = ActivityState.Paused;
            }
            stack.Remove(activity);
            foreach (var dialog in openDialogs.Where(d => d.Context == activity).ToArray())
            {
                openDialogs.Remove(dialog);
            }
            if (activity.RequestCodeFromCaller >= 0 && activity.CallingActivityInstance != null && stack.Contains(activity.CallingActivityInstance))
            {
                activity.CallingActivityInstance.PendingResults.Add((activity.RequestCodeFromCaller, activity.ResultCode, activity.ResultData));
            }
            activity.OtherAppCaller.OnResult?.Invoke(activity.ResultCode, activity.ResultData);
            if (wasTop && resumeBelow)
            {
                var next = TopActivity;
                if (next != null)
                {
                    ResumeActivity(next);
                }
                else if (!RecreateKeptActivity())
                {
                    InBackground = true;
                }
            }
            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started || activity.State == ActivityState.Created)
            {
                if (activity.State != ActivityState.Created)
                {
                    activity.PerformStop();
                }
                activity.State = ActivityState.Stopped;
            }
            activity.PerformDestroy();
            activity.State = ActivityState.Destroyed;
            if (activity.WindowAttached)
            {
                activity.WindowAttached = false;
                activity.Window.DecorView.DispatchAttached(false);
                activity.OnDetachedFromWindow();
            }
        }

        /// <summary>Presses Back: the top dialog if one shows, else the top activity's OnBackPressed.</summary>
        public void Back()
        {
            Invoke(() =>
            {
                var dialog = TopDialog;
                if (dialog != null)
                {
                    dialog.OnBackPressed();
                    return;
                }
                if (ContextMenu != null)
                {
                    ContextMenu = null;
                    return;
                }
                TopActivity?.OnBackPressed();
            });
            WaitForIdle();
        }

        // ---------------------------------------------------------------- lifecycle callbacks

        internal void NotifyActivityCreated(Activity activity, Bundle state)
        {
            if (Application == null)
            {
                return;
            }
            foreach (var cb in Application.LifecycleCallbacks)
            {
                cb.OnActivityCreated(activity, state);
            }
        }

        internal void NotifyActivitySaveInstanceState(Activity activity, Bundle state)
        {
            if (Application == null)
            {
                return;
            }
            foreach (var cb in Application.LifecycleCallbacks)
            {
                cb.OnActivitySaveInstanceState(activity, state);
            }
        }

        internal void NotifyActivityLifecycle(Activity activity, ActivityState state)
        {
            if (Application == null)
            {
                return;
            }
            foreach (var cb in Application.LifecycleCallbacks)
            {
                switch (state)
                {
                    case ActivityState.Started:
                        cb.OnActivityStarted(activity);
                        break;
                    case ActivityState.Resumed:
                        cb.OnActivityResumed(activity);
                        break;
                    case ActivityState.Paused:
                        cb.OnActivityPaused(activity);
                        break;
                    case ActivityState.Stopped:
                        cb.OnActivityStopped(activity);
                        break;
                    case ActivityState.Destroyed:
                        cb.OnActivityDestroyed(activity);
                        break;
                }
            }
        }

        /// <summary>Tells the application memory runs low, as the system does.</summary>
        public void TrimMemory(TrimMemory level) => Invoke(() =>
        {
            Application?.OnTrimMemory(level);
            foreach (var a in stack.ToArray())
            {
                a.OnTrimMemory(level);
            }
        });

        // ---------------------------------------------------------------- permissions

        /// <summary>Every permission request, in order (all are granted).</summary>
        public List<string> RequestedPermissions { get; } = new List<string>();

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // Every requested permission is recorded and answered as granted on the UI thread's
            // next turn, with no prompt. On Android, the system asks the user about dangerous
            // permissions, and the user may deny them.
            RequestedPermissions.AddRange(permissions);
            Post(() => activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        internal void RequestPermissionsForFragment(Android.Support.V4.App.Fragment fragment, string[] permissions, int requestCode)
        {
            RequestedPermissions.AddRange(permissions);
            // The fragment gets the same all-granted answer, with no prompt and no chance of a
            // denial, unlike on Android.
            Post(() => fragment.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        // ---------------------------------------------------------------- services and broadcasts

        /// <summary>Services that ran (type names, in order).</summary>
        public List<string> StartedServices { get; } = new List<string>();

        internal ComponentName StartService(Context from, Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null)
            {
                var name = intent.Component?.ClassName;
                type = FindTypes<Service>().FirstOrDefault(t => (name != null && (t.FullName == name || t.GetCustomAttribute<ServiceAttribute>()?.Name == name))
                    || (name == null && intent.Action != null && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))));
            }
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                return null;
            }
            var copy = new Intent(intent);
            Post(() =>
            {
                if (!services.TryGetValue(type, out var service))
                {
                    service = (Service)Construct(type);
                    service.AttachBase(Application);
                    services[type] = service;
                    StartedServices.Add(type.FullName);
                    service.OnCreate();
                }
                service.StartCount++;
                service.OnStartCommand(copy, 0, service.StartCount);
            });
            return new ComponentName(PackageName, type.FullName);
        }

        /// <summary>Starts the app's service that the intent names or whose [IntentFilter] takes its action, as the system would for another app; false when none does.</summary>
        public bool StartServiceFromOutside(Intent intent)
        {
            ComponentName started = null;
            Invoke(() =>
            {
                CreateApplication();
                started = StartService(Application, intent);
            });
            WaitForIdle();
            return started != null;
        }

        internal bool StopService(Intent intent)
        {
            // A service is stopped only when the intent carries a component type. An intent that
            // names the service only by class name, or only by action, gives false here, whereas
            // Android also stops a service named by its component name.
            var type = intent.ComponentType;
            if (type == null || !services.ContainsKey(type))
            {
                return false;
            }
            Post(() => StopServiceNow(type));
            return true;
        }

        internal void StopServiceNow(Type type)
        {
            if (services.TryGetValue(type, out var service))
            {
                services.Remove(type);
                service.OnDestroy();
            }
        }

        internal void SendBroadcast(Context from, Intent intent)
        {
            foreach (var (receiver, filter) in receivers.ToArray())
            {
                // Registered receivers are matched by the intent's action alone. Android's intent
                // filter matching also checks the intent's categories and data.
                if (filter.HasAction(intent.Action))
                {
                    Post(() => receiver.OnReceive(from, intent));
                }
            }
            DeliverToManifestReceivers(from, intent);
        }

        internal Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            receivers.Add((receiver, filter));
            // This always returns null. Android returns the latest matching sticky broadcast when
            // there is one, such as the battery status.
            return null;
        }

        internal void UnregisterReceiver(BroadcastReceiver receiver) => receivers.RemoveAll(r => r.receiver == receiver);

        // ---------------------------------------------------------------- storage

        /// <summary>A folder under the data folder ("files", "cache", ...), created when missing.</summary>
        internal Java.IO.File GetDir(string relative)
        {
            var path = string.IsNullOrEmpty(relative) ? DataDir : Path.Combine(DataDir, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal ISharedPreferences GetSharedPreferences(string name)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name, out var prefs))
                {
                    prefs = new SharedPreferences(Path.Combine(GetDir("shared_prefs").AbsolutePath, name + ".json"));
                    preferences[name] = prefs;
                }
                return prefs;
            }
        }

        internal Java.Lang.Object GetSystemService(Context context, string name)
        {
            switch (name)
            {
                case Context.LayoutInflaterService:
                    return LayoutInflater.From(context);
                case Context.InputMethodService:
                    return Android.Views.InputMethods.InputMethodManager.Instance;
                case Context.NotificationService:
                    return notificationManager ??= new NotificationManager(this);
                case Context.WindowService:
                    return (Java.Lang.Object)WindowManager;
                case Context.ActivityService:
                    return new ActivityManager(this);
                case Context.KeyguardService:
                    return new KeyguardManager();
                case Context.VibratorService:
                    return new Vibrator();
                case Context.SearchService:
                    return new SearchManager();
                case Context.ClipboardService:
                    return clipboard ??= new Android.Content.ClipboardManager();
                default:
                    return HardwareService(name);
            }
        }

        private NotificationManager notificationManager;
        private Android.Content.ClipboardManager clipboard;
    }
}
