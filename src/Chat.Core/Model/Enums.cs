/*
 * Fixed choices the core picks between: what a message holds, a conversation's kind, a call's
 * medium, passcode mode, sounds, log reasons, streaming and socket states. ContentType and
 * ThreadType are read by name from the server's JSON, so renaming one of their members changes
 * which server text it matches.
 */
namespace Chat.Core.Model
{
    public enum ContentType
    {
        /// <summary>
        /// The fallback when a message's kind names no member; being first, it is also the default
        /// value.
        /// </summary>
        Unknown,
        Text,
        Photo,
        Image,
        Audio,
        AudioMessage,
        Video,
        Escalation,
        VideoCall,
        MissedVideoCall,
        AudioCall,
        MissedAudioCall,
        /// <summary>
        /// Standard, Polling and Conference make a message a notification, which also gets its
        /// options and attachments read.
        /// </summary>
        Standard,
        Polling,
        Conference,
    }

    public enum ThreadType
    {
        /// <summary>
        /// Read with Enum.Parse, so a server type that names no member throws.
        /// </summary>
        Direct,
        Group,
        PrivateGroup,
    }

    public enum CallType
    {
        Audio,
        Video,
    }

    public enum PasscodeMode
    {
        Setup,
        Authenticate,
    }

    public enum LoginScreenType
    {
        None,
        Standard,
        Sso,
    }

    public enum SoundType
    {
        CallerRinging,
        CalleeRinging,
        CallBusy,
        CallFailed,
        Received,
        Sent,
    }

    public enum SoundUsage
    {
        Message,
    }

    public enum RingingAction
    {
        RingBack,
        RingOutgoing,
        StopAllRinging,
    }

    public enum PlatformType
    {
        AndroidApp,
    }

    public enum UploadLogReason
    {
        User,
        Warning,
    }

    public enum StreamingState
    {
        Normal,
        IncomingAudioEstablished,
        Disconnected,
        Error,
    }

    /// <summary>The values of WebSocket4Net's WebSocketState, which the socket's state is cast from.</summary>
    public enum WebSocketState
    {
        None = -1,
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3,
    }
}
