/*
 * Reads the vault request from the activity's launch intent and answers it by setting the activity
 * result and finishing. The encrypted username and password arrive as byte-array extras. A public
 * key goes back with Ok under the "public_key_result" extra, and a successful login returns Ok
 * with no data. Cancels and failed logins return Canceled.
 */
using Android.App;
using Android.Content;
using CalraRen.Chat.Logging;
using chat.Droid.App.Vault.Data;

namespace chat.Droid.App.Vault.LoginFromVault
{
    public class LoginFromVaultInteractor: LoginFromVaultContract.IVaultInteractor
    {
        private const string EncryptedPasswordExtra = "encrypted_password_extra";
        private const string EncryptedUsernameExtra = "encrypted_username_extra";

        private static readonly Logger Log = new Logger(typeof(LoginFromVaultInteractor));

        private readonly Activity activity;
        private LoginFromVaultContract.IPresenter presenter;

        public LoginFromVaultInteractor(Activity activity)
        {
            this.activity = activity;
        }

        public void SetPresenter(LoginFromVaultPresenter presenter)
        {
            this.presenter = presenter;
        }

        public void CancelRequest()
        {
            Log.Debug("CancelRequest: ");
            // Returns without setting a result if the activity is already destroyed. This can
            // happen when the call comes after background key generation.
            if (activity.IsDestroyed)
            {
                Log.Debug("CancelRequest: activity already destroyed");
                return;
            }
            
            activity.SetResult(Result.Canceled);
            activity.Finish();
        }

        public VaultEncryptedCredentials GetEncryptedCredentials()
        {
            return new VaultEncryptedCredentials(
                GetByteArrayExtra(EncryptedUsernameExtra), 
                GetByteArrayExtra(EncryptedPasswordExtra));
        }

        private byte[] GetByteArrayExtra(string key)
        {
            // A missing extra gives null instead of an exception, and DecryptCredentialsUseCase
            // then reports that as EncryptedCredentialsMissing.
            return ContainsExtra(key) ? activity.Intent.Extras.GetByteArray(key) : null;
        }

        public bool RequestContainsUsername()
        {
            return ContainsExtra(EncryptedUsernameExtra);
        }

        public bool RequestContainsPassword()
        {
            return ContainsExtra(EncryptedPasswordExtra);
        }

        public void RespondWithPublicKey(byte[] publicKey)
        {
            if (activity.IsDestroyed)
            {
                Log.Debug("RespondWithPublicKey: activity already destroyed");
                return;
            }

            activity.SetResult(Result.Ok, CreateResponseIntent(publicKey));
            activity.Finish();
        }

        public void LoginSuccessful()
        {
            Log.Debug("LoginSuccessful: ");
            activity.SetResult(Result.Ok);
            activity.Finish();
        }

        public void LoginFailed()
        {
            Log.Debug("LoginFailed: ");
            activity.SetResult(Result.Canceled);
            activity.Finish();
        }

        private Intent CreateResponseIntent(byte[] publicKey)
        {
            var responseIntent = new Intent();
            responseIntent.PutExtra("public_key_result", publicKey);
            return responseIntent;
        }

        private bool ContainsExtra(string key)
        {
            // The null-conditional covers an intent with no extras; a key present with a null
            // value still counts as contained.
            return activity.Intent?.Extras != null && activity.Intent.Extras.ContainsKey(key);
        }
    }
}
