using System;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    /// <summary>The user's own profile: names, phone and picture, saved when leaving the screen.</summary>
    public class ProfileViewModel : BaseViewModel
    {
        readonly IDeviceService _device;

        public ProfileViewModel(IDeviceService device)
        {
            _device = device;
            ChooseProfilePicture = new MvxCommand(() => throw new NotImplementedException());
            ChooseProfilePictureFromCameraCommand = new MvxCommand(() => throw new NotImplementedException());
            SaveProfileCommand = new MvxCommand<bool>(navigatingAway => throw new NotImplementedException());
            ShowWhyCannotSaveProfileCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public bool IsProfileChanged => throw new NotImplementedException();
        public bool ProfileIsValid => throw new NotImplementedException();
        public bool HasNetworkConnection => _device.HasNetwork;

        public IMvxCommand ChooseProfilePicture { get; }
        public IMvxCommand ChooseProfilePictureFromCameraCommand { get; }
        public IMvxCommand SaveProfileCommand { get; }
        public IMvxCommand ShowWhyCannotSaveProfileCommand { get; }
    }

    /// <summary>Sets up the passcode, or asks for it (Authenticate).</summary>
    public class PasscodeViewModel : BaseViewModel
    {
        public PasscodeViewModel(IPasscodeProvider passcodeProvider)
        {
            PasscodeProvider = passcodeProvider;
            CancelCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public IPasscodeProvider PasscodeProvider { get; }
        public PasscodeMode CurrentMode { get; private set; }

        /// <summary>The screen opened to set up a passcode the organisation demands.</summary>
        public bool PasscodeEnforceSetup { get; private set; }

        public bool AllowCancel { get; private set; }

        public IMvxCommand CancelCommand { get; }
    }
}
