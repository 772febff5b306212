/*
 * Runs one call screen for the call that CallService holds as current. Start reads the call
 * record, starts the ringing, and subscribes to server events, streaming state, native calls,
 * proximity, Bluetooth and Agora mute messages; all but proximity and Bluetooth are handled on the
 * main thread. Connect runs after AnswerCommand succeeds or on the peer's "callAnswered" event. It
 * stops the ringing and joins the room through Agora or OpenTok, depending on the call's provider.
 * From then on, ApplyControls and UpdateStreamingControls push the toggles and view containers
 * into that service. End is the one exit: guarded by CallEnded, it stops sound, ends any joined
 * session, turns the monitors off, drops the subscriptions and tells CallService.
 */
using System.Collections.Generic;
using Chat.Core.Client;
using Chat.Core.Helpers;
using Chat.Core.Helpers.Telemetry;
using Chat.Core.Interfaces;
using Chat.Core.Messages;
using Chat.Core.Model;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace Chat.Core.ViewModels
{
    /// <summary>
    /// An audio or video call with another user (CallService.Current): it rings, is answered (AnswerCommand here, or a
    /// "callAnswered" event for the caller), then both phones join the call's room through OpenTok or Agora. The
    /// controls go to the streaming service; a phone call holds the call, which the other side hears of; hanging up
    /// (here, or a "callEnded" event) ends it on both phones.
    /// </summary>
    public class CallViewModel : BaseViewModel
    {
        /// <summary>
        /// The call is shared through CallService: Current supplies the record, Screen is set to
        /// this view model in Start, and Ended is called from End.
        /// </summary>
        readonly CallService _calls = Mvx.Resolve<CallService>();
        readonly ISoundService _sound = Mvx.Resolve<ISoundService>();
        readonly ICallStreamingService _openTok = Mvx.Resolve<ICallStreamingService>();
        readonly ICallStreamingAgService _agora = Mvx.Resolve<ICallStreamingAgService>();
        readonly List<MvxSubscriptionToken> _subscriptions = new List<MvxSubscriptionToken>();
        /// <summary>
        /// The call record, read for id, video, provider, peer.name, outgoing and room, and for
        /// OpenTok also apiKey and token.
        /// </summary>
        JObject _call;
        bool _video;
        bool _isAgora;
        /// <summary>
        /// Set by Connect. Until then Hold, ApplyControls and UpdateStreamingControls return early,
        /// and End has no session to close.
        /// </summary>
        bool _connected;
        /// <summary>
        /// Whether this phone's own native call holds the call; while true, Agora audio and video
        /// publishing are off.
        /// </summary>
        bool _holding;
        /// <summary>
        /// Whether the Agora peer's video is unmuted, taken from CallAgoraMessage; it decides
        /// whether the remote view is set up.
        /// </summary>
        bool _remoteVideo;
        string _groupName;
        string _groupAvatarUrl;
        string _callStatus;
        bool _callEnded;
        bool _isIncoming;
        bool _isSpeakerEnabled;
        /// <summary>
        /// Audio starts published; Start sets video and speaker from the call type.
        /// </summary>
        bool _isAudioPublishingEnabled = true;
        bool _isVideoPublishingEnabled;
        bool _allControlsAreHidden;
        bool _proximityDetected;

        public CallViewModel()
        {
            ToggleSpeakerCommand = new MvxCommand(() => IsSpeakerEnabled = !IsSpeakerEnabled);
            ToggleMuteCommand = new MvxCommand(() => IsAudioPublishingEnabled = !IsAudioPublishingEnabled);
            ToggleVideoCommand = new MvxCommand(() => IsVideoPublishingEnabled = !IsVideoPublishingEnabled);
            SwapCameraCommand = new MvxCommand(() => { if (_isAgora) _agora.SwapCamera(); else _openTok.SwapCamera(); });
            AnswerCommand = new MvxCommand(async () =>
            {
                IsIncoming = false;
                // The answer is posted first. Only a successful post joins the room; a failure has
                // already shown its dialog and ends the call on this phone.
                if (await Call(() => ApiClient.Post("answerCall", new { id = Id }), "Call"))
                    Connect();
                else
                    End("Call ended");
            });
            // True (Back) also leaves the screen; the button leaves the ended call on it.
            CancelCall = new MvxCommand<bool>(async close =>
            {
                // Ends on this phone before telling the server, so the screen shows the call ended
                // even if the post fails. A call that has already ended is not posted again.
                if (!CallEnded)
                {
                    End("Call ended");
                    await Call(() => ApiClient.Post("endCall", new { id = Id }), "Call");
                }
                if (close)
                    NavigateBack.Execute();
            });
        }

        /// <summary>
        /// Valid only after Start has set _call.
        /// </summary>
        int Id => (int)_call["id"];

        public string GroupName { get => _groupName; set => SetProperty(ref _groupName, value); }
        public string GroupAvatarUrl { get => _groupAvatarUrl; set => SetProperty(ref _groupAvatarUrl, value); }
        public string CallStatus { get => _callStatus; set => SetProperty(ref _callStatus, value); }
        public bool CallEnded { get => _callEnded; set => SetProperty(ref _callEnded, value); }

        /// <summary>True while a call to this phone rings.</summary>
        public bool IsIncoming { get => _isIncoming; set => SetProperty(ref _isIncoming, value); }

        /// <summary>
        /// These setters call ApplyControls even when SetProperty saw no change; it does nothing
        /// until the call is joined.
        /// </summary>
        public bool IsSpeakerEnabled { get => _isSpeakerEnabled; set { SetProperty(ref _isSpeakerEnabled, value); ApplyControls(); } }
        public bool IsAudioPublishingEnabled { get => _isAudioPublishingEnabled; set { SetProperty(ref _isAudioPublishingEnabled, value); ApplyControls(); } }
        public bool IsVideoPublishingEnabled { get => _isVideoPublishingEnabled; set { SetProperty(ref _isVideoPublishingEnabled, value); ApplyControls(); } }
        public bool AllControlsAreHidden { get => _allControlsAreHidden; set => SetProperty(ref _allControlsAreHidden, value); }

        /// <summary>True while the phone is at the ear.</summary>
        public bool ProximityDetected { get => _proximityDetected; set => SetProperty(ref _proximityDetected, value); }

        /// <summary>The view the other side's stream shows in.</summary>
        public object PrimaryStreamContainer { get; set; }

        /// <summary>The view the user's own stream shows in.</summary>
        public object SecondaryStreamContainer { get; set; }

        public IMvxCommand ToggleSpeakerCommand { get; }
        public IMvxCommand ToggleMuteCommand { get; }
        public IMvxCommand ToggleVideoCommand { get; }
        public IMvxCommand SwapCameraCommand { get; }
        public IMvxCommand AnswerCommand { get; }

        /// <summary>Hangs up.</summary>
        public IMvxCommand CancelCall { get; }

        /// <summary>Leaves the ended call's screen.</summary>
        public IMvxCommand CloseCommand => NavigateBack;

        public override void Start()
        {
            _call = _calls.Current;
            _calls.Screen = this;
            _video = (bool)_call["video"];
            _isAgora = (string)_call["provider"] == "agora";
            GroupName = (string)_call["peer"]["name"];
            // Video calls start with the camera and speaker on, audio calls with both off. The
            // ApplyControls calls this triggers return early, as nothing is joined yet.
            IsVideoPublishingEnabled = IsSpeakerEnabled = _video;
            IsIncoming = !(bool)_call["outgoing"];
            // For example, an incoming video call shows "Incoming video call", and any outgoing
            // call shows "Calling…".
            CallStatus = IsIncoming ? $"Incoming {(_video ? "video" : "audio")} call" : "Calling…";
            _sound.SetRinging(IsIncoming ? RingingAction.RingBack : RingingAction.RingOutgoing, _video);

            var messenger = Mvx.Resolve<IMvxMessenger>();
            _subscriptions.Add(messenger.Subscribe<ServerEventMessage>(m => InvokeOnMainThread(() => OnServerEvent(m))));
            _subscriptions.Add(messenger.Subscribe<CallStreamingStateChangedMessage>(m => InvokeOnMainThread(() => OnStreamingState(m))));
            _subscriptions.Add(messenger.Subscribe<NativeCallStateChangedMessage>(m => InvokeOnMainThread(() => Hold(m.IsNativeCallActive))));
            // These two handlers are not passed through InvokeOnMainThread here.
            _subscriptions.Add(messenger.Subscribe<ProximityStateChangedMessage>(m => ProximityDetected = m.ProximityState));
            // Reapplies the speaker choice when Bluetooth changes, but only once the call is
            // joined.
            _subscriptions.Add(messenger.Subscribe<BluetoothStateChangedMessage>(m => { if (_connected) _sound.SwitchSoundOutput(IsSpeakerEnabled); }));
            _subscriptions.Add(messenger.Subscribe<CallAgoraMessage>(m => InvokeOnMainThread(() => { _remoteVideo = !m.Muted; UpdateStreamingControls(); })));
            Mvx.Resolve<INativeCallCenterService>().IsNativeCallMonitorEnabled = true;
            // Only a call held to the ear blanks the screen.
            Mvx.Resolve<IProximitySensorService>().ProximityMonitorEnabled = !_video;
        }

        void OnServerEvent(ServerEventMessage m)
        {
            // Drops events with no id, events for another call, and anything after the end; for
            // example, "callEnded" with id 7 is ignored while Id is 5.
            if (m.Data["id"] == null || (int)m.Data["id"] != Id || CallEnded)
                return;
            if (m.Type == "callAnswered")
                Connect();
            else if (m.Type == "callHold")
                Held((bool)m.Data["hold"]);
            else if (m.Type == "callEnded")
                End((string)m.Data["state"] == "declined" ? "Call declined" : "Call ended");
        }

        void OnStreamingState(CallStreamingStateChangedMessage m)
        {
            if (CallEnded)
                return;
            // Normal means this phone joined; states other than the three listed are ignored.
            if (m.State == StreamingState.Normal)
                Joined();
            else if (m.State == StreamingState.Disconnected)
                End("Call ended");
            else if (m.State == StreamingState.Error)
                End("Call failed: " + m.StateDetails);
        }

        /// <summary>Both sides answered: this phone joins the call's room.</summary>
        void Connect()
        {
            _sound.SetRinging(RingingAction.StopAllRinging, _video);
            _sound.PrepareToCall();
            // Set before joining so that the ApplyControls and UpdateStreamingControls calls below
            // take effect.
            _connected = true;
            CallStatus = "Connecting…";
            if (_isAgora)
            {
                // Held is passed as the callback for the peer's hold, as it is for OpenTok below.
                _agora.ConnectToSession((string)_call["room"], _video ? CallType.Video : CallType.Audio, !IsIncoming, Held);
            }
            else
            {
                // OpenTok needs the apiKey and token issued with the call in addition to the room.
                _openTok.InitNewSession((string)_call["apiKey"], (string)_call["room"], (string)_call["token"], Held, new CTQContext("Call"));
            }
            ApplyControls();
            UpdateStreamingControls();
        }

        /// <summary>This phone is in the call (Agora's join, or OpenTok's stream of the other side).</summary>
        public void Joined()
        {
            // While this phone holds the call, "On hold" stays instead of being replaced.
            if (!CallEnded && !_holding)
                CallStatus = "Connected";
        }

        /// <summary>The phone's own call holds the call: the other side hears of it (OpenTok's signal, or the server).</summary>
        void Hold(bool holding)
        {
            // Repeats are ignored, as is anything before joining or after the end.
            if (!_connected || CallEnded || holding == _holding)
                return;
            _holding = holding;
            if (_isAgora)
            {
                // With Agora, the controls are reapplied so publishing stops while held, then the
                // server is told; the post is not awaited.
                ApplyControls();
                Call(() => ApiClient.Post("holdCall", new { id = Id, hold = holding }), "Call").NoWarning();
            }
            else
            {
                // OpenTok carries the hold to the peer itself; the local publishing flags are left
                // as they are.
                _openTok.SendHoldingSignal(holding);
            }
            CallStatus = holding ? "On hold" : "Connected";
        }

        /// <summary>The other side holds the call, or takes it back.</summary>
        void Held(bool holding)
        {
            // The peer's hold changes only the status text.
            if (!CallEnded)
                CallStatus = holding ? $"On hold by {GroupName}" : "Connected";
        }

        /// <summary>Puts the controls' state into the call's streaming service.</summary>
        void ApplyControls()
        {
            if (!_connected || CallEnded)
                return;
            if (_isAgora)
            {
                _agora.SetSpeakerPhone(IsSpeakerEnabled);
                // Off while held, whatever the toggle says.
                _agora.ChangeAudioState(IsAudioPublishingEnabled && !_holding);
                // Local video is set up once, the first time video is wanted; later toggles only
                // switch its state.
                if (IsVideoPublishingEnabled && !_agora.LocalVideoEnabled)
                {
                    _agora.SetupVideo();
                    _agora.SetupLocalVideo(SecondaryStreamContainer);
                }
                _agora.ChangeVideoState(IsVideoPublishingEnabled && !_holding);
            }
            else
            {
                // With OpenTok, the speaker is routed through the sound service instead.
                _sound.SwitchSoundOutput(IsSpeakerEnabled);
                _openTok.IsAudioPublishingEnabled = IsAudioPublishingEnabled;
                _openTok.IsVideoPublishingEnabled = IsVideoPublishingEnabled;
            }
        }

        void End(string status)
        {
            if (CallEnded)
                return;
            CallEnded = true;
            IsIncoming = false;
            CallStatus = status;
            // Ringing is stopped in every case, since End can come while the call still rings,
            // when it is declined or cancelled.
            _sound.SetRinging(RingingAction.StopAllRinging, _video);
            // Only a joined call has a streaming session to end.
            if (_connected)
            {
                if (_isAgora)
                    _agora.EndSession();
                else
                    _openTok.EndSession();
            }
            _sound.StopAudioSession(true);
            Mvx.Resolve<INativeCallCenterService>().IsNativeCallMonitorEnabled = false;
            Mvx.Resolve<IProximitySensorService>().ProximityMonitorEnabled = false;
            ProximityDetected = false;
            // No later messages arrive after this; the CallEnded checks in the handlers cover
            // calls already queued for the main thread.
            foreach (var subscription in _subscriptions)
                subscription.Dispose();
            _subscriptions.Clear();
            // Runs last, after all cleanup on this screen.
            _calls.Ended();
        }

        /// <summary>Puts the streams into the containers and the controls in line with the call.</summary>
        public void UpdateStreamingControls()
        {
            if (!_connected || CallEnded)
                return;
            if (_isAgora)
            {
                // The remote view is set up only while the peer's video is on; CallAgoraMessage
                // calls this again when that changes.
                if (_remoteVideo)
                    _agora.SetupRemoteVideo(PrimaryStreamContainer);
            }
            else
            {
                // False places the peer's stream, and true places this phone's own stream.
                _openTok.SetStreamContainer(PrimaryStreamContainer, false);
                _openTok.SetStreamContainer(SecondaryStreamContainer, true);
            }
        }
    }

    /// <summary>A video file of the app's folder, played full screen.</summary>
    public class VideoViewModel : BaseViewModel
    {
        /// <summary>
        /// MvvmCross calls this with the navigation parameter named path.
        /// </summary>
        public void Init(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
