// Part of the Android host stand-in: the app's components beyond activities, as its manifest declares them: receivers
// ([BroadcastReceiver] with an [IntentFilter]) hear the broadcasts their filter takes, a [ContentProvider] serves its
// authority's content URIs, services can be bound; and the app's process can end itself, or the system can end it in the
// background and keep its task for the next process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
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

        /// <summary>The app ends its own process (Process.KillProcess, System.exit): none of the code running on the UI thread goes on.</summary>
        internal void EndOwnProcess()
        {
            EndProcess();
            if (MainLooper.IsCurrentThread)
            {
                throw new ProcessEndedException();
            }
        }

        /// <summary>The activities of the task whose process the system ended, bottom first, each created anew from its intent when it comes to the top.</summary>
        private readonly List<(Type type, Intent intent)> keptTask = new List<(Type, Intent)>();

        /// <summary>
        /// The system ends the app's process in the background (as when memory runs low), keeping its task: returns what it
        /// keeps for the app's next process (the task's activities with their intents, the app's restrictions), which
        /// <see cref="KeepTask"/> takes there.
        /// </summary>
        public string EndProcessKeepingTask()
        {
            Home();
            return Invoke(() =>
            {
                keptTask.AddRange(stack.Where(a => !a.IsFinishing).Select(a => (a.GetType(), a.Intent)));
                var kept = new JsonObject
                {
                    ["task"] = new JsonArray(keptTask.Select(k => (JsonNode)new JsonObject { ["activity"] = k.type.FullName, ["intent"] = SaveIntent(k.intent) }).ToArray()),
                    ["restrictions"] = SaveBundle(ApplicationRestrictions),
                };
                EndProcess();
                return kept.ToJsonString();
            });
        }

        /// <summary>The app's new process starts with the task the system kept (<see cref="EndProcessKeepingTask"/>), in the background.</summary>
        public void KeepTask(string kept)
        {
            var saved = JsonNode.Parse(kept);
            foreach (var k in saved["task"].AsArray())
            {
                keptTask.Add((FindTypes<Activity>().First(t => t.FullName == (string)k["activity"]), LoadIntent(k["intent"])));
            }
            ApplicationRestrictions = LoadBundle(saved["restrictions"].AsObject());
            InBackground = true;
        }

        /// <summary>Creates the top activity of the kept task anew, in the app's new process; false when none is kept.</summary>
        private bool RecreateKeptActivity()
        {
            if (keptTask.Count == 0)
            {
                return false;
            }
            var (type, intent) = keptTask[^1];
            keptTask.RemoveAt(keptTask.Count - 1);
            Post(() => Launch(null, intent, type, -1));
            return true;
        }

        private static JsonObject SaveIntent(Intent intent) => new JsonObject
        {
            ["action"] = intent.Action, ["data"] = intent.DataString, ["type"] = intent.Type, ["flags"] = (int)intent.Flags, ["package"] = intent.Package,
            ["component"] = intent.Component?.ClassName, ["categories"] = JsonSerializer.SerializeToNode(intent.Categories), ["extras"] = intent.Extras is Bundle b ? SaveBundle(b) : null,
        };

        private Intent LoadIntent(JsonNode saved)
        {
            var intent = new Intent((string)saved["action"]) { Type = (string)saved["type"], Flags = (ActivityFlags)(int)saved["flags"], Package = (string)saved["package"] };
            intent.Data = saved["data"] is JsonNode data ? Android.Net.Uri.Parse((string)data) : null;
            intent.Component = saved["component"] is JsonNode component ? new ComponentName(PackageName, (string)component) : null;
            saved["categories"].Deserialize<List<string>>().ForEach(c => intent.AddCategory(c));
            return saved["extras"] is JsonObject extras ? intent.ReplaceExtras(LoadBundle(extras)) : intent;
        }

        /// <summary>The values a parcel carries (strings, numbers, their arrays, bundles, intents, URIs), each with its type; other objects live only in the process.</summary>
        private static JsonObject SaveBundle(BaseBundle bundle)
        {
            var saved = new JsonObject();
            foreach (var (key, value) in bundle.Values)
            {
                saved[key] = value switch
                {
                    string or bool or int or long or double or float or string[] or int[] or byte[] => new JsonArray(value.GetType().FullName, JsonSerializer.SerializeToNode(value, value.GetType())),
                    IList<string> list => new JsonArray("List", JsonSerializer.SerializeToNode(list)),
                    Bundle inner => new JsonArray("Bundle", SaveBundle(inner)),
                    Intent intent => new JsonArray("Intent", SaveIntent(intent)),
                    Android.Net.Uri uri => new JsonArray("Uri", uri.ToString()),
                    _ => null,
                };
            }
            return saved;
        }

        private Bundle LoadBundle(JsonObject saved)
        {
            var bundle = new Bundle();
            foreach (var (key, node) in saved.Where(p => p.Value != null))
            {
                var value = node[1];
                bundle.Values[key] = (string)node[0] switch
                {
                    "List" => value.Deserialize<List<string>>(),
                    "Bundle" => LoadBundle(value.AsObject()),
                    "Intent" => LoadIntent(value),
                    "Uri" => Android.Net.Uri.Parse((string)value),
                    string kind => value.Deserialize(Type.GetType(kind)),
                };
            }
            return bundle;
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

    /// <summary>Unwinds the UI thread's work when the app ends its own process; the host drops it.</summary>
    internal sealed class ProcessEndedException : Exception
    {
        public ProcessEndedException()
            : base("The app's process ended.")
        {
        }
    }
}
