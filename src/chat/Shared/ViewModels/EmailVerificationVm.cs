using System;
using System.Reactive.Subjects;
using CalraRen.Chat;

namespace chat.Shared.ViewModels
{
    /// <summary>
    /// Verifies the user's email with the code the server sent.
    /// </summary>
    public class EmailVerificationVm
    {
        private readonly AccountManager accountManager;
        private readonly Subject<bool> whenVerified = new Subject<bool>();

        public EmailVerificationVm(AccountManager accountManager)
        {
            this.accountManager = accountManager;
        }

        public string Title => "recovery_email_verification".Tr("Verify Your Email");
        public string Email => accountManager.CurrentAccount?.Email;
        public string VerificationCode { get; set; }
        public IObservable<bool> WhenVerified => whenVerified;

        public void Verify()
        {
            throw new NotImplementedException();
        }

        public void ResendCode()
        {
            throw new NotImplementedException();
        }
    }
}
