// Stand-in for the Urban Airship SDK (UrbanAirship, UrbanAirship.Push, UrbanAirship.Push.Notifications): it takes off
// with the app's process on first use, makes the device's channel id once and keeps it in a file of the app's files
// folder. While the app runs it fetches the pushes for that channel from the push service's stand-in (PUSH_SERVICE_URL,
// see stubs/Server; a push is {"alert": text, key: value, ...}), has the app's notification factory build and post the
// notification, and tells the app's receivers, as the SDK does.
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using UrbanAirship.Push;
using UrbanAirship.Push.Notifications;

namespace UrbanAirship
{
    public class UAirship : Java.Lang.Object
    {
        private static readonly object sync = new object();
        private static UAirship shared;

        private UAirship(Context applicationContext)
        {
            Context = applicationContext;
            PushManager = new PushManager(applicationContext);
        }

        internal Context Context { get; }

        public static Context ApplicationContext => AndroidHost.Current?.Application;

        public PushManager PushManager { get; }

        /// <summary>
        /// The SDK of this process, taken off the first time it is asked for. A new Application object stands for a
        /// new process, so an app booted anew in the same .NET process gets a new one.
        /// </summary>
        public static UAirship Shared()
        {
            var application = ApplicationContext ?? throw new Java.Lang.IllegalStateException("Take off must be called before shared()");
            lock (sync)
            {
                if (shared == null || !ReferenceEquals(shared.Context, application))
                {
                    shared = new UAirship(application);
                    shared.PushManager.TakeOff();
                }
                return shared;
            }
        }
    }

    /// <summary>Takes the SDK's broadcasts and hands each to the callback it stands for.</summary>
    public abstract class AirshipReceiver : BroadcastReceiver
    {
        internal const string ChannelCreatedAction = "com.urbanairship.push.CHANNEL_CREATED";
        internal const string ChannelUpdatedAction = "com.urbanairship.push.CHANNEL_UPDATED";
        internal const string ReceivedAction = "com.urbanairship.push.RECEIVED";
        internal const string OpenedAction = "com.urbanairship.push.OPENED";
        internal const string DismissedAction = "com.urbanairship.push.DISMISSED";
        internal const string ExtraChannelId = "com.urbanairship.push.EXTRA_CHANNEL_ID";
        internal const string ExtraPushMessage = "com.urbanairship.push.EXTRA_PUSH_MESSAGE_BUNDLE";
        internal const string ExtraNotificationId = "com.urbanairship.push.NOTIFICATION_ID";

        public override void OnReceive(Context context, Intent intent)
        {
            var message = intent.GetBundleExtra(ExtraPushMessage) is Bundle bundle ? new PushMessage(bundle) : null;
            var info = message == null ? null : new NotificationInfo(message, intent.GetIntExtra(ExtraNotificationId, -1));
            switch (intent.Action)
            {
                case ChannelCreatedAction:
                    OnChannelCreated(context, intent.GetStringExtra(ExtraChannelId));
                    break;
                case ChannelUpdatedAction:
                    OnChannelUpdated(context, intent.GetStringExtra(ExtraChannelId));
                    break;
                case ReceivedAction when message != null:
                    OnPushReceived(context, message, intent.HasExtra(ExtraNotificationId));
                    break;
                case OpenedAction when info != null:
                    OnNotificationOpened(context, info);
                    break;
                case DismissedAction when info != null:
                    OnNotificationDismissed(context, info);
                    break;
            }
        }

        protected virtual void OnChannelCreated(Context context, string channelId)
        {
        }

        protected virtual void OnChannelUpdated(Context context, string channelId)
        {
        }

        /// <summary>The channel is made on the device, so its registration does not fail here.</summary>
        protected virtual void OnChannelRegistrationFailed(Context context)
        {
        }

        protected virtual void OnPushReceived(Context context, PushMessage message, bool notificationPosted)
        {
        }

        /// <summary>True when the app handled the open itself.</summary>
        protected virtual bool OnNotificationOpened(Context context, NotificationInfo notificationInfo) => false;

        protected virtual void OnNotificationDismissed(Context context, NotificationInfo notificationInfo)
        {
        }

