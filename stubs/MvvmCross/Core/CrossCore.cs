// Stand-in for MvvmCross v3 (Cirrious.CrossCore): the Mvx service locator (IoC container with lazy singletons,
// types built with constructor injection), tracing, the main-thread dispatcher contract, value converters,
// weak INotifyPropertyChanged subscriptions and the plugin contract.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore
{
    /// <summary>The static entry to the IoC container and to tracing.</summary>
    public static class Mvx
    {
        private static IMvxIoCProvider Ioc => MvxSimpleIoCContainer.Instance ?? throw new MvxIoCResolveException("The IoC container is not created yet (the setup has not run)");

        public static T Resolve<T>() where T : class => (T)Ioc.Resolve(typeof(T));

        public static object Resolve(Type type) => Ioc.Resolve(type);

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            resolved = null;
            if (MvxSimpleIoCContainer.Instance == null || !MvxSimpleIoCContainer.Instance.TryResolve(typeof(T), out var found))
            {
                return false;
            }
            resolved = (T)found;
            return true;
        }

        public static bool CanResolve<T>() where T : class => MvxSimpleIoCContainer.Instance?.CanResolve(typeof(T)) == true;

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => Ioc.RegisterSingleton(typeof(TInterface), instance);

        /// <summary>The factory runs on the first Resolve, once.</summary>
        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => Ioc.RegisterSingleton(typeof(TInterface), () => constructor());

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => Ioc.RegisterSingleton(typeof(TInterface), () => Ioc.IocConstruct(typeof(TType)));

        /// <summary>Each Resolve builds a new TType, its constructor's parameters resolved from the container.</summary>
        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface => Ioc.RegisterType(typeof(TInterface), typeof(TType));

        public static void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class => Ioc.RegisterType(typeof(TInterface), () => constructor());

        public static void RegisterType(Type interfaceType, Type constructType) => Ioc.RegisterType(interfaceType, constructType);

        public static T IocConstruct<T>() where T : class => (T)Ioc.IocConstruct(typeof(T));

        public static object IocConstruct(Type type) => Ioc.IocConstruct(type);

        public static void Trace(string message, params object[] args) => MvxTrace.Trace(MvxTraceLevel.Diagnostic, message, args);

        public static void Trace(MvxTraceLevel level, string message, params object[] args) => MvxTrace.Trace(level, message, args);

        public static void Warning(string message, params object[] args) => MvxTrace.Trace(MvxTraceLevel.Warning, message, args);

        public static void Error(string message, params object[] args) => MvxTrace.Trace(MvxTraceLevel.Error, message, args);

        public static void TaggedTrace(string tag, string message, params object[] args) => MvxTrace.TaggedTrace(MvxTraceLevel.Diagnostic, tag, message, args);

        public static void TaggedTrace(MvxTraceLevel level, string tag, string message, params object[] args) => MvxTrace.TaggedTrace(level, tag, message, args);

        public static void TaggedWarning(string tag, string message, params object[] args) => MvxTrace.TaggedTrace(MvxTraceLevel.Warning, tag, message, args);

        public static void TaggedError(string tag, string message, params object[] args) => MvxTrace.TaggedTrace(MvxTraceLevel.Error, tag, message, args);
    }
}

