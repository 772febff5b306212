// Part of the Android host stand-in: Android.OS (Bundle, Handler, Build, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.OS
{
    public interface IParcelable : IJavaObject
    {
    }

    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public int Size() => Values.Count;

        public bool IsEmpty => Values.Count == 0;

        public bool ContainsKey(string key) => key != null && Values.ContainsKey(key);

        /// <summary>
        /// Returns a snapshot list, so removing from it leaves the bundle unchanged, unlike
        /// Android's keySet, which is a live view of the bundle's keys.
        /// </summary>
        public ICollection<string> KeySet() => Values.Keys.ToList();

        public void Remove(string key) => Values.Remove(key);

        public void Clear() => Values.Clear();

        public object Get(string key) => key != null && Values.TryGetValue(key, out var v) ? v : null;

        internal T GetValue<T>(string key, T defaultValue)
        {
            if (key != null && Values.TryGetValue(key, out var v) && v is T t)
            {
                return t;
            }
            return defaultValue;
        }

        /// <summary>
        /// A null key throws ArgumentNullException from the dictionary in every Put method, though
        /// Android bundles accept a null key.
        /// </summary>
        public void PutString(string key, string value) => Values[key] = value;
        public string GetString(string key) => GetValue<string>(key, null);
        public string GetString(string key, string defaultValue) => GetValue(key, defaultValue);
        public void PutInt(string key, int value) => Values[key] = value;
        public int GetInt(string key) => GetValue(key, 0);
        public int GetInt(string key, int defaultValue) => GetValue(key, defaultValue);
        public void PutLong(string key, long value) => Values[key] = value;
        public long GetLong(string key) => GetValue(key, 0L);
        public long GetLong(string key, long defaultValue) => GetValue(key, defaultValue);
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public bool GetBoolean(string key) => GetValue(key, false);
        public bool GetBoolean(string key, bool defaultValue) => GetValue(key, defaultValue);
        public void PutDouble(string key, double value) => Values[key] = value;
        public double GetDouble(string key) => GetValue(key, 0d);
        public void PutStringArray(string key, string[] value) => Values[key] = value;
        public string[] GetStringArray(string key) => GetValue<string[]>(key, null);
    }

    public sealed class Bundle : BaseBundle, IParcelable
    {
        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                foreach (var pair in other.Values)
                {
                    Values[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// This shared instance is mutable, so anything put into it is seen by every later reader,
        /// whereas Android's Bundle.EMPTY rejects changes.
        /// </summary>
        public static readonly Bundle Empty = new Bundle();

        public void PutAll(Bundle other)
        {
            foreach (var pair in other.Values)
            {
                Values[pair.Key] = pair.Value;
            }
        }

        public void PutByteArray(string key, byte[] value) => Values[key] = value;
        public byte[] GetByteArray(string key) => GetValue<byte[]>(key, null);
        public void PutFloat(string key, float value) => Values[key] = value;
        public float GetFloat(string key) => GetValue(key, 0f);
        public void PutParcelable(string key, IParcelable value) => Values[key] = value;
        public IParcelable GetParcelable(string key) => GetValue<IParcelable>(key, null);
        public void PutBundle(string key, Bundle value) => Values[key] = value;
        public Bundle GetBundle(string key) => GetValue<Bundle>(key, null);
        public void PutStringArrayList(string key, IList<string> value) => Values[key] = value;
        public IList<string> GetStringArrayList(string key) => GetValue<IList<string>>(key, null);
        public void PutSerializable(string key, Java.IO.ISerializable value) => Values[key] = value;
        public Java.IO.ISerializable GetSerializable(string key) => GetValue<Java.IO.ISerializable>(key, null);
        /// <summary>
        /// Stores only the text, so a later Get returns a string rather than the object passed,
        /// unlike Android.
        /// </summary>
        public void PutCharSequence(string key, Java.Lang.ICharSequence value) => Values[key] = value?.ToString();
        public void PutParcelableArrayList(string key, IList<IParcelable> value) => Values[key] = value;
    }

    public enum BuildVersionCodes
    {
        Base = 1,
        IceCreamSandwich = 14,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
    }

    public static class Build
    {
        /// <summary>
        /// Fixed identity values stand in for the device's, and VERSION always reports API 28 with
        /// release "9".
        /// </summary>
        public static string Manufacturer => "StandIn";
        public static string Model => "StandIn Device";
        public static string Brand => "standin";
        public static string Device => "standin";
        public static string Product => "standin";
        public static string Tags => "release-keys";
        public static string User => "standin";
        public static string Serial => "0";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static int Sdk => (int)BuildVersionCodes.P;
            public static string Release => "9";
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler()
            : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper ?? Looper.MainLooper;
        }

        public Handler(Action<Message> handler)
            : this()
        {
            callback = handler;
        }

        private readonly Action<Message> callback;

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Enqueue(action, 0, this);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(action, delayMillis, this);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);

        public bool SendEmptyMessage(int what) => SendMessage(new Message { What = what });

        public bool SendMessage(Message message)
        {
            message.Target = this;
            Looper.Enqueue(() => DispatchMessage(message), 0, this);
            return true;
        }

        /// <summary>
        /// Drops every pending callback and message of this handler whatever token is given,
        /// whereas Android removes only those whose obj is the token, unless the token is null.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Looper.RemoveAll(this);

        /// <summary>
        /// Removes all of this handler's pending work, not just that runnable as Android does.
        /// </summary>
        public void RemoveCallbacks(Java.Lang.IRunnable runnable) => Looper.RemoveAll(this);

        public virtual void DispatchMessage(Message msg)
        {
            if (callback != null)
            {
                callback(msg);
            }
            else
            {
                HandleMessage(msg);
            }
        }

        public virtual void HandleMessage(Message msg)
        {
        }
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
        public Handler Target { get; set; }
        public static Message Obtain() => new Message();
    }

    public sealed class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        private VibrationEffect(long milliseconds, int amplitude)
        {
            Milliseconds = milliseconds;
            Amplitude = amplitude;
        }

        public long Milliseconds { get; }
        public int Amplitude { get; }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(milliseconds, amplitude);
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Always reports no vibrator, and the Vibrate and Cancel calls below do nothing, unlike a
        /// device with the hardware.
        /// </summary>
        public bool HasVibrator => false;

        public void Vibrate(long milliseconds)
        {
        }

        public void Vibrate(VibrationEffect effect)
        {
        }

        public void Cancel()
        {
        }
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }
}

namespace Android.OS
{
    public static class Environment
    {
        /// <summary>The phone's data partition: the device's data folder.</summary>
        public static Java.IO.File DataDirectory => new Java.IO.File(AndroidHost.Current.DataDir);
    }
}

namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Killing the app's own process ends it at once; the phone lets it kill no other.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                AndroidHost.Current?.EndOwnProcess();
            }
        }
    }

    /// <summary>The space of the file system a path is on.</summary>
    public class StatFs : Java.Lang.Object
    {
        private readonly System.IO.DriveInfo drive;

        public StatFs(string path)
        {
            drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path)));
        }

        /// <summary>
        /// Fixed at 4096 rather than the file system's real block size. AvailableBlocks divides
        /// free bytes by it and caps the count at int.MaxValue, so 8 GiB free gives 2097152.
        /// </summary>
        public int BlockSize => 4096;

        public int AvailableBlocks => (int)Math.Min(int.MaxValue, drive.AvailableFreeSpace / BlockSize);
    }
}