        public class NotificationInfo : Java.Lang.Object
        {
            internal NotificationInfo(PushMessage message, int notificationId)
            {
                Message = message;
                NotificationId = notificationId;
            }

            public PushMessage Message { get; }

            public int NotificationId { get; }
        }
    }
}

namespace UrbanAirship.Push
{
    public class PushMessage : Java.Lang.Object
    {
        public PushMessage(Bundle pushBundle)
        {
            PushBundle = pushBundle ?? new Bundle();
        }

        public Bundle PushBundle { get; }

        public string Alert => PushBundle.GetString("alert");
    }

    public class PushManager : Java.Lang.Object
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly TimeSpan FetchPeriod = TimeSpan.FromSeconds(1);
        private readonly Context context;
        private Timer fetchTimer;

        internal PushManager(Context applicationContext)
        {
            context = applicationContext;
        }

        /// <summary>The device's channel, made once and kept in files/airship-channel.</summary>
        public string ChannelId { get; private set; }

        /// <summary>Builds the notification of each push; without one, pushes post no notification.</summary>
        public NotificationFactory NotificationFactory { get; set; }

        internal void TakeOff()
        {
            var file = Path.Combine(context.FilesDir.AbsolutePath, "airship-channel");
            var created = !File.Exists(file);
            if (created)
            {
                File.WriteAllText(file, Guid.NewGuid().ToString());
            }
            ChannelId = File.ReadAllText(file).Trim();
            var intent = new Intent(created ? AirshipReceiver.ChannelCreatedAction : AirshipReceiver.ChannelUpdatedAction);
            intent.PutExtra(AirshipReceiver.ExtraChannelId, ChannelId);
            Broadcast(intent);
            var url = System.Environment.GetEnvironmentVariable("PUSH_SERVICE_URL");
            if (!string.IsNullOrEmpty(url))
            {
                fetchTimer = new Timer(_ => Fetch(url.TrimEnd('/')), null, FetchPeriod, Timeout.InfiniteTimeSpan);
            }
        }

        private void Broadcast(Intent intent)
        {
            intent.SetPackage(context.PackageName);
            context.SendBroadcast(intent);
        }

        /// <summary>GET {url}/push/{channel}: {"messages": [{key: value, ...}]}, while this app's process runs.</summary>
        private void Fetch(string url)
        {
            if (!ReferenceEquals(AndroidHost.Current?.Application, context))
            {
                fetchTimer.Dispose();
                return;
            }
            try
            {
                var answer = JsonNode.Parse(Http.GetStringAsync(url + "/push/" + Uri.EscapeDataString(ChannelId)).GetAwaiter().GetResult());
                foreach (var message in answer["messages"].AsArray())
                {
                    var bundle = new Bundle();
                    foreach (var pair in message.AsObject())
                    {
                        bundle.PutString(pair.Key, pair.Value?.ToString());
                    }
                    new Handler(Looper.MainLooper).Post(() => Deliver(new PushMessage(bundle)));
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException || e is InvalidOperationException)
            {
                // The push service is out of reach now; the pushes wait for the next fetch.
            }
            fetchTimer.Change(FetchPeriod, Timeout.InfiniteTimeSpan);
        }

        /// <summary>The factory builds the notification (null: none is shown), then the app's receivers hear of the push.</summary>
        private void Deliver(PushMessage message)
        {
            var intent = new Intent(AirshipReceiver.ReceivedAction);
            intent.PutExtra(AirshipReceiver.ExtraPushMessage, message.PushBundle);
            if (NotificationFactory is NotificationFactory factory)
            {
                var id = factory.GetNextId(message);
                var notification = factory.CreateNotification(message, id);
                if (notification != null)
                {
                    ((NotificationManager)context.GetSystemService(Context.NotificationService)).Notify(id, notification);
                    intent.PutExtra(AirshipReceiver.ExtraNotificationId, id);
                }
            }
            Broadcast(intent);
        }
    }
}

namespace UrbanAirship.Push.Notifications
{
    public abstract class NotificationFactory : Java.Lang.Object
    {
        private int nextId;

        protected NotificationFactory(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>The notification for the push, or null to show none.</summary>
        public abstract Notification CreateNotification(PushMessage message, int notificationId);

        public virtual int GetNextId(PushMessage message) => Interlocked.Increment(ref nextId);
    }
}
