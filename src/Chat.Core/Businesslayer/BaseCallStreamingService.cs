/*
 * Keeps the platform-independent state of a call's OpenTok session and leaves the media work to
 * platform subclasses. InitNewSession stores the keys and the hold callback, and EndSession clears
 * the per-session values. Each of the four media flags calls its abstract On...Changed only when
 * its value actually changes. OnHoldingChanged saves the four flags, turns them all off, and
 * restores them when the hold ends.
 */
using System;
using System.Runtime.CompilerServices;
using Chat.Core.Client;
using Chat.Core.Helpers.Telemetry;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Chat.Core.Businesslayer
{
    /// <summary>
    /// The platform-free part of a call's OpenTok session: its keys, what the user wants published
    /// and subscribed (a change is handed to the platform's On...Changed), and holding, during
    /// which nothing is published or subscribed.
    /// </summary>
    public abstract class BaseCallStreamingService : ICallStreamingService
    {
        /// <summary>
        /// Set by InitNewSession; EndSession clears the session id and token but leaves this key,
        /// the context and the messenger as they were.
        /// </summary>
        protected string _apiKey;
        protected string _sessionId;
        protected string _userToken;
        /// <summary>
        /// A lock object for subclasses; this class itself does not take it.
        /// </summary>
        protected readonly object _syncRoot = new object();
        protected bool _holdingCall;
        /// <summary>
        /// The hold callback given to InitNewSession, cleared by EndSession.
        /// </summary>
        protected Action<bool> _doOnHold;
        protected CTQContext _ctqContext;
        protected IMvxMessenger _messenger;
        protected bool _subscriberConnected;
        protected bool _sessionTerminationIsInProgress;

        /// <summary>
        /// All four flags start true, so a new service publishes and subscribes both audio and
        /// video.
        /// </summary>
        bool _audioPublishing = true;
        bool _videoPublishing = true;
        bool _audioSubscription = true;
        bool _videoSubscription = true;
        /// <summary>
        /// The flags saved at the start of a hold, in the order audio publishing, video publishing,
        /// audio subscription, video subscription; null when not holding.
        /// </summary>
        bool[] _beforeHolding;

        public bool IsAudioPublishingEnabled
        {
            get => _audioPublishing;
            // Setting the current value again does nothing, so the platform is told only about
            // real changes; the other three flags follow the same rule.
            set { if (_audioPublishing != value) { _audioPublishing = value; OnAudioPublishingChanged(); } }
        }

        public bool IsVideoPublishingEnabled
        {
            get => _videoPublishing;
            set { if (_videoPublishing != value) { _videoPublishing = value; OnVideoPublishingChanged(); } }
        }

        public bool IsAudioSubscriptionEnabled
        {
            get => _audioSubscription;
            set { if (_audioSubscription != value) { _audioSubscription = value; OnAudioSubscriptionChanged(); } }
        }

        public bool IsVideoSubscriptionEnabled
        {
            get => _videoSubscription;
            set { if (_videoSubscription != value) { _videoSubscription = value; OnVideoSubscriptionChanged(); } }
        }

        /// <summary>True while the other side's stream shows video.</summary>
        public bool IsSubscriberVideoEnabled { get; protected set; }

        public string DebugInfo { get; protected set; }

        public abstract OpentokNetStat SubscriberVideoStat { get; set; }
        public abstract OpentokNetStat SubscriberAudioStat { get; set; }

        public virtual void InitNewSession(string apiKey, string sessionId, string userToken, Action<bool> onHold, CTQContext ctqContext)
        {
            _apiKey = apiKey;
            _sessionId = sessionId;
            _userToken = userToken;
            _doOnHold = onHold;
            _ctqContext = ctqContext;
            // The messenger is looked up again on every new session, so an IMvxMessenger must be
            // registered before InitNewSession is called.
            _messenger = Mvx.Resolve<IMvxMessenger>();
        }

        public virtual void EndSession()
        {
            _sessionId = null;
            _userToken = null;
            _doOnHold = null;
            _subscriberConnected = false;
            IsSubscriberVideoEnabled = false;
            DebugInfo = null;
        }

        /// <summary>
        /// Holding keeps what was published and subscribed and turns it all off; leaving the hold
        /// brings it back.
        /// </summary>
        protected virtual void OnHoldingChanged(bool holding)
        {
            if (holding)
            {
                _beforeHolding = new[] { IsAudioPublishingEnabled, IsVideoPublishingEnabled, IsAudioSubscriptionEnabled, IsVideoSubscriptionEnabled };
                // Each flag that was on changes here, so its On...Changed runs and the platform
                // stops that stream.
                IsAudioPublishingEnabled = IsVideoPublishingEnabled = IsAudioSubscriptionEnabled = IsVideoSubscriptionEnabled = false;
            }
            else if (_beforeHolding != null)
            {
                IsAudioPublishingEnabled = _beforeHolding[0];
                IsVideoPublishingEnabled = _beforeHolding[1];
                IsAudioSubscriptionEnabled = _beforeHolding[2];
                IsVideoSubscriptionEnabled = _beforeHolding[3];
                _beforeHolding = null;
            }
        }

        /// <summary>
        /// The members below are implemented by each platform's subclass against its own OpenTok
        /// SDK.
        /// </summary>
        public abstract void SwapCamera();
        protected abstract void OnVideoPublishingChanged();
        protected abstract void OnAudioPublishingChanged();
        protected abstract void OnVideoSubscriptionChanged();
        protected abstract void OnAudioSubscriptionChanged();
        public abstract void SetStreamContainer(object container, bool myStream);
        public abstract void SendHoldingSignal(bool status);
        public abstract void DumpDebugInfo([CallerMemberName] string callerName = null);
    }
}
