/*
 * Turns the encrypted username and password from the request into plain strings, using the private
 * key held by the storage provider. DecryptCredentials first checks its inputs, then loads the key
 * pair, then decrypts each field and decodes it as UTF-8. Each result carries an Outcome naming
 * the step that stopped it, with VaultDecryptedCredentials.Empty on every failure. A decrypt that
 * throws is logged and becomes null, which turns into FailedToDecryptCredentials.
 */
using System.Text;
using chat.Droid.App.Vault.Data;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;

namespace chat.Droid.App.Vault.LoginFromVault
{
    public class DecryptCredentialsUseCase
    {
        private static readonly Logger Log = new Logger(typeof(DecryptCredentialsUseCase));
        
        private readonly VaultEncryptedCredentials encryptedCredentials;
        private readonly IKeyPairStorageProvider keyPairStorageProvider;

        public DecryptCredentialsUseCase(VaultEncryptedCredentials encryptedCredentials,
            IKeyPairStorageProvider keyPairStorageProvider)
        {
            this.encryptedCredentials = encryptedCredentials;
            this.keyPairStorageProvider = keyPairStorageProvider;
        }

        /// <summary>
        /// Outcomes are checked in order: missing or empty ciphertext gives
        /// EncryptedCredentialsMissing, no stored pair gives KeyPairNotFound, a null or empty
        /// decryption of either field gives FailedToDecryptCredentials, and only then Success.
        /// </summary>
        public DecryptCredentialsUseCaseResult DecryptCredentials()
        {
            Log.Debug("DecryptCredentials: ");

            if (!AreEncryptedCredentialsValid())
            {
                Log.Debug("DecryptCredentials: encrypted username and/or password is missing");
                return new DecryptCredentialsUseCaseResult(DecryptCredentialsUseCaseResult.Outcome.EncryptedCredentialsMissing, VaultDecryptedCredentials.Empty);
            }

            var keyPair = GetKeyPair();
            if (keyPair == null)
            {
                Log.Error("DecryptCredentials: key-pair returned from storage provider is null");
                return new DecryptCredentialsUseCaseResult(DecryptCredentialsUseCaseResult.Outcome.KeyPairNotFound, VaultDecryptedCredentials.Empty);
            }

            // Both fields are decrypted with the same private key; these arrays hold the decrypted
            // bytes that are turned into strings below.
            var encryptedUsername = Decrypt(keyPair.PrivateKey, encryptedCredentials.EncryptedUsername);
            var encryptedPassword = Decrypt(keyPair.PrivateKey, encryptedCredentials.EncryptedPassword);
            if (encryptedUsername == null || encryptedUsername.Length == 0
                                         || encryptedPassword == null || encryptedPassword.Length == 0)
            {
                return new DecryptCredentialsUseCaseResult(DecryptCredentialsUseCaseResult.Outcome.FailedToDecryptCredentials, VaultDecryptedCredentials.Empty);
            }

            var username = Encoding.UTF8.GetString(encryptedUsername);
            var password = Encoding.UTF8.GetString(encryptedPassword);
            
            Log.Debug("DecryptCredentials: username = " + username);
            
            var vaultDecryptedCredentials = new VaultDecryptedCredentials(username, password);
            return new DecryptCredentialsUseCaseResult(DecryptCredentialsUseCaseResult.Outcome.Success, vaultDecryptedCredentials);
        }

        private KeyBytesPair GetKeyPair()
        {
            // Presence is checked first so that a missing pair is logged here. The provider's
            // GetKeyPair can still return null for blank entries, and the caller treats that the
            // same way.
            if (!keyPairStorageProvider.KeyPairExists())
            {
                Log.Error("GetKeyPair: key-pair not found in storage provider");
                return null;
            }

            return keyPairStorageProvider.GetKeyPair();
        }

        private byte[] Decrypt(byte[] privateKey, byte[] cipherText)
        {
            try
            {
                return EvdavanCrypto.PrivateKeyDecrypt(privateKey, cipherText);
            }
            catch (System.Exception e)
            {
                Log.Error(e);
            }

            return null;
        }

        private bool AreEncryptedCredentialsValid()
        {
            return encryptedCredentials.EncryptedUsername != null &&
                   encryptedCredentials.EncryptedUsername.Length != 0 &&
                   encryptedCredentials.EncryptedPassword != null &&
                   encryptedCredentials.EncryptedPassword.Length != 0;
        }
    }
}
