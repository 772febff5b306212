using System;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using DraneNex.Models;

namespace chat.UI.Settings
{
    /// <summary>
    /// Changes the account's email; the master password confirms it.
    /// </summary>
    public class ChangeEmailVM
    {
        private readonly Subject<Unit> whenChangeEmail = new Subject<Unit>();
        private readonly Subject<string> whenError = new Subject<string>();

        public IObservable<Unit> WhenChangeEmail => whenChangeEmail;
        public IObservable<string> WhenError => whenError;

        /// <summary>
        /// Sends a code to the new email and asks for it; once the server takes it, the account
        /// has the new email and the user signs in again with it.
        /// </summary>
        public async void Submit(string masterPassword, string newEmail, string newEmailConfirm)
        {
            var app = ChatApp.Instance;
            var email = (newEmail ?? "").Trim().ToLowerInvariant();
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                whenError.OnNext("ChatInvalidEmail".Tr("Please enter a valid email."));
                return;
            }
            if (email != (newEmailConfirm ?? "").Trim().ToLowerInvariant())
            {
                whenError.OnNext("ChatEmailsDiffer".Tr("The emails do not match."));
                return;
            }
            if (!app.AccountManager.IsMasterPassword(masterPassword))
            {
                whenError.OnNext("ChatWrongPassword".Tr("The master password is not correct."));
                return;
            }