namespace Cirrious.CrossCore.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve(Type type);
        bool TryResolve(Type type, out object resolved);
        object Resolve(Type type);
        void RegisterSingleton(Type type, object instance);
        void RegisterSingleton(Type type, Func<object> constructor);
        void RegisterType(Type type, Type constructType);
        void RegisterType(Type type, Func<object> constructor);
        object IocConstruct(Type type);
    }

    /// <summary>
    /// The container. Initialize() makes a new, empty one, so a setup that runs again in the same process starts clean.
    /// </summary>
    public class MvxSimpleIoCContainer : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> resolvers = new Dictionary<Type, Func<object>>();
        private readonly object gate = new object();

        public static MvxSimpleIoCContainer Instance { get; private set; }

        public static IMvxIoCProvider Initialize()
        {
            // Each call replaces any existing container with a new, empty one, so registrations
            // made through the old instance are no longer seen. MvvmCross instead returns the
            // container it already has when Initialize is called again.
            Instance = new MvxSimpleIoCContainer();
            return Instance;
        }

        public bool CanResolve(Type type)
        {
            lock (gate)
            {
                return resolvers.ContainsKey(type);
            }
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (gate)
            {
                resolvers.TryGetValue(type, out resolver);
            }
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out var resolved))
            {
                throw new MvxIoCResolveException("Failed to resolve type {0}", type.FullName);
            }
            return resolved;
        }

        public void RegisterSingleton(Type type, object instance) => Set(type, () => instance);

        /// <summary>The constructor runs on the first resolve; if it throws, the next resolve tries again.</summary>
        public void RegisterSingleton(Type type, Func<object> constructor)
        {
            object instance = null;
            var sync = new object();
            Set(type, () =>
            {
                lock (sync)
                {
                    return instance ??= constructor();
                }
            });
        }

        public void RegisterType(Type type, Type constructType) => Set(type, () => IocConstruct(constructType));

        public void RegisterType(Type type, Func<object> constructor) => Set(type, constructor);

        /// <summary>Builds the type through its public constructor with the most parameters that all resolve.</summary>
        public object IocConstruct(Type type)
        {
            foreach (var ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public).OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var args = new object[parameters.Length];
                var ok = true;
                for (var i = 0; i < parameters.Length && ok; i++)
                {
                    if (TryResolve(parameters[i].ParameterType, out var arg))
                    {
                        args[i] = arg;
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        args[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        ok = false;
                    }
                }
                if (ok)
                {
                    return ctor.Invoke(args);
                }
            }
            throw new MvxIoCResolveException("Failed to construct {0}: no public constructor whose parameters all resolve", type.FullName);
        }

        private void Set(Type type, Func<object> resolver)
        {
            lock (gate)
            {
                resolvers[type] = resolver;
            }
        }
    }
}

namespace Cirrious.CrossCore.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message)
            : base(message)
        {
        }

        public MvxException(string messageFormat, params object[] messageFormatArguments)
            : base(string.Format(messageFormat, messageFormatArguments))
        {
        }

        public MvxException(Exception innerException, string messageFormat, params object[] formatArguments)
            : base(string.Format(messageFormat, formatArguments), innerException)
        {
        }
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message)
            : base(message)
        {
        }

        public MvxIoCResolveException(string messageFormat, params object[] messageFormatArguments)
            : base(messageFormat, messageFormatArguments)
        {
        }
    }

    public static class MvxExceptionExtensions
    {
        public static string ToLongString(this Exception exception) => exception?.ToString() ?? string.Empty;

        public static MvxException MvxWrap(this Exception exception, string messageFormat, params object[] formatArguments)
            => new MvxException(exception, messageFormat, formatArguments);
    }
}

namespace Cirrious.CrossCore.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error,
    }

    /// <summary>Where trace lines go (the setup's CreateDebugTrace gives it).</summary>
    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, Func<string> message);
        void Trace(MvxTraceLevel level, string tag, string message);
        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }

    /// <summary>The default trace target: System.Diagnostics.Debug.</summary>
    public class MvxDebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message) => Trace(level, tag, message());

        public void Trace(MvxTraceLevel level, string tag, string message) => System.Diagnostics.Debug.WriteLine(tag + ":" + level + ":" + message);

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args) => Trace(level, tag, string.Format(message, args));
    }

    /// <summary>Formats trace lines and hands them to the registered IMvxTrace; before the setup runs they go nowhere.</summary>
    public static class MvxTrace
    {
        public const string DefaultTag = "mvx";

        public static IMvxTrace TraceTarget { get; set; }

        public static void Trace(string message, params object[] args) => TaggedTrace(MvxTraceLevel.Diagnostic, DefaultTag, message, args);

        public static void Trace(MvxTraceLevel level, string message, params object[] args) => TaggedTrace(level, DefaultTag, message, args);

        public static void TaggedTrace(string tag, string message, params object[] args) => TaggedTrace(MvxTraceLevel.Diagnostic, tag, message, args);

        public static void TaggedTrace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            var target = TraceTarget;
            if (target == null)
            {
                return;
            }
            string text;
            try
            {
                text = args == null || args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message ?? string.Empty, args);
            }
            catch (FormatException)
            {
                text = message + " " + string.Join(", ", args);
            }
            target.Trace(level, tag, text);
        }
    }
}

