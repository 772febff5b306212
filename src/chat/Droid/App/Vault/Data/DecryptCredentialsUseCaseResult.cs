/*
 * Carries the outcome of decrypting stored credentials together with the decrypted credentials;
 * the four outcomes separate success from a missing key pair, missing encrypted data and a failed
 * decryption.
 */
namespace chat.Droid.App.Vault.Data
{
    public class DecryptCredentialsUseCaseResult
    {
        public enum Outcome
        {
            Success,
            KeyPairNotFound,
            FailedToDecryptCredentials,
            EncryptedCredentialsMissing,
        }

        public Outcome ResultOutcome { get; }
        public VaultDecryptedCredentials VaultDecryptedCredentials { get; }

        public DecryptCredentialsUseCaseResult(Outcome resultOutcome, VaultDecryptedCredentials vaultDecryptedCredentials)
        {
            ResultOutcome = resultOutcome;
            VaultDecryptedCredentials = vaultDecryptedCredentials;
        }

        /// <summary>
        /// Prints only the outcome, so logging a result leaves the decrypted credentials out of the
        /// log.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(DecryptCredentialsUseCaseResult)}" +
                   $"{{" +
                   $"outcome={ResultOutcome}" +
                   '}';
        }
    }
}
