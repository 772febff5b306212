using System;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    /// <summary>An audio or video call: who, its state, its controls and the views the streams show in.</summary>
    public class CallViewModel : BaseViewModel
    {
        string _groupName;
        string _groupAvatarUrl;
        string _callStatus;
        bool _callEnded;
        bool _isSpeakerEnabled;
        bool _isAudioPublishingEnabled = true;
        bool _isVideoPublishingEnabled;
        bool _allControlsAreHidden;
        bool _proximityDetected;

        public CallViewModel()
        {
            ToggleSpeakerCommand = new MvxCommand(() => IsSpeakerEnabled = !IsSpeakerEnabled);
            ToggleMuteCommand = new MvxCommand(() => IsAudioPublishingEnabled = !IsAudioPublishingEnabled);
            ToggleVideoCommand = new MvxCommand(() => IsVideoPublishingEnabled = !IsVideoPublishingEnabled);
            CancelCall = new MvxCommand<bool>(byUser => throw new NotImplementedException());
        }

        public string GroupName { get => _groupName; set => SetProperty(ref _groupName, value); }
        public string GroupAvatarUrl { get => _groupAvatarUrl; set => SetProperty(ref _groupAvatarUrl, value); }
        public string CallStatus { get => _callStatus; set => SetProperty(ref _callStatus, value); }
        public bool CallEnded { get => _callEnded; set => SetProperty(ref _callEnded, value); }

        public bool IsSpeakerEnabled { get => _isSpeakerEnabled; set => SetProperty(ref _isSpeakerEnabled, value); }
        public bool IsAudioPublishingEnabled { get => _isAudioPublishingEnabled; set => SetProperty(ref _isAudioPublishingEnabled, value); }
        public bool IsVideoPublishingEnabled { get => _isVideoPublishingEnabled; set => SetProperty(ref _isVideoPublishingEnabled, value); }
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

        /// <summary>Hangs up.</summary>
        public IMvxCommand CancelCall { get; }

        /// <summary>Leaves the ended call's screen.</summary>
        public IMvxCommand CloseCommand => NavigateBack;

        /// <summary>Puts the streams into the containers and the controls in line with the call.</summary>
        public void UpdateStreamingControls()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A video file of the app's folder, played full screen.</summary>
    public class VideoViewModel : BaseViewModel
    {
        public void Init(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
