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
        string _firstName;
        string _lastName;
        string _phone;
        string _email;
        string _profilePictureUrl;

        public ProfileViewModel(IDeviceService device)
        {
            _device = device;
            ChooseProfilePicture = new MvxCommand(() => throw new NotImplementedException());
            ChooseProfilePictureFromCameraCommand = new MvxCommand(() => throw new NotImplementedException());
            SaveProfileCommand = new MvxCommand<bool>(navigatingAway => throw new NotImplementedException());
            ShowWhyCannotSaveProfileCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public string FirstName { get => _firstName; set => SetProperty(ref _firstName, value); }
        public string LastName { get => _lastName; set => SetProperty(ref _lastName, value); }
        public string Phone { get => _phone; set => SetProperty(ref _phone, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string ProfilePictureUrl { get => _profilePictureUrl; set => SetProperty(ref _profilePictureUrl, value); }

        public bool IsProfileChanged => throw new NotImplementedException();
        public bool ProfileIsValid => throw new NotImplementedException();
        public bool HasNetworkConnection => _device.HasNetwork;

        public IMvxCommand ChooseProfilePicture { get; }
        public IMvxCommand ChooseProfilePictureFromCameraCommand { get; }
        public IMvxCommand SaveProfileCommand { get; }
        public IMvxCommand ShowWhyCannotSaveProfileCommand { get; }
    }

    /// <summary>
    /// Sets up a passcode (Setup), or asks for it (Authenticate). Setting one up can be cancelled
    /// unless the organisation demands it.
    /// </summary>
    public class PasscodeViewModel : BaseViewModel
    {
        string _prompt;
        string _passcode;

        public PasscodeViewModel(IPasscodeProvider passcodeProvider)
        {
            PasscodeProvider = passcodeProvider;
            SubmitCommand = new MvxCommand(() => throw new NotImplementedException());
            CancelCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public void Init(PasscodeMode mode)
        {
            CurrentMode = mode;
            var setup = mode == PasscodeMode.Setup;
            PasscodeEnforceSetup = setup && PasscodeProvider.PasscodeEnforced;
            AllowCancel = setup && !PasscodeEnforceSetup;
            Prompt = setup ? "Choose a passcode" : "Enter your passcode";
        }

        public IPasscodeProvider PasscodeProvider { get; }
        public PasscodeMode CurrentMode { get; private set; }

        /// <summary>The screen sets up a passcode the organisation demands.</summary>
        public bool PasscodeEnforceSetup { get; private set; }

        public bool AllowCancel { get; private set; }
        public string Prompt { get => _prompt; set => SetProperty(ref _prompt, value); }
        public string Passcode { get => _passcode; set => SetProperty(ref _passcode, value); }

        /// <summary>Checks the passcode or takes the new one; a wrong one sends MobilePasscodeWrongMessage.</summary>
        public IMvxCommand SubmitCommand { get; }

        public IMvxCommand CancelCommand { get; }
    }
}
