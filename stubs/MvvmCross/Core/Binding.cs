// Stand-in for MvvmCross v3 data binding, portable part (Cirrious.MvvmCross.Binding.*): binding modes, target
// bindings and the registry of their factories, value converters by name, the "Target Source, Converter=X, ..."
// (Swiss) description parser, the full binding that follows a source property path, binding contexts and the
// fluent binding sets (CreateBindingSet/Bind/For/To/Apply). The platform adds its own targets and inflation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.Bindings;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.ExtensionMethods;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Binding
{
    /// <summary>
    /// Binding modes, a traced log tag, value coercion to a target type (MakeSafeValue), target
    /// bindings with a registry that picks a factory by the target's class chain, then its
    /// interfaces, then a writable public property, and a parser that splits "Target Source,
    /// Key=Value; ..." on separators outside quotes. Each MvxFullBinding resolves its target
    /// binding from that registry, then, for every data context it is given, builds an
    /// MvxPropertyPathObserver that weakly follows the source path and pushes converted values (or
    /// the fallback) to the target on the main thread; two-way and to-source modes write target
    /// changes back through ConvertBack. A binding context hands each new data context to every
    /// registered binding, and a fluent binding set collects descriptions until Apply builds and
    /// registers a full binding for each against the owner's current BindingContext and its
    /// DataContext.
    /// </summary>
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource,
    }

    public static class MvxBindingTrace
    {
        public const string Tag = "MvxBind";

        public static void Trace(string message, params object[] args) => MvxTrace.TaggedTrace(MvxTraceLevel.Diagnostic, Tag, message, args);

        public static void Trace(MvxTraceLevel level, string message, params object[] args) => MvxTrace.TaggedTrace(level, Tag, message, args);
    }
}

