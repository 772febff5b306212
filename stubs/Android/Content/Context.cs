// Part of the Android host stand-in: Android.Content.Context and ContextWrapper, served by the host.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4,
    }

    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string KeyguardService = "keyguard";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string RestrictionsService = "restrictions";
        public const string SearchService = "search";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";
        public const string WindowService = "window";
        public const string PowerService = "power";
        public const string SensorService = "sensor";
        public const string FingerprintService = "fingerprint";

        protected Context()
        {
        }

        protected Context(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        internal AndroidHost Host => AndroidHost.Current;

        public virtual Context ApplicationContext => Host?.Application;

        public virtual Resources Resources => Host?.Resources;

        /// <summary>
        /// A new theme is built on each access here; the platform returns the same theme object
        /// every time.
        /// </summary>
        public virtual Resources.Theme Theme => Resources?.NewTheme();

        public virtual string PackageName => Host?.PackageName;

        public virtual PackageManager PackageManager => Host?.PackageManager;

        public virtual ContentResolver ContentResolver => Host?.ContentResolver;

        public virtual AssetManager Assets => Host?.Assets;

        public virtual Java.IO.File FilesDir => Host?.GetDir("files");

        public virtual Java.IO.File CacheDir => Host?.GetDir("cache");

        public virtual Java.IO.File ExternalCacheDir => Host?.GetDir("external/cache");

        public virtual Java.IO.File DataDir => Host?.GetDir("");

        public virtual Java.IO.File GetExternalFilesDir(string type) => Host?.GetDir(type == null ? "external/files" : "external/files/" + type);

        public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Host?.GetDir("app_" + name);

        public virtual Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Host.GetDir("databases"), name);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Host?.GetSharedPreferences(name);

        public virtual Java.Lang.Object GetSystemService(string name) => Host?.GetSystemService(this, name);

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public Java.Lang.ICharSequence GetText(int resId) => new Java.Lang.String(Resources.GetString(resId));

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id);

        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1, null);

        public virtual void StartActivity(Intent intent, Bundle options) => Host.StartActivity(this, intent, -1, options);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ComponentName StartService(Intent service) => Host.StartService(this, service);

        public virtual bool StopService(Intent service) => Host.StopService(service);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Host.BindService(service, conn, flags);

        public virtual void UnbindService(IServiceConnection conn) => Host.UnbindService(conn);

        public virtual void SendBroadcast(Intent intent)
        {
            Host.SendBroadcast(this, intent);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Host.RegisterReceiver(receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Host.UnregisterReceiver(receiver);

        /// <summary>
        /// Every permission reports as granted in this stub, unlike the platform, which reports
        /// Denied for any permission not yet granted.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;

        /// <summary>
        /// Nothing is granted or revoked here; on the platform these calls change which packages
        /// may open the URI.
        /// </summary>
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        public virtual void RevokeUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        public virtual System.IO.Stream OpenFileInput(string name) => System.IO.File.OpenRead(System.IO.Path.Combine(FilesDir.AbsolutePath, name));

        public virtual System.IO.Stream OpenFileOutput(string name, FileCreationMode mode)
        {
            var path = System.IO.Path.Combine(FilesDir.AbsolutePath, name);
            return mode == FileCreationMode.Append ? new System.IO.FileStream(path, System.IO.FileMode.Append) : System.IO.File.Create(path);
        }

        public virtual bool DeleteFile(string name)
        {
            var path = System.IO.Path.Combine(FilesDir.AbsolutePath, name);
            if (!System.IO.File.Exists(path))
            {
                return false;
            }
            System.IO.File.Delete(path);
            return true;
        }

        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new Android.Content.Res.TypedArray(set, attrs);

        /// <summary>
        /// The default style attribute and style resource are ignored here, and so is the theme in
        /// the overload below; the platform fills in values from them.
        /// </summary>
        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new Android.Content.Res.TypedArray(set, attrs);

        public Android.Content.Res.TypedArray ObtainStyledAttributes(int[] attrs) => new Android.Content.Res.TypedArray(null, attrs);
    }

    /// <summary>
    /// None of the members here forward to the base context; every call still goes to the host,
    /// whereas the platform wrapper delegates each call to its base.
    /// </summary>
    public class ContextWrapper : Context
    {
        private Context baseContext;

        public ContextWrapper(Context @base)
        {
            baseContext = @base;
        }

        protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Context BaseContext => baseContext;

        /// <summary>
        /// A second attach replaces the base here; the platform throws if a base context is already
        /// set.
        /// </summary>
        protected virtual void AttachBaseContext(Context @base)
        {
            baseContext = @base;
        }

        internal void AttachBase(Context @base) => AttachBaseContext(@base);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Type cls)
            : this(pkg?.PackageName, cls.FullName)
        {
        }

        public ComponentName(Context pkg, Java.Lang.Class cls)
            : this(pkg?.PackageName, cls.Name)
        {
        }

        public string PackageName { get; }

        public string ClassName { get; }

        /// <summary>
        /// The full class name is returned here; the platform shortens a class inside the package
        /// to a leading dot plus the rest of the name.
        /// </summary>
        public string ShortClassName => ClassName;

        public string FlattenToString() => PackageName + "/" + ClassName;

        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException()
        {
        }

        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    public interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnShowListener : IJavaObject
    {
        void OnShow(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnKeyListener : IJavaObject
    {
        bool OnKey(IDialogInterface dialog, Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public static class DialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;
    }

    public class DialogCancelEventArgs : EventArgs
    {
    }

    public class DialogDismissEventArgs : EventArgs
    {
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }
}
