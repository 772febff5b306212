/*
 * Runs one OpenTok video call on Android for the shared call layer. InitNewSession ends any
 * earlier session, builds a Session, wires its events and connects. The Connected event starts
 * Publish, which sends local audio and video once per session. The first StreamReceived event
 * starts Subscribe, and the subscriber's Connected event places the remote view and reports the
 * Normal state. _syncRoot guards the session, publisher and subscriber fields. The ever-received
 * flags gate hold signalling in both directions, and EndSession unhooks and disposes the
 * subscriber, publisher and session in that order, then clears the view containers on the main
 * thread.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidApp = Android.App.Application;

using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Core;

using Com.Opentok.Android;

using Chat.Core;
using Chat.Core.Client;
using Chat.Core.Model;
using Chat.Core.Helpers;
using Chat.Core.Helpers.Telemetry;
using Chat.Core.Businesslayer;
using System.Runtime.CompilerServices;

namespace Chat.Droid
{
    /// <summary>
    /// Single shared instance reached through Instance; the private constructor stops other code
    /// from creating more.
    /// </summary>
    public class DroidOpentokStreamingService : BaseCallStreamingService
    {
        /// <summary>
        /// Created eagerly when the type is first used, so Instance is never null.
        /// </summary>
        private static DroidOpentokStreamingService _instance = new DroidOpentokStreamingService();
        public static DroidOpentokStreamingService Instance { get { return _instance; } }

        /// <summary>
        /// Replaced with fresh objects whenever subscriber events are wired and set to null when
        /// they are unwired; OnVideoStats and OnAudioStats read them through the properties.
        /// </summary>
        private OpentokNetStat _subscriberVideoStat;
        private OpentokNetStat _subscriberAudioStat;

        private Session _session;
        private Publisher _publisher;
        private Subscriber _subscriber;

        /// <summary>
        /// A container may arrive before or after its publisher or subscriber exists.
        /// SetStreamContainer and the publish or connect paths both try to attach the view, so
        /// whichever runs second does the placing.
        /// </summary>
        private ViewGroup _myStreamContainer;
        private ViewGroup _otherStreamContainer;

        /// <summary>
        /// Set once any remote audio level above zero or any remote video data arrives, and reset
        /// when a new subscriber is wired; hold signals are neither sent nor accepted until one of
        /// them is true.
        /// </summary>
        private bool _everReceivedAudio;
        private bool _everReceivedVideo;

        private DroidOpentokStreamingService()
        {
        }

        public override OpentokNetStat SubscriberVideoStat   { get { return _subscriberVideoStat; } set { _subscriberVideoStat = value; }  }
        public override OpentokNetStat SubscriberAudioStat { get { return _subscriberAudioStat; } set { _subscriberAudioStat = value; } }

        /// <summary>
        /// The earlier session is ended first so its handlers are detached before new ones are
        /// attached. The CTQ partial started here is ended in OnDidConnect.
        /// </summary>
        public override void InitNewSession(string apiKey, string sessionId, string userToken, Action<bool> onHold, CTQContext ctqContext)
        {
            if (_session != null)
                EndSession();

            Mvx.TaggedTrace("[DOSS]", "Initializing OTSession...");
            
            ctqContext.AddCTQPartial(CTQ.Partials.TimeBetweenJoinConfAndIsDev);

            // The Session below is built from _apiKey and _sessionId, not from the parameters, so
            // the base call must come first.
            base.InitNewSession(apiKey, sessionId, userToken, onHold, ctqContext);

            _session = new Session(AndroidApp.Context, _apiKey, _sessionId);
            // Handlers are attached before Connect so that the Connected event, which starts
            // publishing, is not missed.
            SubscribeForSessionEvents(_session);
            
            Mvx.TaggedTrace("[DOSS]", "Initialized. Connecting...");
            // The trace after this only marks that Connect returned; publishing waits for
            // OnDidConnect.
            _session.Connect(_userToken);
            Mvx.TaggedTrace("[DOSS]", "Connection completed.");
        }

        /// <summary>
        /// Does nothing if a publisher already exists or the session was ended before the Connected
        /// event arrived, so a session publishes at most once.
        /// </summary>
        private void Publish()
        {
            lock (_syncRoot)
            {
                if (_publisher != null || _session == null)
                    return;// Do not publish second time within single session

                // TickCount is appended so each publisher created in a process gets a different
                // name.
                _publisher = new Publisher(AndroidApp.Context, "TaltaZoClient" + System.Environment.TickCount);

                SubscribeForPublisherEvents(_publisher);
                _publisher.SetStyle("STYLE_VIDEO_SCALE", "STYLE_VIDEO_FILL");

                // The requested flags from the base class are copied onto the new publisher, and
                // each is written only when it differs.
                if (_publisher.PublishAudio != IsAudioPublishingEnabled)
                    _publisher.PublishAudio = IsAudioPublishingEnabled;
                if (_publisher.PublishVideo != IsVideoPublishingEnabled)
                    _publisher.PublishVideo = IsVideoPublishingEnabled;

                _session.Publish(_publisher);

                // If no local container has been set yet, nothing is attached here, and
                // SetStreamContainer attaches the view later.
                ActivateStreamContainer(_myStreamContainer, _publisher.View);
                _ctqContext.AddCTQStage("Start publishing streams", "Publish");

                _messenger.Publish(new CallStreamingStateChangedMessage(this, StreamingState.IncomingAudioEstablished));

                // The video flag is compared again after publishing, and it is written only if the
                // publisher's value differs from the requested one.
                if (_publisher.PublishVideo != IsVideoPublishingEnabled)
                    _publisher.PublishVideo = IsVideoPublishingEnabled;

                Mvx.TaggedTrace("[DOSS]", "Publish completed.");
            }
        }

        /// <summary>
        /// Only the first remote stream in a session is subscribed; later streams are ignored until
        /// EndSession clears _subscriber.
        /// </summary>
        private void Subscribe(Stream stream)
        {
            lock (_syncRoot)
            {
                if (_subscriber != null || _session == null)
                    return;// Do not subscribe second time within single session

                _subscriber = new Subscriber(AndroidApp.Context, stream);

                // Wiring also resets the ever-received flags and the stats objects, so it must run
                // before Session.Subscribe lets stats events arrive.
                SubscribeForSubscriberEvents(_subscriber);
                _subscriber.SetStyle("STYLE_VIDEO_SCALE", "STYLE_VIDEO_FILL");

                if (_subscriber.SubscribeToAudio != IsAudioSubscriptionEnabled)
                    _subscriber.SubscribeToAudio = IsAudioSubscriptionEnabled;
                if (_subscriber.SubscribeToVideo != IsVideoSubscriptionEnabled)
                    _subscriber.SubscribeToVideo = IsVideoSubscriptionEnabled;

                // The remote view is not placed here; OnSubscriberDidConnectToStream does that
                // once the subscriber connects.
                _session.Subscribe(_subscriber);
                DumpDebugInfo();

                Mvx.TaggedTrace("[DOSS]", "Subscribe completed.");
            }
        }

        /// <summary>
        /// Called by InitNewSession, by OnConnectionDestroyed and from outside. The termination
        /// flag makes OnSessionError drop errors raised by the teardown itself. Exceptions are
        /// logged and not rethrown, and the flag is cleared in finally.
        /// </summary>
        public override void EndSession()
        {
            lock (_syncRoot)
            {
                try
                {
                    _sessionTerminationIsInProgress = true;
                    Mvx.TaggedTrace("[DOSS]", "Ending opentok session. Releasing all the resources allocated...");

                    // An active hold is released and reported through OnHoldingChanged before the
                    // media objects go away.
                    if (_holdingCall)
                    {
                        _holdingCall = false;
                        OnHoldingChanged(_holdingCall);
                    }

                    if (_subscriber != null)
                    {
                        if (_subscriber.SubscribeToAudio)
                            _subscriber.SubscribeToAudio = false;
                        if (_subscriber.SubscribeToVideo)
                            _subscriber.SubscribeToVideo = false;

                        // Handlers are removed before Dispose so that late events from the object
                        // being disposed do not reach this service.
                        SubscribeForSubscriberEvents(_subscriber, false);
                        _subscriber.Dispose();
                        _subscriber = null;
                    }
                        
                    if (_publisher != null)
                    {
                        if (_publisher.PublishAudio)
                            _publisher.PublishAudio = false;
                        if (_publisher.PublishVideo)
                            _publisher.PublishVideo = false;

                        SubscribeForPublisherEvents(_publisher, false);
                        _publisher.Dispose();
                        _publisher = null;
                    }

                    // The session is taken down after the subscriber and publisher that were
                    // attached to it.
                    if (_session != null)
                    {
                        SubscribeForSessionEvents(_session, false);
                        _session.Disconnect();
                        _session.Dispose();
                        _session = null;
                    }

                    // Android views may only be changed on the main thread, so removing them is
                    // posted there. The delegate reads the container fields when it runs, not when
                    // it is posted.
                    Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(delegate ()
                    {
                        DeactivateStreamContainer(_myStreamContainer);
                        _myStreamContainer = null;
                        DeactivateStreamContainer(_otherStreamContainer);
                        _otherStreamContainer = null;
                    });

                    base.EndSession();
                }
                catch (Exception e)
                {
                    Mvx.TaggedError("[DOSS]", "Opentok session termination failed with error " + e);
                }
                finally
                {
                    _sessionTerminationIsInProgress = false;
                }

                Mvx.TaggedTrace("[DOSS]", "Opentok session has ended.");
            }
        }


        /// <summary>
        /// Does nothing before publishing starts or after the session ends.
        /// </summary>
        public override void SwapCamera()
        {
            if (_publisher == null)
                return;

            _publisher.SwapCamera();
            Mvx.TaggedTrace("OpenTok_Droid", "Camera switched to {0}", _publisher.CameraId);
        }

        /// <summary>
        /// Each of these four handlers pushes one requested flag onto the live object. Without that
        /// object it returns, and Publish or Subscribe applies the flag when the object is created.
        /// </summary>
        protected override void OnVideoPublishingChanged()
        {
            if (_publisher == null)
                return;

            if (_publisher.PublishVideo != IsVideoPublishingEnabled)
                _publisher.PublishVideo = IsVideoPublishingEnabled;

            Mvx.TaggedTrace("[DOSS]", "Video publishing switched {0}", _publisher.PublishVideo ? "ON" : "OFF");
        }

        /// <summary>
        /// Same pattern as video publishing, for the microphone.
        /// </summary>
        protected override void OnAudioPublishingChanged()
        {
            if (_publisher == null)
                return;

            if (_publisher.PublishAudio != IsAudioPublishingEnabled)
                _publisher.PublishAudio = IsAudioPublishingEnabled;

            Mvx.TaggedTrace("[DOSS]", "Audio publishing switched {0}", _publisher.PublishAudio ? "ON" : "OFF");
        }

        /// <summary>
        /// Same pattern for incoming video, applied to the subscriber.
        /// </summary>
        protected override void OnVideoSubscriptionChanged()
        {
            if (_subscriber == null)
                return;

            if (_subscriber.SubscribeToVideo != IsVideoSubscriptionEnabled)
                _subscriber.SubscribeToVideo = IsVideoSubscriptionEnabled;

            Mvx.TaggedTrace("[DOSS]", "Video subscription switched {0}", _subscriber.SubscribeToVideo ? "ON" : "OFF");
        }

        /// <summary>
        /// Same pattern for incoming audio, applied to the subscriber.
        /// </summary>
        protected override void OnAudioSubscriptionChanged()
        {
            if (_subscriber == null)
                return;

            if (_subscriber.SubscribeToAudio != IsAudioSubscriptionEnabled)
                _subscriber.SubscribeToAudio = IsAudioSubscriptionEnabled;

            Mvx.TaggedTrace("[DOSS]", "Audio subscription switched {0}", _subscriber.SubscribeToAudio ? "ON" : "OFF");
        }

        /// <summary>
        /// Any non-ViewGroup container makes the cast throw. The container is remembered even when
        /// no view exists yet, and ActivateStreamContainer still clears it in that case. A null
        /// container clears the stored field and returns without touching any view.
        /// </summary>
        public override void SetStreamContainer(object container, bool myStream)
        {
            ViewGroup streamContainer = (ViewGroup)container;
            View streamView = null;

            if (myStream)
            {
                _myStreamContainer = streamContainer;
                if (_publisher != null)
                    streamView = _publisher.View;
            }
            else
            {
                _otherStreamContainer = streamContainer;
                if (_subscriber != null)
                    streamView = _subscriber.View;
            }

            ActivateStreamContainer(streamContainer, streamView);
        }

        /// <summary>
        /// Sends only when a session and a subscriber exist and remote media has been received, and
        /// only when the status changes. For example, status true with _holdingCall false stores
        /// true, sends "hold" with "True" to the subscriber's connection, and notifies listeners; a
        /// second true is ignored.
        /// </summary>
        public override void SendHoldingSignal(bool status)
        {
            if (_session != null && _subscriber != null)
            {
                if (_everReceivedAudio || _everReceivedVideo)
                {
                    if (_holdingCall != status)
                    {
                         _holdingCall = status;
                        _session.SendSignal("hold", status.ToString(), _subscriber.Stream.Connection);
                        OnHoldingChanged(status);
                    }
                }
            }
        }

        /// <summary>
        /// The container is always emptied first, even when there is no view to add. An Android
        /// view can have only one parent, so the view is detached from its old parent before being
        /// added.
        /// </summary>
        private void ActivateStreamContainer(ViewGroup streamContainer, View streamView)
        {
            DeactivateStreamContainer(streamContainer);

            if (streamContainer == null || streamView == null)
                return;

            if (streamView.Parent != null)
                ((ViewGroup)streamView.Parent).RemoveView(streamView);

            // FrameLayout parameters are used whatever the container's actual type, and they make
            // the stream fill the container in both directions.
            FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            streamContainer.AddView(streamView, layoutParams);
        }

        /// <summary>
        /// Removes all child views and resets the background to transparent; a null container is
        /// ignored.
        /// </summary>
        private void DeactivateStreamContainer(ViewGroup streamContainer)
        {
            if (streamContainer == null)
                return;

            streamContainer.RemoveAllViews();
            streamContainer.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }

        /// <summary>
        /// _subscriber is copied to a local so that EndSession setting the field to null cannot
        /// affect the rest of the method. The lock is on the subscriber object, not _syncRoot.
        /// CallerMemberName tags the trace, for example "[DOSS|Subscribe]".
        /// </summary>
        public override void DumpDebugInfo([CallerMemberName] string callerName = null)
        {
            Subscriber subscriber = _subscriber;
            if (subscriber == null)
                return;

            lock (subscriber)
            {
                Stream stream = subscriber.Stream;
                if (stream == null)
                    return;

                bool subscribedToVideo = subscriber.SubscribeToVideo;
                bool subscribedToAudio = subscriber.SubscribeToAudio;
                bool sentVideo = stream.HasVideo;
                bool sentAudio = stream.HasAudio;
                // ALev and VLev show the ever-received flags, not levels. Example first line:
                // "Incoming A:YES| V:NO| ALev:YES| VLev:NO".
                string text = string.Format("Incoming A:{0}| V:{1}| ALev:{2}| VLev:{3}", sentAudio ? "YES" : "NO", sentVideo ? "YES" : "NO", _everReceivedAudio ? "YES" : "NO", _everReceivedVideo ? "YES" : "NO");
                text += string.Format("\r\nSubscribedTo A:{0}| V:{1}| ", subscribedToAudio ? "YES" : "NO", subscribedToVideo ? "YES" : "NO");
                // The publishing line is added only while a publisher exists. The finished text is
                // also stored in DebugInfo.
                if (_publisher != null)
                {
                    text += string.Format("\r\nPublishing   A:{0}| V:{1}| ", _publisher.PublishAudio ? "YES" : "NO", _publisher.PublishVideo ? "YES" : "NO");
                }
                Mvx.TaggedTrace("[DOSS|" + callerName + "]", text);
                DebugInfo = text;
            }
        }

        #region Session event handling

        /// <summary>
        /// Shared by the session, publisher and subscriber error handlers. A null error is reported
        /// as "Unspecified error", and the text goes out as StateDetails of an Error state message.
        /// </summary>
        private void OnSessionError(OpentokError e)
        {
            if (_sessionTerminationIsInProgress)
                return; // Do not process errors intentionally initiated by application, handle som real errors only

            string errorText = e == null ? "Unspecified error" : e.ToString();
            Mvx.TaggedTrace(MvxTraceLevel.Error, "[DOSS]", errorText);
            
            _messenger.Publish(new CallStreamingStateChangedMessage(this, StreamingState.Error) { StateDetails = errorText });
        }

        /// <summary>
        /// Both branches list the same handlers so that detaching mirrors attaching; a handler
        /// added to one branch must also be added to the other.
        /// </summary>
        private void SubscribeForSessionEvents(Session session, bool subscribe = true)
        {
            if (session == null)
                return;

            if (subscribe)
            {
                session.ArchiveStarted += OnArchiveStartedWithId;
                session.ArchiveStopped += OnArchiveStoppedWithId;
                session.ConnectionCreated += OnConnectionCreated;
                session.ConnectionDestroyed += OnConnectionDestroyed;
                session.Connected += OnDidConnect;
                session.Disconnected += OnDidDisconnect;
                session.Error += OnDidFailWithError;
                session.Signal += OnReceivedSignalType;
                session.StreamReceived += OnStreamCreated;
                session.StreamDropped += OnStreamDestroyed;
            }
            else
            {
                session.ArchiveStarted -= OnArchiveStartedWithId;
                session.ArchiveStopped -= OnArchiveStoppedWithId;
                session.ConnectionCreated -= OnConnectionCreated;
                session.ConnectionDestroyed -= OnConnectionDestroyed;
                session.Connected -= OnDidConnect;
                session.Disconnected -= OnDidDisconnect;
                session.Error -= OnDidFailWithError;
                session.Signal -= OnReceivedSignalType;
                session.StreamReceived -= OnStreamCreated;
                session.StreamDropped -= OnStreamDestroyed;
            }
        }
        #endregion Session event handling


        #region Publisher event handling

        /// <summary>
        /// Attach and detach lists mirror each other, as with the session events.
        /// </summary>
        private void SubscribeForPublisherEvents(Publisher publisher, bool subscribe = true)
        {
            if (publisher == null)
                return;

            if (subscribe)
            {
                publisher.StreamCreated += OnPublisherStreamCreated;
                publisher.StreamDestroyed += OnPublisherStreamDestroyed;
                publisher.AudioLevel += OnPublisherAudioLevelUpdated;
                publisher.CameraChanged += OnPublisherDidChangeCameraPosition;
                publisher.Error += OnPublisherDidFailWithError;
            }
            else
            {
                publisher.StreamCreated -= OnPublisherStreamCreated;
                publisher.StreamDestroyed -= OnPublisherStreamDestroyed;
                publisher.AudioLevel -= OnPublisherAudioLevelUpdated;
                publisher.CameraChanged -= OnPublisherDidChangeCameraPosition;
                publisher.Error -= OnPublisherDidFailWithError;
            }
        }
        #endregion Publisher event handling



        #region Subscriber event handling

        /// <summary>
        /// Attaching resets the per-subscriber state before the handlers go on; detaching nulls the
        /// stats, so a stats event arriving afterwards would find no object.
        /// </summary>
        private void SubscribeForSubscriberEvents(Subscriber subscriber, bool subscribe = true)
        {
            if (subscriber == null)
                return;

            if (subscribe)
            {
                _everReceivedAudio = false;
                _everReceivedVideo = false;
                _subscriberAudioStat = new OpentokNetStat();
                _subscriberVideoStat = new OpentokNetStat();

                subscriber.AudioLevel += OnSubscriberAudioLevelUpdated;
                subscriber.Connected += OnSubscriberDidConnectToStream;
                subscriber.Error += OnSubscriberDidFailWithError;
                subscriber.VideoDataReceived += OnSubscriberVideoDataReceived;
                subscriber.VideoDisabled += OnSubscriberVideoDisabled;
                subscriber.VideoDisableWarning += OnSubscriberVideoDisableWarning;
                subscriber.VideoDisableWarningLifted += OnSubscriberVideoDisableWarningLifted;
                subscriber.VideoEnabled += OnSubscriberVideoEnabled;
                subscriber.VideoStats += OnVideoStats;
                subscriber.AudioStats += OnAudioStats;
            }
            else
            {
                _subscriberAudioStat = null;
                _subscriberVideoStat = null;

                subscriber.AudioLevel -= OnSubscriberAudioLevelUpdated;
                subscriber.Connected -= OnSubscriberDidConnectToStream;
                subscriber.Error -= OnSubscriberDidFailWithError;
                subscriber.VideoDataReceived -= OnSubscriberVideoDataReceived;
                subscriber.VideoDisabled -= OnSubscriberVideoDisabled;
                subscriber.VideoDisableWarning -= OnSubscriberVideoDisableWarning;
                subscriber.VideoDisableWarningLifted -= OnSubscriberVideoDisableWarningLifted;
                subscriber.VideoEnabled -= OnSubscriberVideoEnabled;
                subscriber.VideoStats -= OnVideoStats;
                subscriber.AudioStats -= OnAudioStats;
            }
        }
        #endregion Subscriber event handling



        #region Session event handling

        private void OnArchiveStartedWithId(object sender, Session.ArchiveStartedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnArchiveStartedWithId...");
        }

        private void OnArchiveStoppedWithId(object sender, Session.ArchiveStoppedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnArchiveStoppedWithId...");
        }

        private void OnConnectionCreated(object sender, Session.ConnectionCreatedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnConnectionCreated...");
        }

        /// <summary>
        /// Any destroyed connection reports Disconnected and then ends the whole session.
        /// </summary>
        private void OnConnectionDestroyed(object sender, Session.ConnectionDestroyedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnConnectionDestroyed...");

            _messenger.Publish(new CallStreamingStateChangedMessage(this, StreamingState.Disconnected));
            EndSession();
        }

        /// <summary>
        /// Closes the timing started in InitNewSession, then publishes the local stream.
        /// </summary>
        private void OnDidConnect(object sender, EventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnDidConnect to session {0}... Publishing a stream", _session.SessionId);
            
            _ctqContext.EndCTQPartial(CTQ.Partials.TimeBetweenJoinConfAndIsDev);
            Publish();
        }

        private void OnDidDisconnect(object sender, EventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnDidDisconnect...");
        }

        /// <summary>
        /// P1 carries the error object passed on to OnSessionError; P0 is only logged.
        /// </summary>
        private void OnDidFailWithError(object sender, Session.ErrorEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "{0} | OnDidFailWithError Session {1} - {2}|", sender, e.P0, e.P1);
            OnSessionError(e.P1);
        }

        /// <summary>
        /// Only signals of type "hold" are handled, and only after remote media has been received.
        /// Data that does not parse leaves holdingCall false, so it acts as a release. A value
        /// equal to the current state is ignored.
        /// </summary>
        private void OnReceivedSignalType(object sender, Session.SignalEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnReceivedSignalType: Type:{0}, Data:{1}", e.P1, e.P2);
            if (string.Equals(e.P1, "hold"))
            {
                if (_everReceivedAudio || _everReceivedVideo)
                {
                    bool holdingCall = false;
                    bool.TryParse(e.P2, out holdingCall);

                    if (holdingCall == _holdingCall)
                        return;

                    _holdingCall = holdingCall;

                    // _doOnHold is optional, so it is invoked only when set, before
                    // OnHoldingChanged.
                    if (_doOnHold != null)
                        _doOnHold(holdingCall);

                    OnHoldingChanged(holdingCall);
                }
            }
        }

        /// <summary>
        /// Every received stream goes to Subscribe, which keeps only the first.
        /// </summary>
        private void OnStreamCreated(object sender, Session.StreamReceivedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnStreamCreated by {0} - {1}", sender, e.P1);

            Subscribe(e.P1);
        }

        /// <summary>
        /// Only the views are cleared. The publisher and subscriber objects stay in place until
        /// EndSession.
        /// </summary>
        private void OnStreamDestroyed(object sender, Session.StreamDroppedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnStreamDestroyed...");

            Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(delegate ()
            {
                DeactivateStreamContainer(_myStreamContainer);
                DeactivateStreamContainer(_otherStreamContainer);
            });
        }
        #endregion Session event handling


        #region Publisher event handling

        private void OnPublisherStreamCreated(object sender, PublisherKit.StreamCreatedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnPublisherStreamCreated by {0} - {1}", sender, e.P1);
        }

        private void OnPublisherStreamDestroyed(object sender, PublisherKit.StreamDestroyedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnPublisherStreamDestroyed...");
        }

        /// <summary>
        /// Attached only so the detach list mirrors the attach list; levels of the local stream are
        /// not used.
        /// </summary>
        private void OnPublisherAudioLevelUpdated(object sender, PublisherKit.AudioLevelEventArgs e)
        {
        }

        private void OnPublisherDidChangeCameraPosition(object sender, Publisher.CameraChangedEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "OnPublisherDidChangeCameraPosition...");
        }

        private void OnPublisherDidFailWithError(object sender, PublisherKit.ErrorEventArgs e)
        {
            Mvx.TaggedTrace("[DOSS]", "{0} | OnPublisherDidFailWithError Kit {1} - {2}|", sender, e.P0, e.P1);
            OnSessionError(e.P1);
        }
        #endregion Publisher event handling


        #region Subscriber event handling

        /// <summary>
        /// Any level above zero marks remote audio as received; the flag stays set until the next
        /// subscriber is wired.
        /// </summary>
        private void OnSubscriberAudioLevelUpdated(object sender, SubscriberKit.AudioLevelEventArgs e)
        {
            if (e.P1 > 0)
                _everReceivedAudio = true;
        }

        /// <summary>
        /// Logged only when UpdateBitrate reports a value and the ShowCallNetStat setting is on.
        /// </summary>
        private void OnVideoStats(object sender, SubscriberKit.VideoStatsEventArgs e)
        {
            if (SubscriberVideoStat.UpdateBitrate(e.P1.VideoPacketsLost, e.P1.VideoPacketsReceived, e.P1.VideoBytesReceived, e.P1.TimeStamp).HasValue())
            {
                if (Settings.ShowCallNetStat)
                    Mvx.TaggedTrace("[DOSS]", "VideoStats {0}", SubscriberVideoStat);
            }
        }

        /// <summary>
        /// Same as video stats, using the audio packet and byte counters.
        /// </summary>
        private void OnAudioStats(object sender, SubscriberKit.AudioStatsEventArgs e)
        {
            if (SubscriberAudioStat.UpdateBitrate(e.P1.AudioPacketsLost, e.P1.AudioPacketsReceived, e.P1.AudioBytesReceived, e.P1.TimeStamp).HasValue())
            {
                if (Settings.ShowCallNetStat)
                    Mvx.TaggedTrace("[DOSS]", "AudioStats {0}", SubscriberAudioStat);
            }
        }

        private void OnSubscriberDidFailWithError(object sender, SubscriberKit.ErrorEventArgs e)
        {
            DumpDebugInfo();
            Mvx.TaggedTrace("[DOSS]", "{0} | OnSubscriberDidFailWithError Kit {1} - {2}|", sender, e.P0, e.P1);
            OnSessionError(e.P1);
        }

        /// <summary>
        /// Any decoded remote video frame marks video as received.
        /// </summary>
        private void OnSubscriberVideoDataReceived(object sender, EventArgs e)
        {
            _everReceivedVideo = true;
        }

        /// <summary>
        /// Marks remote video as off; OnSubscriberVideoEnabled turns it back on only if the stream
        /// still carries video.
        /// </summary>
        private void OnSubscriberVideoDisabled(object sender, SubscriberKit.VideoDisabledEventArgs e)
        {
            DumpDebugInfo();
            IsSubscriberVideoEnabled = false;
        }

        private void OnSubscriberVideoDisableWarning(object sender, EventArgs e)
        {
            DumpDebugInfo();
        }

        private void OnSubscriberVideoDisableWarningLifted(object sender, EventArgs e)
        {
            DumpDebugInfo();
        }

        /// <summary>
        /// The lock keeps EndSession from nulling _subscriber between the checks.
        /// </summary>
        private void OnSubscriberVideoEnabled(object sender, SubscriberKit.VideoEnabledEventArgs e)
        {
            DumpDebugInfo();
            lock (_syncRoot)
            {
                if (_subscriber != null && _subscriber.Stream != null && _subscriber.Stream.HasVideo)
                    IsSubscriberVideoEnabled = true;
            }
        }

        /// <summary>
        /// Places the remote view, marks the subscriber connected, turns remote video on when the
        /// stream has video, and then reports the Normal state.
        /// </summary>
        private void OnSubscriberDidConnectToStream(object sender, EventArgs e)
        {
            DumpDebugInfo();
            lock (_syncRoot)
            {
                if (_subscriber != null)
                {
                    _subscriberConnected = true;
                    ActivateStreamContainer(_otherStreamContainer, _subscriber.View);
                    if (_subscriber.Stream != null && _subscriber.Stream.HasVideo)
                        IsSubscriberVideoEnabled = true;

                    _messenger.Publish(new CallStreamingStateChangedMessage(this, StreamingState.Normal));
                }
            }
        }
        #endregion Subscriber event handling
    }
}