namespace Cirrious.CrossCore.Core
{
    /// <summary>Something with a data context (a view, a binding context).</summary>
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }

    /// <summary>Runs an action on the UI thread: at once when called there, else queued to it.</summary>
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    /// <summary>Base of objects that marshal work to the UI thread through the registered dispatcher.</summary>
    public abstract class MvxMainThreadDispatchingObject
    {
        protected IMvxMainThreadDispatcher Dispatcher => Mvx.TryResolve<IMvxMainThreadDispatcher>(out var dispatcher) ? dispatcher : null;

        /// <summary>With no dispatcher registered (no UI), the action runs on the calling thread.</summary>
        protected void InvokeOnMainThread(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.RequestMainThreadAction(action);
            }
            else
            {
                action();
            }
        }
    }
}

namespace Cirrious.CrossCore.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>Returned by a converter that has no value to give (the binding then uses its fallback).</summary>
    public static class MvxBindingConstant
    {
        public static readonly object UnsetValue = new object();
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) => MvxBindingConstant.UnsetValue;

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => MvxBindingConstant.UnsetValue;
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TFrom) && (value != null || typeof(TFrom).IsValueType))
            {
                return MvxBindingConstant.UnsetValue;
            }
            return Convert((TFrom)value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TTo) && (value != null || typeof(TTo).IsValueType))
            {
                return MvxBindingConstant.UnsetValue;
            }
            return ConvertBack((TTo)value, targetType, parameter, culture);
        }

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException(GetType().Name + " does not convert " + typeof(TFrom).Name);

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException(GetType().Name + " converts one way only");
    }

    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }

    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string converterName);
    }

    /// <summary>Converters by name, as bindings name them ("Converter=X").</summary>
    public class MvxValueConverterRegistry : IMvxValueConverterRegistry, IMvxValueConverterLookup
    {
        private readonly Dictionary<string, IMvxValueConverter> converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            lock (converters)
            {
                converters[name] = converter;
            }
        }

        public IMvxValueConverter Find(string converterName)
        {
            lock (converters)
            {
                return converterName != null && converters.TryGetValue(converterName, out var c) ? c : null;
            }
        }

        /// <summary>
        /// Each holder type's public static fields and properties that hold a converter, under the member's name;
        /// each assembly's public converter classes with a parameterless constructor, under the class name less
        /// "ValueConverter" or "Converter".
        /// </summary>
        public void Fill(IEnumerable<Type> holders, IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies.Where(a => a != null).Distinct())
            {
                foreach (var type in assembly.GetExportedTypes().Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    var name = type.Name;
                    foreach (var suffix in new[] { "ValueConverter", "Converter" })
                    {
                        if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                        {
                            name = name.Substring(0, name.Length - suffix.Length);
                            break;
                        }
                    }
                    AddOrOverwrite(name, (IMvxValueConverter)Activator.CreateInstance(type));
                }
            }
            foreach (var holder in holders.Where(h => h != null))
            {
                foreach (var field in holder.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(IMvxValueConverter).IsAssignableFrom(f.FieldType)))
                {
                    if (field.GetValue(null) is IMvxValueConverter converter)
                    {
                        AddOrOverwrite(field.Name, converter);
                    }
                }
                foreach (var property in holder.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => typeof(IMvxValueConverter).IsAssignableFrom(p.PropertyType) && p.CanRead))
                {
                    if (property.GetValue(null) is IMvxValueConverter converter)
                    {
                        AddOrOverwrite(property.Name, converter);
                    }
                }
            }
        }
    }
}

