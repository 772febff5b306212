// Stand-in for MvvmCross v3 Android binding (Cirrious.MvvmCross.Binding.Droid.*): the Android binding context, whose
// BindingInflate inflates a layout through the host's inflater with a factory that creates each view (Mvx.X tags are
// Cirrious.MvvmCross.Binding.Droid.Views.X) and binds its local:MvxBind attribute against the data context; and the
// Android target bindings (Text, Checked, Click, LongClick, Visible, Hidden, Visibility).
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings;
using Cirrious.MvvmCross.Binding.Bindings.Target;

namespace Cirrious.MvvmCross.Binding.Droid.BindingContext
{
    /// <summary>
    /// Inflates layouts into bound views and pushes values between view properties and the data
    /// context. BindingInflate clones the host inflater into the context's Android context and
    /// installs the factory. While Inflate runs, it pushes the binding context onto a per-thread
    /// stack, so adapters built during inflation can read it through Current(). The factory creates
    /// each view and registers one MvxFullBinding per parsed MvxBind description, against the
    /// context's DataContext at that moment. Each target binding writes incoming values in
    /// SetValueImpl and reports view changes through FireValueChanged. Each one unhooks its view
    /// events when disposed.
    /// </summary>
    public interface IMvxLayoutInflater
    {
        LayoutInflater LayoutInflater { get; }
    }

    public class MvxSimpleLayoutInflater : IMvxLayoutInflater
    {
        public MvxSimpleLayoutInflater(LayoutInflater layoutInflater)
        {
            LayoutInflater = layoutInflater;
        }

        public LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflater LayoutInflater { get; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context droidContext;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflater layoutInflater, object source = null)
            : base(source)
        {
            this.droidContext = droidContext;
            LayoutInflater = layoutInflater;
        }

        public IMvxLayoutInflater LayoutInflater { get; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        /// <summary>Inflates the layout; each view's MvxBind attribute becomes bindings held by this context.</summary>
        public virtual View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = LayoutInflater.LayoutInflater.CloneInContext(droidContext);
            inflater.Factory = new MvxBindingLayoutInflaterFactory(this);
            using (MvxAndroidBindingContextHelpers.Push(this))
            {
                return inflater.Inflate(resourceId, viewGroup, attachToRoot);
            }
        }
    }

    /// <summary>The binding context inflating on this thread (lists created by a layout take it for their items).</summary>
    public static class MvxAndroidBindingContextHelpers
    {
        [ThreadStatic]
        private static Stack<IMvxAndroidBindingContext> stack;

        public static IMvxAndroidBindingContext Current() => stack == null || stack.Count == 0 ? null : stack.Peek();

        public static IDisposable Push(IMvxAndroidBindingContext context)
        {
            (stack ??= new Stack<IMvxAndroidBindingContext>()).Push(context);
            return new Popper();
        }

        private sealed class Popper : IDisposable
        {
            public void Dispose() => stack.Pop();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup);

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
    }

    /// <summary>
    /// Creates each view of a layout (as the host would, after mapping the tag) and binds its MvxBind attribute
    /// (any namespace, usually xmlns:local="http://schemas.android.com/apk/res-auto").
    /// </summary>
    public class MvxBindingLayoutInflaterFactory : Java.Lang.Object, LayoutInflater.IFactory
    {
        public const string ViewsNamespace = "Cirrious.MvvmCross.Binding.Droid.Views";

        private readonly IMvxAndroidBindingContext bindingContext;

        public MvxBindingLayoutInflaterFactory(IMvxAndroidBindingContext bindingContext)
        {
            this.bindingContext = bindingContext;
        }

        public View OnCreateView(string name, Context context, IAttributeSet attrs)
        {
            var view = LayoutInflater.From(context).CreateView(ResolveTag(name), null, attrs);
            var bind = attrs?.GetAttributeValue(null, "MvxBind");
            if (!string.IsNullOrWhiteSpace(bind))
            {
                foreach (var description in MvxBindingDescriptionParser.Parse(bind))
                {
                    bindingContext.RegisterBinding(view, new MvxFullBinding(view, description, bindingContext.DataContext));
                }
            }
            return view;
        }

