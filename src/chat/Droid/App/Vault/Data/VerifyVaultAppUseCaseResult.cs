/*
 * Reports whether the vault app check passed, or why it failed: an invalid app, an unexpected
 * launching app or a missing install. ToString prints only the outcome.
 */
namespace chat.Droid.App.Vault.Data
{
    public class VerifyVaultAppUseCaseResult
    {
        public enum Outcome
        {
            VaultAppInvalid,
            LaunchedByUnexpectedApp,
            VaultNotInstalled,
            Success
        }
        public Outcome ResultOutcome { get; }

        public VerifyVaultAppUseCaseResult(Outcome resultOutcome)
        {
            ResultOutcome = resultOutcome;
        }

        public override string ToString()
        {
            return $"{nameof(VerifyVaultAppUseCaseResult)}{{outcome={ResultOutcome}}}";
        }
    }
}
