using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Mail;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat.Model;
using CalraRen.Chat.Proto;

namespace CalraRen.Chat.UI.Login
{
    /// <summary>
    /// The sign-in and sign-up flow: State is the current step, one of the ILogin* step
    /// interfaces.
    /// </summary>
    public interface ILogin : IDisposable
    {
        object State { get; }
        bool CanGoBack { get; }
        IObservable<object> WhenState { get; }
        IObservable<LoginVM.LoginError> WhenError { get; }
        IObservable<bool> WhenProgress { get; }
        IObservable<SsoProviderInfo> WhenSsoLogin { get; }
        ISubject<SsoLoginToken> OnSsoLoginToken { get; }
        void Next();
        void Back();
        void HandleError(Exception exception);
        void ShowLoginPassword();
    }

    public class LoginVM : ILogin
    {
        public class LoginError
        {
            public LoginError(LoginErrorType errorType, string title, string message)
            {
                ErrorType = errorType;
                Title = title;
                Message = message;
            }

            public LoginErrorType ErrorType { get; }
            public string Title { get; }
            public string Message { get; }
        }

        private readonly Messenger messenger;
        private readonly EvdavanApp evdavanApp;
        private readonly AccountManager accountManager;
        private readonly PopupQueue popupQueue;
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly Subject<object> whenState = new Subject<object>();
        private readonly Subject<LoginError> whenError = new Subject<LoginError>();
        private readonly Subject<bool> whenProgress = new Subject<bool>();
        private readonly Subject<SsoProviderInfo> whenSsoLogin = new Subject<SsoProviderInfo>();
        private readonly Subject<SsoLoginToken> onSsoLoginToken = new Subject<SsoLoginToken>();

        public LoginVM(Messenger messenger, EvdavanApp evdavanApp, AccountManager accountManager, PopupQueue popupQueue,
            IGenericPlatform<IBiometrics, IKeyStore> platform)
        {
            this.messenger = messenger;
            this.evdavanApp = evdavanApp;
            this.accountManager = accountManager;
            this.popupQueue = popupQueue;
            this.platform = platform;
            steps.Push(new EmailStep(this));
        }

        /// <summary>
        /// The steps taken so far; the current one on top.
        /// </summary>
        private readonly Stack<LoginStep> steps = new Stack<LoginStep>();

        public object State => steps.Peek();
        public bool CanGoBack => steps.Count > 1;
        public IObservable<object> WhenState => whenState;
        public IObservable<LoginError> WhenError => whenError;
        public IObservable<bool> WhenProgress => whenProgress;
        public IObservable<SsoProviderInfo> WhenSsoLogin => whenSsoLogin;
        public ISubject<SsoLoginToken> OnSsoLoginToken => onSsoLoginToken;

        public void Next()
        {
            steps.Peek().Next();
        }

        public void Back()
        {
            if (!CanGoBack) return;
            steps.Pop();
            whenState.OnNext(State);
        }

        /// <summary>
        /// Ends any progress and shows the error: an unreachable server or a timeout by name, any
        /// other error by its message.
        /// </summary>
        public void HandleError(Exception exception)
        {
            string message;
            switch (exception)
            {
                case TaskCanceledException _:
                    message = "ChatTimeoutError".Tr("The server took too long to answer. Please try again.");
                    break;
                case HttpRequestException _:
                    message = "ChatServerUnreachable".Tr("The server can't be reached. Please check your connection and try again.");
                    break;
                default:
                    message = exception.Message;
                    break;
            }

            ShowError(message);
        }

        private void ShowError(string message)
        {
            whenProgress.OnNext(false);
            whenError.OnNext(new LoginError(LoginErrorType.Unknown, "Error".Tr("Error"), message));
        }

        /// <summary>
        /// The first step: the user's email. A malformed one is refused here; a well-formed one is
        /// looked up on the server, whose answer leads to the password or the sign-up step.
        /// </summary>
        private class EmailStep : LoginStep, ILoginEmail
        {
            private readonly LoginVM vm;

            public EmailStep(LoginVM vm)
            {
                this.vm = vm;
            }

            public string Email { get; set; }

            public void UseEnterpriseLogin()
            {
                throw new NotImplementedException();
            }

            public override void Next()
            {
                var email = Email?.Trim();
                if (string.IsNullOrEmpty(email) || !MailAddress.TryCreate(email, out var address) ||
                    address.Address != email || !address.Host.Contains("."))
                {
                    vm.ShowError("Email_invalidError".Tr("Please enter a valid email address."));
                    return;
                }

                LookUp(email);
            }

            private async void LookUp(string email)
            {
                vm.whenProgress.OnNext(true);
                try
                {
                    await vm.evdavanApp.Command("lookupAccount", new { email });
                    // The password and sign-up steps that follow come with the sign-in job.
                    throw new NotImplementedException();
                }
                catch (Exception e)
                {
                    vm.HandleError(e);
                }
            }
        }

