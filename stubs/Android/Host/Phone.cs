// Part of the Android host stand-in: the phone's radio, sensors and audio hardware as state the device can set (a call
// coming in, the phone near the ear, a Bluetooth or wired headset, the network, the restrictions an MDM sets), and the
// system services that read it. What changes is told to the app as Android tells it: listeners and broadcasts, on the
// UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Telephony;

namespace Android.App
{
    public sealed class PhoneHardware
    {
        public const float ProximityRange = 5f;

        internal const string BluetoothHeadsetAction = "android.bluetooth.headset.profile.action.CONNECTION_STATE_CHANGED";
        internal const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        private readonly AndroidHost host;
        private readonly List<PhoneStateListener> callListeners = new List<PhoneStateListener>();
        private readonly List<(ISensorEventListener listener, Sensor sensor)> sensorListeners = new List<(ISensorEventListener, Sensor)>();
        private readonly List<string> playing = new List<string>();

        internal PhoneHardware(AndroidHost host)
        {
            this.host = host;
            Audio = new AudioManager(this);
            ProximitySensor = new Sensor(SensorType.Proximity, "Proximity sensor", ProximityRange);
        }

        internal AudioManager Audio { get; }

        internal Sensor ProximitySensor { get; }

        internal void Post(Action action) => host.Post(action);

        // ---------------------------------------------------------------- telephony

        public CallState CallState { get; private set; } = CallState.Idle;

        public string IncomingNumber { get; private set; } = "";

        /// <summary>
        /// The phone's own calls: Ringing (a call comes in from <paramref name="number"/>), Offhook (answered or
        /// dialled) or Idle (ended). Listeners hear each change; a call takes the audio focus for its length.
        /// </summary>
        public void SetCallState(CallState state, string number = "")
        {
            var was = CallState;
            CallState = state;
            IncomingNumber = state == CallState.Ringing ? number ?? "" : "";
            foreach (var listener in callListeners.ToArray())
            {
                Post(() => listener.OnCallStateChanged(state, IncomingNumber));
            }
            if ((was == CallState.Idle) != (state == CallState.Idle))
            {
                Audio.PhoneCall(state != CallState.Idle);
            }
            host.WaitForIdle();
        }

        internal void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
            callListeners.Remove(listener);
            if (events.HasFlag(PhoneStateListenerFlags.CallState))
            {
                callListeners.Add(listener);
                var (state, number) = (CallState, IncomingNumber);
                Post(() => listener.OnCallStateChanged(state, number));
            }
        }

        // ---------------------------------------------------------------- proximity sensor

        /// <summary>The distance the proximity sensor reads, in cm: 0 near the ear, its range when nothing is near.</summary>
        public float Proximity { get; private set; } = ProximityRange;

        public void SetProximity(bool near)
        {
            Proximity = near ? 0f : ProximityRange;
            foreach (var (listener, sensor) in sensorListeners.ToArray())
            {
                Report(listener, sensor);
            }
            host.WaitForIdle();
        }

        internal void Register(ISensorEventListener listener, Sensor sensor)
        {
            sensorListeners.Add((listener, sensor));
            Report(listener, sensor);
        }

        internal void Unregister(ISensorEventListener listener) => sensorListeners.RemoveAll(l => l.listener == listener);

        private void Report(ISensorEventListener listener, Sensor sensor)
        {
            var e = new SensorEvent(sensor, new[] { Proximity });
            Post(() => listener.OnSensorChanged(e));
        }

        // ---------------------------------------------------------------- headsets, network

        public bool BluetoothHeadsetConnected { get; private set; }

        /// <summary>A Bluetooth headset connects or disconnects: the headset profile's broadcast goes out.</summary>
        public void SetBluetoothHeadset(bool connected)
        {
            if (BluetoothHeadsetConnected == connected)
            {
                return;
            }
            BluetoothHeadsetConnected = connected;
            if (!connected)
            {
                Audio.StopBluetoothSco();
            }
            var intent = new Intent(BluetoothHeadsetAction);
            intent.PutExtra("android.bluetooth.profile.extra.PREVIOUS_STATE", connected ? 0 : 2);
            intent.PutExtra("android.bluetooth.profile.extra.STATE", connected ? 2 : 0);
            host.SendBroadcast(host.Application, intent);
            host.WaitForIdle();
        }

