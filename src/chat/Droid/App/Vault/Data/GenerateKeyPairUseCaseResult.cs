/*
 * Carries the result of generating a key pair: an outcome and the public key bytes. ToString shows
 * only the outcome and leaves out the key.
 */
namespace chat.Droid.App.Vault.Data
{
    public class GenerateKeyPairUseCaseResult
    {
        public enum Outcome
        {
            Success,
            Error
        }

        public Outcome ResultOutcome { get; }
        public byte[] PublicKey { get; }

        public GenerateKeyPairUseCaseResult(Outcome resultOutcome, byte[] publicKey)
        {
            ResultOutcome = resultOutcome;
            PublicKey = publicKey;
        }

        public override string ToString()
        {
            return $"{nameof(GenerateKeyPairUseCaseResult)}{{outcome={ResultOutcome}}}";
        }
    }
}
