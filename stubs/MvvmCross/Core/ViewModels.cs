// Stand-in for MvvmCross v3 (Cirrious.MvvmCross.ViewModels, Cirrious.MvvmCross.Views): view models and their
// navigation (ShowViewModel builds a request the view dispatcher hands to the platform's presenter), the loader that
// builds a view model from a request (constructor injection, Init with the request's values, Start), commands, the
// application and its start, presentation hints, and the view lookup by name (XViewModel is shown by XView).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    /// <summary>INotifyPropertyChanged whose events are raised on the UI thread.</summary>
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShouldAlwaysRaiseInpcOnUserInterfaceThread { get; set; } = true;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(MvxPropertyNames.From(property.Body));

        protected void RaisePropertyChanged(string whichProperty) => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        protected void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            void Raise() => PropertyChanged?.Invoke(this, changedArgs);
            if (ShouldAlwaysRaiseInpcOnUserInterfaceThread)
            {
                InvokeOnMainThread(Raise);
            }
            else
            {
                Raise();
            }
        }
    }

    /// <summary>The name path an expression such as () => Prop, vm => vm.A.B or v => v.P reads.</summary>
    public static class MvxPropertyNames
    {
        public static string From(Expression expression)
        {
            var names = new List<string>();
            var e = expression;
            while (e is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
            {
                e = u.Operand;
            }
            while (e is MemberExpression m)
            {
                names.Insert(0, m.Member.Name);
                e = m.Expression;
                if (e is ConstantExpression || e == null)
                {
                    break;
                }
            }
            if (names.Count == 0 && !(e is ParameterExpression))
            {
                throw new ArgumentException("Expression is not a property path: " + expression);
            }
            return string.Join(".", names);
        }
    }

    public interface IMvxViewModel
    {
        void Start();
    }

    /// <summary>What ShowViewModel, ChangePresentation and Close go through: the registered view dispatcher.</summary>
    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        protected IMvxViewDispatcher ViewDispatcher => Mvx.Resolve<IMvxViewDispatcher>();

        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
            => ShowViewModel(typeof(TViewModel), parameterValuesObject);

        protected bool ShowViewModel<TViewModel>(IDictionary<string, string> parameterValues) where TViewModel : IMvxViewModel
            => ShowViewModel(typeof(TViewModel), parameterValues);

        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null)
        {
            Mvx.TaggedTrace("[Mvx]", "Showing ViewModel {0}", viewModelType.Name);
            return ViewDispatcher.ShowViewModel(new MvxViewModelRequest(viewModelType, MvxViewModelRequest.ToSimplePropertyDictionary(parameterValuesObject)));
        }

        protected bool ChangePresentation(MvxPresentationHint hint)
        {
            Mvx.TaggedTrace("[Mvx]", "Requesting presentation change {0}", hint.GetType().Name);
            return ViewDispatcher.ChangePresentation(hint);
        }

        protected bool Close(IMvxViewModel viewModel) => ChangePresentation(new MvxClosePresentationHint(viewModel));
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        /// <summary>Called once the view model is built and its Init methods have run.</summary>
        public virtual void Start()
        {
        }
    }

    /// <summary>A request to show a view model: its type and the values its Init methods take (by parameter name).</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
        }

        /// <summary>
        /// This request holds only a view model type and its Init values; the MvvmCross request
        /// also carries presentation values and who requested it.
        /// </summary>
        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> parameterValues = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterValues ?? new Dictionary<string, string>();
        }

        public Type ViewModelType { get; set; }

        public IDictionary<string, string> ParameterValues { get; set; } = new Dictionary<string, string>();

        /// <summary>A dictionary as it stands, else each public property's value as invariant text.</summary>
        public static IDictionary<string, string> ToSimplePropertyDictionary(object values)
        {
            switch (values)
            {
                case null:
                    return new Dictionary<string, string>();
                case IDictionary<string, string> dictionary:
                    return new Dictionary<string, string>(dictionary);
                case IDictionary<string, object> objects:
                    return objects.ToDictionary(p => p.Key, p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            }
            return values.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(values), CultureInfo.InvariantCulture));
        }
    }

    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    /// <summary>
    /// Builds the request's view model with constructor injection, calls each public Init method with the request's
    /// values (by parameter name; a single parameter of a class type is filled property by property), then Start.
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            IMvxViewModel viewModel;
            try
            {
                viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
            }
            catch (Exception e)
            {
                throw e.MvxWrap("Failed to construct and initialize ViewModel for type {0}", request.ViewModelType);
            }
            var values = request.ParameterValues ?? new Dictionary<string, string>();
            foreach (var init in request.ViewModelType.GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == "Init" && !m.IsGenericMethod))
            {
                var parameters = init.GetParameters();
                object[] args;
                if (parameters.Length == 1 && parameters[0].ParameterType.IsClass && parameters[0].ParameterType != typeof(string))
                {
                    args = new[] { Fill(parameters[0].ParameterType, values) };
                }
                else
                {
                    args = parameters.Select(p => values.TryGetValue(p.Name, out var text) ? MvxStringConverter.Read(text, p.ParameterType)
                        : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                }
                try
                {
                    init.Invoke(viewModel, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            // Start follows the Init calls directly, and no saved state is read; MvvmCross's
            // loader also calls ReloadState with a saved-state bundle before Start.
            viewModel.Start();
            return viewModel;
        }

        private static object Fill(Type type, IDictionary<string, string> values)
        {
            var o = Activator.CreateInstance(type);
            foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanWrite && values.ContainsKey(p.Name)))
            {
                p.SetValue(o, MvxStringConverter.Read(values[p.Name], p.PropertyType));
            }
            return o;
        }
    }

    /// <summary>Reads request values (invariant text) into typed parameters.</summary>
    public static class MvxStringConverter
    {
        public static object Read(string text, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (text == null || (text.Length == 0 && target != typeof(string)))
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (target == typeof(string))
            {
                return text;
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            if (target == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            if (target == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }
    }

    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public class MvxCommand : MvxMainThreadDispatchingObject, IMvxCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute();
            }
        }

        public void Execute() => Execute(null);

        public void RaiseCanExecuteChanged() => InvokeOnMainThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>A command whose parameter is a T; a null parameter is default(T).</summary>
    public class MvxCommand<T> : MvxMainThreadDispatchingObject, IMvxCommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(Typed(parameter));

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute(Typed(parameter));
            }
        }

        public void Execute() => Execute(null);

        public void RaiseCanExecuteChanged() => InvokeOnMainThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));

        private static T Typed(object parameter)
        {
            if (parameter == null)
            {
                return default;
            }
            if (parameter is T t)
            {
                return t;
            }
            return parameter is string s ? (T)MvxStringConverter.Read(s, typeof(T)) : (T)Convert.ChangeType(parameter, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    /// <summary>The default start: shows TViewModel (a hint is not used).</summary>
    public class MvxAppStart<TViewModel> : MvxNavigatingObject, IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null) => ShowViewModel<TViewModel>();
    }

    public interface IMvxApplication
    {
        void LoadPlugins(IMvxPluginManager pluginManager);
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        /// <summary>Registers the app's services and its start; runs once per setup.</summary>
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel => Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());

        protected void RegisterAppStart(IMvxAppStart appStart) => Mvx.RegisterSingleton(appStart);
    }
}

