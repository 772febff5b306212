// Part of the Android host stand-in: ColorStateList, TypedArray, assets, the package manager and the content resolver.
using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] states;
        private readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states;
            this.colors = colors;
        }

        public int DefaultColor => colors.Length == 0 ? 0 : colors[colors.Length - 1];

        /// <summary>
        /// Only the number of entries counts here, so a list with one entry is never stateful,
        /// while Android calls a list stateful when its first state spec is non-empty.
        /// </summary>
        public bool IsStateful => states.Length > 1;

        public int GetColorForState(int[] stateSet, Color defaultColor)
        {
            for (var i = 0; i < states.Length; i++)
            {
                var spec = states[i];
                var match = spec.All(s => s > 0 ? stateSet.Contains(s) : !stateSet.Contains(-s));
                if (match)
                {
                    return colors[i];
                }
            }
            return defaultColor.ToArgb();
        }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });

        public ColorStateList WithAlpha(int alpha) => new ColorStateList(states, colors.Select(c => (c & 0x00ffffff) | (alpha << 24)).ToArray());

        public override string ToString() => "ColorStateList{" + string.Join(",", colors.Select(c => "#" + ((uint)c).ToString("X8"))) + "}";
    }

    /// <summary>Styled attributes of a custom view: the values its layout XML set, looked up by attribute id.</summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly IAttributeSet set;
        private readonly int[] attrs;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            this.set = set;
            this.attrs = attrs ?? new int[0];
        }

        public int Length() => attrs.Length;

        private string Raw(int index)
        {
            if (!(set is XmlAttributeSet xml) || index < 0 || index >= attrs.Length || AndroidHost.Current == null)
            {
                return null;
            }
            string name;
            try
            {
                name = AndroidHost.Current.Resources.GetResourceEntryName(attrs[index]);
            }
            catch (Resources.NotFoundException)
            {
                return null;
            }
            return xml.Get(name);
        }

        public bool HasValue(int index) => Raw(index) != null;

        public string GetString(int index) => Raw(index) is string s ? AndroidHost.Current.Resources.ResolveText(s) : null;

        public Java.Lang.ICharSequence GetText(int index) => GetString(index) is string s ? new Java.Lang.String(s) : null;

        public bool GetBoolean(int index, bool defValue) => Raw(index) is string s ? s == "true" : defValue;

        public int GetInt(int index, int defValue) => Raw(index) is string s && int.TryParse(s, out var i) ? i : defValue;

        public int GetInteger(int index, int defValue) => GetInt(index, defValue);

        public float GetFloat(int index, float defValue) => Raw(index) is string s && float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defValue;

        public Color GetColor(int index, Color defValue) => Raw(index) is string s ? AndroidHost.Current.Resources.ParseColor(s) : defValue;

        public Color GetColor(int index, int defValue) => GetColor(index, new Color(defValue));

        public float GetDimension(int index, float defValue) => Raw(index) is string s ? AndroidHost.Current.Resources.ParseDimension(s) ?? defValue : defValue;

        /// <summary>
        /// Truncates toward zero, so 2.6 gives 2 here; Android rounds to the nearest pixel, giving
        /// 3, and turns a non-zero value that would round to 0 into 1 or -1.
        /// </summary>
        public int GetDimensionPixelSize(int index, int defValue) => (int)GetDimension(index, defValue);

        public int GetDimensionPixelOffset(int index, int defValue) => (int)GetDimension(index, defValue);

        public int GetResourceId(int index, int defValue) => Raw(index) is string s && AndroidHost.Current.Resources.ResolveReference(s) is int id && id != 0 ? id : defValue;

        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => GetResourceId(index, 0) is int id && id != 0 ? AndroidHost.Current.Resources.GetDrawable(id) : null;

        public int GetLayoutDimension(int index, int defValue) => (set as XmlAttributeSet)?.GetDimensionAttribute(AndroidHost.Current.Resources.GetResourceEntryName(attrs[index]), defValue) ?? defValue;

        /// <summary>
        /// Does nothing in this stub, so the array keeps working after recycling; Android hands it
        /// back for reuse and throws if it is recycled twice.
        /// </summary>
        public void Recycle()
        {
        }
    }

    /// <summary>The app's Assets folder (next to the app assembly).</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        private readonly string root;

        internal AssetManager(string root)
        {
            this.root = root;
        }

        internal bool Exists(string path) => File.Exists(Path.Combine(root, path));

        public Stream Open(string fileName)
        {
            var path = Path.Combine(root, fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var dir = Path.Combine(root, path ?? "");
            return Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).ToArray() : new string[0];
        }

        /// <summary>
        /// Never checks that the file exists; Android's openFd throws FileNotFoundException for an
        /// asset that is missing or stored compressed.
        /// </summary>
        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(Path.Combine(root, fileName));
    }

    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public long Length => Path != null && File.Exists(Path) ? new FileInfo(Path).Length : -1;

        public void Close()
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        FullSensor = 10,
        Locked = 14,
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Locale = 4,
        Touchscreen = 8,
        Keyboard = 16,
        KeyboardHidden = 32,
        Navigation = 64,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        LayoutDirection = 8192,
        FontScale = 1073741824,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Receivers = 2,
        Services = 4,
        Providers = 8,
        Instrumentation = 16,
        Intents = 32,
        Signatures = 64,
        ResolvedFilter = 64,
        MetaData = 128,
        Gids = 256,
        Permissions = 4096,
        MatchDefaultOnly = 65536,
    }

    public class PackageItemInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
        public Bundle MetaData { get; set; }
    }

    public class ActivityInfo : PackageItemInfo
    {
        public ApplicationInfo ApplicationInfo { get; set; }
        public string TargetActivity { get; set; }
    }

    public class ApplicationInfo : PackageItemInfo
    {
        public string DataDir { get; set; }
        public string SourceDir { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class Signature : Java.Lang.Object
    {
        private readonly byte[] bytes;

        public Signature(byte[] signature)
        {
            bytes = signature;
        }

        public byte[] ToByteArray() => (byte[])bytes.Clone();

        public string ToCharsString() => BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode => VersionCode;
        public long FirstInstallTime { get; set; }
        public long LastUpdateTime { get; set; }
        public Signature[] Signatures { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    /// <summary>This app and the other apps the device installed. The app's version comes from the app assembly.</summary>
    public class PackageManager : Java.Lang.Object
    {
        private readonly AndroidHost host;

        internal PackageManager(AndroidHost host)
        {
            this.host = host;
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (host.InstalledApp(packageName) is OtherApp other)
            {
                return new PackageInfo
                {
                    PackageName = packageName,
                    ApplicationInfo = new ApplicationInfo { PackageName = packageName },
                    Signatures = (flags & PackageInfoFlags.Signatures) != 0 ? new[] { new Signature(other.Certificate) } : null,
                };
            }
            if (packageName != host.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            var version = host.AppAssembly.GetName().Version ?? new Version(1, 0);
            var installed = File.GetCreationTimeUtc(host.AppAssembly.Location);
            var info = new PackageInfo
            {
                PackageName = packageName,
                VersionName = version.ToString(3),
                VersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(0, version.Build),
                FirstInstallTime = new DateTimeOffset(installed).ToUnixTimeMilliseconds(),
                LastUpdateTime = new DateTimeOffset(File.GetLastWriteTimeUtc(host.AppAssembly.Location)).ToUnixTimeMilliseconds(),
                ApplicationInfo = new ApplicationInfo { PackageName = packageName, DataDir = host.DataDir, SourceDir = host.AppAssembly.Location },
            };
            if ((flags & PackageInfoFlags.Signatures) != 0)
            {
                info.Signatures = new[] { new Signature(SigningKey()) };
            }
            return info;
        }

        /// <summary>This install's signing certificate stand-in: random bytes made once and kept in the data folder.</summary>
        private byte[] SigningKey()
        {
            var path = Path.Combine(host.DataDir, "package-signature.bin");
            if (!File.Exists(path))
            {
                File.WriteAllBytes(path, System.Security.Cryptography.RandomNumberGenerator.GetBytes(64));
            }
            return File.ReadAllBytes(path);
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, flags).ApplicationInfo;

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (host.InstalledApp(packageName) != null)
            {
                var launch = new Intent(Intent.ActionMain);
                launch.AddCategory(Intent.CategoryLauncher);
                return launch.SetClassName(packageName, packageName + ".Launcher");
            }
            if (packageName != host.PackageName)
            {
                return null;
            }
            var launcher = host.FindTypes<Activity>().FirstOrDefault(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
            if (launcher == null)
            {
                return null;
            }
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.SetClassName(packageName, launcher.FullName);
            intent.ComponentType = launcher;
            return intent;
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var type = host.ResolveActivityType(intent);
            var list = new List<ResolveInfo>();
            if (type != null)
            {
                list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { Name = type.FullName, PackageName = host.PackageName } });
            }
            else if (intent.Action == Intent.ActionView && host.ProviderFor(intent.Data) != null)
            {
                // The phone's file viewer shows files that apps hand out through their content providers.
                list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { Name = "Viewer", PackageName = "com.android.documentsui" } });
            }
            else if (intent.Action == Intent.ActionView && intent.Data?.Scheme == "otpauth")
            {
                // The phone's authenticator app takes otpauth: links.
                list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { Name = "Authenticator", PackageName = "com.example.authenticator" } });
            }
            else if (Array.IndexOf(AndroidHost.PickActions, intent.Action) >= 0)
            {
                // The phone's picker and camera take picks and captures (the device's pick answers them).
                list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { Name = intent.Action, PackageName = "com.android.documentsui" } });
            }
            else if (host.OtherAppFor(intent) is OtherApp other)
            {
                var application = new ApplicationInfo { PackageName = other.PackageName };
                list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { Name = intent.Action, PackageName = other.PackageName, ApplicationInfo = application } });
            }
            return list;
        }

        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags) => QueryIntentActivities(intent, flags).FirstOrDefault();

        internal ComponentName ResolveActivityComponent(Intent intent)
        {
            var type = host.ResolveActivityType(intent);
            // The phone's camera takes captures; the device's pick answers them.
            if (type == null && (intent.Action == Android.Provider.MediaStore.ActionImageCapture || intent.Action == Android.Provider.MediaStore.ActionVideoCapture))
            {
                return new ComponentName("com.android.camera", "com.android.camera.Camera");
            }
            return type == null ? null : new ComponentName(host.PackageName, type.FullName);
        }

        /// <summary>
        /// Grants every permission to every package, even one that is not installed; Android
        /// returns Denied when the package does not hold the permission.
        /// </summary>
        public Permission CheckPermission(string permName, string pkgName) => Permission.Granted;

        /// <summary>
        /// Reports no feature at all, whatever the name; Android answers according to the device.
        /// </summary>
        public bool HasSystemFeature(string name) => false;

        /// <summary>
        /// Gives null for any name; Android throws IllegalArgumentException for a package that is
        /// not installed.
        /// </summary>
        public string GetInstallerPackageName(string packageName) => null;
    }
}

