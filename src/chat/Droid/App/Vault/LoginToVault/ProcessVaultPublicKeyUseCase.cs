/*
 * Turns the vault's public-key reply into the encrypted username and master password to send back.
 * Checks run in a fixed order: the result code, then the presence and validity of the key, then
 * encryption of the current account's email and decrypted master password, and last whether the
 * validator accepts the vault's login action. The first failing check picks the outcome and leaves
 * both arrays null.
 */
using System.Text;
using chat.Droid.App.Vault.Data;
using CalraRen.Chat;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;

namespace chat.Droid.App.Vault.LoginToVault
{
    public class ProcessVaultPublicKeyUseCase
    {
        private static readonly Logger Log = new Logger(typeof(ProcessVaultPublicKeyUseCase));
        private readonly AppValidator appValidator;

        public ProcessVaultPublicKeyUseCase(AppValidator appValidator)
        {
            this.appValidator = appValidator;
        }

        public ProcessPublicKeyUseCaseResult ProcessPublicKeyResponse(VaultPublicKeyResponse vaultPublicKeyResponse)
        {
            Log.Debug($"ProcessPublicKeyResponse: vaultPublicKeyResponse = {vaultPublicKeyResponse}");

            if (!vaultPublicKeyResponse.IsSuccess())
            {
                return new ProcessPublicKeyUseCaseResult(ProcessPublicKeyUseCaseResult.Outcome.ReceivedErrorFromVault, null, null);
            }

            // Reached only for an Ok result; a reply without a usable key stops here before
            // anything is encrypted.
            if (!ContainsValidPublicKey(vaultPublicKeyResponse))
            {
                return new ProcessPublicKeyUseCaseResult(ProcessPublicKeyUseCaseResult.Outcome.PublicKeyMissingFromResponse, null, null);
            }

            return HandlePublicKeyResponse(vaultPublicKeyResponse);
        }

        private ProcessPublicKeyUseCaseResult HandlePublicKeyResponse(VaultPublicKeyResponse vaultPublicKeyResponse)
        {
            Log.Debug("HandlePublicKeyResponse: username = " + GetUsername());

            var publicKeyResult = vaultPublicKeyResponse.VaultPublicKeyResponseData.GetPublicKeyResult();
            var encryptedUsername = Encrypt(publicKeyResult, GetUsername());
            var encryptedMasterPassword = Encrypt(publicKeyResult, GetMasterPassword());

            // Even with both values encrypted, nothing is returned unless appValidator accepts the
            // login action for the vault package; otherwise the result is VaultAppInvalid.
            if (IsLoginToVaultActionValid())
            {
                return new ProcessPublicKeyUseCaseResult(
                    ProcessPublicKeyUseCaseResult.Outcome.Success,
                    encryptedUsername,
                    encryptedMasterPassword);
            }

            return new ProcessPublicKeyUseCaseResult(ProcessPublicKeyUseCaseResult.Outcome.VaultAppInvalid, null,
                null);
        }

        private bool ContainsValidPublicKey(VaultPublicKeyResponse vaultPublicKeyResponse)
        {
            var publicKey = vaultPublicKeyResponse.VaultPublicKeyResponseData.GetPublicKeyResult();

            // Reference comparison: it matches only the shared NoPublicKey instance that
            // NewInstance hands out when the extra is absent, while an empty array read from the
            // intent is a different object and goes on to IsValidPublicKey.
            if (publicKey == VaultPublicKeyResponseData.NoPublicKey)
            {
                Log.Warning("ContainsValidPublicKey: no public key");
                return false;
            }

            var isValid = EvdavanCrypto.IsValidPublicKey(publicKey);
            Log.Debug("ContainsValidPublicKey: public key valid? " + isValid);
            return isValid;
        }

        private byte[] Encrypt(byte[] publicKey, string plainText)
        {
            // The text becomes UTF-8 bytes before encryption; for example an address of 12 ASCII
            // characters gives 12 bytes of plaintext, while a character such as é takes two.
            return EvdavanCrypto.PublicKeyEncrypt(publicKey, Encoding.UTF8.GetBytes(plainText));
        }

        private bool IsLoginToVaultActionValid()
        {
            return appValidator.CanActionBeOpenedSecurely(GetVaultLoginAction(), GetVaultPackageName());
        }

        private string GetMasterPassword()
        {
            // Decrypted from the current account on each call; GetUsername likewise reads the
            // current account's Email.
            return ChatApp.Instance.AccountManager.CurrentAccount.DecryptMasterPassword();
        }

        private string GetVaultLoginAction()
        {
            return LoginToVaultActivity.VaultLoginAction;
        }

        private string GetUsername()
        {
            return ChatApp.Instance.AccountManager.CurrentAccount.Email;
        }

        private string GetVaultPackageName()
        {
            return "com.gallarel.android_apps.evdavan";
        }
    }
}