namespace Cirrious.MvvmCross.Binding.ExtensionMethods
{
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable enumerable)
        {
            if (enumerable is ICollection collection)
            {
                return collection.Count;
            }
            var count = 0;
            if (enumerable != null)
            {
                foreach (var unused in enumerable)
                {
                    count++;
                }
            }
            return count;
        }

        public static object ElementAt(this IEnumerable items, int position)
        {
            if (items is IList list)
            {
                return list[position];
            }
            foreach (var item in items)
            {
                if (position-- == 0)
                {
                    return item;
                }
            }
            throw new ArgumentOutOfRangeException(nameof(position));
        }

        public static int GetPosition(this IEnumerable items, object item)
        {
            if (items is IList list)
            {
                return list.IndexOf(item);
            }
            var i = 0;
            foreach (var candidate in items)
            {
                if (Equals(candidate, item))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }
    }

    public static class MvxTypeExtensions
    {
        /// <summary>The value as the type takes it: null as default, text and numbers converted, enums from names or numbers.</summary>
        public static object MakeSafeValue(this Type type, object value)
        {
            if (type == null || type == typeof(object))
            {
                return value;
            }
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.CurrentUICulture);
            }
            if (target.IsEnum)
            {
                return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                if (value is string text && text.Length == 0)
                {
                    return Activator.CreateInstance(target);
                }
                return Convert.ChangeType(value, target, CultureInfo.CurrentUICulture);
            }
            return value;
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        void SubscribeToEvents();
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        protected object Target { get; private set; }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public abstract void SetValue(object value);

        /// <summary>Hooks the target's change events (two-way targets).</summary>
        public virtual void SubscribeToEvents()
        {
        }

        protected virtual void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Target = null;
            }
        }
    }

    /// <summary>Makes the value safe for the target type and calls SetValueImpl; changes it causes are not echoed back.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        private bool isUpdatingTarget;

        protected MvxConvertingTargetBinding(object target)
            : base(target)
        {
        }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
            {
                return;
            }
            var safeValue = MakeSafeValue(value);
            isUpdatingTarget = true;
            try
            {
                SetValueImpl(target, safeValue);
            }
            finally
            {
                isUpdatingTarget = false;
            }
        }

        protected abstract void SetValueImpl(object target, object value);

        protected virtual object MakeSafeValue(object value) => TargetType.MakeSafeValue(value);

        protected override void FireValueChanged(object newValue)
        {
            if (!isUpdatingTarget)
            {
                base.FireValueChanged(newValue);
            }
        }
    }

    /// <summary>A plain property of the target, set by reflection (one way).</summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target)
        {
            TargetPropertyInfo = targetPropertyInfo;
        }

        protected PropertyInfo TargetPropertyInfo { get; }

        public override Type TargetType => TargetPropertyInfo.PropertyType;

        protected override void SetValueImpl(object target, object value) => TargetPropertyInfo.SetValue(target, value);
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target.Construction
{
    public class MvxTypeAndNamePair
    {
        public MvxTypeAndNamePair(Type type, string name)
        {
            Type = type;
            Name = name;
        }

        public Type Type { get; }

        public string Name { get; }
    }

    public interface IMvxTargetBindingFactory
    {
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public interface IMvxPluginTargetBindingFactory : IMvxTargetBindingFactory
    {
        IEnumerable<MvxTypeAndNamePair> SupportedTypes { get; }
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
    }

    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        private readonly string targetFakePropertyName;
        private readonly Func<TTarget, IMvxTargetBinding> targetBindingCreator;

        public MvxCustomBindingFactory(string targetFakePropertyName, Func<TTarget, IMvxTargetBinding> targetBindingCreator)
        {
            this.targetFakePropertyName = targetFakePropertyName;
            this.targetBindingCreator = targetBindingCreator;
        }

        public IEnumerable<MvxTypeAndNamePair> SupportedTypes => new[] { new MvxTypeAndNamePair(typeof(TTarget), targetFakePropertyName) };

        public IMvxTargetBinding CreateBinding(object target, string targetName) => target is TTarget typed ? targetBindingCreator(typed) : null;
    }

    /// <summary>
    /// Finds the factory registered for the target's type or its nearest base type under the name (the latest
    /// registration wins); with none, binds the target's public property of that name.
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type, string), IMvxPluginTargetBindingFactory> factories = new Dictionary<(Type, string), IMvxPluginTargetBindingFactory>();

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
        {
            foreach (var pair in factory.SupportedTypes)
            {
                factories[(pair.Type, pair.Name)] = factory;
            }
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                if (factories.TryGetValue((type, targetName), out var factory))
                {
                    return factory.CreateBinding(target, targetName);
                }
            }
            foreach (var type in target.GetType().GetInterfaces())
            {
                if (factories.TryGetValue((type, targetName), out var factory))
                {
                    return factory.CreateBinding(target, targetName);
                }
            }
            var property = target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.Name == targetName && p.CanWrite).OrderBy(p => p.DeclaringType == target.GetType() ? 0 : 1).FirstOrDefault();
            return property == null ? null : new MvxPropertyInfoTargetBinding(target, property);
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
            => registry.RegisterFactory(new MvxCustomBindingFactory<TView>(customName, creator));
    }
}