        public bool WiredHeadsetConnected { get; set; }

        public bool NetworkConnected { get; private set; } = true;

        /// <summary>The network comes or goes: the connectivity broadcast goes out.</summary>
        public void SetNetwork(bool connected)
        {
            NetworkConnected = connected;
            host.SendBroadcast(host.Application, new Intent(ConnectivityAction));
            host.WaitForIdle();
        }

        /// <summary>
        /// What a person does to the phone, as the device's "phone" command gives it: ring NUMBER, answer, hangup (the
        /// phone's own calls), near, far (the proximity sensor), bluetooth on|off, headset on|off. Null when done.
        /// </summary>
        public string Act(string action)
        {
            var words = action.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var on = words.ElementAtOrDefault(1) == "on";
            switch (words.FirstOrDefault())
            {
                case "ring":
                    SetCallState(CallState.Ringing, words.ElementAtOrDefault(1));
                    break;
                case "answer":
                    SetCallState(CallState.Offhook);
                    break;
                case "hangup":
                    SetCallState(CallState.Idle);
                    break;
                case "near":
                case "far":
                    SetProximity(words[0] == "near");
                    break;
                case "bluetooth":
                    SetBluetoothHeadset(on);
                    break;
                case "headset":
                    WiredHeadsetConnected = on;
                    break;
                default:
                    return "phone ring NUMBER|answer|hangup|near|far|bluetooth on|off|headset on|off";
            }
            return null;
        }

        // ---------------------------------------------------------------- sounds

        /// <summary>What the phone's media players play now (a raw resource's name or a file), oldest first.</summary>
        public IReadOnlyList<string> Playing
        {
            get
            {
                lock (playing)
                {
                    return playing.ToArray();
                }
            }
        }

        internal void Playback(string source, bool started)
        {
            lock (playing)
            {
                if (started)
                {
                    playing.Add(source);
                }
                else
                {
                    playing.Remove(source);
                }
            }
        }
    }

    public sealed partial class AndroidHost
    {
        private PhoneHardware phone;

        /// <summary>The phone's radio, sensors and audio hardware.</summary>
        public PhoneHardware Phone => phone ??= new PhoneHardware(this);

        /// <summary>The app's restrictions as a device-management app sets them (RestrictionsManager).</summary>
        public Bundle ApplicationRestrictions { get; set; } = new Bundle();

        /// <summary>Sets the app's restrictions from "key=value" pairs; a value of digits is a number.</summary>
        public void Restrict(IEnumerable<string> pairs)
        {
            var bundle = new Bundle();
            foreach (var pair in pairs.Select(p => p.Split('=', 2)))
            {
                if (int.TryParse(pair[1], out var number))
                {
                    bundle.PutInt(pair[0], number);
                }
                else
                {
                    bundle.PutString(pair[0], pair[1]);
                }
            }
            ApplicationRestrictions = bundle;
        }

        /// <summary>The system services that read the phone's hardware.</summary>
        private Java.Lang.Object HardwareService(string name)
        {
            switch (name)
            {
                case Context.TelephonyService:
                    return new TelephonyManager(Phone);
                case Context.AudioService:
                    return Phone.Audio;
                case Context.SensorService:
                    return new SensorManager(Phone);
                case Context.BluetoothService:
                    return new Android.Bluetooth.BluetoothManager();
                case Context.ConnectivityService:
                    return new Android.Net.ConnectivityManager(Phone);
                case Context.RestrictionsService:
                    return new RestrictionsManager(this);
                default:
                    return null;
            }
        }
    }
}

namespace Android.Content
{
    public class RestrictionsManager : Java.Lang.Object
    {
        private readonly AndroidHost host;

        internal RestrictionsManager(AndroidHost host)
        {
            this.host = host;
        }

        public Bundle ApplicationRestrictions => host.ApplicationRestrictions;
    }
}
