// Stand-in for MvvmCross v3 on Android (Cirrious.CrossCore.Droid, Cirrious.MvvmCross.Droid.Platform): the setup and
// its order of calls, the app's globals, the top activity (an activity-lifecycle monitor), the UI-thread dispatcher,
// activity results for tasks, and the Android parts of the File and DownloadCache plugins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Droid.Interfaces;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Droid.Views;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Plugins.DownloadCache;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.CrossCore.Droid
{
    public interface IMvxAndroidGlobals
    {
        string ExecutableNamespace { get; }
        Assembly ExecutableAssembly { get; }
        Context ApplicationContext { get; }
    }
}

namespace Cirrious.CrossCore.Droid.Views
{
    public class MvxIntentResultEventArgs : EventArgs
    {
        public MvxIntentResultEventArgs(int requestCode, Result resultCode, Intent data)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Data = data;
        }

        public int RequestCode { get; }

        public Result ResultCode { get; }

        public Intent Data { get; }
    }

    /// <summary>Runs actions on the host's UI thread; an exception in one is traced, not thrown.</summary>
    public class MvxAndroidMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        public bool RequestMainThreadAction(Action action)
        {
            var looper = Looper.MainLooper;
            if (looper == null || looper.IsCurrentThread)
            {
                Masked(action);
            }
            else
            {
                looper.Post(() => Masked(action));
            }
            return true;
        }

        private static void Masked(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MvxTrace.TaggedTrace(MvxTraceLevel.Error, "MvxDispatch", "Exception masked in main thread action: {0}", e);
            }
        }
    }
}

namespace Cirrious.CrossCore.Droid.Interfaces
{
    using Cirrious.CrossCore.Droid.Views;

    /// <summary>Where MvxActivity hands the results of activities started for a result.</summary>
    public interface IMvxIntentResultSink
    {
        void OnResult(MvxIntentResultEventArgs result);
    }

    public interface IMvxIntentResultSource
    {
        event EventHandler<MvxIntentResultEventArgs> Result;
    }

    public class MvxIntentResultSink : IMvxIntentResultSink, IMvxIntentResultSource
    {
        public event EventHandler<MvxIntentResultEventArgs> Result;

        public void OnResult(MvxIntentResultEventArgs result) => Result?.Invoke(this, result);
    }
}

namespace Cirrious.CrossCore.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>A task that starts another activity for a result and processes the result when the top activity gets it.</summary>
    public class MvxAndroidTask : MvxMainThreadDispatchingObject
    {
        protected void StartActivity(Intent intent) => TopActivity.StartActivity(intent);

        protected void StartActivityForResult(int requestCode, Intent intent)
        {
            Mvx.Resolve<IMvxIntentResultSource>().Result += OnMvxIntentResultReceived;
            TopActivity.StartActivityForResult(intent, requestCode);
        }

        /// <summary>True when the result was this task's (it then stops listening).</summary>
        protected virtual bool ProcessMvxIntentResult(MvxIntentResultEventArgs result) => false;

        private static Activity TopActivity => Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity
            ?? throw new InvalidOperationException("No activity is on top to start from");

        private void OnMvxIntentResultReceived(object sender, MvxIntentResultEventArgs e)
        {
            if (ProcessMvxIntentResult(e))
            {
                Mvx.Resolve<IMvxIntentResultSource>().Result -= OnMvxIntentResultReceived;
            }
        }
    }
}

namespace Cirrious.MvvmCross.Droid.Platform
{
    /// <summary>Follows the activities' lifecycle: the top activity is the one last created, started or resumed.</summary>
    public class MvxAndroidLifetimeMonitor : Java.Lang.Object, Application.IActivityLifecycleCallbacks, IMvxAndroidCurrentTopActivity
    {
        public Activity Activity { get; private set; }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

        public void OnActivityStarted(Activity activity) => Activity = activity;

