// Stand-in for the OpenTok Android SDK (Com.Opentok.Android), a media renderer: sessions, connections, streams, publishers
// and subscribers as the app asks for them, with no media. A session is a room of CallRooms: connecting joins it, the
// others' connections and published streams come as events, and what a publisher sends or stops sending (audio, video)
// reaches the subscribers of its stream. Every event comes on the UI thread, as the SDK's listeners do.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Libraries.Calls;

namespace Com.Opentok.Android
{
    public class OpentokError : Java.Lang.Object
    {
        internal OpentokError(string domain, string code, string message)
        {
            ErrorDomain = domain;
            ErrorCode = code;
            Message = message;
        }

        public string ErrorDomain { get; }

        public string ErrorCode { get; }

        public string Message { get; }

        public override string ToString() => ErrorDomain + " " + ErrorCode + ": " + Message;
    }

    public class Connection : Java.Lang.Object
    {
        internal Connection(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }

        public override string ToString() => ConnectionId;
    }

    public class Stream : Java.Lang.Object
    {
        internal Stream(string streamId, string name, Connection connection, bool hasAudio, bool hasVideo)
        {
            StreamId = streamId;
            Name = name;
            Connection = connection;
            HasAudio = hasAudio;
            HasVideo = hasVideo;
        }

        public string StreamId { get; }

        public string Name { get; }

        public Connection Connection { get; }

        /// <summary>Whether its publisher sends audio now.</summary>
        public bool HasAudio { get; internal set; }

        public bool HasVideo { get; internal set; }

        internal string Describe() => string.Join("\n", StreamId, Name ?? "", HasAudio, HasVideo);

        public override string ToString() => StreamId;
    }

    public class Session : Java.Lang.Object
    {
        private readonly object sync = new object();
        private readonly Handler ui = new Handler(Looper.MainLooper);
        private readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();
        private readonly Dictionary<string, Stream> streams = new Dictionary<string, Stream>();
        private readonly List<SubscriberKit> subscribers = new List<SubscriberKit>();
        private PublisherKit publisher;
        private Member member;

        public Session(Context context, string apiKey, string sessionId)
        {
            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(sessionId))
            {
                throw new Java.Lang.IllegalArgumentException("An API key and a session id are needed.");
            }
            Context = context;
            ApiKey = apiKey;
            SessionId = sessionId;
        }

        public Context Context { get; }

        public string ApiKey { get; }

        public string SessionId { get; }

        /// <summary>This client's connection while it is connected.</summary>
        public Connection Connection { get; private set; }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<ConnectionCreatedEventArgs> ConnectionCreated;
        public event EventHandler<ConnectionDestroyedEventArgs> ConnectionDestroyed;
        public event EventHandler<StreamReceivedEventArgs> StreamReceived;
        public event EventHandler<StreamDroppedEventArgs> StreamDropped;
        public event EventHandler<SignalEventArgs> Signal;
        // No session here is archived.
        public event EventHandler<ArchiveStartedEventArgs> ArchiveStarted;
        public event EventHandler<ArchiveStoppedEventArgs> ArchiveStopped;

        internal void Post(Action action) => ui.Post(action);

        /// <summary>Joins the session's room with the token the app's server gave; Connected follows, then the others' connections and streams.</summary>
        public void Connect(string token)
        {
            lock (sync)
            {
                if (member != null)
                {
                    return;
                }
                // Any non-empty token is accepted in this stub, unlike OpenTok, whose server
                // checks the token against the session and fails the connection when it does not
                // match.
                if (string.IsNullOrEmpty(token))
                {
                    Fail("1004", "Authentication error: no token.");
                    return;
                }
                member = new Member(this, Guid.NewGuid().ToString("N"));
                Connection = new Connection(member.Id);
            }
            Post(() => Connected?.Invoke(this, EventArgs.Empty));
            CallRooms.Relay.Join(SessionId, member);
        }