        /// <summary>"Mvx.X" and a bare "MvxX" name the binding views; other tags stay as the host reads them.</summary>
        public static string ResolveTag(string name)
        {
            if (name.StartsWith("Mvx.", StringComparison.Ordinal))
            {
                return ViewsNamespace + name.Substring(3);
            }
            return !name.Contains('.') && name.StartsWith("Mvx", StringComparison.Ordinal) ? ViewsNamespace + "." + name : name;
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Target
{
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        private IMvxAndroidGlobals androidGlobals;

        protected MvxAndroidTargetBinding(object target)
            : base(target)
        {
        }

        protected IMvxAndroidGlobals AndroidGlobals => androidGlobals ??= Mvx.Resolve<IMvxAndroidGlobals>();
    }

    /// <summary>TextView.Text; two-way on an EditText (its text changes are written back).</summary>
    public class MvxTextViewTextTargetBinding : MvxAndroidTargetBinding
    {
        private bool subscribed;

        public MvxTextViewTextTargetBinding(TextView target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(string);

        public override MvxBindingMode DefaultMode => Target is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            var view = (TextView)target;
            var text = (string)value ?? string.Empty;
            if (view.Text != text)
            {
                view.Text = text;
            }
        }

        public override void SubscribeToEvents()
        {
            if (Target is TextView view)
            {
                view.AfterTextChanged += OnAfterTextChanged;
                subscribed = true;
            }
        }

        private void OnAfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e) => FireValueChanged(((TextView)sender).Text);

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && subscribed && Target is TextView view)
            {
                view.AfterTextChanged -= OnAfterTextChanged;
            }
            base.Dispose(isDisposing);
        }
    }

    /// <summary>CompoundButton.Checked, two-way.</summary>
    public class MvxCompoundButtonCheckedTargetBinding : MvxAndroidTargetBinding
    {
        private bool subscribed;

        public MvxCompoundButtonCheckedTargetBinding(CompoundButton target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(bool);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(object target, object value) => ((CompoundButton)target).Checked = (bool)value;

        public override void SubscribeToEvents()
        {
            if (Target is CompoundButton button)
            {
                button.CheckedChange += OnCheckedChange;
                subscribed = true;
            }
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e) => FireValueChanged(e.IsChecked);

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && subscribed && Target is CompoundButton button)
            {
                button.CheckedChange -= OnCheckedChange;
            }
            base.Dispose(isDisposing);
        }
    }

    /// <summary>Click (or LongClick) runs the bound command; for Click the view is enabled while the command can execute.</summary>
    public class MvxViewClickBinding : MvxAndroidTargetBinding
    {
        private readonly bool longClick;
        private ICommand command;

        public MvxViewClickBinding(View view, bool longClick)
            : base(view)
        {
            this.longClick = longClick;
            if (longClick)
            {
                view.LongClick += OnLongClick;
            }
            else
            {
                view.Click += OnClick;
            }
        }

        public override Type TargetType => typeof(ICommand);

        protected override void SetValueImpl(object target, object value)
        {
            if (command != null)
            {
                command.CanExecuteChanged -= OnCanExecuteChanged;
            }
            command = value as ICommand;
            if (command != null && !longClick)
            {
                command.CanExecuteChanged += OnCanExecuteChanged;
            }
            OnCanExecuteChanged(null, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            if (!longClick && Target is View view)
            {
                view.Enabled = command != null && command.CanExecute(null);
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private void OnLongClick(object sender, View.LongClickEventArgs e)
        {
            e.Handled = command != null;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (command != null)
                {
                    command.CanExecuteChanged -= OnCanExecuteChanged;
                }
                if (Target is View view)
                {
                    view.Click -= OnClick;
                    view.LongClick -= OnLongClick;
                }
            }
            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// Visible (true shows, false is Gone), Hidden (true is Gone) and Visibility (a bool as Visible, or ViewStates).
    /// </summary>
    public class MvxViewVisibilityBinding : MvxAndroidTargetBinding
    {
        private readonly string name;

        public MvxViewVisibilityBinding(View view, string name)
            : base(view)
        {
            this.name = name;
        }

        public override Type TargetType => name == "Visibility" ? typeof(object) : typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            var view = (View)target;
            switch (value)
            {
                case ViewStates state:
                    view.Visibility = state;
                    break;
                case bool flag:
                    view.Visibility = flag != (name == "Hidden") ? ViewStates.Visible : ViewStates.Gone;
                    break;
                case null:
                    view.Visibility = name == "Hidden" ? ViewStates.Visible : ViewStates.Gone;
                    break;
                default:
                    view.Visibility = (ViewStates)Convert.ToInt32(value);
                    break;
            }
        }
    }
}