        public void OnActivityResumed(Activity activity) => Activity = activity;

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
            {
                Activity = null;
            }
        }
    }

    /// <summary>
    /// Sets the framework up for the app, as MvvmCross v3 does, in this order: IoC container, trace, platform services
    /// (globals, top activity, activity results), plugins (messenger, file store), the app (CreateApp, its plugins, its
    /// Initialize), the view model loader, the views container, the presenter and view dispatcher, then
    /// InitializeLastChance (binding: value converters from the app's assemblies and ValueConverterHolders, target
    /// factories, default binding names, view types). Initialize() does this once per process (a new Application is a
    /// new process: it starts from a new container) and then starts the app (IMvxAppStart.Start).
    /// </summary>
    public abstract class MvxAndroidSetup : IMvxAndroidGlobals
    {
        private static MvxAndroidSetup initialized;

        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; }

        public virtual string ExecutableNamespace => GetType().Namespace;

        public virtual Assembly ExecutableAssembly => GetType().Assembly;

        protected IMvxApplication App { get; private set; }

        private Context Process => ApplicationContext.ApplicationContext ?? ApplicationContext;

        /// <summary>The splash screen calls this; the first call in a process sets everything up, each call starts the app.</summary>
        public virtual void Initialize()
        {
            if (initialized == null || initialized.Process != Process)
            {
                initialized = null;
                InitializePrimary();
                InitializeSecondary();
                initialized = this;
            }
            Mvx.TaggedTrace("[Setup]", "Starting the app");
            Mvx.Resolve<IMvxAppStart>().Start();
        }

        protected virtual void InitializePrimary()
        {
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(this);
            InitializeFirstChance();
            var trace = CreateDebugTrace();
            MvxTrace.TraceTarget = trace;
            Mvx.RegisterSingleton(trace);
            InitializePlatformServices();
        }

        protected virtual void InitializeSecondary()
        {
            var pluginManager = new MvxPluginManager();
            Mvx.RegisterSingleton<IMvxPluginManager>(pluginManager);
            LoadPlugins(pluginManager);

            App = CreateApp();
            Mvx.RegisterSingleton(App);
            App.LoadPlugins(pluginManager);
            App.Initialize();

            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            var views = new MvxAndroidViewsContainer(GetViewAssemblies(), GetViewModelAssemblies());
            Mvx.RegisterSingleton<IMvxViewsContainer>(views);
            Mvx.RegisterSingleton<IMvxAndroidViewModelLoader>(views);
            Mvx.RegisterSingleton<IMvxAndroidViewModelRequestTranslator>(views);

            var presenter = CreateViewPresenter();
            Mvx.RegisterSingleton(presenter);
            var dispatcher = new MvxAndroidViewDispatcher(presenter);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);

            InitializeLastChance();
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual IMvxTrace CreateDebugTrace() => new MvxDebugTrace();

        protected virtual void InitializePlatformServices()
        {
            var monitor = new MvxAndroidLifetimeMonitor();
            ((Application)Process).RegisterActivityLifecycleCallbacks(monitor);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(monitor);
            var sink = new MvxIntentResultSink();
            Mvx.RegisterSingleton<IMvxIntentResultSink>(sink);
            Mvx.RegisterSingleton<IMvxIntentResultSource>(sink);
        }

        protected virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
            pluginManager.EnsurePluginLoaded(typeof(Cirrious.MvvmCross.Plugins.Messenger.Plugin));
            pluginManager.EnsurePluginLoaded(typeof(Cirrious.MvvmCross.Plugins.File.Droid.Plugin));
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter();

        protected virtual Assembly[] GetViewAssemblies() => new[] { ExecutableAssembly };

        protected virtual Assembly[] GetViewModelAssemblies() => new[] { App.GetType().Assembly };

        protected virtual List<Type> ValueConverterHolders => new List<Type>();

        protected virtual IEnumerable<Assembly> ValueConverterAssemblies => GetViewModelAssemblies().Concat(GetViewAssemblies());

        /// <summary>Sets the binding up; an override calls the base first, then registers its own services.</summary>
        protected virtual void InitializeLastChance()
        {
            var converters = new MvxValueConverterRegistry();
            Mvx.RegisterSingleton<IMvxValueConverterLookup>(converters);
            Mvx.RegisterSingleton<IMvxValueConverterRegistry>(converters);
            FillValueConverters(converters);

            var targets = new MvxTargetBindingFactoryRegistry();
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targets);
            FillTargetFactories(targets);

            var names = new MvxBindingNameRegistry();
            Mvx.RegisterSingleton<IMvxBindingNameLookup>(names);
            Mvx.RegisterSingleton<IMvxBindingNameRegistry>(names);
            FillBindingNames(names);
        }

        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
            => ((MvxValueConverterRegistry)registry).Fill(ValueConverterHolders, ValueConverterAssemblies);

        /// <summary>The Android targets: Text (two-way on EditText), Checked (two-way), Click, LongClick, Visible, Hidden, Visibility (bool or ViewStates).</summary>
        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<TextView>("Text", v => new MvxTextViewTextTargetBinding(v));
            registry.RegisterCustomBindingFactory<CompoundButton>("Checked", v => new MvxCompoundButtonCheckedTargetBinding(v));
            registry.RegisterCustomBindingFactory<View>("Click", v => new MvxViewClickBinding(v, false));
            registry.RegisterCustomBindingFactory<View>("LongClick", v => new MvxViewClickBinding(v, true));
            registry.RegisterCustomBindingFactory<View>("Visible", v => new MvxViewVisibilityBinding(v, "Visible"));
            registry.RegisterCustomBindingFactory<View>("Hidden", v => new MvxViewVisibilityBinding(v, "Hidden"));
            registry.RegisterCustomBindingFactory<View>("Visibility", v => new MvxViewVisibilityBinding(v, "Visibility"));
        }

        /// <summary>What a binding that names no target binds.</summary>
        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            registry.AddOrOverwrite(typeof(TextView), "Text");
            registry.AddOrOverwrite(typeof(Button), "Click");
            registry.AddOrOverwrite(typeof(CompoundButton), "Checked");
            registry.AddOrOverwrite(typeof(EditText), "Text");
            registry.AddOrOverwrite(typeof(MvxImageView), "ImageUrl");
            registry.AddOrOverwrite(typeof(MvxListView), "ItemsSource");
            registry.AddOrOverwrite(typeof(MvxSpinner), "ItemsSource");
            registry.AddOrOverwrite(typeof(MvxRadioGroup), "ItemsSource");
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.File.Droid
{
    /// <summary>Files under the app's files folder (Context.FilesDir); an absolute path stays as it is.</summary>
    public class MvxAndroidFileStore : MvxIoFileStoreBase
    {
        protected override string FullPath(string path)
            => System.IO.Path.Combine(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.FilesDir.AbsolutePath, path);
    }

    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxFileStore>(new MvxAndroidFileStore());
    }
}

namespace Cirrious.MvvmCross.Plugins.DownloadCache.Droid
{
    public class MvxAndroidImage : MvxImage<Bitmap>
    {
        public MvxAndroidImage(Bitmap rawImage)
            : base(rawImage)
        {
        }

        public override int GetSizeInMemory() => RawImage == null ? 0 : RawImage.ByteCount;
    }
}
