/*
 * Implements press-and-hold voice messages on one button. Touch Down checks the microphone
 * permission and starts a MediaRecorder writing to a temp file. Up while the button is still
 * pressed sends the clip, and Up after dragging out, or Cancel, discards it. Clips shorter than
 * 0.4 s are dropped with a "Hold to talk" notice. A sent clip is copied to a new file store path
 * and that path is passed to the send command. While recording, a re-armed 50 ms timer updates the
 * elapsed time and the slide/release hint. The _uniqueObject token lets UI updates queued for an
 * older recording be ignored.
 */
using System;
using System.Windows.Input;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Chat.Core;
using Chat.Core.Resources;
using Chat.Droid.Helpers;
using Chat.Droid.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Java.IO;
using Android.Content;
using Cirrious.CrossCore.Droid.Interfaces;
using Cirrious.CrossCore.Platform;
using System.IO;
using System.Threading.Tasks;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Model;

namespace Chat.Droid.Services
{
	public class AudioRecorder
	{
		/// <summary>
		/// Assigns no views or command and attaches no touch handler; only the other constructor
		/// does.
		/// </summary>
		public AudioRecorder()
		{
		}

		const string RECORDING_FILE_NAME = "recording.tmp";
		/// <summary>
		/// For example, a 0.3 s press is not sent and shows "Hold to talk" for 3 seconds.
		/// </summary>
		const double MIN_SECONDS_REQUIRED_FOR_RECORDING = 0.4;

		private readonly BaseActivity _currentActivity;
		private readonly Button       _recordingButton;
		private readonly RelativeLayout _viewToHideWhileRecording;
		private readonly RelativeLayout _viewToShowWhileRecording;
		private readonly TextView _recordingTextView;
		private readonly TextView _hintTextView;
		private readonly IMvxFileStore _fileStore;
		private readonly ICommand _sendAudioCommand;

		private string _slideHint = LocalizedResources.SlideCancelHint_Slide;
		private string _releaseHint = LocalizedResources.SlideCancelHint_Release;

		private MediaRecorder _recorder;
		private string _recordingPath;
		private bool _isRecordingInProgress;
		/// <summary>
		/// The pressed state seen on the last timer tick, so the hint is only changed when the
		/// finger crosses the button edge.
		/// </summary>
		private bool _lastPressedState = true;
		private DateTime _recordingTimerStartTime;
		private System.Timers.Timer _recordingTimer;

		private Android.Graphics.Color slideControlColor = new Android.Graphics.Color(0, 131, 255);
		/// <summary>
		/// Replaced on each start and each length check. Queued UI updates carry the token they
		/// were made with and run only if it is still current.
		/// </summary>
		private object _uniqueObject = new object();

		public AudioRecorder(BaseActivity currentActivity, Button recordingButton, RelativeLayout viewToHideWhileRecording, RelativeLayout ViewToShowWhileRecording, TextView recordingTextView, TextView hintTextView, ICommand sendAudioCommand)
		{
			_currentActivity          = currentActivity;
			_recordingButton          = recordingButton;
			_viewToHideWhileRecording = viewToHideWhileRecording;
			_viewToShowWhileRecording = ViewToShowWhileRecording;
			_recordingTextView        = recordingTextView;
			_hintTextView             = hintTextView;
			_sendAudioCommand         = sendAudioCommand;

			_fileStore = Mvx.Resolve<IMvxFileStore>();

			InitializeTouchHandlers();
		}

		// Methods

		#region Initialization

		void InitializeTouchHandlers()
		{
			_recordingButton.Touch += _recordingButton_Touch;

			// AutoReset is false, so each Elapsed fires once. OnRecordingTimer re-enables the
			// timer only while recording, so ticks never overlap.
			_recordingTimer = new System.Timers.Timer(50.0)
			{
				Enabled = false,
				AutoReset = false,
			};
			_recordingTimer.Elapsed += OnRecordingTimer;
		}

		#endregion

		#region Recording
		/// <summary>
		/// If the permission is missing, the system request is shown and this press records
		/// nothing. The user has to press again after granting it.
		/// </summary>
		void StartingRecording()
		{
			// Pre-check if audio permissions are asked, else call StartRecordingAudio directly
			if (!_isRecordingInProgress && PermissionHelper.CheckRecordAudioPermissions())
			{
				StartRecordingAudio();
			}
		}

		/// <summary>
		/// Does nothing unless a recording started, so the Up after a denied permission is ignored.
		/// The time is measured before the recorder is stopped. The temp file is deleted whether or
		/// not it was sent, because SendAudio copies it first.
		/// </summary>
		void FinishingRecording(bool cancel = false)
		{
			if (_isRecordingInProgress)
			{
				var timeElapsed = StopRecordingTimer();
				var isLengthValid = IsRecordLengthValid(timeElapsed);

				StopRecordingAudio();

				if (isLengthValid && !cancel)
				{
					SendAudio();
				}

				DeleteRecordingFile();
			}
		}
		#endregion

