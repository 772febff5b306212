// Part of the Android host stand-in: Android.Util (attribute sets from layout XML, TypedValue, DisplayMetrics, Log).
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Runtime;
using Android.Views;

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
        int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);
        int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
    }

    /// <summary>The attributes of one layout XML element, as the host's inflater hands them to a view.</summary>
    public sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";

        private readonly List<XAttribute> attributes;

        internal XmlAttributeSet(XElement element)
        {
            Element = element;
            attributes = new List<XAttribute>();
            foreach (var a in element.Attributes())
            {
                if (!a.IsNamespaceDeclaration)
                {
                    attributes.Add(a);
                }
            }
        }

        public XElement Element { get; }

        public int AttributeCount => attributes.Count;

        public string GetAttributeName(int index) => attributes[index].Name.LocalName;

        public string GetAttributeValue(int index) => attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string name)
        {
            foreach (var a in attributes)
            {
                if (a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))
                {
                    return a.Value;
                }
            }
            return null;
        }

        public const string ToolsNs = "http://schemas.android.com/tools";

        /// <summary>An android: attribute, else an app: (res-auto) or unqualified one of that local name; tools: attributes are left out.</summary>
        public string Get(string name)
        {
            var value = GetAttributeValue(AndroidNs, name);
            if (value != null)
            {
                return value;
            }
            foreach (var a in attributes)
            {
                if (a.Name.LocalName == name && a.Name.NamespaceName != ToolsNs)
                {
                    return a.Value;
                }
            }
            return null;
        }

        public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue)
        {
            var v = GetAttributeValue(namespaceUri, attribute);
            return v == null ? defaultValue : string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
        }

        public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue)
        {
            var v = GetAttributeValue(namespaceUri, attribute);
            // Only plain decimal text parses here, so a value such as 0x10 or #ff gives the
            // default, whereas Android's XML attribute parser also reads hex and # forms.
            return v != null && int.TryParse(v, out var i) ? i : defaultValue;
        }

        public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
        {
            var v = GetAttributeValue(namespaceUri, attribute);
            if (v == null || AndroidHost.Current == null)
            {
                return defaultValue;
            }
            var id = AndroidHost.Current.Resources.ResolveReference(v);
            return id == 0 ? defaultValue : id;
        }

        internal int GetDimensionAttribute(string name, int defaultValue)
        {
            var v = Get(name);
            if (v == null)
            {
                return defaultValue;
            }
            if (v == "match_parent" || v == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            if (v == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            return AndroidHost.Current?.Resources.ParseDimension(v) is float f ? (int)f : defaultValue;
        }

        /// <summary>Sets the common view attributes: id, visibility, enabled, text, hint, checked.</summary>
        internal void ApplyTo(View view)
        {
            var resources = AndroidHost.Current?.Resources;
            var id = Get("id");
            if (id != null && resources != null)
            {
                view.Id = resources.ResolveReference(id);
            }
            switch (Get("visibility"))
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
            if (Get("enabled") is string enabled)
            {
                view.Enabled = enabled != "false";
            }
            if (Get("clickable") is string clickable)
            {
                view.Clickable = clickable == "true";
            }
            if (Get("tag") is string tag)
            {
                view.Tag = resources?.ResolveText(tag) ?? tag;
            }
            if (Get("contentDescription") is string cd)
            {
                view.ContentDescription = resources?.ResolveText(cd) ?? cd;
            }
            if (view is Android.Widget.TextView tv)
            {
                if (Get("autoLink") == "email")
                {
                    tv.AutoLinkMask = Android.Text.Util.MatchOptions.EmailAddresses;
                }
                if (Get("text") is string text)
                {
                    tv.Text = resources?.ResolveText(text) ?? text;
                }
                if (Get("hint") is string hint)
                {
                    tv.Hint = resources?.ResolveText(hint) ?? hint;
                }
                if (Get("inputType") is string inputType)
                {
                    tv.InputType = Android.Text.InputTypesParser.Parse(inputType);
                }
            }
            if (view is Android.Widget.CompoundButton cb && Get("checked") is string check)
            {
                cb.Checked = check == "true";
            }
            if (view is Android.Widget.CheckedTextView ctv && Get("checked") is string check2)
            {
                ctv.Checked = check2 == "true";
            }
            if (view is Android.Widget.LinearLayout ll && Get("orientation") is string orientation)
            {
                ll.Orientation = orientation == "vertical" ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;
            }
            if (Get("background") is string background)
            {
                if (background.StartsWith("#"))
                {
                    view.SetBackgroundColor(Android.Graphics.Color.ParseColor(background));
                }
                else if (resources?.ResolveReference(background) is int bid && bid != 0)
                {
                    view.SetBackgroundResource(bid);
                }
            }
            if (view is Android.Widget.ImageView iv && Get("src") is string src && resources != null)
            {
                var rid = resources.ResolveReference(src);
                if (rid != 0)
                {
                    iv.SetImageResource(rid);
                }
            }
            if (view is Android.Widget.ProgressBar pb)
            {
                if (Get("max") is string max && int.TryParse(max, out var m))
                {
                    pb.Max = m;
                }
                if (Get("progress") is string p && int.TryParse(p, out var pv))
                {
                    pb.Progress = pv;
                }
            }
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        public void SetTo(DisplayMetrics o)
        {
            WidthPixels = o.WidthPixels;
            HeightPixels = o.HeightPixels;
            Density = o.Density;
            ScaledDensity = o.ScaledDensity;
            DensityDpi = o.DensityDpi;
            Xdpi = o.Xdpi;
            Ydpi = o.Ydpi;
        }
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
        public int ResourceId { get; set; }
        public int Type { get; set; }
        public string String { get; set; }

        public static float ApplyDimension([GeneratedEnum] ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In:
                    return value * metrics.Xdpi;
                case ComplexUnitType.Mm:
                    return value * metrics.Xdpi / 25.4f;
                default:
                    return value;
            }
        }

        /// <summary>
        /// Returns data unchanged, whereas Android decodes it as a packed complex value (mantissa,
        /// radix and unit) and scales it by metrics, so passing real complex data gives a raw int
        /// here.
        /// </summary>
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics) => data;

        /// <summary>
        /// Like ComplexToDimensionPixelSize, this does no decoding or scaling, unlike Android.
        /// </summary>
        public static float ComplexToDimension(int data, DisplayMetrics metrics) => data;
    }

    public static class Log
    {
        /// <summary>
        /// Always returns 0, whereas Android's Log methods return the number of bytes written.
        /// Output goes to the console's error stream, and only when the host turns console logging
        /// on, not to a system log.
        /// </summary>
        private static int Write(string level, string tag, string msg)
        {
            if (AndroidHost.Current?.LogToConsole ?? false)
            {
                Console.Error.WriteLine($"{level}/{tag}: {msg}");
            }
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, string.Format(format, args));
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(format, args));
        public static int Error(string tag, Java.Lang.Throwable tr, string msg) => Write("E", tag, msg + " " + tr);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Info(string tag, string format, params object[] args) => Write("I", tag, string.Format(format, args));
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Warn(string tag, string format, params object[] args) => Write("W", tag, string.Format(format, args));
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Wtf(string tag, string msg) => Write("F", tag, msg);
    }
}
