/*
 * Groups the three roles of the vault sign-in screen: the presenter that decides each step, the
 * vault interactor that starts vault activities and routes their results, and the view that shows
 * errors, opens apps and finishes.
 */
using chat.Droid.App.Vault.Data;
using Android.App;
using Android.Content;

namespace chat.Droid.App.Vault.LoginToVault
{
    public abstract class LoginToVaultContract
    {
        public interface IPresenter
        {
            void Start();
            void OnReceivedPublicKeyResponse(VaultPublicKeyResponse vaultPublicKeyResponse);
            void OnReceivedAttemptedLoginResponse(VaultAttemptedLoginResponse vaultAttemptedLoginResponse);
        }

        public interface IVaultInteractor
        {
            /// <summary>
            /// Takes the concrete LoginToVaultPresenter, which calls this from its own constructor;
            /// the interactor needs it before any vault result arrives.
            /// </summary>
            void SetPresenter(LoginToVaultPresenter presenter);
            bool LaunchVaultPublicKeyRequest();
            bool SendEncryptedValuesToVault(byte[] encryptedUsername, byte[] encryptedMasterPassword);
            bool ResponseReceivedFromVault(int requestCode, Result resultCode, Intent data);
        }

        public interface IView
        {
            void DisplayError(string message);
            void Quit();
            void LaunchPlayStoreForVault();
            void LaunchVaultApp();
        }
    }
}
