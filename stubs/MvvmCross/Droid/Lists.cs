// Stand-in for MvvmCross v3 Android binding views (Cirrious.MvvmCross.Binding.Droid.Views): MvxAdapter (items from a
// bound ItemsSource, each shown by an MvxListItemView that inflates the item template bound to the item), MvxListView
// (MvxItemTemplate, ItemClick/ItemLongClick commands), MvxSpinner, MvxRadioGroup and MvxImageView (ImageUrl through
// the local file image loader).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.ExtensionMethods;
using Cirrious.MvvmCross.Plugins.DownloadCache;

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Adapters and bindable list views that show a bound ItemsSource. The adapter follows
    /// collection changes through a weak subscription. When a main-thread dispatcher is registered,
    /// it sends the refresh through it. Each row is an MvxListItemView with its own binding
    /// context, whose DataContext is the item. A recycled row is reused only if its template id
    /// matches. The list, spinner and radio group each create their adapter while their layout is
    /// being inflated, so the adapter takes that inflating context. A replacing adapter keeps the
    /// old one's items and template. The image view loads asynchronously and drops a result if
    /// ImageUrl changed in the meantime.
    /// </summary>
    public interface IMvxAdapter : IListAdapter, ISpinnerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        int DropDownItemTemplateId { get; set; }
        object GetRawItem(int position);
        int GetPosition(object value);
    }

    public interface IMvxListItemView
    {
        int TemplateId { get; }
        object DataContext { get; set; }
    }

    /// <summary>An item handed to Android as a Java object.</summary>
    public class MvxJavaContainer : Java.Lang.Object
    {
        public MvxJavaContainer(object @object)
        {
            Object = @object;
        }

        public object Object { get; }

        public override string ToString() => Object?.ToString();
    }

    /// <summary>Reads MvxItemTemplate / MvxDropDownItemTemplate ("@layout/name") from a view's layout attributes.</summary>
    public static class MvxAttributeHelpers
    {
        public static int ReadTemplateId(IAttributeSet attrs, string name = "MvxItemTemplate") => attrs?.GetAttributeResourceValue(null, name, 0) ?? 0;
    }

    /// <summary>
    /// Items from ItemsSource (its collection changes followed), each shown by an MvxListItemView holding the item
    /// template inflated and bound to the item; a template id of 0 shows the item's text.
    /// </summary>
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        private IEnumerable itemsSource;
        private IDisposable subscription;
        private int itemTemplateId;
        private int dropDownItemTemplateId;

        public MvxAdapter(Context context)
            : this(context, MvxAndroidBindingContextHelpers.Current())
        {
        }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, new MvxSimpleLayoutInflater(LayoutInflater.From(context)));
        }

        protected MvxAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected Context Context { get; }

        protected IMvxAndroidBindingContext BindingContext { get; }

        public int ItemTemplateId
        {
            get => itemTemplateId;
            set
            {
                if (itemTemplateId != value)
                {
                    itemTemplateId = value;
                    if (itemsSource != null)
                    {
                        NotifyDataSetChanged();
                    }
                }
            }
        }

        public int DropDownItemTemplateId
        {
            get => dropDownItemTemplateId;
            set => dropDownItemTemplateId = value;
        }

        public virtual IEnumerable ItemsSource
        {
            get => itemsSource;
            set => SetItemsSource(value);
        }

        protected virtual void SetItemsSource(IEnumerable value)
        {
            if (ReferenceEquals(itemsSource, value))
            {
                return;
            }
            subscription?.Dispose();
            subscription = null;
            itemsSource = value;
            if (value is INotifyCollectionChanged collection)
            {
                subscription = collection.WeakSubscribe(OnItemsSourceCollectionChanged);
            }
            NotifyDataSetChanged();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Mvx.TryResolve<IMvxMainThreadDispatcher>(out var dispatcher))
            {
                dispatcher.RequestMainThreadAction(() => NotifyDataSetChanged(e));
            }
            else
            {
                NotifyDataSetChanged(e);
            }
        }

        public virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        public override int Count => itemsSource.Count();

        public override Java.Lang.Object GetItem(int position) => new MvxJavaContainer(GetRawItem(position));

        public virtual object GetRawItem(int position) => itemsSource?.ElementAt(position);

        public virtual int GetPosition(object value) => itemsSource?.GetPosition(value) ?? -1;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent, ItemTemplateId);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent, DropDownItemTemplateId);

        protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            if (itemsSource == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "GetView called when ItemsSource is null");
                return null;
            }
            return GetBindableView(convertView, GetRawItem(position), templateId);
        }

        protected virtual View GetBindableView(View convertView, object dataContext) => GetBindableView(convertView, dataContext, ItemTemplateId);

        /// <summary>Reuses convertView when it shows the same template (rebinding it to the item), else builds one.</summary>
        protected virtual View GetBindableView(View convertView, object dataContext, int templateId)
        {
            if (templateId == 0)
            {
                var text = convertView as TextView ?? new TextView(Context);
                text.Text = dataContext?.ToString();
                return text;
            }
            var viewToUse = convertView as IMvxListItemView;
            if (viewToUse != null && viewToUse.TemplateId != templateId)
            {
                viewToUse = null;
            }
            if (viewToUse == null)
            {
                viewToUse = CreateBindableView(dataContext, templateId);
            }
            else
            {
                BindBindableView(dataContext, viewToUse);
            }
            return viewToUse as View;
        }

        protected virtual IMvxListItemView CreateBindableView(object dataContext, int templateId) => new MvxListItemView(Context, BindingContext.LayoutInflater, dataContext, templateId);

        protected virtual void BindBindableView(object source, IMvxListItemView viewToUse) => viewToUse.DataContext = source;
    }

    /// <summary>A list row: the item template inflated into this frame, its bindings on the item (DataContext).</summary>
    public class MvxListItemView : FrameLayout, IMvxListItemView, IMvxBindingContextOwner
    {
        private readonly IMvxAndroidBindingContext bindingContext;

        public MvxListItemView(Context context, IMvxLayoutInflater layoutInflater, object dataContext, int templateId)
            : base(context)
        {
            TemplateId = templateId;
            bindingContext = new MvxAndroidBindingContext(context, layoutInflater, dataContext);
            bindingContext.BindingInflate(templateId, this, true);
            Content = ChildCount > 0 ? GetChildAt(0) : null;
        }

        public int TemplateId { get; }

        public View Content { get; }

        public IMvxBindingContext BindingContext
        {
            get => bindingContext;
            set => throw new NotSupportedException("A list item keeps its own binding context");
        }

        public object DataContext
        {
            get => bindingContext.DataContext;
            set => bindingContext.DataContext = value;
        }
    }

    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs)
            : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter)
            : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadTemplateId(attrs);
            Adapter = adapter;
            base.ItemClick += (s, e) => ExecuteCommandOnItem(ItemClick, e.Position);
            base.ItemLongClick += (s, e) =>
            {
                e.Handled = ItemLongClick != null;
                ExecuteCommandOnItem(ItemLongClick, e.Position);
            };
        }

        protected MvxListView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>A new adapter takes over the items and template of the one it replaces.</summary>
        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set
            {
                var existing = Adapter;
                if (existing == value)
                {
                    return;
                }
                if (existing != null && value != null)
                {
                    value.ItemsSource = existing.ItemsSource;
                    value.ItemTemplateId = existing.ItemTemplateId;
                }
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }

        public new ICommand ItemClick { get; set; }

        public new ICommand ItemLongClick { get; set; }

        protected virtual void ExecuteCommandOnItem(ICommand command, int position)
        {
            var item = command == null ? null : Adapter.GetRawItem(position);
            if (item != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }
    }

    public class MvxSpinner : Spinner
    {
        public MvxSpinner(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var adapter = new MvxAdapter(context)
            {
                ItemTemplateId = MvxAttributeHelpers.ReadTemplateId(attrs),
                DropDownItemTemplateId = MvxAttributeHelpers.ReadTemplateId(attrs, "MvxDropDownItemTemplate"),
            };
            Adapter = adapter;
            ItemSelected += (s, e) =>
            {
                var item = Adapter.GetRawItem(e.Position);
                if (HandleItemSelected != null && HandleItemSelected.CanExecute(item))
                {
                    HandleItemSelected.Execute(item);
                }
            };
        }

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set => base.Adapter = value;
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public ICommand HandleItemSelected { get; set; }
    }

    /// <summary>
    /// A radio group whose buttons are the items of ItemsSource (each item template holds a RadioButton); one is
    /// checked at a time, and SelectedItem is the checked item.
    /// </summary>
    public class MvxRadioGroup : RadioGroup
    {
        private readonly DataSetObserverAction observer;
        private IMvxAdapter adapter;

        public MvxRadioGroup(Context context, IAttributeSet attrs)
            : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxRadioGroup(Context context, IAttributeSet attrs, IMvxAdapter adapter)
            : base(context, attrs)
        {
            observer = new DataSetObserverAction(Rebuild);
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadTemplateId(attrs);
            Adapter = adapter;
        }

        public event EventHandler SelectedItemChanged;

        public IMvxAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.UnregisterDataSetObserver(observer);
                    if (value != null)
                    {
                        value.ItemsSource = adapter.ItemsSource;
                        value.ItemTemplateId = adapter.ItemTemplateId;
                    }
                }
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                Rebuild();
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }

        /// <summary>The data context of the checked item, or null; setting it checks that item's button.</summary>
        public object SelectedItem
        {
            get
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    if (ButtonOf(GetChildAt(i)) is RadioButton button && button.Checked)
                    {
                        return (GetChildAt(i) as IMvxListItemView)?.DataContext ?? Adapter.GetRawItem(i);
                    }
                }
                return null;
            }
            set
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    if (ButtonOf(GetChildAt(i)) is RadioButton button)
                    {
                        button.Checked = value != null && Equals((GetChildAt(i) as IMvxListItemView)?.DataContext ?? Adapter.GetRawItem(i), value);
                    }
                }
            }
        }

        private void Rebuild()
        {
            RemoveAllViews();
            if (adapter?.ItemsSource == null)
            {
                return;
            }
            for (var i = 0; i < adapter.Count; i++)
            {
                var view = adapter.GetView(i, null, this);
                AddView(view);
                if (ButtonOf(view) is RadioButton button)
                {
                    button.Id = button.Id > 0 ? button.Id : GenerateViewId();
                    button.CheckedChange += OnButtonCheckedChange;
                }
            }
        }

        private void OnButtonCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!e.IsChecked)
            {
                return;
            }
            for (var i = 0; i < ChildCount; i++)
            {
                if (ButtonOf(GetChildAt(i)) is RadioButton other && other != sender)
                {
                    other.Checked = false;
                }
            }
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }

        private static RadioButton ButtonOf(View view)
        {
            switch (view)
            {
                case RadioButton button:
                    return button;
                case ViewGroup group:
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        if (ButtonOf(group.GetChildAt(i)) is RadioButton found)
                        {
                            return found;
                        }
                    }
                    return null;
                default:
                    return null;
            }
        }

        private sealed class DataSetObserverAction : DataSetObserver
        {
            private readonly Action action;

            public DataSetObserverAction(Action action)
            {
                this.action = action;
            }

            public override void OnChanged() => action();

            public override void OnInvalidated() => action();
        }
    }

    /// <summary>
    /// An image view showing ImageUrl: a local file path, or "res:name" for a drawable, loaded through the registered
    /// IMvxLocalFileImageLoader; DefaultImagePath is shown for no url, ErrorImagePath when loading fails.
    /// </summary>
    public class MvxImageView : ImageView
    {
        private string imageUrl;

        public MvxImageView(Context context)
            : base(context)
        {
        }

        public MvxImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected MvxImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string DefaultImagePath { get; set; }

        public string ErrorImagePath { get; set; }

        public string ImageUrl
        {
            get => imageUrl;
            set
            {
                if (imageUrl == value)
                {
                    return;
                }
                imageUrl = value;
                Show(string.IsNullOrEmpty(value) ? DefaultImagePath : value, value);
            }
        }

        private async void Show(string path, string forUrl)
        {
            if (string.IsNullOrEmpty(path))
            {
                SetImageBitmap(null);
                return;
            }
            MvxImage<Bitmap> image = null;
            try
            {
                // An http or https url is refused here and handled as a failed load, unlike
                // MvvmCross's MvxImageView, which downloads such images through the DownloadCache
                // plugin.
                if (path.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("only local files and res: drawables are loaded");
                }
                image = await Mvx.Resolve<IMvxLocalFileImageLoader<Bitmap>>().Load(path, true, 0, 0);
            }
            catch (Exception e)
            {
                MvxTrace.TaggedTrace(MvxTraceLevel.Warning, "MvxImageView", "Image {0} not loaded: {1}", path, e.Message);
                if (path != ErrorImagePath && !string.IsNullOrEmpty(ErrorImagePath) && imageUrl == forUrl)
                {
                    Show(ErrorImagePath, forUrl);
                }
                return;
            }
            void Apply()
            {
                if (imageUrl == forUrl)
                {
                    SetImageBitmap(image?.RawImage);
                }
            }
            if (Mvx.TryResolve<IMvxMainThreadDispatcher>(out var dispatcher))
            {
                dispatcher.RequestMainThreadAction(Apply);
            }
            else
            {
                Apply();
            }
        }
    }
}
