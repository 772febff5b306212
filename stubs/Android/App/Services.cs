// Part of the Android host stand-in: services, notifications, pending intents and the small system managers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        protected Service()
            : base(null)
        {
        }

        protected Service(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        internal int StartCount { get; set; }

        public Application Application => Host?.Application;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public void StopSelf() => Host?.Post(() => Host.StopServiceNow(GetType()));

        public void StopSelf(int startId)
        {
            if (startId == StartCount)
            {
                StopSelf();
            }
        }

        public void StartForeground(int id, Notification notification) => Host?.PostNotification(id, notification);

        /// <summary>
        /// Does nothing in this stub, so a notification posted by StartForeground stays up even
        /// with removeNotification true; Android leaves the foreground state and, when asked,
        /// removes that notification.
        /// </summary>
        public void StopForeground(bool removeNotification)
        {
        }
    }

    /// <summary>Runs OnHandleIntent for each start on a worker thread, then stops itself.</summary>
    public abstract class IntentService : Service
    {
        private readonly object gate = new object();

        protected IntentService(string name)
        {
            Name = name;
        }

        protected IntentService()
        {
        }

        protected IntentService(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string Name { get; }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Starts run one at a time under the lock, but Task.Run does not keep them in the
            // order they arrived, unlike Android's IntentService, which handles them in order on a
            // single worker thread.
            Task.Run(() =>
            {
                lock (gate)
                {
                    try
                    {
                        OnHandleIntent(intent);
                    }
                    finally
                    {
                        StopSelf(startId);
                    }
                }
            });
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent) => null;

        protected abstract void OnHandleIntent(Intent intent);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
        Immutable = 67108864,
    }

    /// <summary>
    /// A pending intent, kept by the host as the system keeps it: a second request with the same kind, request code, intent
    /// (Intent.FilterEquals, extras aside) and flags gets the first one back, with its extras unless UpdateCurrent replaces
    /// them or CancelCurrent makes a new one; a OneShot one is cancelled once sent, and a cancelled one starts nothing.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private const PendingIntentFlags RequestOnly = PendingIntentFlags.NoCreate | PendingIntentFlags.CancelCurrent | PendingIntentFlags.UpdateCurrent;
        private readonly string kind;
        private readonly int requestCode;
        private bool cancelled;

        private PendingIntent(string kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            this.kind = kind;
            this.requestCode = requestCode;
            Context = context;
            Intent = intent;
            Flags = flags;
        }

        public Context Context { get; }

        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        public string CreatorPackage => Context?.PackageName;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get("activity", context, requestCode, intent, flags);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get("service", context, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get("broadcast", context, requestCode, intent, flags);

        private static PendingIntent Get(string kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var kept = AndroidHost.Current.PendingIntents;
            lock (kept)
            {
                var existing = kept.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode && (p.Flags & ~RequestOnly) == (flags & ~RequestOnly)
                    && p.CreatorPackage == context?.PackageName && p.Intent.FilterEquals(intent));
                if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent))
                {
                    existing.Cancel();
                    existing = null;
                }
                if (existing != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    {
                        existing.Intent.ReplaceExtras(intent.Extras);
                    }
                    return existing;
                }
                if (flags.HasFlag(PendingIntentFlags.NoCreate))
                {
                    return null;
                }
                var created = new PendingIntent(kind, context, requestCode, new Intent(intent), flags);
                kept.Add(created);
                return created;
            }
        }

        /// <summary>Starts the activity, as tapping a notification does.</summary>
        public void Send()
        {
            if (cancelled)
            {
                throw new CanceledException();
            }
            if (Flags.HasFlag(PendingIntentFlags.OneShot))
            {
                Cancel();
            }
            var intent = new Intent(Intent);
            intent.AddFlags(ActivityFlags.NewTask);
            // Every pending intent starts an activity here, even one made by GetService or
            // GetBroadcast, whereas Android starts a service or sends a broadcast for those.
            AndroidHost.Current.StartActivity(AndroidHost.Current.Application, intent, -1, null);
        }

        public void Cancel()
        {
            var kept = AndroidHost.Current.PendingIntents;
            lock (kept)
            {
                cancelled = true;
                kept.Remove(this);
            }
        }

        public class CanceledException : Java.Lang.Exception
        {
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    public enum Importance
    {
        Foreground = 100,
        ForegroundService = 125,
        Visible = 200,
        Perceptible = 230,
        Service = 300,
        Cached = 400,
        Background = 400,
        Gone = 1000,
    }

    /// <summary>A posted notification, as the status bar would show it.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string SubText { get; set; }
        public int Number { get; set; }
        public int SmallIcon { get; set; }
        public Bitmap LargeIcon { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public Android.Net.Uri Sound { get; set; }
        public int Priority { get; set; }
        public int Visibility { get; set; }
        public int Defaults { get; set; }
        public bool Ongoing { get; set; }
        public long When { get; set; } = Java.Lang.JavaSystem.CurrentTimeMillis();

        public override string ToString() => $"{Title}: {Text}" + (SubText == null ? "" : $" ({SubText})");
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool LightsEnabled { get; private set; }
        public bool VibrationEnabled { get; private set; }
        public bool ShowBadge { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public Android.Media.AudioAttributes AudioAttributes { get; private set; }

        public void EnableLights(bool lights) => LightsEnabled = lights;

        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;

        public void SetShowBadge(bool showBadge) => ShowBadge = showBadge;

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly AndroidHost host;
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        internal NotificationManager(AndroidHost host)
        {
            this.host = host;
        }

        public void Notify(int id, Notification notification) => host.PostNotification(id, notification);

        /// <summary>
        /// The tag is ignored in this stub, so a tagged and an untagged notification with the same
        /// id replace each other; Android keeps notifications apart by tag and id together.
        /// </summary>
        public void Notify(string tag, int id, Notification notification) => host.PostNotification(id, notification);

        public void Cancel(int id) => host.CancelNotification(id);

        public void CancelAll() => host.CancelAllNotifications();

        /// <summary>
        /// Creating a channel with an existing id replaces it whole here; Android keeps most
        /// settings of an existing channel, such as its sound and vibration.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        public void DeleteNotificationChannel(string channelId) => channels.Remove(channelId);

        public NotificationChannel GetNotificationChannel(string channelId) => channels.TryGetValue(channelId, out var c) ? c : null;

        /// <summary>
        /// Always true in this stub, unlike Android, where the user can turn the app's
        /// notifications off.
        /// </summary>
        public bool AreNotificationsEnabled() => true;
    }

    public class ActivityManager : Java.Lang.Object
    {
        private readonly AndroidHost host;

        internal ActivityManager(AndroidHost host)
        {
            this.host = host;
        }

        /// <summary>This app's process: foreground while an activity is resumed.</summary>
        public IList<RunningAppProcessInfo> RunningAppProcesses
        {
            get
            {
                var resumed = !host.InBackground && host.TopActivity?.State == ActivityState.Resumed;
                return new List<RunningAppProcessInfo> { new RunningAppProcessInfo { ProcessName = host.PackageName, Importance = resumed ? Importance.Foreground : Importance.Background, Pid = System.Environment.ProcessId } };
            }
        }

        /// <summary>
        /// Fixed values in this stub; on Android they depend on the device.
        /// </summary>
        public bool IsLowRamDevice => false;

        public int MemoryClass => 256;

        public int LargeMemoryClass => 512;

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public string ProcessName { get; set; }
            public Importance Importance { get; set; }
            public int Pid { get; set; }
        }
    }

    /// <summary>The stand-in phone has no lock screen set up.</summary>
    public class KeyguardManager : Java.Lang.Object
    {
        /// <summary>A phone with an enrolled finger has a secure lock screen.</summary>
        public bool IsKeyguardSecure => AndroidHost.Current.Fingerprint.Enrolled;

        public bool IsDeviceSecure => false;

        public bool IsKeyguardLocked => false;
    }

    public class SearchManager : Java.Lang.Object
    {
        public const string Query = "query";

        public static SearchManager FromContext(Context context) => (SearchManager)context.GetSystemService(Context.SearchService);

        /// <summary>
        /// Gives an info for any component in this stub, while Android gives null for an activity
        /// that is not declared searchable.
        /// </summary>
        public Android.App.SearchableInfo GetSearchableInfo(ComponentName componentName) => new SearchableInfo(componentName);
    }

    public class SearchableInfo : Java.Lang.Object
    {
        internal SearchableInfo(ComponentName component)
        {
            SearchActivity = component;
        }

        public ComponentName SearchActivity { get; }
    }

    public sealed partial class AndroidHost
    {
        /// <summary>The pending intents the app created and nobody cancelled yet.</summary>
        internal List<PendingIntent> PendingIntents { get; } = new List<PendingIntent>();

        internal void PostNotification(int id, Notification notification)
        {
            lock (Notifications)
            {
                Notifications[id] = notification;
            }
        }

        internal void CancelNotification(int id)
        {
            lock (Notifications)
            {
                Notifications.Remove(id);
            }
        }

        internal void CancelAllNotifications()
        {
            lock (Notifications)
            {
                Notifications.Clear();
            }
        }

        /// <summary>Taps a posted notification: its content intent starts, and an auto-cancel one goes away.</summary>
        public bool OpenNotification(int id)
        {
            Notification n;
            lock (Notifications)
            {
                if (!Notifications.TryGetValue(id, out n))
                {
                    return false;
                }
                if (n.AutoCancel)
                {
                    Notifications.Remove(id);
                }
            }
            Invoke(() =>
            {
                try
                {
                    n.ContentIntent?.Send();
                }
                catch (PendingIntent.CanceledException)
                {
                    // The status bar starts nothing for a cancelled intent.
                }
            });
            WaitForIdle();
            return true;
        }

        /// <summary>Taps the notification at the index of the screen's list (by id).</summary>
        public bool OpenNotificationAt(int index)
        {
            int[] ids;
            lock (Notifications)
            {
                ids = Notifications.Keys.OrderBy(id => id).ToArray();
            }
            return index >= 0 && index < ids.Length && OpenNotification(ids[index]);
        }
    }
}
