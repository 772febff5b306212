/*
 * Wraps the Agora RTC engine for Android calls and keeps the local video, remote video and audio
 * flags that the read-only properties expose. InitializePlatform creates the engine with an
 * AgoraHandler and a fresh log file, and it must run before any method that calls the engine.
 * ConnectToSession builds a channel key and joins the channel. The engine's callbacks land in
 * AgoraHandler, which forwards them through the MvvmCross container to the registered
 * ICallStreamingAgService (DidJoinChannel, IdentifyRemoteUser, OnUserMuteVideo), and those calls
 * update the flags. Video needs SetupVideo, then SetupLocalVideo and SetupRemoteVideo, which put
 * renderer views into FrameLayout containers; EndSession leaves the channel and resets the flags.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using Cirrious.CrossCore;

namespace Chat.Droid
{
    public class DroidAgoraStreamingService : Core.ICallStreamingAgService
    {
        /// <summary>
        /// Created in InitializePlatform and handed to the engine, which reports channel and user
        /// events through it.
        /// </summary>
        private DT.Xamarin.Agora.IRtcEngineEventHandler _agoraHandler;
        /// <summary>
        /// Null until InitializePlatform runs, so any engine call made before that throws.
        /// </summary>
        private DT.Xamarin.Agora.RtcEngine _agoraEngine;

        private Android.Widget.FrameLayout _localStreamContainer;

        private Android.Widget.FrameLayout _remoteStreamContainer;
        /// <summary>
        /// Kept so the next SetupRemoteVideo can detach this surface from its old parent before it
        /// adds a new one.
        /// </summary>
        private Android.Views.SurfaceView _remoteSurfaceView;

        private bool _wasVideoEnabled = false;
        /// <summary>
        /// Set by IdentifyRemoteUser when a remote user joins; it stays 0 until then, so a remote
        /// canvas built earlier is bound to uid 0.
        /// </summary>
        private int _remoteUid;

        private bool _localVideoEnabled;
        private bool _remoteVideoEnabled;
        private bool _audioEnabled;      

        public bool LocalVideoEnabled { get { return _localVideoEnabled; } }
        public bool RemoteVideoEnabled { get { return _remoteVideoEnabled; } }
        public bool AudioEnabled { get { return _audioEnabled; } }

        private Core.Model.CallType      _callType;
        private string                   _sessionId;
        private bool                     _isCaller;
        protected bool                   _holdingCall;
        private Action<bool>             _doOnHold;

        /// <summary>
        /// Snapshot taken by OnHoldChanged when holding starts and restored when holding ends.
        /// </summary>
        private bool                     _videoEnabledBeforeHolding;
        private bool                     _audioEnabledBeforeHolding;

        public string DebugInfo { get; set; }
        public object CallVideoStat { get; set; }
        public object CallAudioStat { get; set; }

        public void InitializePlatform(string key)
        {
            this._agoraHandler = new AgoraHandler();
            this._agoraEngine = DT.Xamarin.Agora.RtcEngine.Create(Android.App.Application.Context, key, this._agoraHandler);

            // The old log is deleted before SetLogFile, so each initialization starts a new
            // agora.log; any exception from the delete, such as when no file exists yet, is
            // swallowed.
            var logPath = Mvx.Resolve<Cirrious.MvvmCross.Plugins.File.IMvxFileStore>().NativePath("agora.log");

            try
            {
                Mvx.Resolve<Cirrious.MvvmCross.Plugins.File.IMvxFileStore>().DeleteFile("agora.log");
            }
            catch (Exception ex)
            {
            }

            this._agoraEngine.SetLogFile(logPath);
            this._agoraEngine.SetLogFilter(1);
        }

        public void ConnectToSession(string sessionId, Core.Model.CallType callType, bool isCaller, Action<bool> onHold )
		{
            Mvx.TaggedTrace("[DASS]", "ConnectToSession {0}", sessionId);

            this._callType = callType;
            this._sessionId = sessionId;
            this._isCaller = isCaller;
            this._doOnHold = onHold;

            // The key is built from the app id, the certificate, the session id used as the
            // channel name, the current time as Unix time and the local id Settings.Me. The same
            // id, cast to int, is the uid passed to JoinChannel. Success comes back later through
            // AgoraHandler.OnJoinChannelSuccess.
            string key = Core.Helpers.AgoraDynamicKey.ChannelKey(Core.Helpers.Settings.AgoraAppId, Core.Helpers.Settings.AgoraAppCert, sessionId, (long)Core.Helpers.ExtensionMethods.ToUnixTime(DateTime.Now), 0, Core.Helpers.Settings.Me, 0);
            this._agoraEngine.JoinChannel(key, sessionId, null, (int)Core.Helpers.Settings.Me);
		}

		public void EndSession()
		{
			try
			{
                Mvx.TaggedTrace("[DASS]", "EndSession {0}", this._sessionId);

				// The call first leaves the channel and then stops the preview and video; each
				// Assert checks that the engine returned 0.
				this._agoraEngine.LeaveChannel();
				Core.Helpers.DebugEx.Assert(this._agoraEngine.StopPreview() == 0);
				Core.Helpers.DebugEx.Assert(this._agoraEngine.DisableVideo() == 0);

				// Throw away held states.
				//
				if (this._holdingCall)
				{
					// Clearing the hold makes OnHoldChanged restore the pre-hold audio and video
					// flags, but the lines below then set them to false anyway.
					this._holdingCall = false;
					this.OnHoldChanged();
				}

				this._localStreamContainer = null;
				this._remoteStreamContainer = null;
                // _remoteSurfaceView and _remoteUid are kept, so a later SetupRemoteVideo still
                // detaches the old surface.
                this._sessionId = null;

				this._localVideoEnabled = false;
				this._remoteVideoEnabled = false; 
				this._audioEnabled = false;  

				this.DebugInfo = null;

			}
			catch (Exception ex)
			{
                // An exception skips the resets that remain but is logged, and the closing trace
                // still runs.
                Mvx.TaggedError("[DASS]", "EndSession failed {0}", ex);
			}

            Mvx.TaggedTrace("[DASS]", "Session ended");
		}

        /// <summary>
        /// Saves and clears the flags when holding starts and restores them when it ends. For
        /// example, with audio on and video off, holding stores (true, false) and clears both;
        /// releasing sets audio back on and leaves video off.
        /// </summary>
        private void OnHoldChanged()
        {
            if (this._holdingCall)
            {
                _audioEnabledBeforeHolding = this.AudioEnabled;
                _videoEnabledBeforeHolding = this.LocalVideoEnabled;

                this._audioEnabled = this._localVideoEnabled = false;
            }
            else
            {
                this._audioEnabled = _audioEnabledBeforeHolding;
                this._localVideoEnabled = _videoEnabledBeforeHolding;
            }
        }

		public void SwapCamera()
		{
            Core.Helpers.DebugEx.Assert(this._agoraEngine.SwitchCamera() == 0);
		}

        public void SetupVideo ()
        {
            // Failures are logged rather than thrown, and SetVideoProfile is still tried when
            // EnableVideo failed.
            var retCode = this._agoraEngine.EnableVideo();
            if (retCode != 0)
            {
                Mvx.TaggedError("[DASS]", "SetupVideo.EnableVideo() failed {0}", retCode);
            }

            retCode = this._agoraEngine.SetVideoProfile((int)DT.Xamarin.Agora.Constants.VideoProfile360p, false);
            if (retCode != 0)
            {
                Mvx.TaggedError("[DASS]", "SetupVideo.SetVideoProfile() failed {0}", retCode);
            }
        }

        public void SetupLocalVideo(Object smallVideoContainer)
        {
            // The argument must be a FrameLayout; any other object gives null here, and the next
            // line throws.
            this._localStreamContainer = smallVideoContainer as Android.Widget.FrameLayout;
            // Emptying the container first means repeated calls leave only the newest local
            // renderer in it.
            this._localStreamContainer.RemoveAllViews();

            var surface = DT.Xamarin.Agora.RtcEngine.CreateRendererView(Android.App.Application.Context);
            this._localStreamContainer.AddView(surface, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

            var vc = new DT.Xamarin.Agora.Video.VideoCanvas(surface, 3, (int)Core.Helpers.Settings.Me);
            // The local canvas is bound to the user's own id. Preview starts even if this setup
            // returned an error, which is only logged.
            var retCode = this._agoraEngine.SetupLocalVideo(vc);
            if (retCode != 0)
            {
                Mvx.TaggedError("[DASS]", "SetupLocalVideo.SetupLocalVideo() failed {0}", retCode);
            }

            retCode = this._agoraEngine.StartPreview();
            if (retCode != 0)
            {
                Mvx.TaggedError("[DASS]", "SetupLocalVideo.StartPreview() failed {0}", retCode);
            }
        }

        public void SetupRemoteVideo(Object fullScreenVideoContainer)
		{
            (this._remoteSurfaceView?.Parent as Android.Views.ViewGroup)?.RemoveView(this._remoteSurfaceView);
            // The same FrameLayout precondition applies as for the local container; the old
            // surface was detached above, so it never stays in two parents.
            this._remoteStreamContainer = fullScreenVideoContainer as Android.Widget.FrameLayout;

            this._remoteSurfaceView = DT.Xamarin.Agora.RtcEngine.CreateRendererView(Android.App.Application.Context);
            this._remoteStreamContainer.AddView(this._remoteSurfaceView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

            // Uses the uid recorded by IdentifyRemoteUser, so calling this after the remote user
            // has joined binds the right stream.
            var vc = new DT.Xamarin.Agora.Video.VideoCanvas(this._remoteSurfaceView, 3, this._remoteUid);
            var retCode = this._agoraEngine.SetupRemoteVideo(vc);
            if (retCode !=0)
            {
                Mvx.TaggedError("[DASS]", "SetupRemoteVideo() failed {0}", retCode);
            }
		}

        public void SendHoldingSignal(bool status)
        {
        }

		public void DumpDebugInfo([System.Runtime.CompilerServices.CallerMemberName]string callerName = null)
		{
		}

        /// <summary>
        /// Reached through AgoraHandler when the join succeeds. Remote video is assumed on only for
        /// video calls, audio is marked on, and the call service is then told the channel is
        /// joined.
        /// </summary>
        public void DidJoinChannel(string sessionId, int uid, int elapsed)
        {
            if ( this._callType == Core.Model.CallType.Video )
            {
                this._remoteVideoEnabled = true;
            }

            this._audioEnabled = true;

            Mvx.Resolve<Core.Interfaces.ICallAgService>().DidJoinChannel (sessionId);
        }

        public void DidAudioMuted (bool muted, uint uid)
        {
        }

        public void IdentifyRemoteUser (uint uid)
        {
            // Stores the uid of the latest user to join, so it overwrites any earlier one. Values
            // above int.MaxValue become negative in the default unchecked context.
            this._remoteUid = (int)uid;
        }

        public void ChangeVideoState (bool enable)
        {
            Mvx.TaggedTrace("[DASS]", "ChangeVideoState {0}", enable);
            // The engine takes a mute flag, so enabling video sends false; the stored flag is set
            // whether or not the Assert passes.
            Core.Helpers.DebugEx.Assert(this._agoraEngine.MuteLocalVideoStream(!enable) == 0);

            this._localVideoEnabled = enable;
        }

        public void ChangeAudioState (bool enable)
        {
            Mvx.TaggedTrace("[DASS]", "ChangeAudioState {0}", enable);
            Core.Helpers.DebugEx.Assert(this._agoraEngine.MuteLocalAudioStream(!enable) == 0);

			this._audioEnabled = enable;
        }
            
		public bool SpeakerPhoneOn()
		{
            return this._agoraEngine.IsSpeakerphoneEnabled;
		}

		public void SetSpeakerPhone(bool speakerOn)
		{
            // The speakerphone is first set to the opposite state and then to the requested one;
            // only the second call's return code is traced.
            this._agoraEngine.SetEnableSpeakerphone(!speakerOn);
            var retCode =this._agoraEngine.SetEnableSpeakerphone(speakerOn);
            Mvx.TaggedTrace("[DASS]", "SetSpeakerPhone {0} retCode {1}", speakerOn, retCode);            
		}

        public void OnUserMuteVideo (uint uid, bool muted)
        {
            //too many callbacks with self :(
            if (uid != Core.Helpers.Settings.Me)
            {
                // Only events for another uid update the remote flag and publish a
                // CallAgoraMessage that carries the muted value.
                this._remoteVideoEnabled = !muted;
                Mvx.Resolve<Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger>().Publish<Core.Messages.CallAgoraMessage>(new Core.Messages.CallAgoraMessage(this, muted));
            }
        }
	}
    
    /// <summary>
    /// Forwards engine callbacks to whatever ICallStreamingAgService is registered, resolving it on
    /// each call, so that registration must exist before the engine raises events.
    /// </summary>
    public class AgoraHandler : DT.Xamarin.Agora.IRtcEngineEventHandler
    {
        public override void OnJoinChannelSuccess (string channel, int uid, int elapsed)
        {
            Mvx.Resolve<Core.ICallStreamingAgService>().DidJoinChannel (channel, uid, elapsed);
        }

        public override void OnWarning (int warning)
        {
            Mvx.TaggedTrace("[DASS]", "warningCode {0}", warning);
        }

        public override void OnError (int errorCode)
        {
            Mvx.TaggedTrace("[DASS]", "errorCode {0}", errorCode);
        }

        public override void OnUserJoined (int uid, int elapsed)
        {
            Mvx.TaggedTrace("[DASS]", "OnUserJoined() user {0} elapsed {1}", uid, elapsed);

            // Each joiner's uid is passed on, so with several users the last one to join is the
            // one whose video SetupRemoteVideo binds.
            Mvx.Resolve<Core.ICallStreamingAgService>().IdentifyRemoteUser((uint)uid);
        }

        public override void OnUserOffline (int uid, int reason)
        {
            // Only traced; the stored remote uid and the flags keep their values when the remote
            // user leaves.
            Mvx.TaggedTrace("[DASS]", "Offline user {0} reason {1}", uid, reason);
        }

      
        public override void OnUserMuteAudio (int uid, bool muted)
        {
            Mvx.Resolve<Core.ICallStreamingAgService>().DidAudioMuted(muted, (uint)uid);
        }


        public override void OnUserEnableVideo (int uid, bool enabled)
        {
            // Only traced; the remote video flag follows mute events alone.
            Mvx.TaggedTrace("[DASS]", "OnUserEnableVideo() user {0} enabled {1}", uid, enabled);
        }

        public override void OnUserMuteVideo (int uid, bool muted)
        {
            Mvx.TaggedTrace("[DASS]", "OnUserMuteVideo() user {0} muted {1}", uid, muted);

            Mvx.Resolve<Core.ICallStreamingAgService>().OnUserMuteVideo((uint)uid, muted);
        }
    }
}