		void _recordingButton_Touch(object sender, View.TouchEventArgs e)
		{
			switch (e.Event.Action)
			{
				// Start Recording
				case MotionEventActions.Down:
					{
						StartingRecording();
					}
					break;

				case MotionEventActions.Up:
					{
						if (_recordingButton.Pressed)
						{
							// Release = success
							FinishingRecording();
						}
						else
						{
							// Dragged out from the button - cancel
							FinishingRecording(true);
						}
					}
					break;

				case MotionEventActions.Cancel:
					{
						// Cancel = interruption (cancell incoming call
						FinishingRecording(true);
					}
					break;
			}

			// Not handling this event, as it will break default button behaviour
			e.Handled = false;
		}

		void StartRecordingAudio()
		{
			// Requesting Gain makes the current focus holder receive a focus loss. Focus is then
			// abandoned at once, and the listener's callbacks do nothing.
			var audioManager = (AudioManager)_currentActivity.GetSystemService(Context.AudioService);


			var focusChangeListener = new AudioServiceListener(() => {}, () => {}
			);
			audioManager.RequestAudioFocus(focusChangeListener, global::Android.Media.Stream.Music, global::Android.Media.AudioFocus.Gain);
			audioManager.AbandonAudioFocus(focusChangeListener);

			// Runs before the recorder is prepared, so the measured length includes setup time. It
			// also sets _isRecordingInProgress.
			StartRecordingTimer();

			// The name is fixed, so each recording overwrites the previous temp file.
			_recordingPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), RECORDING_FILE_NAME);
			_recorder = new MediaRecorder();
			_recorder.SetAudioSource(AudioSource.Mic);
			// MediaRecorder needs the source, output format, output file and encoder set in this
			// order before Prepare; here that gives AAC audio in an ADTS stream.
			_recorder.SetOutputFormat(OutputFormat.AacAdts);
			_recorder.SetOutputFile(_recordingPath);
			_recorder.SetAudioEncoder(AudioEncoder.Aac);
			try
			{
				_recorder.Prepare();
				_recorder.Start();
			}
			catch (Java.Lang.Exception ex)
			{
				// Undoes StartRecordingTimer. IsRecordLengthValid is called only for its UI
				// effect: with near-zero elapsed time it shows "Hold to talk" for 3 s.
				_isRecordingInProgress = false;
				var timeElapsed = StopRecordingTimer();
				IsRecordLengthValid(timeElapsed);
				DeleteRecordingFile();
				_recorder.Reset();
				_recorder.Dispose();
				_recorder = null;
				Mvx.Resolve<IDialogService>().Show("Can't start audio recording, please try again.", "Recording");
				if (_fileStore != null)
				{
					Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[AUDIO-DROID]", "IllegalStateException, output file exists : {0}", _fileStore.Exists(_recordingPath));
				}
				// Free bytes equal block size times available blocks, for example 4096 × 1000 =
				// 4,096,000. The cast to long comes first so the product cannot overflow int.
				var StatFs = new global::Android.OS.StatFs(Android.OS.Environment.DataDirectory.Path);
				var available = (long)StatFs.BlockSize * StatFs.AvailableBlocks; 
				Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[AUDIO-DROID]", "Available internal storage in bytes: {0}", available);
				var exceptionToSend = new HandledException(ex.Message, ex);
				exceptionToSend.Data["log"] = BaseDebugTrace.ReadLog();

				IDeviceService service;
				if (Mvx.TryResolve<IDeviceService>(out service))
				service.ReportError(exceptionToSend, UploadLogReason.Warning, "ignore");
			}
		}

		/// <summary>
		/// Stop runs only while recording; Release and Dispose run whenever a recorder exists.
		/// </summary>
		void StopRecordingAudio()
		{
			if (_recorder != null)
			{
				if (_isRecordingInProgress)
				{
					try
					{
						_recorder.Stop();
					}
					catch(global::Java.Lang.RuntimeException ex)
					{
						Mvx.Trace("Exception happened during recording stop");
						// Ignore because of recording is too short (stop called to early
					}

					_isRecordingInProgress = false;
				}

				_recorder.Release();
				_recorder.Dispose();
			}
		}

		void SendAudio()
		{
			// Reads the whole temp file into memory and writes it under a fresh audio id, so the
			// temp file can be deleted afterwards. The command runs only if CanExecute accepts
			// that path.
			if (_fileStore.Exists(_recordingPath))
			{
				var stream = new MemoryStream();
				using (var inputStream = _fileStore.OpenRead(_recordingPath))
				{
					inputStream.CopyTo(stream);
					stream.Seek(0, SeekOrigin.Begin);
				}

				var path = Chat.Core.Helpers.Settings.GetAudioId();
				_fileStore.WriteFile(path, stream.ToArray());

				if (_sendAudioCommand != null && _sendAudioCommand.CanExecute(path))
				{
					_sendAudioCommand.Execute(path);
				}
			}
		}

		void DeleteRecordingFile()
		{
			if (_fileStore.Exists(_recordingPath))
			{
				_fileStore.DeleteFile(_recordingPath);
			}
		}

		/// <summary>
		/// Runs on the UI thread and checks the token at run time, not when queued. When visible is
		/// true, the recording panel replaces the normal one. The text is set before showing and
		/// after hiding.
		/// </summary>
		void UpdateRecordingControl(bool visible, string text, object checkObject)
		{
			_currentActivity.RunOnUiThread(() =>
			{
				if (checkObject == _uniqueObject)
				{
					System.Console.WriteLine("UpdateRecordingControl: {0} {1}", visible, text);
					if (visible)
					{
						_recordingTextView.Text = text;
					}

					_viewToHideWhileRecording.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
					_viewToShowWhileRecording.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;

					if (!visible)
					{
						_recordingTextView.Text = text;
					}
				}
			});
		}

		#region Recording Timer

		/// <summary>
		/// The new token also cancels the pending 3 s reset left by an earlier short recording.
		/// </summary>
		void StartRecordingTimer()
		{
			_uniqueObject = new object();
			_recordingTimerStartTime = DateTime.Now;
			_recordingTimer.Enabled = _isRecordingInProgress = true;
			_lastPressedState = true;

			_hintTextView.Text = _slideHint;
			_hintTextView.SetTextColor(slideControlColor);

			UpdateRecordingControl(true, string.Empty, _uniqueObject);
		}

		/// <summary>
		/// Returns the time since start; for example, a start at 10.000 s and a stop at 10.300 s
		/// gives 0.3 s.
		/// </summary>
		TimeSpan StopRecordingTimer()
		{
			_recordingTimer.Enabled = false;
			return DateTime.Now - _recordingTimerStartTime;
		}

		/// <summary>
		/// Always replaces the token. For 0.4 s or more, it hides the panel and returns true. For
		/// shorter clips, the panel stays up with "Hold to talk" and is hidden 3 s later unless a
		/// newer recording took the token.
		/// </summary>
		bool IsRecordLengthValid(TimeSpan timeElapsed)
		{
			var check = _uniqueObject = new object();

			Mvx.Trace("Recording Length by timer: {0}", timeElapsed);
			if (timeElapsed.TotalSeconds >= MIN_SECONDS_REQUIRED_FOR_RECORDING)
			{
				UpdateRecordingControl(false, string.Empty, check);
				return true;
			}
			UpdateRecordingControl(true, "Hold to talk", check);
			System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(3.0)).ContinueWith(t =>
			{

				System.Console.WriteLine("StopRecordingTimer callback {0}", _uniqueObject == check);
				if (_uniqueObject == check) UpdateRecordingControl(false, string.Empty, check);
			});
			return false;
		}

		/// <summary>
		/// Runs on a timer thread, so the view changes are posted to the UI thread, where the flag
		/// is checked again.
		/// </summary>
		void OnRecordingTimer(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				if (_isRecordingInProgress)
				{
					var timeElapsed = DateTime.Now - _recordingTimerStartTime;
					var time = FormatRecordingDuration(timeElapsed);

					_currentActivity.RunOnUiThread(() =>
						{
							if (_isRecordingInProgress)
							{
								System.Console.WriteLine("UpdateRecordingTextFromTimer: {0}", time);
								_recordingTextView.Text = time;
							}

							// Dragging out shows the release hint in red; coming back shows the
							// slide hint in the slide color.
							if (_recordingButton.Pressed != _lastPressedState)
							{
								_lastPressedState = _recordingButton.Pressed;

								if (_lastPressedState)
								{
									_hintTextView.Text = _slideHint;
									_hintTextView.SetTextColor(slideControlColor);
								}
								else
								{
									_hintTextView.Text = _releaseHint;
									_hintTextView.SetTextColor(Color.Red);
								}
							}
						});
				}
			}
			finally
			{
				// Re-arms only while recording, so the tick chain ends after FinishingRecording.
				_recordingTimer.Enabled = _isRecordingInProgress;
			}
		}

		/// <summary>
		/// Handle is always IntPtr.Zero and Dispose frees nothing; the recorder is released in
		/// StopRecordingAudio.
		/// </summary>
		public IntPtr Handle
		{
			get { return IntPtr.Zero; }
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Under a minute it shows seconds with one decimal, for example 12.34 s as "12.3". From
		/// one minute it uses m:ss, for example 75 s as "1:15".
		/// </summary>
		private static string FormatRecordingDuration(TimeSpan timeElapsed)
		{
			return timeElapsed.Minutes < 1
				? timeElapsed.TotalSeconds.ToString("0.0")
				: timeElapsed.ToString(@"m\:ss");
		}

		#endregion
	}
}
