// Stand-in for MvvmCross v3 Android views (Cirrious.MvvmCross.Droid.Views): the presenter that turns a view model
// request into an intent for the view found by name (XViewModel -> XView), the view dispatcher, and MvxActivity /
// MvxPreferenceActivity, which build their view model from the intent's request during base.OnCreate and inflate
// their layouts with bindings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid.Interfaces;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Droid.Views;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Views
{
    /// <summary>
    /// The presenter builds an intent through the registered request translator (this file's views
    /// container), which writes the request into the extra as JSON: the view model's
    /// assembly-qualified type name and its string parameters. The same container is the loader
    /// that each activity resolves in OnCreate, once ViewModel is still null, to read the request
    /// back or to fall back to the type named after the view. The dispatcher sends the presenter's
    /// Show and ChangePresentation calls through the main-thread dispatcher it inherits. Both
    /// activity types pass each activity result to the registered result sink before calling the
    /// base handler, and clear their bindings after the base OnDestroy.
    /// </summary>
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    public interface IMvxAndroidView : IMvxView, IMvxDataConsumer, IMvxBindingContextOwner
    {
    }

    public interface IMvxAndroidViewModelRequestTranslator
    {
        Intent GetIntentFor(MvxViewModelRequest request);
    }

    public interface IMvxAndroidViewModelLoader
    {
        IMvxViewModel Load(Intent intent, Type viewType);
    }

    /// <summary>
    /// Views by name (see MvxViewsContainer). A request travels in the intent's "MvxLaunchData" extra (view model type
    /// and parameter values); an activity started without one gets the view model named after it (XView -> XViewModel).
    /// </summary>
    public class MvxAndroidViewsContainer : MvxViewsContainer, IMvxAndroidViewModelRequestTranslator, IMvxAndroidViewModelLoader
    {
        public const string ExtrasKey = "MvxLaunchData";

        private readonly Assembly[] viewModelAssemblies;

        public MvxAndroidViewsContainer(IEnumerable<Assembly> viewAssemblies, IEnumerable<Assembly> viewModelAssemblies)
            : base(viewAssemblies)
        {
            this.viewModelAssemblies = viewModelAssemblies.ToArray();
        }

        public Intent GetIntentFor(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            var intent = new Intent(Application.Context, viewType);
            var data = new Dictionary<string, object>
            {
                ["ViewModelType"] = request.ViewModelType.AssemblyQualifiedName,
                ["ParameterValues"] = request.ParameterValues ?? new Dictionary<string, string>(),
            };
            intent.PutExtra(ExtrasKey, JsonSerializer.Serialize(data));
            intent.AddFlags(ActivityFlags.NewTask);
            return intent;
        }

        public IMvxViewModel Load(Intent intent, Type viewType)
        {
            var request = RequestFrom(intent?.GetStringExtra(ExtrasKey));
            if (request == null)
            {
                var name = viewType.Name + "Model";
                var viewModelType = viewModelAssemblies.SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(t));
                if (viewModelType == null)
                {
                    Mvx.TaggedTrace(MvxTraceLevel.Warning, "[Views]", "No request in the intent and no view model named {0}", name);
                    return null;
                }
                request = new MvxViewModelRequest(viewModelType);
            }
            return Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request);
        }

        private static MvxViewModelRequest RequestFrom(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var type = Type.GetType(root.GetProperty("ViewModelType").GetString(), true);
            var values = root.GetProperty("ParameterValues").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString());
            return new MvxViewModelRequest(type, values);
        }
    }

    /// <summary>Shows a request by starting the intent made for it from the top activity; closes a view model's activity.</summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        protected Activity Activity => Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

        public virtual void Show(MvxViewModelRequest request) => Show(CreateIntentForRequest(request));

        protected virtual void Show(Intent intent)
        {
            var from = (Context)Activity ?? Application.Context;
            from.StartActivity(intent);
        }

        protected virtual Intent CreateIntentForRequest(MvxViewModelRequest request) => Mvx.Resolve<IMvxAndroidViewModelRequestTranslator>().GetIntentFor(request);

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint close)
            {
                Close(close.ViewModelToClose);
                return;
            }
            Mvx.TaggedTrace(MvxTraceLevel.Warning, "[Presenter]", "Hint ignored {0}", hint.GetType().Name);
        }

        /// <summary>Finishes the top activity when it shows that view model.</summary>
        public virtual void Close(IMvxViewModel viewModel)
        {
            var activity = Activity;
            if (!(activity is IMvxView view) || view.ViewModel != viewModel)
            {
                Mvx.TaggedTrace(MvxTraceLevel.Warning, "[Presenter]", "Ignoring close for {0}: it is not the top view's", viewModel?.GetType().Name);
                return;
            }
            activity.Finish();
        }
    }

    /// <summary>Hands requests and hints to the presenter on the UI thread.</summary>
    public class MvxAndroidViewDispatcher : MvxAndroidMainThreadDispatcher, IMvxViewDispatcher
    {
        private readonly IMvxAndroidViewPresenter presenter;

        public MvxAndroidViewDispatcher(IMvxAndroidViewPresenter presenter)
        {
            this.presenter = presenter;
        }

        public bool ShowViewModel(MvxViewModelRequest request) => RequestMainThreadAction(() => presenter.Show(request));

        public bool ChangePresentation(MvxPresentationHint hint) => RequestMainThreadAction(() => presenter.ChangePresentation(hint));
    }

    /// <summary>What MvxActivity and MvxPreferenceActivity share.</summary>
    internal static class MvxAndroidViewHelper
    {
        /// <summary>The view model for the activity's intent, or null (and a trace) before the setup has run.</summary>
        public static IMvxViewModel LoadViewModel(Activity activity)
        {
            if (!Mvx.TryResolve<IMvxAndroidViewModelLoader>(out var loader))
            {
                Mvx.TaggedTrace(MvxTraceLevel.Error, "[Views]", "{0} created before the setup ran: no view model", activity.GetType().Name);
                return null;
            }
            return loader.Load(activity.Intent, activity.GetType());
        }

        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (Mvx.TryResolve<IMvxIntentResultSink>(out var sink))
            {
                sink.OnResult(new MvxIntentResultEventArgs(requestCode, resultCode, data));
            }
        }
    }

    public abstract class MvxActivity : Activity, IMvxAndroidView, IMvxLayoutInflater
    {
        protected MvxActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public IMvxAndroidBindingContext BindingContext { get; set; }

        IMvxBindingContext IMvxBindingContextOwner.BindingContext
        {
            get => BindingContext;
            set => BindingContext = (IMvxAndroidBindingContext)value;
        }

        protected virtual void OnViewModelSet()
        {
        }

        /// <summary>The view model is built from the intent's request here, so a subclass reads it right after base.OnCreate.</summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (ViewModel == null)
            {
                ViewModel = MvxAndroidViewHelper.LoadViewModel(this);
            }
        }

        /// <summary>Inflates the layout with its MvxBind bindings against the view model.</summary>
        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            MvxAndroidViewHelper.OnActivityResult(requestCode, resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BindingContext.ClearAllBindings();
        }
    }

    public abstract class MvxPreferenceActivity : PreferenceActivity, IMvxAndroidView, IMvxLayoutInflater
    {
        protected MvxPreferenceActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public IMvxAndroidBindingContext BindingContext { get; set; }

        IMvxBindingContext IMvxBindingContextOwner.BindingContext
        {
            get => BindingContext;
            set => BindingContext = (IMvxAndroidBindingContext)value;
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (ViewModel == null)
            {
                ViewModel = MvxAndroidViewHelper.LoadViewModel(this);
            }
        }

        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            MvxAndroidViewHelper.OnActivityResult(requestCode, resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BindingContext.ClearAllBindings();
        }
    }
}
