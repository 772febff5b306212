/*
 * Holds two account screens. ProfileViewModel loads the profile from the server in Start and binds
 * its fields. It posts edits back, and keeps a picture from the library or camera as bytes until
 * it is saved, writing it to a fixed file so the view reloads it. PasscodeViewModel works in the
 * mode that Init sets: Setup takes a passcode twice and stores a random salt with its PBKDF2 hash
 * in the settings, while Authenticate hashes the typed code with that salt and shows the home
 * screen on a match. A wrong entry publishes a message rather than showing text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Messages;
using Chat.Core.Model;
using Chat.Core.Resources;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace Chat.Core.ViewModels
{
    /// <summary>The user's own profile: names, phone and picture, saved when leaving the screen.</summary>
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Largest side in pixels passed to the picture chooser; the 90 passed with it is the JPEG
        /// quality percent.
        /// </summary>
        const int PictureSize = 480;
        const string PictureFile = "profile.jpg";
        readonly IDeviceService _device;
        /// <summary>
        /// The profile as the server last returned it. It stays null until a load succeeds, which
        /// keeps IsProfileChanged false.
        /// </summary>
        JObject _saved;
        /// <summary>
        /// The bytes of a newly chosen picture, sent as base64 on save. They are cleared whenever a
        /// server profile is shown, so null means the picture is unchanged.
        /// </summary>
        byte[] _newPicture;
        string _firstName;
        string _lastName;
        string _phone;
        string _email;
        string _profilePictureUrl;

        public ProfileViewModel(IDeviceService device)
        {
            _device = device;
            ChooseProfilePicture = new MvxCommand(() =>
                Mvx.Resolve<IMvxPictureChooserTask>().ChoosePictureFromLibrary(PictureSize, 90, TakePicture, () => { }));
            ChooseProfilePictureFromCameraCommand = new MvxCommand(() =>
                Mvx.Resolve<IMvxPictureChooserTask>().TakePicture(PictureSize, 90, TakePicture, () => { }));
            // Sends the names, the phone, and the new picture if there is one; email is not sent.
            // The server's answer is shown as the new saved state, so IsProfileChanged becomes
            // false after a successful save.
            SaveProfileCommand = new MvxCommand<bool>(async navigatingAway => await Call(async () => Show(await ApiClient.Post("saveProfile", new
            {
                firstName = FirstName, lastName = LastName, phone = Phone,
                picture = _newPicture == null ? null : Convert.ToBase64String(_newPicture),
            })), "Profile"));
            // A missing network is reported ahead of any validation problem.
            ShowWhyCannotSaveProfileCommand = new MvxCommand(() => Mvx.Resolve<IDialogService>().Show(
                !HasNetworkConnection ? "The profile can't be saved without a network connection." : Problem, "Profile"));
        }

        public override async void Start()
        {
            base.Start();
            // A failed load shows the error dialog and leaves _saved null, so nothing counts as
            // changed.
            await Call(async () => Show(await ApiClient.Post("profile")), "Profile");
        }

        public string FirstName { get => _firstName; set => SetProperty(ref _firstName, value); }
        public string LastName { get => _lastName; set => SetProperty(ref _lastName, value); }
        public string Phone { get => _phone; set => SetProperty(ref _phone, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string ProfilePictureUrl { get => _profilePictureUrl; set => SetProperty(ref _profilePictureUrl, value); }

        /// <summary>
        /// A null phone and "" count as equal, so clearing an empty phone is not a change; the
        /// names are compared exactly, with null differing from "".
        /// </summary>
        public bool IsProfileChanged => _saved != null && (_newPicture != null || FirstName != (string)_saved["firstName"]
            || LastName != (string)_saved["lastName"] || (Phone ?? "") != ((string)_saved["phone"] ?? ""));

        public bool ProfileIsValid => Problem == null;
        public bool HasNetworkConnection => _device.HasNetwork;

        public IMvxCommand ChooseProfilePicture { get; }
        public IMvxCommand ChooseProfilePictureFromCameraCommand { get; }
        public IMvxCommand SaveProfileCommand { get; }
        public IMvxCommand ShowWhyCannotSaveProfileCommand { get; }

        /// <summary>Why the profile can't be saved; null when it can.</summary>
        string Problem => string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName) ? "Your first and last name are needed."
            : !string.IsNullOrEmpty(Phone) && !System.Text.RegularExpressions.Regex.IsMatch(Phone, @"^\+?[0-9 ()-]{7,20}$") ? "The phone number is not valid."
            : null;

        /// <summary>Shows the profile as the server keeps it; its picture goes to the app's folder.</summary>
        void Show(JObject profile)
        {
            // Set first so that IsProfileChanged compares against this profile while the setters
            // below raise their notifications.
            _saved = profile;
            _newPicture = null;
            FirstName = (string)profile["firstName"];
            LastName = (string)profile["lastName"];
            Phone = (string)profile["phone"];
            Email = (string)profile["email"];
            var picture = (string)profile["picture"];
            // When the answer has no picture, the previous file and URL stay as they were.
            if (picture != null)
                KeepPicture(Convert.FromBase64String(picture));
        }

        void TakePicture(Stream stream)
        {
            // Copies the chooser's whole stream into memory; the stream is not closed here.
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            _newPicture = bytes.ToArray();
            KeepPicture(_newPicture);
        }

        /// <summary>Keeps the picture in the app's folder; the image view loads it anew.</summary>
        void KeepPicture(byte[] picture)
        {
            Mvx.Resolve<IMvxFileStore>().WriteFile(PictureFile, picture);
            // Setting null first makes the same file name raise a change again, because
            // SetProperty skips equal values. This lets the view reload the rewritten file.
            ProfilePictureUrl = null;
            ProfilePictureUrl = PictureFile;
        }
    }

    /// <summary>
    /// Sets up a passcode (Setup), or asks for it (Authenticate). Setting one up can be cancelled
    /// unless the organisation demands it.
    /// </summary>
    public class PasscodeViewModel : BaseViewModel
    {
        string _prompt;
        string _passcode;
        /// <summary>
        /// The first entry during setup, waiting to be confirmed; null when no entry is pending.
        /// </summary>
        string _chosen;

        public PasscodeViewModel(IPasscodeProvider passcodeProvider)
        {
            PasscodeProvider = passcodeProvider;
            SubmitCommand = new MvxCommand(Submit);
            CancelCommand = new MvxCommand(() =>
            {
                // The unlock prompt has no way past it without the code, so cancelling it ends the
                // app; cancelling setup only closes this screen.
                if (CurrentMode == PasscodeMode.Authenticate)
                    Mvx.Resolve<IDeviceService>().TerminateApp("The passcode was not entered");
                else
                    Close(this);
            });
        }

        public void Init(PasscodeMode mode)
        {
            CurrentMode = mode;
            var setup = mode == PasscodeMode.Setup;
            // For example, Setup with the timeout key present gives enforced true and AllowCancel
            // false, Setup without the key gives false and true, and Authenticate gives false and
            // false.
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

        /// <summary>
        /// Asks for the new passcode twice, then keeps its salted hash; or, asked for, opens the
        /// conversations when it matches the kept one.
        /// </summary>
        void Submit()
        {
            var typed = Passcode ?? "";
            // Cleared straight away, so the field is empty for the next entry whatever the
            // outcome.
            Passcode = "";
            if (CurrentMode == PasscodeMode.Authenticate)
            {
                // The stored form is "salt:hash", both base64, as written in the last branch
                // below. Settings.Passcode must already be set for Authenticate.
                var kept = Settings.Passcode.Split(':');
                if (Hash(typed, Convert.FromBase64String(kept[0])) == kept[1])
                    Mvx.Resolve<SessionService>().ShowHome();
                else
                    Wrong();
            }
            else if (_chosen == null)
            {
                // Only the length is checked, so any four characters pass.
                if (typed.Length < 4)
                {
                    Mvx.Resolve<IDialogService>().Show("The passcode needs at least 4 digits.", LocalizedResources.Passcode_Label);
                    return;
                }
                _chosen = typed;
                Prompt = "Confirm the passcode";
            }
            else if (typed != _chosen)
            {
                // A mismatch drops the first entry, and setup starts over.
                _chosen = null;
                Prompt = "Choose a passcode";
                Wrong();
            }
            else
            {
                // A new 16-byte random salt each time, so two equal passcodes store different
                // hashes.
                var salt = RandomNumberGenerator.GetBytes(16);
                Settings.Passcode = Convert.ToBase64String(salt) + ":" + Hash(typed, salt);
                Close(this);
            }
        }

        void Wrong()
        {
            Mvx.Resolve<IMvxMessenger>().Publish(new MobilePasscodeWrongMessage(this));
        }

        static string Hash(string passcode, byte[] salt)
        {
            // PBKDF2 with SHA-256 and 10000 iterations gives 32 bytes, which base64-encode to a
            // 44-character string.
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(passcode, salt, 10000, HashAlgorithmName.SHA256, 32));
        }
    }
}
