using System;
using System.Net.Http;
using System.Reactive.Subjects;
using CalraRen.API.Evdavan;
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

        /// <summary>
        /// Gives true once the server takes the code; a refused code gives false and says why.
        /// </summary>
        public async void Verify()
        {
            try
            {
                await accountManager.VerifyEmail(VerificationCode);
                whenVerified.OnNext(true);
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                whenVerified.OnNext(false);
                ChatApp.Instance.Platform.Dialogs.MessageDialog(Title, e.Message).Subscribe();
            }
        }

        public void ResendCode()
        {
            accountManager.SendEmailVerificationCode(true);
        }
    }
}
