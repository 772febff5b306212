// Stand-in for the Agora RTC SDK for Xamarin (DT.Xamarin.Agora, .Video), a media renderer: an engine that joins
// channels, with no media. A channel is a room of CallRooms: the engine tells its handler who joins, leaves, mutes or turns
// video on and off, as the SDK's callbacks do, on the UI thread. The speakerphone is the phone's (AudioManager); the
// log goes to the file the app names. Methods answer 0 when done and a negative code when refused.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Media;
using Android.OS;
using DT.Xamarin.Agora.Video;
using Libraries.Calls;

namespace DT.Xamarin.Agora
{
    public static class Constants
    {
        public const int VideoProfile360p = 30;
    }

    /// <summary>The engine's callbacks; the app overrides those it needs.</summary>
    public abstract class IRtcEngineEventHandler : Java.Lang.Object
    {
        public virtual void OnJoinChannelSuccess(string channel, int uid, int elapsed)
        {
        }

        public virtual void OnWarning(int warning)
        {
        }

        public virtual void OnError(int errorCode)
        {
        }

        public virtual void OnUserJoined(int uid, int elapsed)
        {
        }

        /// <summary>Reason 0: the user left the channel.</summary>
        public virtual void OnUserOffline(int uid, int reason)
        {
        }

        public virtual void OnUserMuteAudio(int uid, bool muted)
        {
        }

        public virtual void OnUserEnableVideo(int uid, bool enabled)
        {
        }

        public virtual void OnUserMuteVideo(int uid, bool muted)
        {
        }
    }

    public class RtcEngine : Java.Lang.Object
    {
        private const int Refused = -1;

        private readonly Context context;
        private readonly IRtcEngineEventHandler handler;
        private readonly Handler ui = new Handler(Looper.MainLooper);
        private readonly Dictionary<string, (bool audioMuted, bool videoMuted, bool videoEnabled)> others = new Dictionary<string, (bool, bool, bool)>();
        private Member member;
        private DateTime joinedAt;
        private string logFile;
        private bool audioMuted;
        private bool videoMuted;
        private bool videoEnabled;

        private RtcEngine(Context context, string appId, IRtcEngineEventHandler handler)
        {
            this.context = context;
            this.handler = handler;
            AppId = appId;
        }

        public string AppId { get; }

        public string Channel => member?.Channel;

        public bool Previewing { get; private set; }

        /// <summary>The camera in use: front (true) or back.</summary>
        public bool FrontCamera { get; private set; } = true;

        public int VideoProfile { get; private set; }

        public VideoCanvas LocalVideo { get; private set; }

        public VideoCanvas RemoteVideo { get; private set; }

        public static RtcEngine Create(Context context, string appId, IRtcEngineEventHandler handler)
        {
            if (context == null || string.IsNullOrEmpty(appId))
            {
                throw new Java.Lang.IllegalArgumentException("A context and an app id are needed.");
            }
            return new RtcEngine(context.ApplicationContext ?? context, appId, handler);
        }

        /// <summary>The view a video is rendered in; nothing is drawn in it here.</summary>
        public static global::Android.Views.SurfaceView CreateRendererView(Context context) => new global::Android.Views.SurfaceView(context);

        public int SetLogFile(string filePath)
        {
            logFile = filePath;
            return 0;
        }

        /// <summary>
        /// Here the filter is ignored and 0 is returned; the SDK uses it to choose which levels of
        /// log output it writes.
        /// </summary>
        public int SetLogFilter(int filter) => 0;

        /// <summary>Joins the channel as <paramref name="uid"/> (0: the engine picks one) with the channel key the app built.</summary>
        public int JoinChannel(string channelKey, string channelName, string optionalInfo, int uid)
        {
            if (member != null || string.IsNullOrEmpty(channelName) || string.IsNullOrEmpty(channelKey))
            {
                return Refused;
            }
            if (uid == 0)
            {
                uid = Random.Shared.Next(1, int.MaxValue);
            }
            lock (others)
            {
                others.Clear();
                member = new Member(this, channelName, uid.ToString());
                joinedAt = DateTime.UtcNow;
            }
            Log("join " + channelName + " as " + uid);
            // This stub always reports an elapsed time of 0 for the join, where the SDK passes the
            // time the join took.
            ui.Post(() => handler?.OnJoinChannelSuccess(channelName, uid, 0));
            CallRooms.Relay.Join(channelName, member);
            return 0;
        }

        public int LeaveChannel()
        {
            var left = member;
            if (left == null)
            {
                return 0;
            }
            member = null;
            CallRooms.Relay.Leave(left.Channel, left);
            Log("leave " + left.Channel);
            return 0;
        }

        public int EnableVideo()
        {
            videoEnabled = true;
            Announce();
            return 0;
        }

        public int DisableVideo()
        {
            videoEnabled = false;
            Announce();
            return 0;
        }

