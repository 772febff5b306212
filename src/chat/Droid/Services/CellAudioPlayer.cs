/*
 * Plays one audio clip at a time for message cells and attachments through a single shared
 * instance. Both play methods request audio focus and stop any current playback; a tap on the clip
 * that is already playing only stops it. They then bind the UI components, and TryToRunPlayback
 * resolves the file store path and starts the MediaPlayer. A 100 ms timer, kept running while
 * _playbackEnabled is set, shows the time left. When playback is not running, the text shows the
 * clip's total duration, read once per path with a separate MediaPlayer and cached. Focus loss,
 * completion and StopIfPlaying end playback and give up focus.
 */
using System;
using System.Collections.Generic;
using Android.Media;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Plugins.File;
using System.Timers;
using Timer = System.Timers.Timer;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Chat.Droid.Helpers;
using Chat.Droid.Views.DataAdapters;
using Chat.Core.Helpers;

namespace Chat.Droid.Services
{
	internal class CellAudioPlayer
	{
		public CellAudioPlayer()
		{
			_fileStore = Mvx.Resolve<IMvxFileStore>();

			// Elapsed sets Enabled back to _playbackEnabled, so the ticks stop once playback ends.
			_updateTimer = new Timer(100.0);
			_updateTimer.Elapsed += updateTimer_Elapsed;
			_updateTimer.Enabled = false;

			_audioUIComponents = new AudioUIComponents();
		}

		// Constants
		public const string EmptyDurationString = "0:00";

		// Fields
		private AudioUIComponents _audioUIComponents;
		private MediaPlayer _player;
		private readonly Timer _updateTimer;

		private string _currentPlayingAudioPath;
		private readonly IMvxFileStore _fileStore;

		/// <summary>
		/// Set to -1 before each start so the first position read, 0, passes the forward check.
		/// </summary>
		private int _previousPosition = 0;

		/// <summary>
		/// Filled on the first lookup of a path; later lookups skip the duration MediaPlayer.
		/// </summary>
		private Dictionary<string, AudioDurationInfo> _durations = new Dictionary<string, AudioDurationInfo>();

		AudioManager _audioManager;

		bool _playbackEnabled;
		bool _isAttachment;

		AudioServiceListener _currentAudioListener;

		internal MessagesListDataAdapter.MessageViewHolder AudioCellInstance { get; set; }

		/// <summary>
		/// The instance is created on first use of Instance and shared by all callers.
		/// </summary>
		static Lazy<CellAudioPlayer> _audioPlayerInstance = new Lazy<CellAudioPlayer>(() => new CellAudioPlayer());

		public static CellAudioPlayer Instance => _audioPlayerInstance.Value;

		public bool IsPlaying => _player != null ? _player.IsPlaying : false;