            var authorization = app.AccountManager.CurrentAccount.Authorization;
            var verifier = app.AccountManager.Verifier(masterPassword);
            try
            {
                await app.EvdavanApp.Command("changeEmail", new {authorization, verifier, email});
                var code = await app.Platform.Dialogs.InputDialog("recovery_email_verification".Tr("Verify Your Email"),
                    "ChatEnterSecurityCode".TrXXX("Enter the security code sent to XXX:", email)).FirstOrDefaultAsync();
                if (string.IsNullOrEmpty(code))
                {
                    return;
                }
                await app.EvdavanApp.Command("changeEmail", new {authorization, verifier, email, code = code.Trim()});
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                whenError.OnNext(e is HttpRequestException
                    ? "ChatServerUnreachable".Tr("The server can't be reached. Please check your connection and try again.")
                    : e.Message);
                return;
            }
            // The device knows the account by its new email; signing out closes the screens, and the
            // user signs in with it.
            app.CommonStorage.ChangeUserEmail(app.AccountManager.CurrentAccount.Email, email);
            app.AccountManager.Logout();
        }
    }

    /// <summary>
    /// Changing the account's phone number: the new number, then the code sent to it.
    /// </summary>
    public interface IChangePhone
    {
        string CurrentPhoneNumber { get; }
        string NewPhoneNumber { get; set; }
        PhoneRegion PhoneRegion { set; }
        PhoneRegion[] PhoneRegions { get; }
        bool IsPhoneValid { get; }

        /// <summary>
        /// The name of each property that changes.
        /// </summary>
        IObservable<string> PropertyChanged { get; }

        /// <summary>
        /// Sends a code to the new number and saves it once the code from codeInput checks out.
        /// </summary>
        Task<bool> Save(IObservable<string> codeInput);

        void ResendVerificationCode();
    }

    public class ChangePhoneVM : IChangePhone
    {
        private readonly EvdavanApp evdavanApp;
        private readonly Account account;
        private readonly IDialogs dialogs;
        private readonly Subject<string> propertyChanged = new Subject<string>();
        private PhoneRegion region = PhoneRegion.All[0];
        private string newPhoneNumber;

        public ChangePhoneVM(EvdavanApp evdavanApp, Account account, IDialogs dialogs)
        {
            this.evdavanApp = evdavanApp;
            this.account = account;
            this.dialogs = dialogs;
        }

        public string CurrentPhoneNumber => account.Phone;

        public string NewPhoneNumber
        {
            get => newPhoneNumber;
            set
            {
                newPhoneNumber = value;
                propertyChanged.OnNext(nameof(IsPhoneValid));
            }
        }

        public PhoneRegion PhoneRegion
        {
            set
            {
                region = value;
                propertyChanged.OnNext(nameof(IsPhoneValid));
            }
        }

        public PhoneRegion[] PhoneRegions => PhoneRegion.All;
        public bool IsPhoneValid => Regex.IsMatch(FullNumber ?? "", @"^\+[1-9][0-9]{6,14}$") && FullNumber != account.Phone;

        /// <summary>
        /// A subscriber first hears of the current number and of the number's validity.
        /// </summary>
        public IObservable<string> PropertyChanged => propertyChanged.StartWith(nameof(CurrentPhoneNumber), nameof(IsPhoneValid));

        private string FullNumber => region.FullNumber(newPhoneNumber);

        /// <summary>
        /// A wrong code is reported and the next one is awaited; false when the number is not valid
        /// or the server refuses it.
        /// </summary>
        public async Task<bool> Save(IObservable<string> codeInput)
        {
            if (!IsPhoneValid)
            {
                return false;
            }
            var phone = FullNumber;
            try
            {
                var codes = codeInput.Replay();
                using (codes.Connect())
                {
                    await SendCode(phone);
                    for (var i = 0;; i++)
                    {
                        var code = await codes.Skip(i).FirstAsync();
                        try
                        {
                            await evdavanApp.Command("changePhone", new {authorization = account.Authorization, phone, code});
                            break;
                        }
                        catch (EvdavanException e) when (e.Code == "wrong_code")
                        {
                            dialogs.MessageDialog("Error".Tr("Error"), e.Message).Subscribe();
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                dialogs.MessageDialog("Error".Tr("Error"), e.Message).Subscribe();
                return false;
            }
            account.Phone = phone;
            account.PhoneVerified = true;
            return true;
        }

        public async void ResendVerificationCode()
        {
            try
            {
                await SendCode(FullNumber);
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                dialogs.MessageDialog("Error".Tr("Error"), e.Message).Subscribe();
            }
        }

        private Task SendCode(string phone)
        {
            return evdavanApp.Command("changePhone", new {authorization = account.Authorization, phone});
        }
    }

    /// <summary>
    /// Changes the master password, which re-wraps the account's keys.
    /// </summary>
    public class ResetMasterPaswordVM
    {
        private readonly AccountManager accountManager;
        private readonly EvdavanApp evdavanApp;
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly Subject<bool> whenProgress = new Subject<bool>();

        public ResetMasterPaswordVM(AccountManager accountManager, EvdavanApp evdavanApp,
            IGenericPlatform<IBiometrics, IKeyStore> platform)
        {
            this.accountManager = accountManager;
            this.evdavanApp = evdavanApp;
            this.platform = platform;
        }

        public string CurrentMasterPassword { get; set; }
        public string NewMasterPassword { get; set; }
        public string ConfirmMasterPassword { get; set; }
        public IObservable<bool> WhenProgress => whenProgress;

        /// <summary>
        /// For a reset the organisation asked for: the current password is the one signed in with.
        /// </summary>
        public void SetCurrentMasterPasswordOnReset()
        {
            CurrentMasterPassword = accountManager.CurrentAccount?.DecryptMasterPassword();
        }

        /// <summary>
        /// False, with the reason shown, when the new passwords differ, the current one is wrong
        /// or the server refuses the change.
        /// </summary>
        public async Task<bool> Save()
        {
            string error = null;
            if (string.IsNullOrEmpty(NewMasterPassword))
            {
                error = "ChatEnterPassword".Tr("Please enter the new master password.");
            }
            else if (NewMasterPassword != ConfirmMasterPassword)
            {
                error = "ChatPasswordsDiffer".Tr("The new passwords do not match.");
            }
            else if (!accountManager.IsMasterPassword(CurrentMasterPassword))
            {
                error = "ChatWrongPassword".Tr("The master password is not correct.");
            }
            else
            {
                whenProgress.OnNext(true);
                try
                {
                    await accountManager.ChangePassword(CurrentMasterPassword, NewMasterPassword);
                }
                catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
                {
                    error = e is HttpRequestException
                        ? "ChatServerUnreachable".Tr("The server can't be reached. Please check your connection and try again.")
                        : e.Message;
                }
                whenProgress.OnNext(false);
            }
            if (error != null)
            {
                platform.Dialogs.MessageDialog("Error".Tr("Error"), error).Subscribe();
                return false;
            }
            return true;
        }
    }
}