        public int MuteLocalAudioStream(bool muted)
        {
            audioMuted = muted;
            Announce();
            return 0;
        }

        public int MuteLocalVideoStream(bool muted)
        {
            videoMuted = muted;
            Announce();
            return 0;
        }

        /// <summary>
        /// The swapWidthAndHeight argument is ignored here, and the profile is only stored; in the
        /// SDK it swaps the profile's width and height for the encoded video.
        /// </summary>
        public int SetVideoProfile(int profile, bool swapWidthAndHeight)
        {
            VideoProfile = profile;
            return 0;
        }

        public int SetupLocalVideo(VideoCanvas canvas)
        {
            LocalVideo = canvas;
            return 0;
        }

        public int SetupRemoteVideo(VideoCanvas canvas)
        {
            RemoteVideo = canvas;
            return 0;
        }

        /// <summary>
        /// In this stub starting the preview only sets a flag, where the SDK starts the local
        /// camera and renders it into the local canvas.
        /// </summary>
        public int StartPreview()
        {
            Previewing = true;
            return 0;
        }

        public int StopPreview()
        {
            Previewing = false;
            return 0;
        }

        /// <summary>
        /// Only the flag flips here; no camera is opened or switched, unlike the SDK.
        /// </summary>
        public int SwitchCamera()
        {
            FrontCamera = !FrontCamera;
            return 0;
        }

        private AudioManager Audio => (AudioManager)context.GetSystemService(Context.AudioService);

        public bool IsSpeakerphoneEnabled => Audio.SpeakerphoneOn;

        public int SetEnableSpeakerphone(bool enabled)
        {
            Audio.SpeakerphoneOn = enabled;
            return 0;
        }

        private string State => string.Join(",", audioMuted, videoMuted, videoEnabled);

        private void Announce()
        {
            if (member is Member me)
            {
                CallRooms.Relay.Send(me.Channel, me.Id, null, "state", State);
            }
        }

        private int Elapsed => (int)(DateTime.UtcNow - joinedAt).TotalMilliseconds;

        private void Joined(string other)
        {
            lock (others)
            {
                others[other] = (false, false, false);
            }
            var elapsed = Elapsed;
            ui.Post(() => handler?.OnUserJoined(int.Parse(other), elapsed));
            if (member is Member me)
            {
                CallRooms.Relay.Send(me.Channel, me.Id, other, "state", State);
            }
        }

        private void Left(string other)
        {
            lock (others)
            {
                if (!others.Remove(other))
                {
                    return;
                }
            }
            Log("offline " + other);
            // The reason passed is always 0 in this stub, even where the SDK would report that the
            // user dropped offline rather than left.
            ui.Post(() => handler?.OnUserOffline(int.Parse(other), 0));
        }

        /// <summary>Another user's audio and video state: each change is a callback.</summary>
        private void Received(string from, string kind, string data)
        {
            if (kind != "state")
            {
                return;
            }
            var parts = data.Split(',');
            var now = (audioMuted: bool.Parse(parts[0]), videoMuted: bool.Parse(parts[1]), videoEnabled: bool.Parse(parts[2]));
            (bool audioMuted, bool videoMuted, bool videoEnabled) was;
            lock (others)
            {
                if (!others.TryGetValue(from, out was))
                {
                    return;
                }
                others[from] = now;
            }
            var uid = int.Parse(from);
            if (now.audioMuted != was.audioMuted)
            {
                ui.Post(() => handler?.OnUserMuteAudio(uid, now.audioMuted));
            }
            if (now.videoEnabled != was.videoEnabled)
            {
                ui.Post(() => handler?.OnUserEnableVideo(uid, now.videoEnabled));
            }
            if (now.videoMuted != was.videoMuted)
            {
                ui.Post(() => handler?.OnUserMuteVideo(uid, now.videoMuted));
            }
        }

        private void Log(string line)
        {
            if (logFile != null)
            {
                File.AppendAllText(logFile, DateTime.UtcNow.ToString("O") + " " + line + System.Environment.NewLine);
            }
        }

        private sealed class Member : IRoomMember
        {
            private readonly RtcEngine engine;

            public Member(RtcEngine engine, string channel, string id)
            {
                this.engine = engine;
                Channel = channel;
                Id = id;
            }

            public string Channel { get; }

            public string Id { get; }

            public void Joined(string other) => engine.Joined(other);

            public void Left(string other) => engine.Left(other);

            public void Received(string from, string kind, string data) => engine.Received(from, kind, data);
        }
    }
}

namespace DT.Xamarin.Agora.Video
{
    /// <summary>Binds a renderer view to a user's video.</summary>
    public class VideoCanvas : Java.Lang.Object
    {
        public VideoCanvas(global::Android.Views.View view, int renderMode, int uid)
        {
            View = view;
            RenderMode = renderMode;
            Uid = uid;
        }

        public global::Android.Views.View View { get; }

        public int RenderMode { get; }

        public int Uid { get; }
    }
}