namespace Cirrious.MvvmCross.Views
{
    using Cirrious.MvvmCross.ViewModels;

    public interface IMvxView
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>Hands requests and hints to the presenter on the UI thread.</summary>
    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
        bool ChangePresentation(MvxPresentationHint hint);
    }

    public interface IMvxViewsContainer
    {
        void Add(Type viewModelType, Type viewType);
        Type GetViewType(Type viewModelType);
    }

    /// <summary>
    /// Finds the view for a view model: one added explicitly, else by name in the view assemblies (XViewModel is
    /// shown by the IMvxView class XView).
    /// </summary>
    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> views = new Dictionary<Type, Type>();
        private readonly List<Assembly> viewAssemblies = new List<Assembly>();

        public MvxViewsContainer(IEnumerable<Assembly> viewAssemblies)
        {
            this.viewAssemblies.AddRange(viewAssemblies.Where(a => a != null).Distinct());
        }

        public void Add(Type viewModelType, Type viewType)
        {
            lock (views)
            {
                views[viewModelType] = viewType;
            }
        }

        public Type GetViewType(Type viewModelType)
        {
            lock (views)
            {
                if (views.TryGetValue(viewModelType, out var known))
                {
                    return known;
                }
            }
            var name = viewModelType.Name;
            if (name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - "Model".Length);
            }
            var found = viewAssemblies.SelectMany(SafeTypes).FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(IMvxView).IsAssignableFrom(t))
                ?? throw new KeyNotFoundException("Could not find view for " + viewModelType);
            Add(viewModelType, found);
            return found;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