namespace Cirrious.MvvmCross.Binding.Binders
{
    /// <summary>The target a binding uses when it names none (a list's ItemsSource, a text view's Text, ...).</summary>
    public interface IMvxBindingNameLookup
    {
        string DefaultFor(Type type);
    }

    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);
    }

    public class MvxBindingNameRegistry : IMvxBindingNameLookup, IMvxBindingNameRegistry
    {
        private readonly Dictionary<Type, string> names = new Dictionary<Type, string>();

        public void AddOrOverwrite(Type type, string name) => names[type] = name;

        public string DefaultFor(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (names.TryGetValue(t, out var name))
                {
                    return name;
                }
            }
            return null;
        }
    }

    public class MvxBindingDescription
    {
        public string TargetName { get; set; }

        public string SourcePath { get; set; }

        public IMvxValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object FallbackValue { get; set; }

        public MvxBindingMode Mode { get; set; }

        public override string ToString() => $"{TargetName} {SourcePath}";
    }

    /// <summary>
    /// Reads "Target Source[, Converter=Name][, ConverterParameter=X][, FallbackValue=X][, Mode=TwoWay]; ..."
    /// (values may be quoted with ' or "); a missing source path binds the whole data context.
    /// </summary>
    public static class MvxBindingDescriptionParser
    {
        public static IEnumerable<MvxBindingDescription> Parse(string text)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var part in Split(text ?? string.Empty, ';'))
            {
                var clauses = Split(part, ',');
                if (clauses.Count == 0 || clauses[0].Trim().Length == 0)
                {
                    continue;
                }
                var head = clauses[0].Trim();
                var space = head.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
                var description = new MvxBindingDescription
                {
                    TargetName = space < 0 ? head : head.Substring(0, space),
                    SourcePath = space < 0 ? string.Empty : head.Substring(space + 1).Trim(),
                };
                foreach (var clause in clauses.Skip(1))
                {
                    var eq = clause.IndexOf('=');
                    if (eq < 0)
                    {
                        MvxBindingTrace.Trace(MvxTraceLevel.Error, "Binding clause without '=' ignored: {0}", clause);
                        continue;
                    }
                    var key = clause.Substring(0, eq).Trim();
                    var value = clause.Substring(eq + 1).Trim();
                    switch (key)
                    {
                        case "Converter":
                            description.Converter = Mvx.TryResolve<IMvxValueConverterLookup>(out var lookup) ? lookup.Find(Unquote(value)) : null;
                            if (description.Converter == null)
                            {
                                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Could not find value converter {0}", value);
                            }
                            break;
                        case "ConverterParameter":
                            description.ConverterParameter = Literal(value);
                            break;
                        case "FallbackValue":
                            description.FallbackValue = Literal(value);
                            break;
                        case "Mode":
                            description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), Unquote(value), true);
                            break;
                        case "Path":
                        case "Source":
                            description.SourcePath = Unquote(value);
                            break;
                        default:
                            MvxBindingTrace.Trace(MvxTraceLevel.Error, "Unknown binding clause {0}", key);
                            break;
                    }
                }
                result.Add(description);
            }
            return result;
        }

        private static object Literal(string value)
        {
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"'))
            {
                return Unquote(value);
            }
            if (bool.TryParse(value, out var b))
            {
                return b;
            }
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
            {
                return l;
            }
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
            {
                return d;
            }
            return value == "null" ? null : value;
        }

        private static string Unquote(string value)
            => value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0] ? value.Substring(1, value.Length - 2) : value;

        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (var c in text)
            {
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == separator)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
            {
                parts.Add(current.ToString());
            }
            return parts;
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings
{
    public interface IMvxBinding : IDisposable
    {
    }

    public interface IMvxUpdateableBinding : IMvxBinding
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// Follows a property path ("A.B", or empty for the object itself) on a source, through each step's
    /// PropertyChanged (subscribed weakly: the source does not keep the binding alive), and writes the last step back.
    /// </summary>
    internal sealed class MvxPropertyPathObserver : IDisposable
    {
        private readonly object root;
        private readonly string[] names;
        private readonly List<Step> steps = new List<Step>();

        private sealed class Step
        {
            public MvxPropertyPathObserver Owner;
            public string Name;
            public IDisposable Subscription;

            public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == Name)
                {
                    Owner.Hook();
                    Owner.Changed?.Invoke();
                }
            }
        }

        public MvxPropertyPathObserver(object root, string path)
        {
            this.root = root;
            names = string.IsNullOrWhiteSpace(path) || path.Trim() == "." ? new string[0] : path.Trim().Split('.');
            Hook();
        }

        public event Action Changed;

        private void Hook()
        {
            Unhook();
            var current = root;
            for (var i = 0; i < names.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged inpc)
                {
                    var step = new Step { Owner = this, Name = names[i] };
                    step.Subscription = inpc.WeakSubscribe(step.OnPropertyChanged);
                    steps.Add(step);
                }
                current = Property(current, names[i])?.GetValue(current);
            }
        }

        private void Unhook()
        {
            foreach (var step in steps)
            {
                step.Subscription.Dispose();
            }
            steps.Clear();
        }

        private static PropertyInfo Property(object o, string name)
            => o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.DeclaringType == o.GetType() ? 0 : 1).FirstOrDefault();

        public bool TryGetValue(out object value)
        {
            value = root;
            foreach (var name in names)
            {
                var property = value == null ? null : Property(value, name);
                if (property == null || !property.CanRead)
                {
                    if (value != null)
                    {
                        MvxBindingTrace.Trace(MvxTraceLevel.Warning, "No readable property {0} on {1}", name, value.GetType().Name);
                    }
                    value = null;
                    return false;
                }
                value = property.GetValue(value);
            }
            return root != null;
        }

        public void SetValue(object value)
        {
            if (names.Length == 0)
            {
                return;
            }
            var parent = root;
            for (var i = 0; i < names.Length - 1 && parent != null; i++)
            {
                parent = Property(parent, names[i])?.GetValue(parent);
            }
            var property = parent == null ? null : Property(parent, names[names.Length - 1]);
            if (property == null || !property.CanWrite)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Cannot write {0} on {1}", string.Join(".", names), parent?.GetType().Name ?? "null");
                return;
            }
            property.SetValue(parent, property.PropertyType.MakeSafeValue(value));
        }

        public Type ValueType
        {
            get
            {
                object parent = root;
                for (var i = 0; i < names.Length - 1 && parent != null; i++)
                {
                    parent = Property(parent, names[i])?.GetValue(parent);
                }
                return names.Length == 0 ? root?.GetType() ?? typeof(object) : (parent == null ? null : Property(parent, names[names.Length - 1]))?.PropertyType ?? typeof(object);
            }
        }

        public void Dispose() => Unhook();
    }

    /// <summary>
    /// One binding between a source path on the data context and a target binding: source changes reach the target
    /// (through the converter, on the UI thread); in two-way mode target changes are written back to the source.
    /// </summary>
    public class MvxFullBinding : MvxMainThreadDispatchingObject, IMvxUpdateableBinding
    {
        private readonly MvxBindingDescription description;
        private readonly IMvxTargetBinding targetBinding;
        private readonly MvxBindingMode mode;
        private MvxPropertyPathObserver source;
        private object dataContext;
        private bool disposed;

        public MvxFullBinding(object target, MvxBindingDescription description, object dataContext)
        {
            this.description = description;
            targetBinding = Mvx.Resolve<IMvxTargetBindingFactoryRegistry>().CreateBinding(target, description.TargetName);
            if (targetBinding == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Failed to create target binding for {0} on {1}", description, target.GetType().Name);
                return;
            }
            mode = description.Mode == MvxBindingMode.Default ? targetBinding.DefaultMode : description.Mode;
            if (mode == MvxBindingMode.TwoWay || mode == MvxBindingMode.OneWayToSource)
            {
                targetBinding.SubscribeToEvents();
                targetBinding.ValueChanged += OnTargetValueChanged;
            }
            DataContext = dataContext;
        }

        public object DataContext
        {
            get => dataContext;
            set
            {
                if (targetBinding == null || disposed)
                {
                    return;
                }
                dataContext = value;
                source?.Dispose();
                source = new MvxPropertyPathObserver(value, description.SourcePath);
                if (mode == MvxBindingMode.OneWay || mode == MvxBindingMode.TwoWay)
                {
                    source.Changed += UpdateTargetFromSource;
                }
                if (mode != MvxBindingMode.OneWayToSource)
                {
                    UpdateTargetFromSource();
                }
            }
        }

        private void UpdateTargetFromSource()
        {
            object value;
            if (source.TryGetValue(out var raw))
            {
                value = raw;
                if (description.Converter != null)
                {
                    value = description.Converter.Convert(raw, targetBinding.TargetType, description.ConverterParameter, CultureInfo.CurrentUICulture);
                }
            }
            else
            {
                value = MvxBindingConstant.UnsetValue;
            }
            if (value == MvxBindingConstant.UnsetValue)
            {
                value = description.FallbackValue;
            }
            InvokeOnMainThread(() =>
            {
                if (!disposed)
                {
                    targetBinding.SetValue(value);
                }
            });
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (source == null || disposed)
            {
                return;
            }
            var value = e.Value;
            if (description.Converter != null)
            {
                value = description.Converter.ConvertBack(value, source.ValueType, description.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == MvxBindingConstant.UnsetValue)
                {
                    return;
                }
            }
            source.SetValue(value);
        }

        public void Dispose()
        {
            disposed = true;
            source?.Dispose();
            if (targetBinding != null)
            {
                targetBinding.ValueChanged -= OnTargetValueChanged;
                targetBinding.Dispose();
            }
        }
    }
}

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext : IMvxDataConsumer
    {
        event EventHandler DataContextChanged;
        void RegisterBinding(object target, IMvxUpdateableBinding binding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>Holds bindings; a new DataContext is handed to each of them.</summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<KeyValuePair<object, IMvxUpdateableBinding>> bindings = new List<KeyValuePair<object, IMvxUpdateableBinding>>();
        private object dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            this.dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => dataContext;
            set
            {
                dataContext = value;
                foreach (var binding in bindings.ToList())
                {
                    binding.Value.DataContext = value;
                }
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding) => bindings.Add(new KeyValuePair<object, IMvxUpdateableBinding>(target, binding));

        public void ClearAllBindings()
        {
            foreach (var binding in bindings)
            {
                binding.Value.Dispose();
            }
            bindings.Clear();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
    }

    public interface IMvxApplicable
    {
        void Apply();
    }

    /// <summary>Bindings described in code for an owner's views; Apply registers them in the owner's binding context.</summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> : IMvxApplicable where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget owner;
        private readonly List<IMvxApplicable> descriptions = new List<IMvxApplicable>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            this.owner = owner;
        }

        public MvxFluentBindingDescription<TOwningTarget, TSource> Bind() => Bind(owner);

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(owner, childTarget);
            descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            foreach (var description in descriptions)
            {
                description.Apply();
            }
            descriptions.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxApplicable where TTarget : class
    {
        private readonly IMvxBindingContextOwner owner;
        private readonly TTarget target;
        private readonly MvxBindingDescription description = new MvxBindingDescription();

        public MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target)
        {
            this.owner = owner;
            this.target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty) => For(MvxPropertyNames.From(targetProperty.Body));

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyPath)
        {
            description.SourcePath = sourcePropertyPath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty) => To(MvxPropertyNames.From(sourceProperty.Body));

        public MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            description.Mode = mode;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);

        public MvxFluentBindingDescription<TTarget, TSource> OneTime() => Mode(MvxBindingMode.OneTime);

        public MvxFluentBindingDescription<TTarget, TSource> OneWayToSource() => Mode(MvxBindingMode.OneWayToSource);

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            description.Converter = converter;
            description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            var converter = Mvx.TryResolve<IMvxValueConverterLookup>(out var lookup) ? lookup.Find(converterName) : null;
            if (converter == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Could not find value converter {0}", converterName);
            }
            return WithConversion(converter, converterParameter);
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithFallback(object fallback)
        {
            description.FallbackValue = fallback;
            return this;
        }

        public void Apply()
        {
            if (description.TargetName == null)
            {
                description.TargetName = Mvx.TryResolve<IMvxBindingNameLookup>(out var names) ? names.DefaultFor(target.GetType()) : null;
            }
            var context = owner.BindingContext;
            context.RegisterBinding(target, new MvxFullBinding(target, description, context.DataContext));
        }
    }
}
