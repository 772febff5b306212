// Part of the Android host stand-in: Android.Content.Res.Resources, read from the app's Resources/ folder and its Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public Android.Views.LayoutDirection LayoutDirection { get; set; } = Android.Views.LayoutDirection.Ltr;
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        /// <summary>
        /// These screen and density numbers are fixed defaults here, unlike Android, where the
        /// system fills the configuration from the device.
        /// </summary>
        public int ScreenWidthDp { get; set; } = 360;
        public int ScreenHeightDp { get; set; } = 640;
        public int SmallestScreenWidthDp { get; set; } = 360;
        public int DensityDpi { get; set; } = 480;
        public float FontScale { get; set; } = 1f;
        public int UiMode { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        /// <summary>Resource-type names as Android writes them, keyed by the Resource nested-class name.</summary>
        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["Id"] = "id", ["Layout"] = "layout", ["String"] = "string", ["Drawable"] = "drawable", ["Color"] = "color",
            ["Dimension"] = "dimen", ["Style"] = "style", ["Menu"] = "menu", ["Mipmap"] = "mipmap", ["Raw"] = "raw",
            ["Animation"] = "anim", ["Animator"] = "animator", ["Attribute"] = "attr", ["Array"] = "array", ["Boolean"] = "bool",
            ["Integer"] = "integer", ["Xml"] = "xml", ["Font"] = "font", ["Plurals"] = "plurals", ["Interpolator"] = "interpolator",
            ["Transition"] = "transition",
        };

        private readonly Dictionary<int, (string package, string type, string name)> byId = new Dictionary<int, (string, string, string)>();
        private readonly Dictionary<string, int> byName = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, List<string>> arrays = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        private int nextDynamicId = 0x7F200000;

        private static Resources system;

        internal Resources(AndroidHost host, Type resourceType, string directory)
        {
            Host = host;
            Directory = directory;
            ResourceType = resourceType;
            AddIds(typeof(Android.Resource), "android", true);
            if (resourceType != null)
            {
                AddIds(resourceType, host?.PackageName ?? "app", false);
            }
            LoadValues();
        }

        private Resources()
        {
            AddIds(typeof(Android.Resource), "android", true);
        }

        internal AndroidHost Host { get; }

        /// <summary>The app's Resources folder (layout/, values/, drawable/, ...).</summary>
        public string Directory { get; }

        /// <summary>The app's Resource class the ids come from.</summary>
        public Type ResourceType { get; }

        /// <summary>
        /// Gives the running host's app resources when a host exists, unlike Android, where
        /// Resources.getSystem holds only framework resources.
        /// </summary>
        public static Resources System => AndroidHost.Current?.Resources ?? (system ??= new Resources());

        public DisplayMetrics DisplayMetrics => AndroidHost.DisplayMetrics;

        public Configuration Configuration { get; } = new Configuration();

        public Theme NewTheme() => new Theme(this);

        private void AddIds(Type resource, string package, bool framework)
        {
            foreach (var nested in resource.GetNestedTypes())
            {
                if (!TypeNames.TryGetValue(nested.Name, out var typeName))
                {
                    continue;
                }
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType != typeof(int))
                    {
                        continue;
                    }
                    var id = (int)field.GetValue(null);
                    var name = framework ? FrameworkName(field.Name) : field.Name;
                    byId[id] = (package, typeName, name);
                    byName[Key(package, typeName, name)] = id;
                }
            }
        }

        private static string FrameworkName(string pascal)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < pascal.Length; i++)
            {
                var c = pascal[i];
                if (char.IsUpper(c) && i > 0)
                {
                    sb.Append('_');
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        private static string Key(string package, string type, string name) => (package == "android" ? "android:" : "") + type + "/" + name.Replace('.', '_');

        private void LoadValues()
        {
            if (Directory == null || !global::System.IO.Directory.Exists(Directory))
            {
                return;
            }
            // Only the unqualified values folder is read, so values-night, values-fr and similar
            // folders are ignored, unlike Android, which picks qualified folders by the current
            // configuration.
            foreach (var dir in new[] { "values" })
            {
                var path = Path.Combine(Directory, dir);
                if (!global::System.IO.Directory.Exists(path))
                {
                    continue;
                }
                foreach (var file in global::System.IO.Directory.GetFiles(path, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                {
                    XDocument doc;
                    try
                    {
                        doc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                    }
                    catch (global::System.Xml.XmlException e)
                    {
                        Console.Error.WriteLine($"Resources: {file}: {e.Message}");
                        continue;
                    }
                    foreach (var e in doc.Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        if (name == null)
                        {
                            continue;
                        }
                        var type = e.Name.LocalName;
                        if (type == "item")
                        {
                            type = (string)e.Attribute("type") ?? "item";
                        }
                        switch (type)
                        {
                            case "string-array":
                            case "integer-array":
                            case "array":
                                arrays[Key(null, "array", name)] = e.Elements("item").Select(i => InnerText(i)).ToList();
                                break;
                            case "plurals":
                                foreach (var i in e.Elements("item"))
                                {
                                    values[Key(null, "plurals", name) + "#" + (string)i.Attribute("quantity")] = InnerText(i);
                                }
                                break;
                            case "style":
                                values[Key(null, "style", name)] = (string)e.Attribute("parent") ?? "";
                                break;
                            default:
                                values[Key(null, type, name)] = InnerText(e);
                                break;
                        }
                        EnsureId(type == "string-array" || type == "integer-array" ? "array" : type, name);
                    }
                }
            }
        }

        /// <summary>Text of a value element: markup kept as plain text, Android escapes and quotes undone.</summary>
        private static string InnerText(XElement e)
        {
            var raw = string.Concat(e.Nodes().Select(n => n is XText t ? t.Value : (n as XElement)?.Value ?? ""));
            return Unescape(raw);
        }

        internal static string Unescape(string raw)
        {
            if (raw == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            var quoted = false;
            var trimmed = raw.Trim();
            if (trimmed.Length >= 2 && trimmed[0] == '"' && trimmed[trimmed.Length - 1] == '"')
            {
                raw = trimmed.Substring(1, trimmed.Length - 2);
                quoted = true;
            }
            else
            {
                raw = Regex.Replace(trimmed, @"\s+", " ");
            }
            for (var i = 0; i < raw.Length; i++)
            {
                var c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    var n = raw[++i];
                    switch (n)
                    {
                        case 'n':
                            sb.Append('\n');
                            break;
                        case 't':
                            sb.Append('\t');
                            break;
                        case 'u' when i + 4 < raw.Length:
                            sb.Append((char)Convert.ToInt32(raw.Substring(i + 1, 4), 16));
                            i += 4;
                            break;
                        default:
                            sb.Append(n);
                            break;
                    }
                }
                else if (c == '"' && !quoted)
                {
                    continue;
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private int EnsureId(string type, string name)
        {
            var key = Key(null, type, name);
            if (!byName.TryGetValue(key, out var id))
            {
                id = nextDynamicId++;
                byName[key] = id;
                byId[id] = (Host?.PackageName ?? "app", type, name);
            }
            return id;
        }

        private (string package, string type, string name) Entry(int id)
        {
            if (byId.TryGetValue(id, out var e))
            {
                return e;
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        private string ValueKey(int id)
        {
            var e = Entry(id);
            return Key(e.package == "android" ? "android" : null, e.type, e.name);
        }

        // ---------------------------------------------------------------- names

        public string GetResourceName(int resid)
        {
            var e = Entry(resid);
            return e.package + ":" + e.type + "/" + e.name;
        }

        public string GetResourceEntryName(int resid) => Entry(resid).name;

        public string GetResourceTypeName(int resid) => Entry(resid).type;

        public string GetResourcePackageName(int resid) => Entry(resid).package;

        /// <summary>The id of a resource by name, or 0. Takes "name" with type and package, or "package:type/name".</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            var package = defPackage;
            var type = defType;
            var colon = name.IndexOf(':');
            if (colon >= 0)
            {
                package = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                type = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            if (type == null)
            {
                return 0;
            }
            var framework = package == "android";
            if (byName.TryGetValue(Key(framework ? "android" : null, type, name), out var id))
            {
                return id;
            }
            return 0;
        }

        /// <summary>The id an XML reference names ("@+id/x", "@string/y", "@android:id/z", "?attr/w"); new ids are made for "@+id/".</summary>
        internal int ResolveReference(string value)
        {
            if (string.IsNullOrEmpty(value) || (value[0] != '@' && value[0] != '?'))
            {
                return 0;
            }
            var create = value.StartsWith("@+");
            var body = value.Substring(create ? 2 : 1);
            var package = (string)null;
            var colon = body.IndexOf(':');
            if (colon >= 0)
            {
                package = body.Substring(0, colon);
                body = body.Substring(colon + 1);
            }
            var slash = body.IndexOf('/');
            if (slash < 0)
            {
                return 0;
            }
            var type = body.Substring(0, slash);
            var name = body.Substring(slash + 1);
            var framework = package == "android";
            if (byName.TryGetValue(Key(framework ? "android" : null, type, name), out var id))
            {
                return id;
            }
            if (create && !framework)
            {
                return EnsureId(type, name);
            }
            return 0;
        }

        /// <summary>A text attribute: "@string/x" gives the string, anything else is the literal with escapes undone.</summary>
        internal string ResolveText(string value)
        {
            if (value == null)
            {
                return null;
            }
            if (value.StartsWith("@string/") || value.StartsWith("@android:string/"))
            {
                var id = ResolveReference(value);
                return id == 0 ? value : GetString(id);
            }
            if (value.StartsWith("\\@") || value.StartsWith("\\?"))
            {
                return value.Substring(1);
            }
            return Unescape(value);
        }

        /// <summary>The id's name for listings: "name" for app ids, "android:name" for framework ids, else the number.</summary>
        public string IdName(int id)
        {
            if (id == -1 || id == 0)
            {
                return null;
            }
            if (byId.TryGetValue(id, out var e))
            {
                return e.package == "android" ? "android:" + e.name : e.name;
            }
            return "0x" + id.ToString("x");
        }

        // ---------------------------------------------------------------- values

        private string RawValue(int id)
        {
            var key = ValueKey(id);
            if (values.TryGetValue(key, out var v))
            {
                return v;
            }
            throw new NotFoundException("String resource ID #0x" + id.ToString("x") + " (" + key + ") has no value in values/*.xml");
        }

        private string Follow(string value, string type)
        {
            for (var depth = 0; depth < 10 && value != null && value.StartsWith("@"); depth++)
            {
                var id = ResolveReference(value);
                if (id == 0)
                {
                    break;
                }
                value = RawValue(id);
            }
            return value;
        }

        public string GetString(int id)
        {
            var e = Entry(id);
            // Framework strings are not read from any file here; see FrameworkString for the few
            // that get text.
            if (e.package == "android" && e.type == "string")
            {
                return FrameworkString(e.name);
            }
            return Follow(RawValue(id), "string");
        }

        /// <summary>
        /// Only ok, cancel, yes and no get English text, and any other framework string gives its
        /// own name, unlike Android, which returns the localized framework text.
        /// </summary>
        private static string FrameworkString(string name)
        {
            switch (name)
            {
                case "ok":
                    return "OK";
                case "cancel":
                    return "Cancel";
                case "yes":
                    return "Yes";
                case "no":
                    return "No";
                default:
                    return name;
            }
        }

        public string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat.Format(GetString(id), formatArgs?.Select(a => (object)a).ToArray());

        /// <summary>
        /// Markup inside the value was flattened when it was loaded, so this gives plain text,
        /// unlike Android's getText, which keeps styling spans such as bold or italic.
        /// </summary>
        public Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(GetString(id));

        public Java.Lang.ICharSequence GetTextFormatted(int id) => GetText(id);

        public string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs)
        {
            var key = ValueKey(id);
            // Only "one" (for exactly 1) and "other" are chosen, unlike Android, which applies the
            // locale's plural rules and can also pick zero, two, few or many.
            var q = quantity == 1 ? "one" : "other";
            if (!values.TryGetValue(key + "#" + q, out var text) && !values.TryGetValue(key + "#other", out text))
            {
                throw new NotFoundException("Plural resource ID #0x" + id.ToString("x"));
            }
            return JavaFormat.Format(text, formatArgs?.Select(a => (object)a).ToArray());
        }

        public string[] GetStringArray(int id)
        {
            var e = Entry(id);
            if (arrays.TryGetValue(Key(null, "array", e.name), out var list))
            {
                return list.Select(v => Follow(v, "string")).ToArray();
            }
            throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));
        }

        public Java.Lang.ICharSequence[] GetTextArray(int id) => GetStringArray(id).Select(s => (Java.Lang.ICharSequence)new Java.Lang.String(s)).ToArray();

        public int[] GetIntArray(int id) => GetStringArray(id).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        public bool GetBoolean(int id) => string.Equals(Follow(RawValue(id), "bool"), "true", StringComparison.OrdinalIgnoreCase);

        public int GetInteger(int id) => int.Parse(Follow(RawValue(id), "integer"), CultureInfo.InvariantCulture);

        public Color GetColor(int id)
        {
            var e = Entry(id);
            if (e.package == "android")
            {
                return FrameworkColor(e.name);
            }
            var key = ValueKey(id);
            if (values.TryGetValue(key, out var v))
            {
                return ParseColor(Follow(v, "color"));
            }
            var list = GetColorStateList(id);
            return new Color(list.DefaultColor);
        }

        /// <summary>
        /// The theme is ignored here, unlike Android, which uses it to resolve theme attribute
        /// references inside the colour.
        /// </summary>
        public Color GetColor(int id, Theme theme) => GetColor(id);

        /// <summary>
        /// Only black, white and transparent are known; any other framework colour gives black,
        /// unlike Android, which returns that colour's real value.
        /// </summary>
        private static Color FrameworkColor(string name)
        {
            switch (name)
            {
                case "black":
                    return Color.Black;
                case "white":
                    return Color.White;
                case "transparent":
                    return Color.Transparent;
                default:
                    return Color.Black;
            }
        }

        internal Color ParseColor(string value)
        {
            if (value == null)
            {
                return Color.Transparent;
            }
            if (value.StartsWith("@"))
            {
                var id = ResolveReference(value);
                return id == 0 ? Color.Transparent : GetColor(id);
            }
            return Color.ParseColor(value);
        }

        public ColorStateList GetColorStateList(int id)
        {
            var key = ValueKey(id);
            if (values.TryGetValue(key, out var v))
            {
                return ColorStateList.ValueOf(ParseColor(Follow(v, "color")));
            }
            var file = FindFile("color", Entry(id).name);
            if (file == null)
            {
                throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
            }
            var doc = XDocument.Load(file);
            var states = new List<int[]>();
            var colors = new List<int>();
            foreach (var item in doc.Root.Elements("item"))
            {
                var color = item.Attribute(XName.Get("color", XmlAttributeSet.AndroidNs))?.Value;
                var stateIds = new List<int>();
                foreach (var a in item.Attributes().Where(a => a.Name.NamespaceName == XmlAttributeSet.AndroidNs && a.Name.LocalName.StartsWith("state_")))
                {
                    var attrId = GetIdentifier(a.Name.LocalName, "attr", "android");
                    stateIds.Add(a.Value == "true" ? attrId : -attrId);
                }
                states.Add(stateIds.ToArray());
                colors.Add(ParseColor(color).ToArgb());
            }
            return new ColorStateList(states.ToArray(), colors.ToArray());
        }

        /// <summary>
        /// The theme is ignored, as in the GetColor overload that takes one.
        /// </summary>
        public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);

        /// <summary>A dimension in pixels ("16dp", "14sp", "2px", "@dimen/x"); null when the text is not one.</summary>
        internal float? ParseDimension(string value)
        {
            if (value == null)
            {
                return null;
            }
            if (value.StartsWith("@"))
            {
                var id = ResolveReference(value);
                return id == 0 ? (float?)null : GetDimension(id);
            }
            var m = Regex.Match(value.Trim(), @"^(-?[0-9]*\.?[0-9]+)\s*(dp|dip|sp|px|pt|in|mm)?$");
            if (!m.Success)
            {
                return null;
            }
            var number = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (m.Groups[2].Value)
            {
                case "dp":
                case "dip":
                    return TypedValue.ApplyDimension(ComplexUnitType.Dip, number, DisplayMetrics);
                case "sp":
                    return TypedValue.ApplyDimension(ComplexUnitType.Sp, number, DisplayMetrics);
                case "pt":
                    return TypedValue.ApplyDimension(ComplexUnitType.Pt, number, DisplayMetrics);
                case "in":
                    return TypedValue.ApplyDimension(ComplexUnitType.In, number, DisplayMetrics);
                case "mm":
                    return TypedValue.ApplyDimension(ComplexUnitType.Mm, number, DisplayMetrics);
                default:
                    return number;
            }
        }

        public float GetDimension(int id)
        {
            var v = Follow(RawValue(id), "dimen");
            return ParseDimension(v) ?? throw new NotFoundException("Dimension resource ID #0x" + id.ToString("x") + " is not a dimension: " + v);
        }

        /// <summary>
        /// Only rounds, unlike Android, which also makes any non-zero size at least one pixel.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

        public int GetDimensionPixelOffset(int id) => (int)GetDimension(id);

        // ---------------------------------------------------------------- files

        /// <summary>The file of a resource in its type's folder (layout/x.xml, drawable/x.png, ...), or null.</summary>
        internal string FindFile(string type, string name)
        {
            if (Directory == null || !global::System.IO.Directory.Exists(Directory))
            {
                return null;
            }
            // Qualified folders such as drawable-hdpi do match, but the shortest folder name is
            // searched first instead of the best match for the configuration that Android chooses.
            foreach (var dir in global::System.IO.Directory.GetDirectories(Directory).OrderBy(d => d.Length))
            {
                var dirName = Path.GetFileName(dir);
                if (dirName != type && !dirName.StartsWith(type + "-"))
                {
                    continue;
                }
                foreach (var file in global::System.IO.Directory.GetFiles(dir))
                {
                    var fileName = Path.GetFileName(file);
                    var stem = fileName.EndsWith(".9.png") ? fileName.Substring(0, fileName.Length - 6) : Path.GetFileNameWithoutExtension(fileName);
                    if (string.Equals(stem, name, StringComparison.OrdinalIgnoreCase) || string.Equals(stem.Replace('.', '_'), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        /// <summary>The file behind a resource id (layout/x.xml, drawable/y.png, ...), or null (host use).</summary>
        public string FileOf(int id) => FindFile(id);

        internal string FindFile(int id)
        {
            var e = Entry(id);
            return FindFile(e.type, e.name);
        }

        /// <summary>The XML of a layout, menu or xml resource.</summary>
        internal XDocument LoadXml(int id)
        {
            var file = FindFile(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + GetResourceName(id) + ") has no file under " + Directory);
            return XDocument.Load(file);
        }

        public global::System.IO.Stream OpenRawResource(int id)
        {
            var file = FindFile(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return File.OpenRead(file);
        }

        public AssetFileDescriptor OpenRawResourceFd(int id) => new AssetFileDescriptor(FindFile(id));

        public global::System.Xml.XmlReader GetXml(int id) => global::System.Xml.XmlReader.Create(FindFile(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x")));

        /// <summary>A drawable: PNG/JPEG files decode to a BitmapDrawable (an undecodable placeholder gives a blank 24dp one); colours give a ColorDrawable; shape XML a GradientDrawable.</summary>
        public Drawable GetDrawable(int id)
        {
            var e = Entry(id);
            var key = ValueKey(id);
            if (values.TryGetValue(key, out var v) && v.StartsWith("#"))
            {
                return new ColorDrawable(Color.ParseColor(v)) { SourceName = e.name };
            }
            var file = FindFile(e.type, e.name);
            if (file == null)
            {
                // A framework drawable with no file gives a transparent ColorDrawable here, where
                // Android returns the framework's own image.
                if (e.package == "android")
                {
                    return new ColorDrawable(Color.Transparent) { SourceName = "android:" + e.name };
                }
                throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x") + " (" + e.type + "/" + e.name + ") has no file");
            }
            if (file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                var root = XDocument.Load(file).Root?.Name.LocalName;
                Drawable d;
                // Only the root element name is read: a shape gives a GradientDrawable with none
                // of the element's attributes or children applied, and a layer-list gives an empty
                // LayerDrawable, unlike Android, which inflates the whole drawable.
                switch (root)
                {
                    case "shape":
                        d = new GradientDrawable();
                        break;
                    case "layer-list":
                        d = new LayerDrawable(new Drawable[0]);
                        break;
                    default:
                        d = new Drawable();
                        break;
                }
                d.SourceName = e.name;
                return d;
            }
            return new BitmapDrawable(this, DecodeBitmap(id)) { SourceName = e.name };
        }

        /// <summary>
        /// The theme is ignored, as in the GetColor overload that takes one.
        /// </summary>
        public Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);

        /// <summary>Decodes a drawable file; a placeholder that does not decode gives a blank 24dp bitmap.</summary>
        internal Bitmap DecodeBitmap(int id)
        {
            var file = FindFile(id);
            if (file != null && !file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                var bytes = File.ReadAllBytes(file);
                if (bytes.Length > 0)
                {
                    var decoded = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                    if (decoded != null)
                    {
                        return decoded;
                    }
                }
            }
            var size = (int)(24 * DisplayMetrics.Density);
            return Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);
        }

        public sealed class Theme : Java.Lang.Object
        {
            private readonly Resources resources;

            internal Theme(Resources resources)
            {
                this.resources = resources;
            }

            public Resources Resources => resources;

            /// <summary>Theme attributes: actionBarSize is 56dp; colours and others are not themed here.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                if (resid == Android.Resource.Attribute.ActionBarSize || (resources.byId.TryGetValue(resid, out var e) && e.name == "actionBarSize"))
                {
                    outValue.Data = (int)(56 * AndroidHost.DisplayMetrics.Density);
                    outValue.Type = 5;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Empty body: the style is not applied, unlike Android, which copies the style's
            /// attributes into the theme.
            /// </summary>
            public void ApplyStyle(int resId, bool force)
            {
            }

            /// <summary>
            /// The attributes are not looked up in this theme before the TypedArray is built,
            /// unlike Android, which fills each one from the theme's styles.
            /// </summary>
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(null, attrs);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException()
            {
            }

            public NotFoundException(string name)
                : base(name)
            {
            }
        }
    }

    /// <summary>Java's String.format for the patterns resource strings use (%s, %d, %1$s, %.2f, %%).</summary>
    internal static class JavaFormat
    {
        public static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return null;
            }
            args ??= new object[0];
            var next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([sSdfxXcbBeE%n])", m =>
            {
                var conv = m.Groups[5].Value;
                if (conv == "%")
                {
                    return "%";
                }
                if (conv == "n")
                {
                    return "\n";
                }
                var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                var arg = index < args.Length ? Unwrap(args[index]) : null;
                string text;
                switch (conv)
                {
                    case "d":
                        text = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(m.Groups[2].Value.Contains(",") ? "N0" : "D", CultureInfo.InvariantCulture);
                        break;
                    case "f":
                    case "e":
                    case "E":
                        var precision = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 6;
                        // Conversion e also goes through .NET's "E" specifier, so %.2e of 1.5
                        // gives 1.50E+000 here where Java gives 1.50e+00.
                        text = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString((conv == "f" ? "F" : "E") + precision, CultureInfo.InvariantCulture);
                        break;
                    case "x":
                    case "X":
                        // The value is widened to 64 bits first, so an Integer of -1 gives
                        // ffffffffffffffff, where Java's %x gives ffffffff.
                        text = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(conv == "x" ? "x" : "X");
                        break;
                    case "b":
                    case "B":
                        text = arg == null ? "false" : arg is bool b ? (b ? "true" : "false") : "true";
                        break;
                    case "c":
                        text = Convert.ToChar(arg).ToString();
                        break;
                    default:
                        text = arg?.ToString() ?? "null";
                        if (m.Groups[4].Success && text.Length > int.Parse(m.Groups[4].Value))
                        {
                            text = text.Substring(0, int.Parse(m.Groups[4].Value));
                        }
                        if (conv == "S")
                        {
                            text = text.ToUpperInvariant();
                        }
                        break;
                }
                if (m.Groups[3].Success)
                {
                    var width = int.Parse(m.Groups[3].Value);
                    text = m.Groups[2].Value.Contains("-") ? text.PadRight(width) : text.PadLeft(width, m.Groups[2].Value.Contains("0") ? '0' : ' ');
                }
                return text;
            });
        }

        private static object Unwrap(object o)
        {
            switch (o)
            {
                case Java.Lang.Integer i:
                    return i.Value;
                case Java.Lang.Long l:
                    return l.Value;
                case Java.Lang.Double d:
                    return d.Value;
                case Java.Lang.Float f:
                    return f.Value;
                case Java.Lang.Boolean b:
                    return b.Value;
                default:
                    return o;
            }
        }
    }
}