namespace Cirrious.CrossCore.WeakSubscription
{
    /// <summary>
    /// An event subscription that does not keep the subscriber alive: the source holds this subscription, which
    /// holds the handler's target weakly. Once the target is collected, or on Dispose, it unhooks.
    /// </summary>
    public abstract class MvxWeakEventSubscription<TSource, TEventArgs> : IDisposable where TSource : class
    {
        private readonly WeakReference<TSource> source;
        private readonly WeakReference targetObject;
        private readonly MethodInfo method;
        private readonly EventHandler<TEventArgs> staticHandler;
        private bool disposed;

        protected MvxWeakEventSubscription(TSource source, EventHandler<TEventArgs> eventHandler)
        {
            this.source = new WeakReference<TSource>(source);
            if (eventHandler.Target == null)
            {
                staticHandler = eventHandler;
            }
            else
            {
                targetObject = new WeakReference(eventHandler.Target);
                method = eventHandler.Method;
            }
        }

        protected void OnSourceEvent(object sender, TEventArgs e)
        {
            if (disposed)
            {
                return;
            }
            if (staticHandler != null)
            {
                staticHandler(sender, e);
                return;
            }
            var target = targetObject.Target;
            if (target == null)
            {
                Dispose();
                return;
            }
            try
            {
                method.Invoke(target, new[] { sender, e });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        protected abstract void RemoveEventHandler(TSource source);

        public void Dispose()
        {
            disposed = true;
            if (source.TryGetTarget(out var s))
            {
                RemoveEventHandler(s);
            }
        }
    }

    public class MvxNotifyPropertyChangedEventSubscription : MvxWeakEventSubscription<INotifyPropertyChanged, PropertyChangedEventArgs>
    {
        private readonly PropertyChangedEventHandler hook;

        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
            : base(source, eventHandler)
        {
            hook = OnSourceEvent;
            source.PropertyChanged += hook;
        }

        protected override void RemoveEventHandler(INotifyPropertyChanged source) => source.PropertyChanged -= hook;
    }

    public class MvxNotifyCollectionChangedEventSubscription : MvxWeakEventSubscription<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>
    {
        private readonly NotifyCollectionChangedEventHandler hook;

        public MvxNotifyCollectionChangedEventSubscription(INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> eventHandler)
            : base(source, eventHandler)
        {
            hook = OnSourceEvent;
            source.CollectionChanged += hook;
        }

        protected override void RemoveEventHandler(INotifyCollectionChanged source) => source.CollectionChanged -= hook;
    }

    public static class MvxWeakSubscriptionExtensionMethods
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
            => new MvxNotifyPropertyChangedEventSubscription(source, eventHandler);

        public static MvxNotifyCollectionChangedEventSubscription WeakSubscribe(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> eventHandler)
            => new MvxNotifyCollectionChangedEventSubscription(source, eventHandler);
    }
}

namespace Cirrious.CrossCore.Plugins
{
    /// <summary>A plugin's platform part: Load registers its services in the container.</summary>
    public interface IMvxPlugin
    {
        void Load();
    }

    /// <summary>Loads each plugin type once per container.</summary>
    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded(Type pluginType);
        bool IsPluginLoaded(Type pluginType);
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly HashSet<Type> loaded = new HashSet<Type>();

        public void EnsurePluginLoaded(Type pluginType)
        {
            lock (loaded)
            {
                if (!loaded.Add(pluginType))
                {
                    return;
                }
            }
            // This stub builds pluginType itself through its parameterless constructor and calls
            // Load on it. MvvmCross instead loads a plugin through a plugin loader that finds the
            // platform's plugin assembly.
            Mvx.TaggedTrace("[Plugins]", "Loading plugin {0}", pluginType.FullName);
            ((IMvxPlugin)Activator.CreateInstance(pluginType)).Load();
        }

        public bool IsPluginLoaded(Type pluginType)
        {
            lock (loaded)
            {
                return loaded.Contains(pluginType);
            }
        }
    }
}
