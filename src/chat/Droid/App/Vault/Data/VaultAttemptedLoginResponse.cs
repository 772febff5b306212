/*
 * Records the request code and Android result code returned by the vault's login activity. Only
 * Result.Ok counts as success; a cancel or any other code is a failure, after which the presenter
 * opens the vault app.
 */
using Android.App;
using Android.Content;

namespace chat.Droid.App.Vault.Data
{
    public class VaultAttemptedLoginResponse
    {
        private readonly int requestCode;
        private readonly Result resultCode;

        public VaultAttemptedLoginResponse(int requestCode, Result resultCode)
        {
            this.requestCode = requestCode;
            this.resultCode = resultCode;
        }

        public bool IsSuccess()
        {
            return resultCode == Result.Ok;
        }

        public override string ToString()
        {
            return $"{nameof(VaultAttemptedLoginResponse)}{{" +
                   $"{nameof(requestCode)}={requestCode}" +
                   $", {nameof(resultCode)}={resultCode}}}";
        }
    }
}
