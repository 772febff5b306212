/*
 * Sign-in, registration, password reset and single sign-on screens. Each flow that gets a session
 * passes the server's answer to SessionService.SignIn inside Call, with InProgress raised while it
 * runs. SsoLogin asks the server which organisation an email belongs to, remembers it in Settings
 * so the next LoginViewModel starts in Sso mode, then opens AuthSSOViewModel on the organisation's
 * page. That view model receives the finish page's token, stores it in Settings.SessionToken,
 * fetches the profile and clears the token again if sign-in fails. DisableSSOCommand clears the
 * remembered organisation so the login screen returns to Standard.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chat.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        readonly IDeviceService _device;
        bool _inProgress;
        string _logToken;
        LoginScreenType _screenType;
        string _ssoOrganizationName;
        string _email;
        string _password;

        public LoginViewModel(IDeviceService device)
        {
            _device = device;
            // Only the id is stored; unlike the help screen, no sign-out follows. The second
            // lambda refuses ids that Environments.GetEnvironment does not know.
            SwitchEnvironmentCommand = new MvxCommand<string>(id => Settings.EnvironmentId = id, id => Environments.GetEnvironment(id) != null);
            // The command starts Login without waiting for it; InProgress is what tells the view
            // that a sign-in is running.
            LoginCommand = new MvxCommand(async () => await Login());
            SsoLoginCommand = new MvxCommand(async () => await SsoLogin());
            ShowRegistrationCommand = new MvxCommand(() => ShowViewModel<RegistrationViewModel>());
            ShowForgotPasswordCommand = new MvxCommand(() => ShowViewModel<ForgotPasswordViewModel>());
            SsoOrganizationName = Settings.SsoOrganization;
            // A null remembered organisation gives Standard; any other value, even an empty
            // string, gives Sso.
            ScreenType = SsoOrganizationName == null ? LoginScreenType.Standard : LoginScreenType.Sso;
        }

        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public bool InProgress { get => _inProgress; set => SetProperty(ref _inProgress, value); }
        public string LogToken { get => _logToken; set => SetProperty(ref _logToken, value); }
        public LoginScreenType ScreenType { get => _screenType; set => SetProperty(ref _screenType, value); }

        /// <summary>The organisation whose single sign-on the email field offers (the last one used).</summary>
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
            await Call(async () => LogToken = (await Mvx.Resolve<IChatService>().UploadLog(UploadLogReason.User)).name, "Upload log");
        }

        async Task Login()
        {
            // An email of only spaces is refused, but the password is checked only for being
            // empty.
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
            {
                Mvx.Resolve<IDialogService>().Show("Enter your email and password.", "Sign in");
                return;
            }
            InProgress = true;
            // The login response is handed to SessionService.SignIn as it is.
            await Call(async () => Mvx.Resolve<SessionService>().SignIn(await ApiClient.Post("login", new { email = Email, password = Password })), "Sign in");
            // Set back once Call completes, whatever its result.
            InProgress = false;
        }

        /// <summary>
        /// The organisation of the email signs in on its page; one whose directory the app's Auth0
        /// tenant knows checks the password there first.
        /// </summary>
        async Task SsoLogin()
        {
            InProgress = true;
            await Call(async () =>
            {
                // The answer carries two fields read below: "organization", the organisation's
                // name, and "url", its sign-in page.
                var organization = await ApiClient.Post("sso", new { email = Email });
                // Kept in Settings too, so a LoginViewModel built later reads it back and opens on
                // the Sso screen.
                SsoOrganizationName = Settings.SsoOrganization = (string)organization["organization"];
                ScreenType = LoginScreenType.Sso;
                // Directories are matched by exact name; with no match the credential step is
                // skipped and only the organisation's page is shown.
                var directory = (await _device.GetAuth0ADList()).FirstOrDefault(c => c.name == SsoOrganizationName);
                if (directory != null)
                    await _device.LoginWithAuth0(Email, Password, directory.name);
                // Opened whether or not a directory matched; startUrl matches
                // AuthSSOViewModel.Init's parameter.
                ShowViewModel<AuthSSOViewModel>(new { startUrl = (string)organization["url"] });
            }, "Single sign-on");
            InProgress = false;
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
            ShowTermsCommand = new MvxCommand(() => ShowViewModel<InAppWebViewModel>(new { startAddress = ApiClient.Url("page/terms") }));
            RegisterCommand = new MvxCommand(async () => await Register());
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

        async Task Register()
        {
            // Checks run in order and only the first failure is shown: with a blank first name and
            // mismatched passwords the message is "Fill in your name and email.".
            var problem = string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName) || string.IsNullOrWhiteSpace(Email)
                ? "Fill in your name and email."
                : Password != ConfirmPassword ? "The passwords don't match."
                : !TermsAccepted ? "Accept the terms to create an account." : null;
            if (problem != null)
            {
                Mvx.Resolve<IDialogService>().Show(problem, "Registration");
                return;
            }
            InProgress = true;
            // The registration response goes to SignIn as a login response does, so a successful
            // registration signs the user in at once.
            await Call(async () => Mvx.Resolve<SessionService>().SignIn(await ApiClient.Post("register",
                new { firstName = FirstName, lastName = LastName, email = Email, password = Password })), "Registration");
            InProgress = false;
        }
    }

    public class ForgotPasswordViewModel : BaseViewModel
    {
        bool _inProgress;
        string _email;

        public ForgotPasswordViewModel()
        {
            ResetPasswordCommand = new MvxCommand(async () => await ResetPassword());
        }

        public bool InProgress { get => _inProgress; set => SetProperty(ref _inProgress, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }

        /// <summary>Asks the server to mail a way to set a new password.</summary>
        public IMvxCommand ResetPasswordCommand { get; }

        async Task ResetPassword()
        {
            InProgress = true;
            // Only when Call returns true is the dialog shown and the screen closed; the dialog is
            // awaited, so Close runs after it completes.
            if (await Call(() => ApiClient.Post("resetPassword", new { email = Email }), "Password reset"))
            {
                await Mvx.Resolve<IDialogService>().Show($"If {Email} has an account, a mail with a link to set a new password is on its way.", "Password reset");
                Close(this);
            }
            // Cleared on both paths, after the dialog and Close when the request succeeded.
            InProgress = false;
        }
    }

    /// <summary>
    /// Sign-in through the organisation's page: the web view reports the pages it loads, and the
    /// finish page's token signs in.
    /// </summary>
    public class AuthSSOViewModel : BaseViewModel
    {
        public AuthSSOViewModel()
        {
            // With the organisation cleared, the new LoginViewModel's constructor chooses the
            // Standard screen.
            DisableSSOCommand = new MvxCommand(() =>
            {
                Settings.SsoOrganization = null;
                ShowViewModel<LoginViewModel>();
            });
            // These two commands only write trace lines tagged "[SSO]".
            StartProcessingCommand = new MvxCommand<Uri>(uri => Mvx.TaggedTrace("[SSO]", "Loading {0}", uri));
            UriLoadedCommand = new MvxCommand<Uri>(uri => Mvx.TaggedTrace("[SSO]", "Going to {0}", uri));
            // The web view passes the token as JSON text, so the text "\"abc\"" becomes abc and
            // the text null becomes null, which SignIn refuses.
            TokenLoadedCommand = new MvxCommand<string>(async json => await SignIn(JsonConvert.DeserializeObject<string>(json)));
            NavigationFailedCommand = new MvxCommand(() =>
                Mvx.Resolve<IDialogService>().Show("The organisation's sign-in page could not be loaded.", "Single sign-on"));
        }

        public void Init(string startUrl)
        {
            // Comes from SsoLogin's navigation object.
            AuthStartUrl = startUrl;
            // The view compares loaded page addresses with this fragment to find the page that
            // holds the token.
            AuthFinish = "/taltazo/sso/";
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

        /// <summary>The page's token is a session of the member the organisation signed in.</summary>
        async Task SignIn(string token)
        {
            // A null or empty token leaves Settings and the session untouched.
            if (string.IsNullOrEmpty(token))
            {
                Mvx.Resolve<IDialogService>().Show("The organisation did not sign you in.", "Single sign-on");
                return;
            }
            // Stored before the profile request; if Call returns false it is cleared again, so a
            // failed single sign-on keeps no token.
            Settings.SessionToken = token;
            // The object handed to SignIn pairs the token with the profile response, under "token"
            // and "user".
            if (!await Call(async () => Mvx.Resolve<SessionService>().SignIn(new JObject { ["token"] = token, ["user"] = await ApiClient.Post("profile") }), "Single sign-on"))
                Settings.SessionToken = null;
        }
    }
}
