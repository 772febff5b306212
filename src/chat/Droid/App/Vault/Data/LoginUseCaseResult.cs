/*
 * Wraps the outcome of a login attempt, which is one of four states and includes a case that needs
 * two-factor authentication. ToString prints only the outcome.
 */
namespace chat.Droid.App.Vault.Data
{
    public class LoginUseCaseResult
    {
        public enum Outcome{
            Success,
            InvalidAccount,
            NeedsTwoFactor,
            LoginFailed
        }

        public Outcome ResultOutcome { get; }

        public LoginUseCaseResult(Outcome resultOutcome)
        {
            ResultOutcome = resultOutcome;
        }

        public override string ToString()
        {
            return $"{nameof(LoginUseCaseResult)}{{outcome={ResultOutcome}}}";
        }
    }
}
