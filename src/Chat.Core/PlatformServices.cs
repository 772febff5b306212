/*
 * Contracts the platform fills in for the shared core: composing email, the app's sounds and audio
 * session, a call's media through OpenTok or Agora, managed app configuration and the proximity
 * sensor. The core gets an implementation through Mvx.Resolve, as BaseContactInviteService does
 * for the email composer. CallService sends video calls to OpenTok and audio calls to Agora.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Helpers.Telemetry;
using Chat.Core.Model;

namespace Chat.Core
{
    public interface IComposeEmailService
    {
        bool IsOutlookInstalled { get; }

        /// <summary>Asks whether to write with Outlook; true for yes.</summary>
        Task<bool> SelectOutlookEmail();

        /// <summary>
        /// Invitations pass the contact's addresses as to and leave attachmentPath at its null
        /// default.
        /// </summary>
        void ComposeEmail(string subject, string body, string[] to, string attachmentPath = null);
        /// <summary>
        /// Called instead of ComposeEmail when an invitation goes through Outlook; it takes no
        /// attachment.
        /// </summary>
        void ComposeOutlookEmail(string subject, string body, string[] to);
    }

    /// <summary>The app's sounds and where they play.</summary>
    public interface ISoundService
    {
        bool LockedForPlayback { get; }
        /// <summary>
        /// force defaults to false, so a plain call leaves that choice to the implementation.
        /// </summary>
        void StopAudioSession(bool force = false);
        void PrepareForRecording();
        void PrepareForPlayback(SoundUsage usage);
        bool CanSwitchSoundOutput { get; }
        void SwitchSoundOutput(bool isSpeaker);
        void PrepareToCall();
        void PlaySound(SoundType soundType, bool looped, bool force, bool isVideo);
        void StopSound();
        void SetRinging(RingingAction desiredRing, bool isVideo);
        void StopAudioMessageRecording();
        bool IsHeadsetConnected();
    }

    /// <summary>A call's media through OpenTok: the session, what is published and subscribed.</summary>
    public interface ICallStreamingService
    {
        /// <summary>
        /// Publishing switches govern the media the user sends; subscription switches govern what
        /// is taken from the other side.
        /// </summary>
        bool IsAudioPublishingEnabled { get; set; }
        bool IsVideoPublishingEnabled { get; set; }
        bool IsAudioSubscriptionEnabled { get; set; }
        bool IsVideoSubscriptionEnabled { get; set; }
        bool IsSubscriberVideoEnabled { get; }
        string DebugInfo { get; }
        OpentokNetStat SubscriberVideoStat { get; }
        OpentokNetStat SubscriberAudioStat { get; }
        /// <summary>
        /// The key, session id and token come together here, unlike Agora, where the key goes in
        /// separately through InitializePlatform.
        /// </summary>
        void InitNewSession(string apiKey, string sessionId, string userToken, Action<bool> onHold, CTQContext ctqContext);
        void EndSession();
        void SwapCamera();
        void SetStreamContainer(object container, bool myStream);
        void SendHoldingSignal(bool status);
        /// <summary>
        /// With no argument, the compiler fills callerName with the calling member's name, so each
        /// dump names where it was asked for.
        /// </summary>
        void DumpDebugInfo([CallerMemberName] string callerName = null);
    }

    /// <summary>A call's media through Agora, and the engine's events the platform hands on.</summary>
    public interface ICallStreamingAgService
    {
        bool LocalVideoEnabled { get; }
        bool RemoteVideoEnabled { get; }
        bool AudioEnabled { get; }
        string DebugInfo { get; set; }
        object CallVideoStat { get; set; }
        object CallAudioStat { get; set; }
        void InitializePlatform(string key);
        void ConnectToSession(string sessionId, CallType callType, bool isCaller, Action<bool> onHold);
        void EndSession();
        void SwapCamera();
        void SetupVideo();
        void SetupLocalVideo(object smallVideoContainer);
        void SetupRemoteVideo(object fullScreenVideoContainer);
        void SendHoldingSignal(bool status);
        void DumpDebugInfo([CallerMemberName] string callerName = null);
        /// <summary>
        /// Engine callbacks below identify users by the engine's numeric uid, unsigned in these
        /// methods but an int in DidJoinChannel.
        /// </summary>
        void DidJoinChannel(string sessionId, int uid, int elapsed);
        void DidAudioMuted(bool muted, uint uid);
        void IdentifyRemoteUser(uint uid);
        void ChangeVideoState(bool enable);
        void ChangeAudioState(bool enable);
        bool SpeakerPhoneOn();
        void SetSpeakerPhone(bool speakerOn);
        void OnUserMuteVideo(uint uid, bool muted);
    }

    /// <summary>The app configuration a device management (MDM) product gives the app.</summary>
    public interface IAirWatchService
    {
        /// <summary>
        /// Keys and values both come as strings; anything else must be converted by the caller.
        /// </summary>
        Dictionary<string, string> ReadAppConfiguration();
    }

    public interface IProximitySensorService
    {
        bool ProximityMonitorEnabled { get; set; }

        /// <summary>True while something is near the screen.</summary>
        bool ProximityState { get; set; }
    }
}
