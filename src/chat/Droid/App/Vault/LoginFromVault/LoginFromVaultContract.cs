/*
 * Declares the contracts for the vault login screen: a view, a presenter with a single Start
 * entry, an interactor for the incoming request and its result, and a login interactor that
 * reports attempts as an observable.
 */
using System;
using CalraRen.Chat.UI.Login;
using Android.Content;
using chat.Droid.App.Vault.Data;

namespace chat.Droid.App.Vault.LoginFromVault
{
    public abstract class LoginFromVaultContract
    {
        public interface IView
        {
            void LaunchMainActivity();

            void ShowTwoFactor(LoginVM loginVM);

            void ShowProgress();

            void HideProgress();
        }

        public interface IPresenter
        {
            void Start();
        }

        public interface IVaultInteractor
        {
            void SetPresenter(LoginFromVaultPresenter presenter);

            bool RequestContainsUsername();

            bool RequestContainsPassword();

            void CancelRequest();

            void RespondWithPublicKey(byte[] publicKey);

            VaultEncryptedCredentials GetEncryptedCredentials();

            void LoginSuccessful();

            void LoginFailed();
        }

        public interface IEvdavanLoginInteractor
        {
            /// <summary>
            /// The presenter acts on each emitted outcome and on an error, and it clears the
            /// quick-login email on completion.
            /// </summary>
            IObservable<LoginUseCaseResult> ObserveAttemptLogin(string username, string password, LoginVM loginVM);
        }
    }
}
