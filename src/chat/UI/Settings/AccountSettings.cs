using System;
using System.Reactive;
using System.Reactive.Subjects;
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

        public void Submit(string masterPassword, string newEmail, string newEmailConfirm)
        {
            throw new NotImplementedException();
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

        public ChangePhoneVM(EvdavanApp evdavanApp, Account account, IDialogs dialogs)
        {
            this.evdavanApp = evdavanApp;
            this.account = account;
            this.dialogs = dialogs;
        }

        public string CurrentPhoneNumber => throw new NotImplementedException();

        public string NewPhoneNumber
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public PhoneRegion PhoneRegion
        {
            set => throw new NotImplementedException();
        }

        public PhoneRegion[] PhoneRegions => throw new NotImplementedException();
        public bool IsPhoneValid => throw new NotImplementedException();
        public IObservable<string> PropertyChanged => throw new NotImplementedException();

        public Task<bool> Save(IObservable<string> codeInput)
        {
            throw new NotImplementedException();
        }

        public void ResendVerificationCode()
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        public Task<bool> Save()
        {
            throw new NotImplementedException();
        }
    }
}
