using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Model;
using CalraRen.Chat.Proto;
using CalraRen.Chat.Utils;
using Newtonsoft.Json.Linq;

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

    /// <summary>
    /// The sign-in and sign-up flow. It starts on the email step, or on the password step when the
    /// device knows accounts; each step's Next talks to the server and moves on. Sign-up goes from
    /// the register step through the phone code to the security question; a sign-in that the
    /// server doesn't let in at once goes through the code or push/SMS/call step.
    /// </summary>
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

        /// <summary>
        /// The steps taken so far; the current one on top.
        /// </summary>
        private readonly Stack<LoginStep> steps = new Stack<LoginStep>();

        public LoginVM(Messenger messenger, EvdavanApp evdavanApp, AccountManager accountManager, PopupQueue popupQueue,
            IGenericPlatform<IBiometrics, IKeyStore> platform)
        {
            this.messenger = messenger;
            this.evdavanApp = evdavanApp;
            this.accountManager = accountManager;
            this.popupQueue = popupQueue;
            this.platform = platform;
            var quickLoginEmail = accountManager.QuickLoginEmail;
            var account = string.IsNullOrEmpty(quickLoginEmail)
                ? accountManager.KnownAccounts.FirstOrDefault()
                : new AccountId(quickLoginEmail);
            steps.Push(account == null ? new EmailStep(this) : (LoginStep) new PasswordStep(this, account));
            onSsoLoginToken.Subscribe(OnSsoToken);
        }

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
        /// Shows the current step again, e.g. for a step's screen that lost its view model.
        /// </summary>
        public void ShowLoginPassword()
        {
            whenState.OnNext(State);
        }

        /// <summary>
        /// Ends any progress and shows the error: an unreachable server or a timeout by name, a
        /// wrong master password as such (with the way to reset it), any other error by its message.
        /// </summary>
        public void HandleError(Exception exception)
        {
            switch (exception)
            {
                case EvdavanException e when e.Code == "wrong_password":
                    whenProgress.OnNext(false);
                    whenError.OnNext(new LoginError(LoginErrorType.AccessTokenExpired, "Error".Tr("Error"),
                        "ChatWrongPassword".Tr("The master password is not correct.")));
                    return;
                case TaskCanceledException _:
                    ShowError("ChatTimeoutError".Tr("The server took too long to answer. Please try again."));
                    return;
                case HttpRequestException _:
                    ShowError("ChatServerUnreachable".Tr("The server can't be reached. Please check your connection and try again."));
                    return;
                default:
                    ShowError(exception.Message);
                    return;
            }
        }

        private void ShowError(string message)
        {
            whenProgress.OnNext(false);
            whenError.OnNext(new LoginError(LoginErrorType.Unknown, "Error".Tr("Error"), message));
        }

        private void Push(LoginStep step)
        {
            steps.Push(step);
            whenState.OnNext(step);
        }

        /// <summary>
        /// Runs a step's server work with the progress shown; an error ends it and is shown.
        /// </summary>
        private async void Run(Func<Task> work)
        {
            whenProgress.OnNext(true);
            try
            {
                await work();
                whenProgress.OnNext(false);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Signs in with the password; when the server asks more of this device, the code step or
        /// the push/SMS/call step follows.
        /// </summary>
        private async Task SignIn(string email, string password, string ssoSessionId = null)
        {
            var challenge = await accountManager.Login(email, password, ssoSessionId);
            if (challenge == null)
            {
                return;
            }
            var pending = challenge.Value<string>("pending");
            var verification = (JObject) challenge["verification"];
            if (verification.Value<string>("method") == "duo")
            {
                Push(new DuoStep(this, pending, verification));
                return;
            }
            var reason = verification.Value<string>("reason") == "secondFactor" ? VerificationReason.SecondFactor : VerificationReason.DeviceApproval;
            Push(new CodeStep(this, reason, verification, code => accountManager.VerifyLogin(pending, code),
                () => evdavanApp.Command("resendCode", new {pending})));
        }

        /// <summary>
        /// The rest of a sign-up once the account exists: the phone's code when one was sent, then
        /// the security question, and then the new account is signed in.
        /// </summary>
        private void ContinueSignUp(Account account, JObject verification)
        {
            if (verification != null)
            {
                Push(new CodeStep(this, VerificationReason.DeviceApproval, verification,
                    async code =>
                    {
                        await evdavanApp.Command("verifyPhone", new {authorization = account.Authorization, code});
                        ContinueSignUp(account, null);
                    },
                    () => evdavanApp.Command("resendCode", new {authorization = account.Authorization})));
                return;
            }
            var question = new SecurityQuestionVM(account.Authorization, evdavanApp, account.KeyChain.DataKey,
                Observer.Create<string>(ShowError), whenProgress, false);
            question.WhenBackupCreated.Subscribe(_ => accountManager.SignIn(account));
            Push(question);
        }

        /// <summary>
        /// Opens the organisation's single sign-on page; its token comes back through OnSsoLoginToken.
        /// </summary>
        private void StartSso(string domain)
        {
            Run(async () =>
            {
                var provider = await evdavanApp.Command("ssoProvider", new {domain});
                whenSsoLogin.OnNext(new SsoProviderInfo("login", provider.Value<string>("loginUrl")));
            });
        }

        /// <summary>
        /// The provider's answer: a member with an account signs in with the provider's password;
        /// a new member gives a name and phone first, and the account is made with that password.
        /// </summary>
        private void OnSsoToken(SsoLoginToken token)
        {
            if (token == null)
            {
                whenProgress.OnNext(false);
                return;
            }
            if (token.Result != "success")
            {
                ShowError(token.Message);
                return;
            }
            Run(async () =>
            {
                var found = await evdavanApp.Command("lookupAccount", new {email = token.Email});
                if (found.Value<bool>("exists"))
                {
                    await SignIn(token.Email, token.Password, token.SessionId);
                }
                else
                {
                    Push(new AddInfoStep(this, token));
                }
            });
        }

        private static string NoPasswordMessage => "ChatEnterPassword".Tr("Please enter your master password.");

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
                vm.Push(new EnterpriseStep(vm));
            }

            public override void Next()
            {
                var email = Email?.Trim();
                if (!email.IsEmail())
                {
                    vm.ShowError("Email_invalidError".Tr("Please enter a valid email address."));
                    return;
                }

                vm.Run(async () =>
                {
                    var found = await vm.evdavanApp.Command("lookupAccount", new {email});
                    vm.Push(found.Value<bool>("exists")
                        ? new PasswordStep(vm, new AccountId(email, found.Value<string>("enterpriseDomain")))
                        : (LoginStep) new RegisterStep(vm, email));
                });
            }
        }

        /// <summary>
        /// The organisation's domain, whose single sign-on page signs the user in.
        /// </summary>
        private class EnterpriseStep : LoginStep, ILoginEnterprise
        {
            private readonly LoginVM vm;

            public EnterpriseStep(LoginVM vm)
            {
                this.vm = vm;
            }

            public string EnterpriseDomain { private get; set; }

            public override void Next()
            {
                if (string.IsNullOrWhiteSpace(EnterpriseDomain))
                {
                    vm.ShowError("ChatEnterDomain".Tr("Please enter your enterprise domain."));
                    return;
                }
                vm.StartSso(EnterpriseDomain.Trim().ToLowerInvariant());
            }
        }

        /// <summary>
        /// The master password of an account, chosen among the device's accounts; an enterprise
        /// account signs in through its single sign-on page instead.
        /// </summary>
        private class PasswordStep : LoginStep, ILoginPassword, ILoginAccount
        {
            private readonly LoginVM vm;
            private string password;

            public PasswordStep(LoginVM vm, IAccountId account)
            {
                this.vm = vm;
                AccountId = account;
            }

            public ILoginAccount Account => this;
            public IAccountId AccountId { get; set; }

            /// <summary>
            /// The device's accounts, with the one being signed in to when the device doesn't know it yet.
            /// </summary>
            public IEnumerable<IAccountId> KnownAccounts
            {
                get
                {
                    var known = vm.accountManager.KnownAccounts.ToList();
                    if (AccountId != null && known.All(x => x.Email != AccountId.Email))
                    {
                        known.Insert(0, AccountId);
                    }
                    return known;
                }
            }

            public bool HasBiometricPassword => vm.accountManager.IsFingerprintEnabledFor(AccountId?.Email);
            public bool ShouldShowBiometricPrompt { get; set; } = true;

            public void SetPassword(string password, bool fromUser = true)
            {
                this.password = password;
            }

            public void ForgotPassword()
            {
                var email = AccountId.Email;
                vm.Run(async () =>
                {
                    var question = await vm.evdavanApp.Command("securityQuestion", new {email});
                    vm.Push(new AnswerSecurityQuestionStep(vm, email, question));
                });
            }

            public void GoToNewAccount()
            {
                vm.steps.Clear();
                vm.Push(new EmailStep(vm));
            }

            /// <summary>
            /// The master password kept for fingerprint sign-in once a matching finger touches the
            /// sensor; empty for a finger that does not match.
            /// </summary>
            public IObservable<string> GetBiometricPassword()
            {
                var email = AccountId.Email;
                return vm.platform.Biometrics.Authenticate("dna_fingerprint".Tr("Fingerprint"))
                    .Select(matched => matched ? System.Text.Encoding.UTF8.GetString(vm.platform.KeyStore.RetrieveKey(Dna.DnaVM.BiometricPasswordKey(email))) : "");
            }

            public override void Next()
            {
                if (!string.IsNullOrEmpty(AccountId.EnterpriseDomain))
                {
                    vm.StartSso(AccountId.EnterpriseDomain);
                    return;
                }
                if (string.IsNullOrEmpty(password))
                {
                    vm.ShowError(NoPasswordMessage);
                    return;
                }
                var email = AccountId.Email;
                var typed = password;
                vm.Run(() => vm.SignIn(email, typed));
            }
        }

        /// <summary>
        /// Sign-up: name, master password and phone; the phone gets a code.
        /// </summary>
        private class RegisterStep : LoginStep, ILoginRegister
        {
            private readonly LoginVM vm;
            private readonly string email;

            public RegisterStep(LoginVM vm, string email)
            {
                this.vm = vm;
                this.email = email;
                PhoneRegion = PhoneRegions.FirstOrDefault(x => x.CountryCode == Region.DefaultCountryCode) ?? PhoneRegions[0];
            }

            public string FullName { get; set; }
            public string Password { get; set; }
            public string PhoneNumber { get; set; }
            public PhoneRegion PhoneRegion { get; set; }
            public PhoneRegion[] PhoneRegions => PhoneRegion.All;

            public override void Next()
            {
                var phone = PhoneRegion.FullNumber(PhoneNumber);
                if (string.IsNullOrWhiteSpace(FullName))
                {
                    vm.ShowError("ChatEnterName".Tr("Please enter your name."));
                }
                else if (string.IsNullOrEmpty(Password))
                {
                    vm.ShowError(NoPasswordMessage);
                }
                else if (phone == null)
                {
                    vm.ShowError("ChatEnterPhone".Tr("Please enter your phone number."));
                }
                else
                {
                    vm.Run(async () =>
                    {
                        var (account, verification) = await vm.accountManager.Register(email, Password, FullName.Trim(), phone);
                        vm.ContinueSignUp(account, verification);
                    });
                }
            }
        }

        /// <summary>
        /// A new member of an organisation: the name and, if the user wants, a phone, before the
        /// account is made with the single sign-on provider's password.
        /// </summary>
        private class AddInfoStep : LoginStep, ILoginAddInfo
        {
            private readonly LoginVM vm;
            private readonly SsoLoginToken token;
            private string fullName;
            private string phoneNumber;
            private PhoneRegion phoneRegion;

            public AddInfoStep(LoginVM vm, SsoLoginToken token)
            {
                this.vm = vm;
                this.token = token;
            }

            public string FullName { set => fullName = value; }
            public string PhoneNumber { set => phoneNumber = value; }
            public PhoneRegion PhoneRegion { set => phoneRegion = value; }
            public PhoneRegion[] PhoneRegions => PhoneRegion.All;

            public override void Next()
            {
                if (string.IsNullOrWhiteSpace(fullName))
                {
                    vm.ShowError("ChatEnterName".Tr("Please enter your name."));
                    return;
                }
                var phone = phoneRegion?.FullNumber(phoneNumber);
                vm.Run(async () =>
                {
                    var (account, verification) = await vm.accountManager.Register(token.Email, token.Password, fullName.Trim(), phone,
                        token.EnterpriseDomain, token.SessionId);
                    vm.ContinueSignUp(account, verification);
                });
            }
        }

        /// <summary>
        /// A code the server sent to the user's phone or email: to approve this device, as the
        /// account's second factor, or to check the phone at sign-up.
        /// </summary>
        private class CodeStep : LoginStep, ILoginTwoFactor
        {
            private readonly LoginVM vm;
            private readonly Func<string, Task> verify;
            private readonly Func<Task> resend;
            private string code;

            public CodeStep(LoginVM vm, VerificationReason reason, JObject verification, Func<string, Task> verify, Func<Task> resend)
            {
                this.vm = vm;
                this.verify = verify;
                this.resend = resend;
                Reason = reason;
                Phone = verification.Value<string>("address");
                var method = verification.Value<string>("method");
                Prompt = method == "email" ? "two_factor_channel_email".Tr("Enter the code sent to your email.")
                    : method == "totp" ? "two_factor_channel_google".Tr("Enter the code your authenticator app shows.")
                    : method == "rsa" ? "two_factor_channel_rsa".Tr("Enter the code your RSA SecurID token shows.")
                    : "two_factor_channel_sms".Tr("Enter the code sent to your phone by text message.");
            }

            public string Code { set => code = value; }
            public string Prompt { get; }
            public string Phone { get; }
            public bool CanResend => true;
            public VerificationReason Reason { get; }

            public void ResendCode()
            {
                vm.Run(resend);
            }

            public override void Next()
            {
                if (string.IsNullOrWhiteSpace(code))
                {
                    vm.ShowError("ChatEnterCode".Tr("Please enter the code."));
                    return;
                }
                var typed = code.Trim();
                vm.Run(() => verify(typed));
            }
        }

        /// <summary>
        /// The account's second factor by push, text message or call: a mode sends the prompt, and
        /// Next signs in once the push is approved or with the code that came.
        /// </summary>
        private class DuoStep : LoginStep, ILoginDuo
        {
            private readonly LoginVM vm;
            private readonly string pending;
            private string code;

            public DuoStep(LoginVM vm, string pending, JObject verification)
            {
                this.vm = vm;
                this.pending = pending;
                AvailableModes = verification["modes"]?.Values<string>()
                    .Aggregate(TwoFAModes.None, (modes, mode) => modes | (Enum.TryParse<TwoFAModes>(mode, true, out var m) ? m : TwoFAModes.None))
                    ?? TwoFAModes.None;
            }

            public TwoFAModes AvailableModes { get; }
            public string Prompt => "duo_prompt".Tr("Choose how to confirm this sign-in, then tap Done.");
            public string Code { set => code = value; }

            public void Send2FA(TwoFAMode mode)
            {
                var name = mode == TwoFAMode.Push ? "push" : mode == TwoFAMode.Call ? "call" : "sms";
                vm.Run(() => vm.evdavanApp.Command("sendSecondFactor", new {pending, mode = name}));
            }

            public override void Next()
            {
                var typed = code?.Trim();
                vm.Run(() => vm.accountManager.VerifyLogin(pending, typed));
            }
        }

        /// <summary>
        /// Forgot password: the answer to the account's security question.
        /// </summary>
        private class AnswerSecurityQuestionStep : LoginStep, ILoginAnswerSecurityQuestion
        {
            private readonly LoginVM vm;
            private readonly string email;
            private readonly JObject question;
            private string answer;

            public AnswerSecurityQuestionStep(LoginVM vm, string email, JObject question)
            {
                this.vm = vm;
                this.email = email;
                this.question = question;
            }

            public string SecurityQuestion => question.Value<string>("question");
            public string SecurityAnswer { set => answer = value; }

            public override void Next()
            {
                if (string.IsNullOrWhiteSpace(answer))
                {
                    vm.ShowError("ChatEnterAnswer".Tr("Please enter your answer."));
                    return;
                }
                var typed = answer;
                vm.Run(async () =>
                {
                    var (recoveryToken, dataKey) = await vm.accountManager.Recover(email, typed, question);
                    vm.Push(new ChangeMasterPasswordStep(vm, email, recoveryToken, dataKey));
                });
            }
        }

        /// <summary>
        /// Forgot password: the new master password, which then signs in.
        /// </summary>
        private class ChangeMasterPasswordStep : LoginStep, ILoginChangeMasterPassword
        {
            private readonly LoginVM vm;
            private readonly string email;
            private readonly string recoveryToken;
            private readonly byte[] dataKey;
            private string password;
            private string confirmPassword;

            public ChangeMasterPasswordStep(LoginVM vm, string email, string recoveryToken, byte[] dataKey)
            {
                this.vm = vm;
                this.email = email;
                this.recoveryToken = recoveryToken;
                this.dataKey = dataKey;
            }

            public string Password { set => password = value; }
            public string ConfirmPassword { set => confirmPassword = value; }

            public override void Next()
            {
                if (string.IsNullOrEmpty(password))
                {
                    vm.ShowError(NoPasswordMessage);
                }
                else if (password != confirmPassword)
                {
                    vm.ShowError("ChatPasswordsDiffer".Tr("The passwords do not match."));
                }
                else
                {
                    var typed = password;
                    vm.Run(async () =>
                    {
                        await vm.accountManager.ResetPassword(recoveryToken, dataKey, typed);
                        await vm.SignIn(email, typed);
                    });
                }
            }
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
    /// Sets the question and answer that let the user reset a forgotten master password: a key
    /// derived from the answer wraps a backup of the data key, which the server keeps with the
    /// question and a verifier of the answer. When it resets the question of a signed-in user, the
    /// current master password is checked first.
    /// </summary>
    public class SecurityQuestionVM : LoginStep, ILoginChooseSecurityQuestion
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

        /// <summary>
        /// Answers are compared without case and surrounding spaces.
        /// </summary>
        public static string Normalize(string answer)
        {
            return (answer ?? "").Trim().ToLowerInvariant();
        }

        public override void Next()
        {
            OnResetSecurityQuestion();
        }

        public async void OnResetSecurityQuestion()
        {
            if (string.IsNullOrWhiteSpace(SecurityQuestion) || string.IsNullOrWhiteSpace(SecurityAnswer))
            {
                errors.OnNext("ChatEnterQuestion".Tr("Please enter a question and its answer."));
                return;
            }
            if (Normalize(SecurityAnswer) != Normalize(SecurityAnswerConfirm))
            {
                errors.OnNext("ChatAnswersDiffer".Tr("The answers do not match."));
                return;
            }
            if (isReset && !ChatApp.Instance.AccountManager.IsMasterPassword(CurrentMasterPassword))
            {
                errors.OnNext("ChatWrongPassword".Tr("The master password is not correct."));
                return;
            }

            progress.OnNext(true);
            try
            {
                var salt = RandomNumberGenerator.GetBytes(16);
                var keys = EvdavanCrypto.DeriveKeys(Normalize(SecurityAnswer), salt, EvdavanCrypto.DefaultIterations);
                await evdavanApp.Command("setSecurityQuestion", new
                {
                    authorization,
                    question = SecurityQuestion.Trim(),
                    answerSalt = EvdavanCrypto.Base64UrlEncode(salt),
                    answerIterations = EvdavanCrypto.DefaultIterations,
                    answerVerifier = keys.Verifier,
                    encryptedDataKeyBackup = EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.VerifiedEncrypt(keys.WrapKey, dataKey))
                });
                progress.OnNext(false);
                whenBackupCreated.OnNext(System.Reactive.Unit.Default);
            }
            catch (Exception e)
            {
                progress.OnNext(false);
                errors.OnNext(e is HttpRequestException
                    ? "ChatServerUnreachable".Tr("The server can't be reached. Please check your connection and try again.")
                    : e.Message);
            }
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
