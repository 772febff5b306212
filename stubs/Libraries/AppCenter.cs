// Stand-in for the App Center SDK (Microsoft.AppCenter, .Analytics, .Crashes): what is tracked stays in memory for tests to read.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None
    }

    /// <summary>
    /// The SDK entry point. Nothing is sent anywhere: started services, the user id and what the
    /// services track are kept in this process.
    /// </summary>
    public class AppCenter
    {
        internal static readonly object Sync = new object();
        private static readonly List<Type> startedServices = new List<Type>();
        private static string appSecret;
        private static string userId;

        /// <summary>The SDK's default outside a debugger.</summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        /// <summary>True once Start has been called with an app secret.</summary>
        public static bool Configured
        {
            get
            {
                lock (Sync)
                {
                    return appSecret != null;
                }
            }
        }

        /// <summary>The services started so far, in start order (for tests).</summary>
        public static IReadOnlyList<Type> StartedServices
        {
            get
            {
                lock (Sync)
                {
                    return startedServices.ToArray();
                }
            }
        }

        /// <summary>The id last given to SetUserId; it is attached to what is tracked afterwards (for tests).</summary>
        public static string UserId
        {
            get
            {
                lock (Sync)
                {
                    return userId;
                }
            }
        }

        /// <summary>
        /// Configures the SDK once and starts the given services. A second call keeps the first secret
        /// and starts only services not started yet, as the SDK does.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            if (string.IsNullOrWhiteSpace(appSecret))
            {
                Log(LogLevel.Error, "appSecret may not be null or empty.");
                return;
            }
            lock (Sync)
            {
                if (AppCenter.appSecret == null)
                {
                    AppCenter.appSecret = appSecret;
                }
                foreach (var service in services ?? Array.Empty<Type>())
                {
                    if (service == null)
                    {
                        continue;
                    }
                    if (service != typeof(Analytics.Analytics) && service != typeof(Crashes.Crashes))
                    {
                        Log(LogLevel.Warn, $"{service.FullName} is not an App Center service.");
                        continue;
                    }
                    if (startedServices.Contains(service))
                    {
                        Log(LogLevel.Warn, $"App Center has already started the service {service.Name}.");
                        continue;
                    }
                    startedServices.Add(service);
                }
            }
        }

        /// <summary>The SDK allows at most 256 characters.</summary>
        public static void SetUserId(string userId)
        {
            if (userId != null && userId.Length > 256)
            {
                Log(LogLevel.Error, "userId is limited to 256 characters.");
                return;
            }
            lock (Sync)
            {
                AppCenter.userId = userId;
            }
        }

        internal static bool IsStarted(Type service)
        {
            lock (Sync)
            {
                return startedServices.Contains(service);
            }
        }

        internal static void Log(LogLevel level, string message)
        {
            // Like the SDK, it writes to the device log with the tag "AppCenter".
            if (level < LogLevel || LogLevel == LogLevel.None)
            {
                return;
            }
            switch (level)
            {
                case LogLevel.Verbose:
                    Android.Util.Log.Verbose("AppCenter", message);
                    break;
                case LogLevel.Debug:
                    Android.Util.Log.Debug("AppCenter", message);
                    break;
                case LogLevel.Info:
                    Android.Util.Log.Info("AppCenter", message);
                    break;
                case LogLevel.Warn:
                    Android.Util.Log.Warn("AppCenter", message);
                    break;
                case LogLevel.Error:
                    Android.Util.Log.Error("AppCenter", message);
                    break;
                default:
                    Android.Util.Log.Wtf("AppCenter", message);
                    break;
            }
        }

        internal static IReadOnlyDictionary<string, string> ValidateProperties(IDictionary<string, string> properties, string owner)
        {
            // Like the SDK: at most 20 properties, keys and values cut to 125 characters, entries with
            // a null or empty key or a null value dropped.
            var result = new Dictionary<string, string>();
            if (properties == null)
            {
                return new ReadOnlyDictionary<string, string>(result);
            }
            foreach (var pair in properties)
            {
                if (result.Count == 20)
                {
                    Log(LogLevel.Warn, $"{owner}: more than 20 properties; the rest are dropped.");
                    break;
                }
                if (string.IsNullOrEmpty(pair.Key) || pair.Value == null)
                {
                    Log(LogLevel.Warn, $"{owner}: a property with an empty key or a null value is dropped.");
                    continue;
                }
                var key = pair.Key.Length > 125 ? pair.Key.Substring(0, 125) : pair.Key;
                var value = pair.Value.Length > 125 ? pair.Value.Substring(0, 125) : pair.Value;
                result[key] = value;
            }
            return new ReadOnlyDictionary<string, string>(result);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>One event accepted by Analytics.TrackEvent.</summary>
    public sealed class TrackedEvent
    {
        internal TrackedEvent(string name, IReadOnlyDictionary<string, string> properties, string userId, DateTime timestampUtc)
        {
            Name = name;
            Properties = properties;
            UserId = userId;
            TimestampUtc = timestampUtc;
        }

        public string Name { get; }
        public IReadOnlyDictionary<string, string> Properties { get; }
        public string UserId { get; }
        public DateTime TimestampUtc { get; }
    }

    public class Analytics
    {
        private static readonly List<TrackedEvent> events = new List<TrackedEvent>();

        /// <summary>The events tracked since start, oldest first (for tests).</summary>
        public static IReadOnlyList<TrackedEvent> TrackedEvents
        {
            get
            {
                lock (AppCenter.Sync)
                {
                    return events.ToArray();
                }
            }
        }

        /// <summary>
        /// Kept only once Analytics is started, as the SDK drops events before that. The name is cut
        /// to 256 characters.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics)))
            {
                AppCenter.Log(LogLevel.Error, "Analytics hasn't been started; the event is dropped.");
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                AppCenter.Log(LogLevel.Error, "Event name cannot be null or empty.");
                return;
            }
            if (name.Length > 256)
            {
                name = name.Substring(0, 256);
            }
            var tracked = new TrackedEvent(name, AppCenter.ValidateProperties(properties, "TrackEvent"), AppCenter.UserId, DateTime.UtcNow);
            lock (AppCenter.Sync)
            {
                events.Add(tracked);
            }
            AppCenter.Log(LogLevel.Verbose, $"Event tracked: {name}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>One handled error accepted by Crashes.TrackError.</summary>
    public sealed class TrackedError
    {
        internal TrackedError(Exception exception, IReadOnlyDictionary<string, string> properties, string userId, DateTime timestampUtc)
        {
            Exception = exception;
            Properties = properties;
            UserId = userId;
            TimestampUtc = timestampUtc;
        }

        public Exception Exception { get; }
        public IReadOnlyDictionary<string, string> Properties { get; }
        public string UserId { get; }
        public DateTime TimestampUtc { get; }
    }

    public class Crashes
    {
        private static readonly List<TrackedError> errors = new List<TrackedError>();

        /// <summary>The handled errors tracked since start, oldest first (for tests).</summary>
        public static IReadOnlyList<TrackedError> TrackedErrors
        {
            get
            {
                lock (AppCenter.Sync)
                {
                    return errors.ToArray();
                }
            }
        }

        /// <summary>Kept only once Crashes is started, as the SDK drops errors before that.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Crashes)))
            {
                AppCenter.Log(LogLevel.Error, "Crashes hasn't been started; the error is dropped.");
                return;
            }
            if (exception == null)
            {
                AppCenter.Log(LogLevel.Error, "TrackError needs an exception.");
                return;
            }
            var tracked = new TrackedError(exception, AppCenter.ValidateProperties(properties, "TrackError"), AppCenter.UserId, DateTime.UtcNow);
            lock (AppCenter.Sync)
            {
                errors.Add(tracked);
            }
            AppCenter.Log(LogLevel.Verbose, $"Error tracked: {exception.GetType().FullName}: {exception.Message}");
        }
    }
}
