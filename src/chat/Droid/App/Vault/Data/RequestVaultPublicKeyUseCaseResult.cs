/*
 * Holds the single outcome of the checks made before asking the vault for its public key;
 * LoginToVaultPresenter switches on it to send the request, show an error, offer the store or
 * quit.
 */
using Android.Content;

namespace chat.Droid.App.Vault.Data
{
    public class RequestVaultPublicKeyUseCaseResult
    {
        public enum Outcome
        {
            MasterPasswordNotSet,
            VaultAppInvalid,
            VaultNotInstalled,
            Success
        }

        public Outcome ResultOutcome { get; }

        public RequestVaultPublicKeyUseCaseResult(Outcome resultOutcome)
        {
            ResultOutcome = resultOutcome;
        }

        public override string ToString()
        {
            return $"{nameof(RequestVaultPublicKeyUseCaseResult)}{{outcome={ResultOutcome}}}";
        }
    }
}
