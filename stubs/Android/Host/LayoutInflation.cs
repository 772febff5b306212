// Part of the Android host stand-in: layout and menu inflation from the app's Resources/layout and Resources/menu XML.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// Builds views from layout XML. Tag mapping: a tag without dots is a type of that simple name in
    /// Android.Widget, Android.Views or Android.Webkit; a tag with dots is the loaded type whose full name
    /// matches it case-insensitively (android.support.v7.widget.RecyclerView, app custom views by their C# name);
    /// &lt;view class="..."&gt; names the class; &lt;include layout="@layout/x"/&gt; and &lt;merge&gt; work as on a phone.
    /// A view is created through its (Context, IAttributeSet) constructor when it has one, else (Context).
    /// </summary>
    public sealed class LayoutInflation
    {
        private static readonly string[] SimpleNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        private readonly AndroidHost host;
        /// <summary>
        /// The cache ignores case, so a tag that differs only in case from one already resolved
        /// gets the same type, whereas Android class names are case-sensitive.
        /// </summary>
        private readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal LayoutInflation(AndroidHost host)
        {
            this.host = host;
        }

        /// <summary>The managed type a layout tag names, or null.</summary>
        public Type ResolveTag(string tag) => types.GetOrAdd(tag, FindType);

        private Type FindType(string tag)
        {
            var assemblies = new List<Assembly> { typeof(View).Assembly };
            assemblies.AddRange(host.AppAssemblies);
            foreach (var app in host.AppAssemblies.ToArray())
            {
                foreach (var name in app.GetReferencedAssemblies())
                {
                    try
                    {
                        assemblies.Add(Assembly.Load(name));
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            assemblies = assemblies.Distinct().ToList();
            if (!tag.Contains('.'))
            {
                foreach (var ns in SimpleNamespaces)
                {
                    var t = typeof(View).Assembly.GetType(ns + "." + tag);
                    if (t != null && typeof(View).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
                return null;
            }
            var found = FindIn(assemblies, tag);
            if (found != null)
            {
                return found;
            }
            var dir = System.IO.Path.GetDirectoryName(host.AppAssembly.Location);
            if (dir == null || !System.IO.Directory.Exists(dir))
            {
                return null;
            }
            var more = new List<Assembly>();
            foreach (var file in System.IO.Directory.GetFiles(dir, "*.dll"))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    if (!assemblies.Any(a => a.GetName().Name == name.Name))
                    {
                        more.Add(Assembly.Load(name));
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is System.IO.IOException)
                {
                }
            }
            return FindIn(more, tag);
        }

        private static Type FindIn(IEnumerable<Assembly> assemblies, string tag)
        {
            foreach (var asm in assemblies)
            {
                Type[] all;
                try
                {
                    all = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    all = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var t in all)
                {
                    if (string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>Inflates a layout; a factory (LayoutInflater.Factory) is asked first for each view.</summary>
        public View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot, LayoutInflater.IFactory factory = null)
        {
            var resources = host.Resources;
            // Layouts from the android package are not read from XML here. A fixed view tree is
            // built instead, unlike Android, which inflates the framework's own layout file.
            if (resources.GetResourcePackageName(resource) == "android")
            {
                var builtIn = FrameworkLayout(context, resource);
                return Attach(builtIn, root, attachToRoot, null);
            }
            var doc = resources.LoadXml(resource);
            var element = doc.Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new Android.Views.InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                InflateChildren(context, element, root, factory);
                return root;
            }
            var attrs = new XmlAttributeSet(element);
            var view = CreateView(context, element, attrs, factory);
            InflateChildren(context, element, view, factory);
            view.PerformFinishInflate();
            return Attach(view, root, attachToRoot, attrs);
        }

        private static View Attach(View view, ViewGroup root, bool attachToRoot, XmlAttributeSet attrs)
        {
            // With a null root, this stub still gives the top view layout params built from its
            // XML attributes, whereas Android leaves them unset.
            if (root == null)
            {
                if (view.LayoutParameters == null && attrs != null)
                {
                    view.LayoutParameters = new ViewGroup.LayoutParams(view.Context, attrs);
                }
                return view;
            }
            var lp = attrs == null ? view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) : root.GenerateLayoutParams(attrs);
            if (attachToRoot)
            {
                root.AddView(view, lp);
                return root;
            }
            view.LayoutParameters = lp;
            return view;
        }

        private View FrameworkLayout(Context context, int resource)
        {
            // Only the listed list-item layouts become a CheckedTextView. SimpleListItem2 becomes
            // a vertical LinearLayout holding text1 and text2, and every other framework layout is
            // a single TextView with text1.
            switch (resource)
            {
                case Android.Resource.Layout.SimpleListItemSingleChoice:
                case Android.Resource.Layout.SimpleListItemMultipleChoice:
                case Android.Resource.Layout.SimpleListItemChecked:
                case Android.Resource.Layout.SimpleSpinnerDropDownItem:
                    return new CheckedTextView(context) { Id = Android.Resource.Id.Text1 };
                case Android.Resource.Layout.SimpleListItem2:
                    var two = new LinearLayout(context) { Orientation = Orientation.Vertical };
                    two.AddView(new TextView(context) { Id = Android.Resource.Id.Text1 });
                    two.AddView(new TextView(context) { Id = Android.Resource.Id.Text2 });
                    return two;
                default:
                    return new TextView(context) { Id = Android.Resource.Id.Text1 };
            }
        }

        private void InflateChildren(Context context, XElement element, View parent, LayoutInflater.IFactory factory)
        {
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                if (name == "requestFocus")
                {
                    parent.RequestFocus();
                    continue;
                }
                if (!(parent is ViewGroup group))
                {
                    throw new Android.Views.InflateException($"<{element.Name.LocalName}> is not a ViewGroup and cannot hold <{name}>");
                }
                if (name == "include")
                {
                    Include(context, child, group, factory);
                    continue;
                }
                if (name == "fragment")
                {
                    AddFragment(context, child, group);
                    continue;
                }
                var attrs = new XmlAttributeSet(child);
                var view = CreateView(context, child, attrs, factory);
                InflateChildren(context, child, view, factory);
                view.PerformFinishInflate();
                group.AddView(view, group.GenerateLayoutParams(attrs));
            }
        }

        private void Include(Context context, XElement include, ViewGroup parent, LayoutInflater.IFactory factory)
        {
            var layout = (string)include.Attribute("layout");
            var id = host.Resources.ResolveReference(layout);
            if (id == 0)
            {
                throw new Android.Views.InflateException("<include> names an unknown layout: " + layout);
            }
            var doc = host.Resources.LoadXml(id);
            if (doc.Root.Name.LocalName == "merge")
            {
                InflateChildren(context, doc.Root, parent, factory);
                return;
            }
            var view = Inflate(context, id, parent, false, factory);
            var includeAttrs = new XmlAttributeSet(include);
            if (includeAttrs.Get("id") is string includeId)
            {
                view.Id = host.Resources.ResolveReference(includeId);
            }
            switch (includeAttrs.Get("visibility"))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
                case "visible":
                    view.Visibility = ViewStates.Visible;
                    break;
            }
            var lp = includeAttrs.Get("layout_width") != null ? parent.GenerateLayoutParams(includeAttrs) : view.LayoutParameters;
            parent.AddView(view, lp ?? parent.GenerateLayoutParams(new XmlAttributeSet(doc.Root)));
        }

        /// <summary>A &lt;fragment android:name="..."&gt;: a frame with the tag's id holds the fragment's view.</summary>
        private void AddFragment(Context context, XElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(element);
            var className = attrs.Get("name") ?? (string)element.Attribute("class");
            // Android puts the fragment's own view in place of the tag, with the tag's id, and
            // requires an id or tag. Here a FrameLayout takes the id, or a generated one, and the
            // fragment is added to it through an ordinary transaction.
            var frame = new FrameLayout(context);
            frame.Id = attrs.Get("id") is string id ? host.Resources.ResolveReference(id) : View.GenerateViewId();
            parent.AddView(frame, parent.GenerateLayoutParams(attrs));
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className, false, true)).FirstOrDefault(t => t != null)
                ?? throw new Android.Views.InflateException("Fragment class not found: " + className);
            var fragment = (Android.Support.V4.App.Fragment)AndroidHost.Construct(type);
            var activity = context as Android.Support.V4.App.FragmentActivity ?? throw new Android.Views.InflateException("<fragment> needs a FragmentActivity");
            activity.SupportFragmentManager.BeginTransaction().Add(frame.Id, fragment, attrs.Get("tag")).Commit();
        }

        private View CreateView(Context context, XElement element, XmlAttributeSet attrs, LayoutInflater.IFactory factory)
        {
            var tag = element.Name.LocalName;
            if (tag == "view")
            {
                tag = (string)element.Attribute("class") ?? throw new Android.Views.InflateException("<view> without class");
            }
            return factory?.OnCreateView(tag, context, attrs) ?? CreateView(context, tag, attrs);
        }

        /// <summary>Creates the view a tag names, with its layout attributes (LayoutInflater.CreateView).</summary>
        public View CreateView(Context context, string tag, IAttributeSet attributes)
        {
            var attrs = (XmlAttributeSet)attributes;
            var type = ResolveTag(tag) ?? throw new Android.Views.InflateException("Binary XML: Error inflating class " + tag + " (no such view type is loaded)");
            View view;
            var withAttrs = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                if (withAttrs != null)
                {
                    view = (View)withAttrs.Invoke(new object[] { context, attrs });
                }
                else
                {
                    // Android needs the (Context, AttributeSet) constructor and fails without it.
                    // This stub falls back to a (Context) constructor and then copies the
                    // attributes onto the view.
                    var plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Context) }, null)
                        ?? throw new Android.Views.InflateException(type.FullName + " has no (Context, IAttributeSet) or (Context) constructor");
                    view = (View)plain.Invoke(new object[] { context });
                    attrs.ApplyTo(view);
                }
            }
            catch (TargetInvocationException e)
            {
                throw new Android.Views.InflateException("Binary XML: Error inflating class " + tag + ": " + e.InnerException?.Message, e.InnerException);
            }
            if (view.Context == null)
            {
                view.Context = context;
            }
            // android:onClick calls the context's method of that name (in Xamarin one it [Export]s).
            if (attrs.Get("onClick") is string handler)
            {
                // Android finds the onClick handler on the first click and fails then. This stub
                // finds it during inflation, only among public methods of the context's own type,
                // and throws at once.
                var method = context.GetType().GetMethod(handler, new[] { typeof(View) })
                    ?? throw new Android.Views.InflateException($"android:onClick: {context.GetType().Name} has no method {handler}(View)");
                view.Click += (s, e) => method.Invoke(context, new object[] { view });
            }
            return view;
        }

        // ---------------------------------------------------------------- menus

        public void InflateMenu(Context context, int menuRes, IMenu menu)
        {
            var doc = host.Resources.LoadXml(menuRes);
            AddItems(context, doc.Root, (Menu)menu, 0);
        }

        private void AddItems(Context context, XElement element, Menu menu, int groupId)
        {
            foreach (var child in element.Elements())
            {
                var attrs = new XmlAttributeSet(child);
                switch (child.Name.LocalName)
                {
                    case "group":
                        // Group attributes other than id, such as checkableBehavior, visible or
                        // enabled, are ignored here, whereas Android applies them to the group's
                        // items.
                        var gid = attrs.Get("id") is string g ? host.Resources.ResolveReference(g) : 0;
                        AddItems(context, child, menu, gid);
                        break;
                    case "item":
                        var id = attrs.Get("id") is string i ? host.Resources.ResolveReference(i) : 0;
                        var title = attrs.Get("title") is string t ? host.Resources.ResolveText(t) : null;
                        var order = attrs.GetAttributeIntValue(XmlAttributeSet.AndroidNs, "orderInCategory", 0);
                        var sub = child.Element("menu");
                        MenuItem item;
                        if (sub != null)
                        {
                            var subMenu = (SubMenu)menu.AddSubMenu(groupId, id, order, title);
                            AddItems(context, sub, subMenu, 0);
                            item = (MenuItem)subMenu.Item;
                        }
                        else
                        {
                            item = (MenuItem)menu.Add(groupId, id, order, title);
                        }
                        if (attrs.Get("icon") is string icon && host.Resources.ResolveReference(icon) is int iconId && iconId != 0)
                        {
                            item.SetIcon(iconId);
                        }
                        // These flags are read only as the literal strings "false" or "true", so a
                        // reference such as @bool/x is not resolved as it would be on Android, and
                        // showAsAction is not read at all.
                        if (attrs.Get("visible") == "false")
                        {
                            item.SetVisible(false);
                        }
                        if (attrs.Get("enabled") == "false")
                        {
                            item.SetEnabled(false);
                        }
                        if (attrs.Get("checkable") == "true")
                        {
                            item.SetCheckable(true);
                        }
                        if (attrs.Get("checked") == "true")
                        {
                            item.SetChecked(true);
                        }
                        if (attrs.Get("actionViewClass") is string viewClass)
                        {
                            item.ActionViewClass = viewClass;
                            var type = ResolveTag(viewClass) ?? throw new Android.Views.InflateException("Action view class not found: " + viewClass);
                            item.SetActionView((View)Activator.CreateInstance(type, context));
                        }
                        if (attrs.Get("actionLayout") is string actionLayout)
                        {
                            item.SetActionView(host.Resources.ResolveReference(actionLayout));
                        }
                        break;
                }
            }
        }
    }
}

namespace Android.Views
{
    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception is folded into the message text and not passed to the base, unlike
        /// Android's InflateException(String, Throwable), which keeps it as the cause.
        /// </summary>
        public InflateException(string message, Exception inner)
            : base(message + (inner == null ? "" : " ---> " + inner))
        {
        }
    }
}