        public void Disconnect()
        {
            Member left;
            PublisherKit published;
            lock (sync)
            {
                left = member;
                if (left == null)
                {
                    return;
                }
                published = publisher;
                publisher = null;
                member = null;
                Connection = null;
                connections.Clear();
                streams.Clear();
                subscribers.Clear();
            }
            CallRooms.Relay.Leave(SessionId, left);
            if (published?.Stream is Stream stream)
            {
                published.Stream = null;
                Post(() => published.OnStreamDestroyed(stream));
            }
            Post(() => Disconnected?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>Starts the publisher's stream in the session; the other members receive it.</summary>
        public void Publish(PublisherKit publisher)
        {
            Stream stream;
            lock (sync)
            {
                if (member == null)
                {
                    Fail("1010", "Not connected: cannot publish.");
                    return;
                }
                if (publisher.Stream != null)
                {
                    return;
                }
                this.publisher = publisher;
                publisher.Session = this;
                stream = new Stream(Guid.NewGuid().ToString("N"), publisher.Name, Connection, publisher.PublishAudio, publisher.PublishVideo);
                publisher.Stream = stream;
            }
            Post(() => publisher.OnStreamCreated(stream));
            Send(null, "stream", stream.Describe());
        }

        internal void Unpublish(PublisherKit published)
        {
            Stream stream;
            lock (sync)
            {
                stream = published.Stream;
                if (stream == null || publisher != published)
                {
                    return;
                }
                publisher = null;
                published.Stream = null;
            }
            Send(null, "unstream", stream.StreamId);
            Post(() => published.OnStreamDestroyed(stream));
        }

        /// <summary>Tells the others what the published stream sends now.</summary>
        internal void StreamChanged(Stream stream) => Send(null, "stream", stream.Describe());

        public void Subscribe(SubscriberKit subscriber)
        {
            lock (sync)
            {
                if (member == null || subscriber.Stream == null || !streams.ContainsKey(subscriber.Stream.StreamId))
                {
                    Fail("1112", "The stream is not in this session.");
                    return;
                }
                subscriber.Session = this;
                subscribers.Add(subscriber);
            }
            Post(subscriber.OnConnected);
        }

        internal void Unsubscribe(SubscriberKit subscriber)
        {
            lock (sync)
            {
                subscribers.Remove(subscriber);
            }
        }

        /// <summary>A signal to one connection, or to every connection (this one too) when the connection is null.</summary>
        public void SendSignal(string type, string data, Connection connection)
        {
            if (member == null)
            {
                Fail("1010", "Not connected: cannot signal.");
                return;
            }
            var text = type + "\n" + data;
            Send(connection?.ConnectionId, "signal", text);
            if (connection == null)
            {
                Received(member.Id, "signal", text);
            }
        }

        public void SendSignal(string type, string data) => SendSignal(type, data, null);

        private void Send(string to, string kind, string data)
        {
            var from = member?.Id;
            if (from != null)
            {
                CallRooms.Relay.Send(SessionId, from, to, kind, data);
            }
        }

        private void Fail(string code, string message)
        {
            var error = new OpentokError("SessionErrorDomain", code, message);
            Post(() => Error?.Invoke(this, new ErrorEventArgs(this, error)));
        }

        private void Joined(string other)
        {
            Connection connection;
            Stream mine;
            lock (sync)
            {
                connection = connections[other] = new Connection(other);
                mine = publisher?.Stream;
            }
            Post(() => ConnectionCreated?.Invoke(this, new ConnectionCreatedEventArgs(this, connection)));
            if (mine != null)
            {
                Send(other, "stream", mine.Describe());
            }
        }

        private void Left(string other)
        {
            Connection connection;
            Stream[] dropped;
            lock (sync)
            {
                if (!connections.Remove(other, out connection))
                {
                    return;
                }
                dropped = streams.Values.Where(s => s.Connection == connection).ToArray();
                foreach (var stream in dropped)
                {
                    streams.Remove(stream.StreamId);
                }
            }
            foreach (var stream in dropped)
            {
                Post(() => StreamDropped?.Invoke(this, new StreamDroppedEventArgs(this, stream)));
            }
            Post(() => ConnectionDestroyed?.Invoke(this, new ConnectionDestroyedEventArgs(this, connection)));
        }

        private void Received(string from, string kind, string data)
        {
            var parts = data.Split('\n');
            lock (sync)
            {
                if (member == null)
                {
                    return;
                }
                connections.TryGetValue(from, out var connection);
                switch (kind)
                {
                    case "signal":
                        var sender = from == member.Id ? Connection : connection;
                        Post(() => Signal?.Invoke(this, new SignalEventArgs(this, parts[0], string.Join("\n", parts.Skip(1)), sender)));
                        break;
                    case "stream" when connection != null:
                        var (audio, video) = (bool.Parse(parts[2]), bool.Parse(parts[3]));
                        if (streams.TryGetValue(parts[0], out var known))
                        {
                            var watching = subscribers.Where(s => s.Stream == known).ToArray();
                            foreach (var subscriber in watching)
                            {
                                subscriber.StreamChanging();
                            }
                            known.HasAudio = audio;
                            known.HasVideo = video;
                        }
                        else
                        {
                            var stream = streams[parts[0]] = new Stream(parts[0], parts[1], connection, audio, video);
                            Post(() => StreamReceived?.Invoke(this, new StreamReceivedEventArgs(this, stream)));
                        }
                        break;
                    case "unstream":
                        if (streams.Remove(parts[0], out var gone))
                        {
                            Post(() => StreamDropped?.Invoke(this, new StreamDroppedEventArgs(this, gone)));
                        }
                        break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            Disconnect();
            base.Dispose(disposing);
        }

        private sealed class Member : IRoomMember
        {
            private readonly Session session;

            public Member(Session session, string id)
            {
                this.session = session;
                Id = id;
            }

            public string Id { get; }

            public void Joined(string other) => session.Joined(other);

            public void Left(string other) => session.Left(other);

            public void Received(string from, string kind, string data) => session.Received(from, kind, data);
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Session p0, OpentokError p1) => (P0, P1) = (p0, p1);
            public Session P0 { get; }
            public OpentokError P1 { get; }
        }

        public class ConnectionCreatedEventArgs : EventArgs
        {
            public ConnectionCreatedEventArgs(Session p0, Connection p1) => (P0, P1) = (p0, p1);
            public Session P0 { get; }
            public Connection P1 { get; }
        }

        public class ConnectionDestroyedEventArgs : EventArgs
        {
            public ConnectionDestroyedEventArgs(Session p0, Connection p1) => (P0, P1) = (p0, p1);
            public Session P0 { get; }
            public Connection P1 { get; }
        }

        public class StreamReceivedEventArgs : EventArgs
        {
            public StreamReceivedEventArgs(Session p0, Stream p1) => (P0, P1) = (p0, p1);
            public Session P0 { get; }
            public Stream P1 { get; }
        }

        public class StreamDroppedEventArgs : EventArgs
        {
            public StreamDroppedEventArgs(Session p0, Stream p1) => (P0, P1) = (p0, p1);
            public Session P0 { get; }
            public Stream P1 { get; }
        }

        public class SignalEventArgs : EventArgs
        {
            public SignalEventArgs(Session p0, string p1, string p2, Connection p3) => (P0, P1, P2, P3) = (p0, p1, p2, p3);
            public Session P0 { get; }
            public string P1 { get; }
            public string P2 { get; }
            public Connection P3 { get; }
        }

        public class ArchiveStartedEventArgs : EventArgs
        {
            public ArchiveStartedEventArgs(Session p0, string p1, string p2) => (P0, P1, P2) = (p0, p1, p2);
            public Session P0 { get; }
            public string P1 { get; }
            public string P2 { get; }
        }

        public class ArchiveStoppedEventArgs : EventArgs
        {
            public ArchiveStoppedEventArgs(Session p0, string p1) => (P0, P1) = (p0, p1);
            public Session P0 { get; }
            public string P1 { get; }
        }
    }

    /// <summary>What a publisher sends: audio and video flags only; its view shows nothing.</summary>
    public class PublisherKit : Java.Lang.Object
    {
        private readonly Dictionary<string, string> styles = new Dictionary<string, string>();
        private bool publishAudio = true;
        private bool publishVideo = true;

        protected PublisherKit(Context context, string name)
        {
            Name = name;
            // The view is a plain, empty Android view, so nothing is shown in this stub, unlike
            // OpenTok, whose publisher view renders the camera preview.
            View = new global::Android.Views.View(context);
        }

        public string Name { get; }

        public global::Android.Views.View View { get; }

        public Stream Stream { get; internal set; }

        public Session Session { get; internal set; }

        public bool PublishAudio
        {
            get => publishAudio;
            set
            {
                publishAudio = value;
                Changed(s => s.HasAudio = value);
            }
        }

        public bool PublishVideo
        {
            get => publishVideo;
            set
            {
                publishVideo = value;
                Changed(s => s.HasVideo = value);
            }
        }

        public event EventHandler<StreamCreatedEventArgs> StreamCreated;
        public event EventHandler<StreamDestroyedEventArgs> StreamDestroyed;
        // No microphone feeds the publisher, so no level is measured.
        public event EventHandler<AudioLevelEventArgs> AudioLevel;
        /// <summary>
        /// Nothing in this stub raises this event, unlike OpenTok, which reports publisher errors
        /// such as a failing camera through it.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Styles are only stored here and nothing reads them, unlike OpenTok, where a style such
        /// as the video scale changes how the view renders.
        /// </summary>
        public void SetStyle(string key, string value) => styles[key] = value;

        private void Changed(Action<Stream> change)
        {
            if (Stream is Stream stream)
            {
                change(stream);
                Session?.StreamChanged(stream);
            }
        }

        internal void OnStreamCreated(Stream stream) => StreamCreated?.Invoke(this, new StreamCreatedEventArgs(this, stream));

        internal void OnStreamDestroyed(Stream stream) => StreamDestroyed?.Invoke(this, new StreamDestroyedEventArgs(this, stream));

        protected override void Dispose(bool disposing)
        {
            Session?.Unpublish(this);
            base.Dispose(disposing);
        }

        public class StreamCreatedEventArgs : EventArgs
        {
            public StreamCreatedEventArgs(PublisherKit p0, Stream p1) => (P0, P1) = (p0, p1);
            public PublisherKit P0 { get; }
            public Stream P1 { get; }
        }

        public class StreamDestroyedEventArgs : EventArgs
        {
            public StreamDestroyedEventArgs(PublisherKit p0, Stream p1) => (P0, P1) = (p0, p1);
            public PublisherKit P0 { get; }
            public Stream P1 { get; }
        }

        public class AudioLevelEventArgs : EventArgs
        {
            public AudioLevelEventArgs(PublisherKit p0, float p1) => (P0, P1) = (p0, p1);
            public PublisherKit P0 { get; }
            public float P1 { get; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(PublisherKit p0, OpentokError p1) => (P0, P1) = (p0, p1);
            public PublisherKit P0 { get; }
            public OpentokError P1 { get; }
        }
    }

    /// <summary>A publisher with the phone's cameras: the front one (1) first, the back one (0).</summary>
    public class Publisher : PublisherKit
    {
        public Publisher(Context context, string name)
            : base(context, name)
        {
        }

        public int CameraId { get; private set; } = 1;

        public event EventHandler<CameraChangedEventArgs> CameraChanged;

        public void SwapCamera()
        {
            // In this stub only the number flips between 1 and 0 and no camera is opened, unlike
            // OpenTok, which switches the camera that captures the published video.
            CameraId = 1 - CameraId;
            var camera = CameraId;
            Session?.Post(() => CameraChanged?.Invoke(this, new CameraChangedEventArgs(this, camera)));
        }

        public class CameraChangedEventArgs : EventArgs
        {
            public CameraChangedEventArgs(Publisher p0, int p1) => (P0, P1) = (p0, p1);
            public Publisher P0 { get; }
            public int P1 { get; }
        }
    }

    /// <summary>
    /// Receives a stream. What its publisher sends and what this one subscribes to decide what arrives: a video
    /// frame while video comes (VideoDataReceived), an audio level of 1 while audio comes and 0 when it stops.
    /// </summary>
    public class SubscriberKit : Java.Lang.Object
    {
        private readonly Dictionary<string, string> styles = new Dictionary<string, string>();
        private bool subscribeToAudio = true;
        private bool subscribeToVideo = true;
        private bool connected;

        protected SubscriberKit(Context context, Stream stream)
        {
            Stream = stream ?? throw new Java.Lang.IllegalArgumentException("A stream is needed.");
            // The view is a plain, empty Android view, so no video is drawn in this stub, unlike
            // OpenTok, whose subscriber view renders the received stream.
            View = new global::Android.Views.View(context);
        }

        public Stream Stream { get; }

        public global::Android.Views.View View { get; }

        public Session Session { get; internal set; }

        public bool SubscribeToAudio
        {
            get => subscribeToAudio;
            set
            {
                var was = AudioComes;
                subscribeToAudio = value;
                Flow(was, VideoComes, "subscribeToAudio");
            }
        }

        public bool SubscribeToVideo
        {
            get => subscribeToVideo;
            set
            {
                var was = VideoComes;
                subscribeToVideo = value;
                Flow(AudioComes, was, "subscribeToVideo");
            }
        }

        private bool AudioComes => connected && subscribeToAudio && Stream.HasAudio;

        private bool VideoComes => connected && subscribeToVideo && Stream.HasVideo;

        public event EventHandler Connected;
        /// <summary>
        /// Nothing in this stub raises this event, unlike OpenTok, which reports subscriber errors
        /// through it.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<AudioLevelEventArgs> AudioLevel;
        public event EventHandler VideoDataReceived;
        public event EventHandler<VideoDisabledEventArgs> VideoDisabled;
        public event EventHandler<VideoEnabledEventArgs> VideoEnabled;
        // No network carries the stream, so the quality never drops and no packets are counted.
        public event EventHandler VideoDisableWarning;
        public event EventHandler VideoDisableWarningLifted;
        public event EventHandler<VideoStatsEventArgs> VideoStats;
        public event EventHandler<AudioStatsEventArgs> AudioStats;

        /// <summary>
        /// Styles are only stored here and nothing reads them, unlike OpenTok, where the style
        /// changes how the subscriber's view renders.
        /// </summary>
        public void SetStyle(string key, string value) => styles[key] = value;

        internal void OnConnected()
        {
            connected = true;
            Connected?.Invoke(this, EventArgs.Empty);
            Arrive(AudioComes, VideoComes);
        }

        /// <summary>Called before the publisher's change lands in the stream.</summary>
        internal void StreamChanging()
        {
            var (hadAudio, hadVideo) = (AudioComes, VideoComes);
            Session?.Post(() => Flow(hadAudio, hadVideo, "publishVideo"));
        }

        private void Flow(bool hadAudio, bool hadVideo, string reason)
        {
            if (!connected)
            {
                return;
            }
            var (audio, video) = (AudioComes, VideoComes);
            if (video != hadVideo)
            {
                Session?.Post(() =>
                {
                    if (video)
                    {
                        VideoEnabled?.Invoke(this, new VideoEnabledEventArgs(this, reason));
                    }
                    else
                    {
                        VideoDisabled?.Invoke(this, new VideoDisabledEventArgs(this, reason));
                    }
                });
            }
            Session?.Post(() => Arrive(audio && !hadAudio, video && !hadVideo));
            if (!audio && hadAudio)
            {
                Session?.Post(() => AudioLevel?.Invoke(this, new AudioLevelEventArgs(this, 0f)));
            }
        }

        /// <summary>Audio that starts coming gives a level; video that starts coming gives a frame.</summary>
        private void Arrive(bool audio, bool video)
        {
            if (audio)
            {
                AudioLevel?.Invoke(this, new AudioLevelEventArgs(this, 1f));
            }
            if (video)
            {
                VideoDataReceived?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            connected = false;
            Session?.Unsubscribe(this);
            base.Dispose(disposing);
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(SubscriberKit p0, OpentokError p1) => (P0, P1) = (p0, p1);
            public SubscriberKit P0 { get; }
            public OpentokError P1 { get; }
        }

        public class AudioLevelEventArgs : EventArgs
        {
            public AudioLevelEventArgs(SubscriberKit p0, float p1) => (P0, P1) = (p0, p1);
            public SubscriberKit P0 { get; }
            public float P1 { get; }
        }

        public class VideoDisabledEventArgs : EventArgs
        {
            public VideoDisabledEventArgs(SubscriberKit p0, string p1) => (P0, P1) = (p0, p1);
            public SubscriberKit P0 { get; }
            public string P1 { get; }
        }

        public class VideoEnabledEventArgs : EventArgs
        {
            public VideoEnabledEventArgs(SubscriberKit p0, string p1) => (P0, P1) = (p0, p1);
            public SubscriberKit P0 { get; }
            public string P1 { get; }
        }

        public class VideoStatsEventArgs : EventArgs
        {
            public VideoStatsEventArgs(SubscriberKit p0, SubscriberVideoStats p1) => (P0, P1) = (p0, p1);
            public SubscriberKit P0 { get; }
            public SubscriberVideoStats P1 { get; }
        }

        public class AudioStatsEventArgs : EventArgs
        {
            public AudioStatsEventArgs(SubscriberKit p0, SubscriberAudioStats p1) => (P0, P1) = (p0, p1);
            public SubscriberKit P0 { get; }
            public SubscriberAudioStats P1 { get; }
        }

        public class SubscriberVideoStats : Java.Lang.Object
        {
            public int VideoPacketsLost { get; set; }
            public int VideoPacketsReceived { get; set; }
            public int VideoBytesReceived { get; set; }
            public double TimeStamp { get; set; }
        }

        public class SubscriberAudioStats : Java.Lang.Object
        {
            public int AudioPacketsLost { get; set; }
            public int AudioPacketsReceived { get; set; }
            public int AudioBytesReceived { get; set; }
            public double TimeStamp { get; set; }
        }
    }

    public class Subscriber : SubscriberKit
    {
        public Subscriber(Context context, Stream stream)
            : base(context, stream)
        {
        }
    }
}
