// Part of the Android host stand-in: the phone's sensors (a proximity sensor only), its Bluetooth adapter and its
// network connection, read from the phone's hardware state (PhoneHardware), which the device can change.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Runtime;

namespace Android.Hardware
{
    public enum SensorType
    {
        Accelerometer = 1,
        Proximity = 8,
    }

    public enum SensorDelay
    {
        Fastest = 0,
        Game = 1,
        Ui = 2,
        Normal = 3,
    }

    public enum SensorStatus
    {
        NoContact = -1,
        Unreliable = 0,
        AccuracyLow = 1,
        AccuracyMedium = 2,
        AccuracyHigh = 3,
    }

    public class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type, string name, float maximumRange)
        {
            Type = type;
            Name = name;
            MaximumRange = maximumRange;
        }

        public SensorType Type { get; }

        public string Name { get; }

        public float MaximumRange { get; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, IList<float> values)
        {
            Sensor = sensor;
            Values = values;
            // Nanoseconds counted from DateTime's year-one epoch (a tick is 100 ns), so only
            // differences between these stamps mean anything; Android stamps sensor events on
            // another time base.
            Timestamp = DateTime.UtcNow.Ticks * 100;
        }

        public Sensor Sensor { get; }

        public IList<float> Values { get; }

        /// <summary>
        /// Fixed at high accuracy in this stub, whereas Android reports the sensor's own accuracy.
        /// </summary>
        public SensorStatus Accuracy => SensorStatus.AccuracyHigh;

        public long Timestamp { get; }
    }

    public interface ISensorEventListener : IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy);

        void OnSensorChanged(SensorEvent e);
    }

    /// <summary>A listener of the proximity sensor hears its distance at once, then each change.</summary>
    public class SensorManager : Java.Lang.Object
    {
        private readonly PhoneHardware phone;

        internal SensorManager(PhoneHardware phone)
        {
            this.phone = phone;
        }

        public Sensor GetDefaultSensor([GeneratedEnum] SensorType type) => type == SensorType.Proximity ? phone.ProximitySensor : null;

        /// <summary>
        /// The sampling period is ignored here.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, [GeneratedEnum] SensorDelay samplingPeriodUs)
        {
            if (listener == null || sensor != phone.ProximitySensor)
            {
                return false;
            }
            phone.Register(listener, sensor);
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener) => phone.Unregister(listener);
    }
}

namespace Android.Bluetooth
{
    public enum ProfileType
    {
        Headset = 1,
        A2dp = 2,
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }

    /// <summary>The phone's Bluetooth, switched on; a headset is connected when the device connects one.</summary>
    public class BluetoothAdapter : Java.Lang.Object
    {
        private static readonly BluetoothAdapter Instance = new BluetoothAdapter();

        public static BluetoothAdapter DefaultAdapter => Instance;

        public bool IsEnabled => true;

        /// <summary>
        /// The profile is ignored: Headset and A2dp both answer from the one headset flag.
        /// </summary>
        public ProfileState GetProfileConnectionState([GeneratedEnum] ProfileType profile) =>
            AndroidHost.Current.Phone.BluetoothHeadsetConnected ? ProfileState.Connected : ProfileState.Disconnected;
    }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        private readonly PhoneHardware phone;

        internal ConnectivityManager(PhoneHardware phone)
        {
            this.phone = phone;
        }

        /// <summary>The phone's network (null while it has none).</summary>
        public NetworkInfo ActiveNetworkInfo => phone.NetworkConnected ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }

        public bool IsConnected => true;

        public bool IsRoaming => false;
    }
}
