/*
 * Result of processing the vault's public-key reply: an outcome plus the username and master
 * password encrypted with that key. ProcessVaultPublicKeyUseCase fills both arrays only for
 * Success and passes null for every other outcome.
 */
namespace chat.Droid.App.Vault.Data
{
    public class ProcessPublicKeyUseCaseResult
    {
        public enum Outcome
        {
            Success,
            ReceivedErrorFromVault,
            PublicKeyMissingFromResponse,
            VaultAppInvalid
        }

        public Outcome ResultOutcome { get; }
        public byte[] EncryptedUsername { get; }
        public byte[] EncryptedPassword { get; }

        public ProcessPublicKeyUseCaseResult(Outcome resultOutcome, byte[] encryptedUsername, byte[] encryptedPassword)
        {
            ResultOutcome = resultOutcome;
            EncryptedPassword = encryptedPassword;
            EncryptedUsername = encryptedUsername;
        }

        /// <summary>
        /// Leaves the encrypted arrays out and prints the outcome alone.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(ProcessPublicKeyUseCaseResult)}{{outcome={ResultOutcome}}}";
        }
    }
}
