// Part of the Android host stand-in: ISharedPreferences kept as a JSON file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string path;
        private readonly object gate = new object();
        private readonly Dictionary<string, object> values;
        /// <summary>
        /// Listeners are held by strong references here, so a registered listener stays alive until
        /// it is unregistered; Android keeps only weak references to them.
        /// </summary>
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public SharedPreferences(string path)
        {
            this.path = path;
            values = Load(path);
        }

        private static Dictionary<string, object> Load(string path)
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return result;
            }
            var root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
            foreach (var pair in root ?? new JsonObject())
            {
                var entry = pair.Value as JsonObject;
                var type = (string)entry?["type"];
                var value = entry?["value"];
                switch (type)
                {
                    case "string":
                        result[pair.Key] = (string)value;
                        break;
                    case "int":
                        result[pair.Key] = (int)value;
                        break;
                    case "long":
                        result[pair.Key] = (long)value;
                        break;
                    case "float":
                        result[pair.Key] = (float)value;
                        break;
                    case "bool":
                        result[pair.Key] = (bool)value;
                        break;
                    case "set":
                        result[pair.Key] = value.AsArray().Select(v => (string)v).ToList();
                        break;
                }
            }
            return result;
        }

        private void Save()
        {
            var root = new JsonObject();
            foreach (var pair in values)
            {
                JsonNode value;
                string type;
                switch (pair.Value)
                {
                    case string s:
                        type = "string";
                        value = s;
                        break;
                    case int i:
                        type = "int";
                        value = i;
                        break;
                    case long l:
                        type = "long";
                        value = l;
                        break;
                    case float f:
                        type = "float";
                        value = f;
                        break;
                    case bool b:
                        type = "bool";
                        value = b;
                        break;
                    case ICollection<string> set:
                        type = "set";
                        value = new JsonArray(set.Select(x => (JsonNode)x).ToArray());
                        break;
                    default:
                        continue;
                }
                root[pair.Key] = new JsonObject { ["type"] = type, ["value"] = value };
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, path, true);
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (gate)
                {
                    return new Dictionary<string, object>(values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (gate)
            {
                return values.ContainsKey(key);
            }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (gate)
            {
                if (!values.TryGetValue(key, out var v))
                {
                    return defValue;
                }
                if (v is T t)
                {
                    return t;
                }
                // A stored value of another type throws InvalidCastException here, where Android
                // throws a ClassCastException.
                throw new InvalidCastException($"{v.GetType().Name} cannot be cast to {typeof(T).Name} (preference \"{key}\")");
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public float GetFloat(string key, float defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        public string GetString(string key, string defValue) => Get(key, defValue);

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Get(key, defValues);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (gate)
            {
                listeners.Add(listener);
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (gate)
            {
                listeners.Remove(listener);
            }
        }

        private void Commit(Dictionary<string, object> changes, HashSet<string> removals, bool clear)
        {
            var changedKeys = new List<string>();
            ISharedPreferencesOnSharedPreferenceChangeListener[] toNotify;
            lock (gate)
            {
                if (clear)
                {
                    changedKeys.AddRange(values.Keys);
                    values.Clear();
                }
                foreach (var key in removals)
                {
                    if (values.Remove(key))
                    {
                        changedKeys.Add(key);
                    }
                }
                // Every key that is put is stored and reported to listeners, even when its new
                // value equals the old one; Android skips such keys.
                foreach (var pair in changes)
                {
                    values[pair.Key] = pair.Value;
                    changedKeys.Add(pair.Key);
                }
                Save();
                toNotify = listeners.ToArray();
            }
            if (toNotify.Length == 0)
            {
                return;
            }
            void Notify()
            {
                foreach (var key in changedKeys.Distinct())
                {
                    foreach (var l in toNotify)
                    {
                        l.OnSharedPreferenceChanged(this, key);
                    }
                }
            }
            var looper = Android.OS.Looper.MainLooper;
            if (looper == null || looper.IsCurrentThread)
            {
                Notify();
            }
            else
            {
                looper.Post(Notify);
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private readonly HashSet<string> removals = new HashSet<string>();
            private bool clear;

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                if (value == null)
                {
                    changes.Remove(key);
                    removals.Add(key);
                }
                else
                {
                    removals.Remove(key);
                    changes[key] = value;
                }
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());

            public ISharedPreferencesEditor Remove(string key)
            {
                changes.Remove(key);
                removals.Add(key);
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            /// <summary>
            /// Apply writes the file synchronously here, unlike Android, which queues the disk
            /// write and returns at once.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                prefs.Commit(new Dictionary<string, object>(changes), new HashSet<string>(removals), clear);
                changes.Clear();
                removals.Clear();
                clear = false;
                // Commit always reports success here; a failed write throws from Save instead of
                // returning false as on Android.
                return true;
            }
        }
    }
}