namespace Android.Content
{
    /// <summary>The phone book and the media store are the content providers installed; file and resource URIs open.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeContent = "content";
        public const string SchemeFile = "file";
        public const string SchemeAndroidResource = "android.resource";

        private readonly AndroidHost host;

        internal ContentResolver(AndroidHost host)
        {
            this.host = host;
        }

        /// <summary>Opens file:// URIs and content URIs the host's FileProvider handed out.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = host.ProviderFor(uri) is ContentProvider provider ? provider.OpenFile(uri, "r")?.Path : LocalPath(uri);
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(uri?.ToString());
            }
            return File.OpenRead(path);
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var path = LocalPath(uri) ?? throw new Java.IO.FileNotFoundException(uri?.ToString());
            return File.Create(path);
        }

        internal string LocalPath(Android.Net.Uri uri)
        {
            if (uri == null)
            {
                return null;
            }
            if (uri.Scheme == SchemeFile || uri.Scheme == null)
            {
                return uri.Path;
            }
            if (uri.Scheme == SchemeContent)
            {
                return uri.Authority != "media" ? Android.Support.V4.Content.FileProvider.PathFor(uri) : long.TryParse(uri.LastPathSegment, out var id) ? MediaPath(id) : null;
            }
            return null;
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (uri?.Authority == "com.android.contacts")
            {
                return PhoneBook(uri, projection ?? new string[0], selection);
            }
            if (host.ProviderFor(uri) is ContentProvider provider)
            {
                return provider.Query(uri, projection, selection, selectionArgs, sortOrder);
            }
            if (uri?.Authority == "media" && uri.PathSegments.Count == 3)
            {
                return MediaStore(uri.PathSegments[1] == "images" ? "image/" : "video/", projection ?? new string[0]);
            }
            var path = LocalPath(uri);
            if (path != null && File.Exists(path))
            {
                var info = new FileInfo(path);
                return new Android.Database.MatrixCursor(new[] { Android.Provider.OpenableColumns.DisplayName, Android.Provider.OpenableColumns.Size, Android.Provider.MediaStore.MediaColumns.Data, Android.Provider.MediaStore.MediaColumns.MimeType },
                    new[] { new object[] { info.Name, info.Length, path, Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(info.Extension.TrimStart('.')) } });
            }
            // Android's query returns null when no content provider serves the URI; here a cursor
            // with the projection's columns and no rows comes back instead.
            return new Android.Database.MatrixCursor(projection ?? new string[0], new object[0][]);
        }

        /// <summary>The phone's photos and videos: the files in DCIM of the data folder with an image or video type, by name.</summary>
        private List<string> MediaFiles() => Directory.Exists(Path.Combine(host.DataDir, "DCIM")) ? Directory.GetFiles(Path.Combine(host.DataDir, "DCIM"))
            .Where(f => MimeOf(f) is string m && (m.StartsWith("image/") || m.StartsWith("video/"))).OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();

        private static string MimeOf(string path) => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.').ToLowerInvariant());

        /// <summary>A media file's _id is 1000 and its place, so that ids are of one length, as a phone's row ids are.</summary>
        internal string MediaPath(long id) => MediaFiles() is var files && id >= 1000 && id < 1000 + files.Count ? files[(int)(id - 1000)] : null;

        /// <summary>The media store's URI of a photo or video in DCIM (content://media/external/images/media/ID or .../video/media/ID), else null.</summary>
        internal Android.Net.Uri MediaUri(string file) => MediaFiles().IndexOf(Path.GetFullPath(file)) is int i && i >= 0
            ? Android.Net.Uri.Parse((MimeOf(file).StartsWith("image/") ? Android.Provider.MediaStore.Images.Media.ExternalContentUri : Android.Provider.MediaStore.Video.Media.ExternalContentUri) + "/" + (1000 + i)) : null;

        private Android.Database.ICursor MediaStore(string kind, string[] projection)
        {
            var files = MediaFiles();
            return new Android.Database.MatrixCursor(projection, files.Where(f => MimeOf(f).StartsWith(kind)).Select(f => projection.Select(column => column switch
            {
                "_id" => (object)(1000L + files.IndexOf(f)),
                "_data" => f,
                "mime_type" => MimeOf(f),
                "date_modified" => new DateTimeOffset(File.GetLastWriteTimeUtc(f)).ToUnixTimeSeconds(),
                _ => null
            }).ToArray()).ToArray());
        }

        /// <summary>
        /// The phone book: contacts.json in the data folder, an array of {id, name, phone, email}.
        /// Its phones and its emails come as the contacts provider's data rows; the data table holds its names
        /// (the display name, its first word as the given name and its last as the family name). A selection's
        /// "contact_id IN (...)" keeps those contacts only.
        /// </summary>
        private Android.Database.ICursor PhoneBook(Android.Net.Uri uri, string[] projection, string selection)
        {
            var file = Path.Combine(host.DataDir, "contacts.json");
            var entries = File.Exists(file) ? System.Text.Json.JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray().ToArray()
                : new System.Text.Json.JsonElement[0];
            var names = uri.Path.TrimEnd('/').EndsWith("/data");
            var kind = names ? "name" : uri.Path.EndsWith("phones") ? "phone" : "email";
            var only = System.Text.RegularExpressions.Regex.Match(selection ?? "", @"contact_id IN \(([^)]*)\)");
            var ids = only.Success ? only.Groups[1].Value.Split(',').Select(id => id.Trim(' ', '\'')).ToHashSet() : null;
            string Field(System.Text.Json.JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.ToString() : null;
            string[] Words(System.Text.Json.JsonElement e) => (Field(e, "name") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rows = entries.Where(e => Field(e, kind) != null && (ids == null || ids.Contains(Field(e, "id")))).Select(e => projection.Select(column => (object)(column switch
            {
                "contact_id" => Field(e, "id"),
                "display_name" => Field(e, "name"),
                "mimetype" when names => "vnd.android.cursor.item/name",
                "data1" => Field(e, kind),
                "data2" when names => Words(e).FirstOrDefault(),
                "data3" when names => Words(e).Length > 1 ? Words(e).Last() : null,
                "data2" => "2",
                "has_phone_number" => Field(e, "phone") == null ? "0" : "1",
                _ => null
            })).ToArray()).ToArray();
            return new Android.Database.MatrixCursor(projection, rows);
        }

        /// <summary>
        /// Deletes the local file behind the URI, file: URIs included, and ignores the where
        /// clause; Android throws IllegalArgumentException for a URI that no content provider
        /// serves, which covers every file: URI.
        /// </summary>
        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            var path = LocalPath(url);
            if (path != null && File.Exists(path))
            {
                File.Delete(path);
                return 1;
            }
            return 0;
        }

        public string GetType(Android.Net.Uri url)
        {
            if (host.ProviderFor(url) is ContentProvider provider)
            {
                return provider.GetType(url);
            }
            var path = LocalPath(url);
            // Guesses a type from the extension even for file: URIs; Android's getType returns
            // null for any URI that is not content:.
            return path == null ? null : Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.'));
        }

        /// <summary>
        /// Takes nothing and never throws; Android throws SecurityException when the app holds no
        /// persistable grant for the URI.
        /// </summary>
        public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        /// <summary>
        /// Notifies no one in this stub; Android calls the observers registered for the URI.
        /// </summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }

        public bool HasPrimaryClip => PrimaryClip != null;

        public string Text
        {
            get => PrimaryClip?.ItemCount > 0 ? PrimaryClip.GetItemAt(0).Text : null;
            set => PrimaryClip = ClipData.NewPlainText("", value);
        }
    }
}
