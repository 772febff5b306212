/*
 * Single shared service that plays call sounds and routes call audio between speakerphone,
 * earpiece, wired headset and Bluetooth headset. One static MediaPlayer, guarded by a static lock,
 * plays one sound at a time, and PlaySound stops any current sound first. PrepareForRecording sets
 * LockedForPlayback, which makes PlaySound and StopAudioSession return early unless forced.
 * PrepareToCall takes audio focus and watches Bluetooth headset connections, and StopAudioSession
 * undoes both. SwitchSoundOutput remembers the last chosen route so that regaining focus can
 * restore it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.OS;
using Cirrious.CrossCore;
using Chat.Core;
using Chat.Core.Model;
using Android.Bluetooth;

namespace Chat.Droid
{
    /// <summary>
    /// Used to handle sound and audio management inside Android application
    /// </summary>
    public class DroidSoundService : ISoundService
    {
        private static DroidSoundService _instance = new DroidSoundService();

        public static DroidSoundService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Static, like _player, so the lock covers the one player shared by every user of the
        /// class.
        /// </summary>
        private static object _syncRoot = new Object();

        private static MediaPlayer _player = null;

        private AudioServiceListener _callFocus;
        private BroadcastReceiver _bluetoothReceiver;
        /// <summary>
        /// The last route requested of SwitchSoundOutput; the focus-gain action replays it.
        /// </summary>
        private bool _callOnSpeaker;

        public bool LockedForPlayback { get; private set; }

        /// <summary>
        /// Passing force clears the playback lock even while recording holds it. A call's audio session ends too:
        /// the audio focus goes back and Bluetooth headsets are no longer followed.
        /// </summary>
        public void StopAudioSession(bool force = false)
        {
            if (this.LockedForPlayback && !force)
            {
                return;
            }

            this.LockedForPlayback = false;

            var context = Application.Context;
            // Focus is abandoned with the same listener object that PrepareToCall requested it
            // with.
            if (_callFocus != null)
            {
                ((AudioManager)context.GetSystemService(Context.AudioService)).AbandonAudioFocus(_callFocus);
                _callFocus = null;
            }
            if (_bluetoothReceiver != null)
            {
                context.UnregisterReceiver(_bluetoothReceiver);
                _bluetoothReceiver = null;
            }
        }

		public void PrepareForRecording()
		{
            this.LockedForPlayback = true;
		}

		public void PrepareForPlayback(SoundUsage usage)
		{
            if (this.LockedForPlayback)
            {
                return;
            }
        }

        public bool CanSwitchSoundOutput => true; 

        private bool IsBluetoothHeadsetConnected(AudioManager audioManager)
        {
            var bluetoothHeadsetConnected = false;

            // On API 19 or later the headset profile state is read from the Bluetooth adapter.
            // Older systems, and devices without an adapter, fall back to
            // AudioManager.BluetoothA2dpOn.
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                var bm = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);

                if (bm.Adapter == null)
                {
                    bluetoothHeadsetConnected = audioManager.BluetoothA2dpOn;
                }
                else
                {
                    bluetoothHeadsetConnected = bm.Adapter.GetProfileConnectionState(ProfileType.Headset) == ProfileState.Connected;
                }
            }
            else
            {
                bluetoothHeadsetConnected = audioManager.BluetoothA2dpOn;
            }

            return bluetoothHeadsetConnected;
        }

        public void SwitchSoundOutput(bool isSpeaker)
        {
            if (!this.CanSwitchSoundOutput)
            {
                return;
            }

            var audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);

            bool bluetoothHeadsetConnected = IsBluetoothHeadsetConnected(audioManager);
            bool wiredheadsetConnected = audioManager.WiredHeadsetOn;
            var currentMode = audioManager.Mode;
            bool currentSpeakerOn = audioManager.SpeakerphoneOn;
            // Stored before any mode change, so a later focus gain restores this same route.
            _callOnSpeaker = isSpeaker;

            Mvx.TaggedTrace("OpenTok-Droid", "isSpeaker: {0}, isWiredHeadsetOn:{1}, currentMode:{2}, currentSpeakerOn:{3}, currentBluetoothOn:{4}",
                        isSpeaker, wiredheadsetConnected, currentMode, currentSpeakerOn, bluetoothHeadsetConnected);

            if (isSpeaker)
            {
                // Speaker route: normal mode, any Bluetooth SCO link closed, and speakerphone
                // turned on only if it is currently off.
                audioManager.Mode = Mode.Normal;

                if (bluetoothHeadsetConnected)
                {
                    audioManager.StopBluetoothSco();
                }
                if (!currentSpeakerOn)
                {
                    audioManager.SpeakerphoneOn = true;
                }
            }
            else
            {
                if (bluetoothHeadsetConnected)
                {
                    // With a Bluetooth headset, SCO is stopped and the speaker turned off in
                    // normal mode. The device then enters communication mode and SCO is started
                    // again, which sends call audio to the headset.
                    audioManager.StopBluetoothSco();
                    audioManager.Mode = Mode.Normal;
                    audioManager.SpeakerphoneOn = false;
                    audioManager.Mode = Mode.InCommunication;
                    audioManager.StartBluetoothSco();
                }
                else
                {
                    // Without Bluetooth, the mode passes through Normal into InCommunication
                    // before the speaker is turned off. Sound then goes to the earpiece or a wired
                    // headset.
                    audioManager.Mode = Mode.Normal;
                    audioManager.Mode = Mode.InCommunication;
                    audioManager.SpeakerphoneOn = false;
                }
            }

            Mvx.TaggedTrace("OpenTok-Droid", "isSpeaker-AFTER: " + audioManager.SpeakerphoneOn, new object[0]); 
        }

        /// <summary>
        /// The call takes the audio focus: while another (a phone call) holds it nothing rings, and when it comes back
        /// the sound goes where the call had it. A Bluetooth headset that comes or goes is told to the app
        /// (BluetoothStateChangedMessage), which routes the call's sound again.
        /// </summary>
        public void PrepareToCall()
        {
            var context = Application.Context;
            // Gaining focus reapplies the remembered route, and losing it, even briefly, stops the
            // current sound.
            _callFocus = new AudioServiceListener(() => SwitchSoundOutput(_callOnSpeaker), StopSound);
            ((AudioManager)context.GetSystemService(Context.AudioService)).RequestAudioFocus(_callFocus, Stream.VoiceCall, AudioFocus.GainTransient);
            _bluetoothReceiver = new com.fentalor.taltazo.android.v3.BluetoothReceiver();
            // Only StopAudioSession unregisters this receiver, through the reference kept in
            // _bluetoothReceiver.
            context.RegisterReceiver(_bluetoothReceiver, new IntentFilter("android.bluetooth.headset.profile.action.CONNECTION_STATE_CHANGED"));
        }

        public void PlaySound(SoundType soundType, bool looped, bool force, bool isVideo)
        {
            if (this.LockedForPlayback && !force)
            {
                // AutoLock playback for critical sounds (CallEnded, CallAccepted, etc)
                return;
            }

            lock (_syncRoot)
            {
                try
                {
                    // StopSound locks the same monitor, which C# lets the thread that already
                    // holds it take again.
                    this.StopSound();

                    // Default resource for sound types with no case below; those types leave the
                    // audio route unchanged.
                    int resource = 2131165191;

                    switch (soundType)
                    {
                        case SoundType.CallerRinging:
                            SwitchSoundOutput(true);
                            resource = 2131165184;
                            break;

                        case SoundType.CalleeRinging:
                            // Callee ringing goes to the speaker for video calls and to the
                            // earpiece or headset route otherwise. The other cases always use the
                            // speaker.
                            SwitchSoundOutput(isVideo);
                            resource = 2131165192;
                            break;

                        case SoundType.CallBusy:
                            SwitchSoundOutput(true);
                            resource = 2131165186;
                            break;

                        case SoundType.CallFailed:
                            SwitchSoundOutput(true);
                            resource = 2131165185;
                            break;
                    }

                    // MediaPlayer.Create returns null when the resource cannot be played. The next
                    // line then throws, and the catch below logs it, so no sound plays and no
                    // error reaches the caller.
                    _player = MediaPlayer.Create(Android.App.Application.Context, resource);
                    _player.Looping = looped;
                    _player.Start();
                }
                catch (Exception ex)
                {
                    Mvx.TaggedError("DroidSoundService", ex.Message);
                }
            }
        }

        public void StopSound()
        {
            lock (_syncRoot)
            {
                // Stop runs only while the player is playing, but Release runs either way. The
                // reference is cleared so later PlaySound and StopSound calls see no player.
                if (_player != null)
                {
                    if (_player.IsPlaying)
                    {
                        _player.Stop();
                    }
					_player.Release();
                    _player = null;
                }
            }
        }

        /// <summary>
        /// Set appropriate ringtones/ringbacks if needed
        /// </summary>
        /// <param name="desiredRing">Desired action with sounds</param>
        public void SetRinging(RingingAction desiredRing, bool isVideo)
        {
            // Ringing is never forced, so both ringing actions are ignored while LockedForPlayback
            // is set. StopAllRinging still stops the current sound.
            switch (desiredRing)
            {
                case RingingAction.RingBack:
                    PlaySound(SoundType.CalleeRinging, looped: true, force: false, isVideo: isVideo);
                    break;
                case RingingAction.RingOutgoing:
                    PlaySound(SoundType.CallerRinging, looped: true, force: false, isVideo: isVideo);
                    break;
                case RingingAction.StopAllRinging:
                    StopSound();
                    break;
            }
        }

        public void StopAudioMessageRecording()
        {
           
        }

        public bool IsHeadsetConnected()
        {
            var audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);

            bool bluetoothHeadsetConnected = IsBluetoothHeadsetConnected(audioManager);
            bool wiredheadsetConnected = audioManager.WiredHeadsetOn;
            bool currentSpeakerOn = audioManager.SpeakerphoneOn;

            // True when either a wired headset is on or IsBluetoothHeadsetConnected reports a
            // Bluetooth headset.
            return wiredheadsetConnected || bluetoothHeadsetConnected;
        }
    }
}
