// Part of the Android host stand-in: Intent, preferences, receivers, clip data and the content resolver.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        ExcludeFromRecents = 8388608,
        NoHistory = 1073741824,
        SingleTop = 536870912,
        NewTask = 268435456,
        MultipleTask = 134217728,
        ClearTop = 67108864,
        ForwardResult = 33554432,
        PreviousIsTop = 16777216,
        BroughtToFront = 4194304,
        ResetTaskIfNeeded = 2097152,
        LaunchedFromHistory = 1048576,
        NewDocument = 524288,
        NoUserAction = 262144,
        ReorderToFront = 131072,
        NoAnimation = 65536,
        ClearTask = 32768,
        TaskOnHome = 16384,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionDelete = "android.intent.action.DELETE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraPhoneNumber = "android.intent.extra.PHONE_NUMBER";

        private Bundle extras;
        private readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext?.PackageName, type.FullName);
            ComponentType = type;
        }

        public Intent(Context packageContext, Java.Lang.Class cls)
            : this(packageContext, cls.Type)
        {
        }

        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type)
            : this(packageContext, type)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            Component = other.Component;
            ComponentType = other.ComponentType;
            Package = other.Package;
            ClipData = other.ClipData;
            categories.AddRange(other.categories);
            if (other.extras != null)
            {
                extras = new Bundle(other.extras);
            }
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public string Type { get; set; }

        public string Scheme => Data?.Scheme;

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        /// <summary>The managed type the component names, when it was given as a type.</summary>
        public Type ComponentType { get; set; }

        public string Package { get; set; }

        public ClipData ClipData { get; set; }

        public ICollection<string> Categories => categories;

        public Bundle Extras => extras == null ? null : new Bundle(extras);

        private Bundle Ensure() => extras ??= new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            // Duplicates are kept here because categories is a List, so adding the same category
            // twice makes Categories list it twice; Android keeps intent categories in a set and
            // ignores the repeat. FilterEquals still matches, since it compares the categories as
            // sets.
            categories.Add(category);
            return this;
        }

        public bool HasCategory(string category) => categories.Contains(category);

        /// <summary>The same intent for resolving and for matching pending intents: action, data, type, package, component and categories; extras aside.</summary>
        public bool FilterEquals(Intent other) => other != null && Action == other.Action && DataString == other.DataString && Type == other.Type
            && Package == other.Package && Component?.FlattenToString() == other.Component?.FlattenToString() && new HashSet<string>(categories).SetEquals(other.categories);

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            ComponentType = null;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext?.PackageName, type.FullName);
            ComponentType = type;
            return this;
        }

        public Intent SetClass(Context packageContext, Java.Lang.Class cls) => SetClass(packageContext, cls.Type);

        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            ComponentType = null;
            return this;
        }

        public Intent SetClassName(Context packageContext, string className) => SetClassName(packageContext?.PackageName, className);

        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => pm.ResolveActivityComponent(this);

        /// <summary>
        /// This stub only sets the action and the two extras. Android's CreateChooser also copies
        /// the target's ClipData, or builds one from its Data, onto the chooser and carries over
        /// its URI permission-grant flags. Here a chooser built from an intent with ClipData has
        /// none.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());

        public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

        public Intent RemoveExtra(string name)
        {
            extras?.Remove(name);
            return this;
        }

        public Intent ReplaceExtras(Bundle bundle)
        {
            extras = bundle == null ? null : new Bundle(bundle);
            return this;
        }

        public Intent PutExtras(Bundle bundle)
        {
            Ensure().PutAll(bundle);
            return this;
        }

        public Intent PutExtras(Intent src)
        {
            if (src.extras != null)
            {
                Ensure().PutAll(src.extras);
            }
            return this;
        }

        private Intent Put(string name, object value)
        {
            Ensure().Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, float value) => Put(name, value);
        public Intent PutExtra(string name, byte[] value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, int[] value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);
        public Intent PutExtra(string name, Java.IO.ISerializable value) => Put(name, value);
        /// <summary>
        /// The char sequence is stored as a plain string, so any styling spans are dropped even
        /// within one process. GetCharSequenceExtra then wraps that string again. Android keeps the
        /// char sequence object itself.
        /// </summary>
        public Intent PutExtra(string name, Java.Lang.ICharSequence value) => Put(name, value?.ToString());
        public Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value);
        public Intent PutParcelableArrayListExtra(string name, System.Collections.IList value) => Put(name, value);
        public Intent PutIntegerArrayListExtra(string name, IList<Java.Lang.Integer> value) => Put(name, value);

        private T Get<T>(string name, T defaultValue) => extras == null ? defaultValue : extras.GetValue(name, defaultValue);

        public string GetStringExtra(string name)
        {
            var value = extras?.Get(name);
            return value as string;
        }

        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => Get(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => Get(name, defaultValue);
        public float GetFloatExtra(string name, float defaultValue) => Get(name, defaultValue);
        public byte[] GetByteArrayExtra(string name) => Get<byte[]>(name, null);
        public string[] GetStringArrayExtra(string name) => Get<string[]>(name, null);
        public int[] GetIntArrayExtra(string name) => Get<int[]>(name, null);
        public Bundle GetBundleExtra(string name) => Get<Bundle>(name, null);
        public IList<string> GetStringArrayListExtra(string name) => Get<IList<string>>(name, null);
        public IParcelable GetParcelableExtra(string name) => Get<IParcelable>(name, null);
        public IParcelable[] GetParcelableArrayExtra(string name) => Get<IParcelable[]>(name, null);
        public System.Collections.IList GetParcelableArrayListExtra(string name) => Get<System.Collections.IList>(name, null);
        public Java.IO.ISerializable GetSerializableExtra(string name) => Get<Java.IO.ISerializable>(name, null);
        public Java.Lang.ICharSequence GetCharSequenceExtra(string name) => GetStringExtra(name) is string s ? new Java.Lang.String(s) : null;

        /// <summary>
        /// The text has the same shape as Android's, with act, dat, typ, cmp, flg and (has extras).
        /// Unlike Android, it leaves out categories and package, so two intents that differ only
        /// there print the same.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }
            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }
            if (Type != null)
            {
                parts.Add("typ=" + Type);
            }
            if (Component != null)
            {
                parts.Add("cmp=" + Component.FlattenToString());
            }
            if (Flags != 0)
            {
                parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            }
            if (extras != null && !extras.IsEmpty)
            {
                parts.Add("(has extras)");
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();
        private readonly List<string> categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        /// <summary>
        /// This stub appends an action even when it is already present, so Actions can list it
        /// twice. Android's IntentFilter skips an action it already has.
        /// </summary>
        public void AddAction(string action) => actions.Add(action);

        /// <summary>
        /// A category already present is added again, unlike Android's IntentFilter, which checks
        /// for it first.
        /// </summary>
        public void AddCategory(string category) => categories.Add(category);

        public bool HasAction(string action) => actions.Contains(action);

        public IList<string> Actions => actions;

        public IList<string> Categories => categories;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        protected BroadcastReceiver(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences : IJavaObject
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        void Apply();
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public class ClipData : Java.Lang.Object, IParcelable
    {
        private readonly List<Item> items = new List<Item>();

        /// <summary>
        /// The mimeTypes argument is ignored and nothing stores it, so no MIME types are kept for
        /// the clip. Android records them in the clip's description. NewPlainText and NewRawUri
        /// therefore differ here only in the item they add.
        /// </summary>
        public ClipData(string label, string[] mimeTypes, Item item)
        {
            Label = label;
            items.Add(item);
        }

        public string Label { get; }

        public int ItemCount => items.Count;

        public Item GetItemAt(int index) => items[index];

        public void AddItem(Item item) => items.Add(item);

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new[] { "text/plain" }, new Item(text));

        public static ClipData NewRawUri(string label, Android.Net.Uri uri) => new ClipData(label, new string[0], new Item(uri));

        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public Item(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public string Text { get; }

            public Android.Net.Uri Uri { get; }
        }
    }

    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, int value) => Values[key] = value;
        public void Put(string key, long value) => Values[key] = value;
        public void Put(string key, bool value) => Values[key] = value;
    }
}