		// Event Handlers
		void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				UpdateAssociatedCellTime();
			}
			finally
			{
				_updateTimer.Enabled = _playbackEnabled;
			}
		}

		// Methods
		public void UpdateAssociatedCellTime()
		{
			AudioPlayerTimeUpdated();
		}

		/// <summary>
		/// While playing, it shows the cached duration minus the position. For example, 65,000 −
		/// 20,500 = 44,500 ms is shown as "0:44". A position lower than the last one is not shown.
		/// When not playing, it shows the total duration.
		/// </summary>
		void AudioPlayerTimeUpdated()
		{
			if (_audioUIComponents.AudioDuration != null)
			{
				var updateTimeValue = false;
				var timeText = string.Empty;

				if (IsPlaying)
				{
					if (_player != null)
					{
						var currentPosition = _player.CurrentPosition;
						if (currentPosition >= _previousPosition)
						{
							updateTimeValue = true;
							var timeLeft = GetAudioDurationInfo(_currentPlayingAudioPath).Duration - currentPosition;
							timeText = FormatAudioTimeDuration(timeLeft);
							_previousPosition = currentPosition;
						}
						else
						{
							updateTimeValue = false;
						}
					}
					else
					{
						timeText = "-:--";
						updateTimeValue = true;
					}
				}
				else
				{
					timeText = GetAudioDuration(_currentPlayingAudioPath);
					updateTimeValue = true;
				}

				var textView = _audioUIComponents.AudioDuration;
				// The text view is captured now, so binding another cell later does not redirect
				// this update.
				if (textView != null && updateTimeValue && ActivityContext.Current != null)
				{
					ActivityContext.Current.RunOnUiThread(() =>
					{
						textView.Text = timeText;
					});
				}
			}
		}

		#region PlayAudio

		public bool PlayAudio(MessagesListDataAdapter.MessageViewHolder holder, Message message)
		{
			_audioManager = (AudioManager)ActivityContext.Current.GetSystemService(Android.Content.Context.AudioService);
			_isAttachment = false;

			// A new listener for each call. Its loss callback stops playback. The new request is
			// made before the previous listener is abandoned.
			var focusChangeListener = new AudioServiceListener(() => { }, () => { StopIfPlaying(); });
			var ret = _audioManager.RequestAudioFocus(focusChangeListener, global::Android.Media.Stream.Music, global::Android.Media.AudioFocus.Gain);

			if (_currentAudioListener != null)
				_audioManager.AbandonAudioFocus(_currentAudioListener);

			_currentAudioListener = focusChangeListener;

			if (ret == global::Android.Media.AudioFocusRequest.Granted)
			{

			
				// A tap on the same URL while it plays stops it and returns true. If the clip has
				// stopped or finished, it restarts.
				var wasPlaybackFromThisCell = (_currentPlayingAudioPath != null && _currentPlayingAudioPath == message.Url);

				if (IsPlaying)
				{
					Stop();
					
					if (wasPlaybackFromThisCell) {
						return true;
					}
				}

				_currentPlayingAudioPath = message.Url;

				PrepareAudioSession();

				_audioUIComponents.AudioButton = holder.ButtonPlay;
				_audioUIComponents.AudioDuration = holder.AudioTime;

				AudioCellInstance = holder;

				return TryToRunPlayback(message.Url);
			}

			return false;
		}

		/// <summary>
		/// Returns false if the path cannot be resolved, the file is missing, or the player fails.
		/// The player and its Completion handler are created once and reused after Reset.
		/// </summary>
		bool TryToRunPlayback(string body)
		{

			var path = default(string);
			try
			{
				path = _fileStore.NativePath(body);
			}
			catch (Exception e)
			{
				Mvx.TaggedTrace(MvxTraceLevel.Error, "[CELLAUDIOPLAYER-DROID]", $"Failed to get path for URL {((body == null)? "null" : body)} message : {e.Message}");
				return false;
			}

			if (_fileStore.Exists(path))
			{
				bool res = false;
				if (_player == null)
				{
					_player = new MediaPlayer();
					_player.SetAudioStreamType(global::Android.Media.Stream.Music);
					_player.Completion += _player_Completion;
				}

				try
				{
					_previousPosition = -1;
					_player.Reset();
					_player.Looping = false;
					_player.SetDataSource(path);
					res = true;
					_player.Prepare();
					_player.Start();
				}
				catch (Exception ex)
				{
					res = false;
					// On failure the cache entry for this URL is removed. Stop(false) then skips
					// the player stop and shows an error dialog.
					Mvx.Resolve<ICacheService>().DeleteCacheEntry(body);
					Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[AUDIO-DROID]", "Failed to play audio : {0}", ex.Message);
					Stop(false);
				}

				// Switches to the pause icon, starts the timer, and shows the time at once.
				if (res)
				{
					SetIconToPause();
					_playbackEnabled = true;
					_updateTimer.Enabled = true;
					UpdateAssociatedCellTime();

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Differs from PlayAudio only in the components it binds and in setting _isAttachment,
		/// which forces the blue icons. AudioCellInstance keeps its earlier value.
		/// </summary>
		public bool PlayAudioAttachment(AudioUIComponents audioUIComponents, string audioPath)
		{
			_audioManager = (AudioManager)ActivityContext.Current.GetSystemService(Android.Content.Context.AudioService);
			_isAttachment = true;

			var focusChangeListener = new AudioServiceListener(() => { }, () => { StopIfPlaying(); });
			var ret = _audioManager.RequestAudioFocus(focusChangeListener, global::Android.Media.Stream.Music, global::Android.Media.AudioFocus.Gain);
			if (_currentAudioListener != null)
				_audioManager.AbandonAudioFocus(_currentAudioListener);

			_currentAudioListener = focusChangeListener;

			if (ret == global::Android.Media.AudioFocusRequest.Granted)
			{

				var wasPlaybackFromThisCell = (_currentPlayingAudioPath != null && _currentPlayingAudioPath == audioPath);

				if (IsPlaying)
				{
					Stop();

					if (wasPlaybackFromThisCell)
					{
						return true;
					}
				}

				_currentPlayingAudioPath = audioPath;

				PrepareAudioSession();

				_audioUIComponents = audioUIComponents;

				return TryToRunPlayback(audioPath);

			}

			return false;
		}

		void PrepareAudioSession()
		{
			DroidSoundService.Instance.PrepareForPlayback(SoundUsage.Message);
		}

		/// <summary>
		/// Abandons focus and clears _audioManager, so a repeated call does not abandon the focus
		/// again.
		/// </summary>
		public void StopIfPlaying()
		{
			if (IsPlaying)
			{
				Stop();
			}

			// Remove pending audio request, since audio is done
			if (_currentAudioListener != null && _audioManager != null)
			{
				_audioManager.AbandonAudioFocus(_currentAudioListener);
				_audioManager = null;

			}
		}

		/// <summary>
		/// With playedSuccessfully false, the player is not stopped, since it failed to start.
		/// Either way, the icon and time are reset.
		/// </summary>
		void Stop(bool playedSuccessfully = true)
		{
			_playbackEnabled = false;
			if (playedSuccessfully)
			{
				_player.Stop();
			}
			else
			{
				Mvx.Resolve<IDialogService>().Show("File could not be played", "Error");
			}

			_updateTimer.Enabled = false;

			SetIconToPlay();
			UpdateAssociatedCellTime();
		}

		/// <summary>
		/// Blue icons are used for messages from other senders and for attachments; white ones for
		/// the user's own messages.
		/// </summary>
		void SetIconToPause()
		{
			var isOtherMessage = AudioCellInstance != null && AudioCellInstance.Message != null && AudioCellInstance.Message.Sender != Core.Helpers.Settings.Me;

			ActivityContext.Current.RunOnUiThread(() =>
			{
				if (_audioUIComponents.AudioButton != null)
				_audioUIComponents.AudioButton.SetBackgroundResource(isOtherMessage || _isAttachment ? Resource.Drawable.pause_play_blue : Resource.Drawable.pause_play_white);
			});
		}

		void SetIconToPlay()
		{
			var holder = AudioCellInstance;
			var activity = ActivityContext.Current;
			if (activity == null)
				return;
			
			var isOtherMessage = holder != null && holder.Message != null && holder.Message.Sender != Core.Helpers.Settings.Me;

			activity.RunOnUiThread(() =>
			{
				if (_audioUIComponents.AudioButton != null)
				_audioUIComponents.AudioButton.SetBackgroundResource(isOtherMessage || _isAttachment ? Resource.Drawable.play_blue : Resource.Drawable.play_white);
			});
		}

		private void _player_Completion(object sender, EventArgs e)
		{
			// The timer is turned off before the text update, so the duration shown is the total,
			// not the time left.
			_playbackEnabled = false;
			_updateTimer.Enabled = false;
			UpdateAssociatedCellTime();

			SetIconToPlay();
			// Gives the focus back, as a stop does, so the next playback's request takes it from no one.
			StopIfPlaying();
		}

		#endregion

		#region Duration

		/// <summary>
		/// A null path gives null. The callback runs only when the duration is first computed, not
		/// on cache hits. A missing file is not cached, so it is checked again on the next call.
		/// </summary>
		AudioDurationInfo GetAudioDurationInfo(string audioPath, Action<string> callback = null)
		{
			if (audioPath == null)
				return null;
			if (_durations.ContainsKey(audioPath))
			{
				return _durations[audioPath];
			}

			var path = _fileStore.NativePath(audioPath);
			if (_fileStore.Exists(path))
			{
				var duration = GetSafeAudioDurationFromMediaPlayer(path);
				var durationStr = FormatAudioTimeDuration(duration, false);
				var info = new AudioDurationInfo { Duration = duration, DurationFormatted = durationStr };
				_durations[audioPath] = info;

				if (callback != null)
				{
					callback(durationStr);
				}
				return info;
			}

			return null;
		}

		public string GetAudioDuration(string audioPath, Action<string> callback = null)
		{
			var info = GetAudioDurationInfo(audioPath, callback);
			return info?.DurationFormatted;
		}

		/// <summary>
		/// Returns null for negative input. With showReal, seconds are floored: 1,999 ms shows as
		/// "0:01". Otherwise they are rounded, with anything under 1 s shown as 1 s: 400 ms shows
		/// as "0:01", and 2,500 ms rounds to even, giving "0:02". From one hour it shows hh:mm:ss,
		/// for example "01:02:05".
		/// </summary>
		static string FormatAudioTimeDuration(int mSeconds, bool showReal = true)
		{
			if (mSeconds < 0)
				return null;

			var secondsInt = 0;
			if (mSeconds < 1000 && !showReal)
			{
				secondsInt = 1;
			}
			else if (showReal)
			{
				secondsInt = (int)Math.Floor(mSeconds / 1000.0f);
			}
			else
			{
				secondsInt = (int)Math.Round(mSeconds / 1000.0f);
			}

			var timeSpan = TimeSpan.FromSeconds(secondsInt);

			if (timeSpan.Hours >= 1)
				return timeSpan.ToString();

			return timeSpan.ToString(@"m\:ss");
		}

		/// <summary>
		/// Used only to read durations, so the playback player is left alone.
		/// </summary>
		private readonly Lazy<MediaPlayer> _durationMediaPlayer = new Lazy<MediaPlayer>(() => new MediaPlayer());

		/// <summary>
		/// Returns -1 on any exception, which FormatAudioTimeDuration turns into a null formatted
		/// duration.
		/// </summary>
		private int GetSafeAudioDurationFromMediaPlayer(string path)
		{
			var duration = -1;
			bool exists = false;
			try
			{
				// Existance check in order to figure out if we get proper exception
				exists = _fileStore.Exists(path);

				var mediaPlayer = _durationMediaPlayer.Value;

				mediaPlayer.Reset();
				mediaPlayer.SetDataSource(path);
				mediaPlayer.Prepare();
				var mPlayerDuration = mediaPlayer.Duration;

				duration = mPlayerDuration;
				Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[CellAudioPlayer]", " duration for {0} will be {1}", mPlayerDuration, duration);
			}
			catch (Exception e)
			{
				Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[CellAudioPlayer]", "File exists? {0}/{1}", exists, e);
				duration = -1;
			}

			return duration;
		}

		#endregion
	}
}
