using System;
using System.Threading.Tasks;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        bool _inProgress;
        string _logToken;
        LoginScreenType _screenType;
        string _ssoOrganizationName;
        string _email;
        string _password;

        public LoginViewModel()
        {
            SwitchEnvironmentCommand = new MvxCommand<string>(id => Settings.EnvironmentId = id, id => Environments.GetEnvironment(id) != null);
            LoginCommand = new MvxCommand(() => throw new NotImplementedException());
            SsoLoginCommand = new MvxCommand(() => throw new NotImplementedException());
            ShowRegistrationCommand = new MvxCommand(() => ShowViewModel<RegistrationViewModel>());
            ShowForgotPasswordCommand = new MvxCommand(() => ShowViewModel<ForgotPasswordViewModel>());
        }

        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public bool InProgress { get => _inProgress; set => SetProperty(ref _inProgress, value); }
        public string LogToken { get => _logToken; set => SetProperty(ref _logToken, value); }
        public LoginScreenType ScreenType { get => _screenType; set => SetProperty(ref _screenType, value); }

        /// <summary>The organisation whose single sign-on the email field offers.</summary>
        public string SsoOrganizationName { get => _ssoOrganizationName; set => SetProperty(ref _ssoOrganizationName, value); }

        /// <summary>Takes an environment's id.</summary>
        public IMvxCommand SwitchEnvironmentCommand { get; }

        public IMvxCommand LoginCommand { get; }

        /// <summary>Signs in through the organisation's page (AuthSSOView).</summary>
        public IMvxCommand SsoLoginCommand { get; }

        public IMvxCommand ShowRegistrationCommand { get; }
        public IMvxCommand ShowForgotPasswordCommand { get; }

        /// <summary>Sends the log; LogToken then names it.</summary>
        public async Task UploadLog()
        {
            var result = await Mvx.Resolve<IChatService>().UploadLog(UploadLogReason.User);
            LogToken = result?.name;
        }
    }

    public class RegistrationViewModel : BaseViewModel
    {
        bool _inProgress;
        string _firstName;
        string _lastName;
        string _email;
        string _password;
        string _confirmPassword;
        bool _termsAccepted;

        public RegistrationViewModel()
        {
            ShowTermsCommand = new MvxCommand(() => throw new NotImplementedException());
            RegisterCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public bool InProgress { get => _inProgress; set => SetProperty(ref _inProgress, value); }
        public string FirstName { get => _firstName; set => SetProperty(ref _firstName, value); }
        public string LastName { get => _lastName; set => SetProperty(ref _lastName, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public string ConfirmPassword { get => _confirmPassword; set => SetProperty(ref _confirmPassword, value); }
        public bool TermsAccepted { get => _termsAccepted; set => SetProperty(ref _termsAccepted, value); }

        /// <summary>Shows the terms in the app's web view.</summary>
        public IMvxCommand ShowTermsCommand { get; }

        public IMvxCommand RegisterCommand { get; }
    }

    public class ForgotPasswordViewModel : BaseViewModel
    {
        bool _inProgress;
        string _email;

        public ForgotPasswordViewModel()
        {
            ResetPasswordCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public bool InProgress { get => _inProgress; set => SetProperty(ref _inProgress, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }

        /// <summary>Asks the server to mail a way to set a new password.</summary>
        public IMvxCommand ResetPasswordCommand { get; }
    }

    /// <summary>
    /// Sign-in through the organisation's page: the web view reports the pages it loads, and the
    /// finish page's token signs in.
    /// </summary>
    public class AuthSSOViewModel : BaseViewModel
    {
        public AuthSSOViewModel()
        {
            DisableSSOCommand = new MvxCommand(() => throw new NotImplementedException());
            StartProcessingCommand = new MvxCommand<Uri>(uri => throw new NotImplementedException());
            UriLoadedCommand = new MvxCommand<Uri>(uri => throw new NotImplementedException());
            TokenLoadedCommand = new MvxCommand<string>(token => throw new NotImplementedException());
            NavigationFailedCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        /// <summary>The organisation's sign-in page.</summary>
        public string AuthStartUrl { get; private set; }

        /// <summary>What the address of the page that holds the token contains.</summary>
        public string AuthFinish { get; private set; }

        /// <summary>Leaves single sign-on for the login screen.</summary>
        public IMvxCommand DisableSSOCommand { get; }

        public IMvxCommand StartProcessingCommand { get; }
        public IMvxCommand UriLoadedCommand { get; }

        /// <summary>Takes the page's token (JavaScript's JSON text of it).</summary>
        public IMvxCommand TokenLoadedCommand { get; }

        public IMvxCommand NavigationFailedCommand { get; }
    }
}
