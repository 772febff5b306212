// Part of the Android host stand-in: the app's components beyond activities, as its manifest declares them: receivers
// ([BroadcastReceiver] with an [IntentFilter]) hear the broadcasts their filter takes, a [ContentProvider] serves its
// authority's content URIs, services can be bound; and the app's process can end itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public sealed partial class AndroidHost
    {
        private readonly Dictionary<string, ContentProvider> providers = new Dictionary<string, ContentProvider>();
        private readonly List<(IServiceConnection connection, Type type)> bindings = new List<(IServiceConnection, Type)>();

        /// <summary>True once the app's process has ended itself (Process.KillProcess, System.exit).</summary>
        public bool ProcessEnded { get; private set; }

        /// <summary>
        /// The app's process ends: its activities, services, bindings, receivers and providers are gone without their
        /// callbacks, as when a phone's process dies.
        /// </summary>
        internal void EndProcess()
        {
            stack.Clear();
            services.Clear();
            bindings.Clear();
            receivers.Clear();
            lock (providers)
            {
                providers.Clear();
            }
            Application = null;
            InBackground = true;
            ProcessEnded = true;
        }

        private void DeliverToManifestReceivers(Context from, Intent intent)
        {
            if (intent.Package != null && intent.Package != PackageName)
            {
                return;
            }
            foreach (var type in FindTypes<BroadcastReceiver>())
            {
                if (type.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                    && type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                {
                    Post(() => ((BroadcastReceiver)Construct(type)).OnReceive(Application ?? from, intent));
                }
            }
        }

        /// <summary>The app's [ContentProvider] for a content URI's authority, created on first use.</summary>
        internal ContentProvider ProviderFor(Android.Net.Uri uri)
        {
            if (uri?.Scheme != ContentResolver.SchemeContent || uri.Authority == null)
            {
                return null;
            }
            lock (providers)
            {
                if (!providers.TryGetValue(uri.Authority, out var provider))
                {
                    var type = FindTypes<ContentProvider>().FirstOrDefault(t => t.GetCustomAttribute<ContentProviderAttribute>()?.Authorities.Contains(uri.Authority) == true);
                    provider = type == null ? null : (ContentProvider)Construct(type);
                    provider?.OnCreate();
                    providers[uri.Authority] = provider;
                }
                return provider;
            }
        }

        /// <summary>
        /// Binds the app's service that the intent names (or whose [IntentFilter] takes its action): it is created when
        /// missing (with AutoCreate), and the connection gets the binder OnBind returns, on the UI thread.
        /// </summary>
        internal bool BindService(Intent intent, IServiceConnection connection, Bind flags)
        {
            var name = intent.Component?.ClassName;
            var type = intent.ComponentType ?? FindTypes<Service>().FirstOrDefault(t => (name != null && t.FullName == name)
                || (name == null && intent.Action != null && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))));
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                return false;
            }
            var copy = new Intent(intent);
            Post(() =>
            {
                if (!services.TryGetValue(type, out var service))
                {
                    if (!flags.HasFlag(Bind.AutoCreate))
                    {
                        return;
                    }
                    service = (Service)Construct(type);
                    service.AttachBase(Application);
                    services[type] = service;
                    service.OnCreate();
                }
                bindings.Add((connection, type));
                connection.OnServiceConnected(new ComponentName(PackageName, type.FullName), service.OnBind(copy));
            });
            return true;
        }

        /// <summary>A bound service that was never started ends with its last binding.</summary>
        internal void UnbindService(IServiceConnection connection)
        {
            var type = bindings.FirstOrDefault(b => b.connection == connection).type;
            bindings.RemoveAll(b => b.connection == connection);
            if (type != null && !bindings.Any(b => b.type == type) && services.TryGetValue(type, out var service) && service.StartCount == 0)
            {
                Post(() => StopServiceNow(type));
            }
        }
    }
}
