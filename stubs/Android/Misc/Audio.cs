// Part of the Android host stand-in: the phone's audio (Android.Media): the audio manager's routing and focus, media
// players that play raw resources and files as state and time (no sound comes out), and a recorder whose microphone
// hears silence. The routing state is the phone's (PhoneHardware), so the device can plug a headset in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    public enum Mode
    {
        Invalid = -2,
        Current = -1,
        Normal = 0,
        Ringtone = 1,
        InCall = 2,
        InCommunication = 3,
    }

    public enum AudioFocus
    {
        LossTransientCanDuck = -3,
        LossTransient = -2,
        Loss = -1,
        None = 0,
        Gain = 1,
        GainTransient = 2,
        GainTransientMayDuck = 3,
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1,
    }

    public class AudioManager : Java.Lang.Object
    {
        private readonly PhoneHardware phone;
        private readonly List<IOnAudioFocusChangeListener> focus = new List<IOnAudioFocusChangeListener>();
        private bool phoneCall;

        internal AudioManager(PhoneHardware phone)
        {
            this.phone = phone;
        }

        public Mode Mode { get; set; } = Mode.Normal;

        public bool SpeakerphoneOn { get; set; }

        public bool BluetoothScoOn { get; private set; }

        public bool BluetoothA2dpOn => phone.BluetoothHeadsetConnected;

        public bool WiredHeadsetOn => phone.WiredHeadsetConnected;

        /// <summary>The voice link to a Bluetooth headset: on only while one is connected.</summary>
        public void StartBluetoothSco() => BluetoothScoOn = phone.BluetoothHeadsetConnected;

        public void StopBluetoothSco() => BluetoothScoOn = false;

        /// <summary>
        /// The listener takes the focus; the one holding it hears the loss that the request's kind gives (a permanent
        /// loss drops it). No request is granted while the phone's own call holds the focus.
        /// </summary>
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, [GeneratedEnum] Stream streamType, [GeneratedEnum] AudioFocus durationHint)
        {
            lock (focus)
            {
                if (phoneCall)
                {
                    return AudioFocusRequest.Failed;
                }
                focus.Remove(l);
                if (focus.LastOrDefault() is IOnAudioFocusChangeListener holder)
                {
                    var loss = durationHint == AudioFocus.Gain ? AudioFocus.Loss
                        : durationHint == AudioFocus.GainTransientMayDuck ? AudioFocus.LossTransientCanDuck : AudioFocus.LossTransient;
                    if (loss == AudioFocus.Loss)
                    {
                        focus.Remove(holder);
                    }
                    phone.Post(() => holder.OnAudioFocusChange(loss));
                }
                focus.Add(l);
                return AudioFocusRequest.Granted;
            }
        }

        /// <summary>Gives the focus up; the listener below the one that held it gains it back.</summary>
        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
        {
            lock (focus)
            {
                var held = focus.LastOrDefault() == l;
                focus.Remove(l);
                if (held && !phoneCall && focus.LastOrDefault() is IOnAudioFocusChangeListener below)
                {
                    phone.Post(() => below.OnAudioFocusChange(AudioFocus.Gain));
                }
                return AudioFocusRequest.Granted;
            }
        }

        /// <summary>The phone's own call takes the focus for its length and gives it back after.</summary>
        internal void PhoneCall(bool active)
        {
            lock (focus)
            {
                phoneCall = active;
                if (focus.LastOrDefault() is IOnAudioFocusChangeListener holder)
                {
                    phone.Post(() => holder.OnAudioFocusChange(active ? AudioFocus.LossTransient : AudioFocus.Gain));
                }
            }
        }

        public interface IOnAudioFocusChangeListener : IJavaObject
        {
            void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange);
        }
    }

    /// <summary>
    /// Plays a raw resource or a file for as long as it lasts (WAV and ADTS AAC files give their length), then
    /// completes unless it loops. What plays is listed in <see cref="PhoneHardware.Playing"/>.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private string source;
        private string name;
        private bool prepared;
        private int duration;
        private int offset;
        private DateTime startedAt;
        private int generation;

        private bool looping;

        /// <summary>A looping player plays until stopped; one that stops looping ends with the current round.</summary>
        public bool Looping
        {
            get => looping;
            set
            {
                var stopsLooping = looping && !value && IsPlaying;
                looping = value;
                if (stopsLooping)
                {
                    WaitForEnd(generation);
                }
            }
        }

        public bool IsPlaying { get; private set; }

        public Stream StreamType { get; private set; } = Stream.Music;

        public int Duration => prepared ? duration : 0;

        public int CurrentPosition
        {
            get
            {
                if (!IsPlaying)
                {
                    return offset;
                }
                var played = offset + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds;
                return duration == 0 ? 0 : Looping ? played % duration : Math.Min(played, duration);
            }
        }

        public event EventHandler Completion;

        /// <summary>A player prepared with the raw resource, or null when there is no such resource.</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            var resources = AndroidHost.Current.Resources;
            var file = resources.FindFile(resid);
            if (file == null)
            {
                return null;
            }
            var player = new MediaPlayer();
            player.SetDataSource(file);
            player.name = "raw/" + resources.GetResourceEntryName(resid);
            player.Prepare();
            return player;
        }

        public void SetAudioStreamType([GeneratedEnum] Stream streamtype) => StreamType = streamtype;

        public void SetDataSource(string path)
        {
            if (source != null)
            {
                throw new Java.Lang.IllegalStateException("The player already has a data source; reset it first.");
            }
            if (!File.Exists(path))
            {
                throw new Java.IO.IOException("No such file: " + path);
            }
            source = name = path;
        }

        public void Prepare()
        {
            if (source == null)
            {
                throw new Java.Lang.IllegalStateException("No data source.");
            }
            duration = MediaFile.DurationOf(source);
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
            {
                throw new Java.Lang.IllegalStateException("The player is not prepared.");
            }
            if (IsPlaying)
            {
                return;
            }
            if (offset >= duration)
            {
                offset = 0;
            }
            IsPlaying = true;
            startedAt = DateTime.UtcNow;
            AndroidHost.Current.Phone.Playback(name, true);
            generation++;
            if (!Looping)
            {
                WaitForEnd(generation);
            }
        }

        private void WaitForEnd(int run)
        {
            AndroidHost.Current.Post(() =>
            {
                if (run == generation && IsPlaying && !Looping)
                {
                    Halt(duration);
                    Completion?.Invoke(this, EventArgs.Empty);
                }
            }, Math.Max(duration - CurrentPosition, 0));
        }

        private void Halt(int position)
        {
            if (IsPlaying)
            {
                IsPlaying = false;
                AndroidHost.Current.Phone.Playback(name, false);
            }
            offset = position;
            generation++;
        }

        /// <summary>Stops playback; the player has to be prepared again to start.</summary>
        public void Stop()
        {
            Halt(0);
            prepared = false;
        }

        public void Reset()
        {
            Stop();
            source = name = null;
        }

        public void Release() => Reset();
    }

    public enum AudioSource
    {
        Default = 0,
        Mic = 1,
    }

    public enum OutputFormat
    {
        Default = 0,
        AacAdts = 6,
    }

    public enum AudioEncoder
    {
        Default = 0,
        Aac = 3,
    }

    /// <summary>Records from a microphone that hears silence: the file gets AAC frames (ADTS, mono, 44.1 kHz) for the time recorded.</summary>
    public class MediaRecorder : Java.Lang.Object
    {
        private const int SampleRate = 44100;
        private const int FrameSamples = 1024;
        private string output;
        private bool prepared;
        private DateTime? startedAt;

        public AudioSource AudioSource { get; private set; }

        public OutputFormat OutputFormat { get; private set; }

        public AudioEncoder AudioEncoder { get; private set; }

        public void SetAudioSource([GeneratedEnum] AudioSource audioSource) => AudioSource = audioSource;

        public void SetOutputFormat([GeneratedEnum] OutputFormat outputFormat) => OutputFormat = outputFormat;

        public void SetAudioEncoder([GeneratedEnum] AudioEncoder audioEncoder) => AudioEncoder = audioEncoder;

        public void SetOutputFile(string path) => output = path;

        public void Prepare()
        {
            if (output == null)
            {
                throw new Java.Lang.IllegalStateException("No output file.");
            }
            File.WriteAllBytes(output, new byte[0]);
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
            {
                throw new Java.Lang.IllegalStateException("The recorder is not prepared.");
            }
            startedAt = DateTime.UtcNow;
        }

        /// <summary>Writes what was recorded; too short a recording (not one frame) fails, as on a phone.</summary>
        public void Stop()
        {
            if (startedAt is not DateTime started)
            {
                throw new Java.Lang.IllegalStateException("The recorder is not recording.");
            }
            startedAt = null;
            prepared = false;
            var frames = (int)((DateTime.UtcNow - started).TotalSeconds * SampleRate / FrameSamples);
            if (frames == 0)
            {
                throw new Java.Lang.RuntimeException("stop failed: nothing was recorded.");
            }
            // A frame: the ADTS header (AAC LC, 44.1 kHz, mono, no CRC) and a raw data block that holds only its end.
            const int length = 8;
            var frame = new byte[] { 0xFF, 0xF1, 0x50, 0x40 | (length >> 11), (length >> 3) & 0xFF, ((length & 7) << 5) | 0x1F, 0xFC, 0xE0 };
            using var file = File.OpenWrite(output);
            for (var i = 0; i < frames; i++)
            {
                file.Write(frame, 0, frame.Length);
            }
        }

        public void Reset()
        {
            startedAt = null;
            prepared = false;
            output = null;
        }

        public void Release() => Reset();
    }

    /// <summary>The length of the sound files the phone plays.</summary>
    internal static class MediaFile
    {
        private static readonly int[] AdtsRates = { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000, 7350, 0, 0, 0 };

        /// <summary>Milliseconds of a WAV (RIFF) or an ADTS AAC file; 0 for a file of another kind.</summary>
        public static int DurationOf(string path)
        {
            var bytes = File.ReadAllBytes(path);
            string Tag(int at) => at + 4 <= bytes.Length ? System.Text.Encoding.ASCII.GetString(bytes, at, 4) : "";
            if (Tag(0) == "RIFF" && Tag(8) == "WAVE")
            {
                var byteRate = 0;
                for (var at = 12; at + 8 <= bytes.Length;)
                {
                    var size = BitConverter.ToInt32(bytes, at + 4);
                    if (Tag(at) == "fmt " && at + 20 <= bytes.Length)
                    {
                        byteRate = BitConverter.ToInt32(bytes, at + 16);
                    }
                    else if (Tag(at) == "data" && byteRate > 0)
                    {
                        return (int)(Math.Min(size, bytes.Length - at - 8) * 1000L / byteRate);
                    }
                    at += 8 + size + (size & 1);
                }
                return 0;
            }
            long samples = 0;
            var rate = 0;
            for (var at = 0; at + 7 <= bytes.Length && bytes[at] == 0xFF && (bytes[at + 1] & 0xF6) == 0xF0;)
            {
                rate = AdtsRates[(bytes[at + 2] >> 2) & 0xF];
                var length = ((bytes[at + 3] & 3) << 11) | (bytes[at + 4] << 3) | (bytes[at + 5] >> 5);
                samples += FrameSamplesOf(bytes[at + 6]);
                if (length < 7)
                {
                    break;
                }
                at += length;
            }
            return rate == 0 ? 0 : (int)(samples * 1000 / rate);
        }

        private static int FrameSamplesOf(byte last) => 1024 * ((last & 3) + 1);
    }
}