        public void ShowLoginPassword()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            whenState.Dispose();
            whenError.Dispose();
            whenProgress.Dispose();
            whenSsoLogin.Dispose();
            onSsoLoginToken.Dispose();
        }
    }

    /// <summary>
    /// A step of the flow that can move on by itself.
    /// </summary>
    public abstract class LoginStep
    {
        public abstract void Next();
    }

    public interface ILoginEmail
    {
        string Email { get; set; }
        void UseEnterpriseLogin();
    }

    public interface ILoginEnterprise
    {
        string EnterpriseDomain { set; }
    }

    /// <summary>
    /// An account of this device chosen to sign in with.
    /// </summary>
    public interface ILoginAccount
    {
        IAccountId AccountId { get; set; }
        IEnumerable<IAccountId> KnownAccounts { get; }
    }

    public interface ILoginPassword
    {
        ILoginAccount Account { get; }
        bool HasBiometricPassword { get; }
        bool ShouldShowBiometricPrompt { get; set; }
        void SetPassword(string password, bool fromUser = true);
        void ForgotPassword();
        void GoToNewAccount();
        IObservable<string> GetBiometricPassword();
    }

    public enum VerificationReason
    {
        SecondFactor,
        DeviceApproval
    }

    public interface ILoginTwoFactor
    {
        string Code { set; }
        string Prompt { get; }
        string Phone { get; }
        bool CanResend { get; }
        VerificationReason Reason { get; }
        void ResendCode();
    }

    public interface ILoginDuo
    {
        TwoFAModes AvailableModes { get; }
        string Prompt { get; }
        string Code { set; }
        void Send2FA(TwoFAMode mode);
    }

    public interface ILoginRegister
    {
        string FullName { get; set; }
        string Password { get; set; }
        string PhoneNumber { get; set; }
        PhoneRegion PhoneRegion { get; set; }
        PhoneRegion[] PhoneRegions { get; }
    }

    public interface ILoginAddInfo
    {
        string FullName { set; }
        string PhoneNumber { set; }
        PhoneRegion PhoneRegion { set; }
        PhoneRegion[] PhoneRegions { get; }
    }

    public interface ILoginAnswerSecurityQuestion
    {
        string SecurityQuestion { get; }
        string SecurityAnswer { set; }
    }

    public interface ILoginChooseSecurityQuestion
    {
        string CurrentMasterPassword { get; set; }
        string SecurityQuestion { get; set; }
        string SecurityAnswer { get; set; }
        string SecurityAnswerConfirm { get; set; }
    }

    public interface ILoginChangeMasterPassword
    {
        string Password { set; }
        string ConfirmPassword { set; }
    }

    /// <summary>
    /// A single sign-on provider: its page for an action such as "login" or "commit_password".
    /// </summary>
    public class SsoProviderInfo
    {
        public SsoProviderInfo(string action, string loginUrl)
        {
            Action = action;
            LoginUrl = loginUrl;
        }

        public string Action { get; }
        public string LoginUrl { get; }

        /// <summary>
        /// The provider's page with the action added as the "action" query parameter.
        /// </summary>
        public string GetLoginUrl(string action)
        {
            if (string.IsNullOrEmpty(action))
            {
                return LoginUrl;
            }
            var separator = LoginUrl.Contains("?") ? "&" : "?";
            return LoginUrl + separator + "action=" + Uri.EscapeDataString(action);
        }
    }

    /// <summary>
    /// A text with the range of it shown in the accent colour; EndIndex is exclusive.
    /// </summary>
    public class ColoredText
    {
        public ColoredText(string content, int startIndex, int endIndex)
        {
            Content = content;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public string Content { get; }
        public int StartIndex { get; }
        public int EndIndex { get; }
    }

    /// <summary>
    /// Sets the question and answer that let the user reset a forgotten master password.
    /// </summary>
    public class SecurityQuestionVM : ILoginChooseSecurityQuestion
    {
        private readonly string authorization;
        private readonly EvdavanApp evdavanApp;
        private readonly byte[] dataKey;
        private readonly IObserver<string> errors;
        private readonly IObserver<bool> progress;
        private readonly bool isReset;
        private readonly Subject<System.Reactive.Unit> whenBackupCreated = new Subject<System.Reactive.Unit>();

        public SecurityQuestionVM(string authorization, EvdavanApp evdavanApp, byte[] dataKey, IObserver<string> errors,
            IObserver<bool> progress, bool isReset)
        {
            this.authorization = authorization;
            this.evdavanApp = evdavanApp;
            this.dataKey = dataKey;
            this.errors = errors;
            this.progress = progress;
            this.isReset = isReset;
        }

        public string CurrentMasterPassword { get; set; }
        public string SecurityQuestion { get; set; }
        public string SecurityAnswer { get; set; }
        public string SecurityAnswerConfirm { get; set; }
        public IObservable<System.Reactive.Unit> WhenBackupCreated => whenBackupCreated;

        public void OnResetSecurityQuestion()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The header with its "Learn more" link at the end.
        /// </summary>
        public ColoredText SecurityHeaderPlusColorIndices()
        {
            var header = "rapidstart_sec_header".Tr("Your security question lets you reset your master password.");
            var learnMore = "learn_more".Tr("Learn more");
            var content = header + " " + learnMore;
            return new ColoredText(content, header.Length + 1, content.Length);
        }

        /// <summary>
        /// The explanation, with the address it ends with as the link.
        /// </summary>
        public ColoredText LearnMoreContentPlusColorIndices()
        {
            var content = "rapidstart_sec_learn_more".Tr("");
            var link = content.LastIndexOf("http", StringComparison.OrdinalIgnoreCase);
            return link < 0 ? new ColoredText(content, content.Length, content.Length) : new ColoredText(content, link, content.Length);
        }
    }
}
