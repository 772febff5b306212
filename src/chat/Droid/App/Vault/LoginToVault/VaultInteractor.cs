/*
 * Starts the two vault activities of the login exchange and turns their results into response
 * objects for the presenter. LaunchVaultPublicKeyRequest asks the vault for its public key;
 * SendEncryptedValuesToVault later passes the encrypted username and master password in the login
 * intent. The activity forwards its results to ResponseReceivedFromVault, which uses the request
 * code to tell the two replies apart and calls the matching presenter method. SetPresenter must
 * have been called before a result arrives.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.App;
using chat.Droid.App.Vault.Data;
using Intent = Android.Content.Intent;
using CalraRen.Chat.Logging;

namespace chat.Droid.App.Vault.LoginToVault
{
    public class VaultInteractor : LoginToVaultContract.IVaultInteractor
    {
        private static readonly Logger Log = new Logger(typeof(VaultInteractor));
        /// <summary>
        /// These request codes tag the two round trips; they must differ from each other and from
        /// any other code the activity uses, or results would be routed to the wrong handler.
        /// </summary>
        private const int VaultRequestPublicKeyRequestCode = 6546;
        private const int VaultSendEncryptedPasswordRequestCode = 8768;

        private readonly AppCompatActivity activity;
        /// <summary>
        /// Extra keys under which the encrypted byte arrays travel in the login intent.
        /// </summary>
        private const string EncryptedPasswordExtra = "encrypted_password_extra";
        private const string EncryptedUsernameExtra = "encrypted_username_extra";
        private LoginToVaultContract.IPresenter vaultPresenter;

        public VaultInteractor(AppCompatActivity activity)
        {
            this.activity = activity;
        }

        public void SetPresenter(LoginToVaultPresenter presenter)
        {
            vaultPresenter = presenter;
        }

        public bool LaunchVaultPublicKeyRequest()
        {
            Log.Debug("LaunchVaultPublicKeyRequest: ");
            var intent = new Intent(GetVaultRequestPublicKeyAction());
            // Limiting the intent to the vault package keeps other apps that declare the same
            // action from receiving it.
            intent.SetPackage(GetVaultPackageName());

            if (CanIntentBeOpened(intent))
            {
                // The reply comes back through the activity's OnActivityResult with this request
                // code.
                activity.StartActivityForResult(intent, VaultRequestPublicKeyRequestCode);
                return true;
            }

            Log.Debug("LaunchVaultPublicKeyRequest: no activities found to launch action " + GetVaultRequestPublicKeyAction());
            return false;
        }

        public bool SendEncryptedValuesToVault(byte[] encryptedUsername, byte[] encryptedMasterPassword)
        {
            Log.Debug("SendEncryptedValuesToVault: ");
            var intent = new Intent(GetVaultLoginAction());
            intent.SetPackage(GetVaultPackageName());
            intent.PutExtra(EncryptedUsernameExtra, encryptedUsername);
            intent.PutExtra(EncryptedPasswordExtra, encryptedMasterPassword);

            if (CanIntentBeOpened(intent))
            {
                activity.StartActivityForResult(intent, VaultSendEncryptedPasswordRequestCode);
                return true;
            }

            Log.Debug("SendEncryptedValuesToVault: no activities found to launch action " + GetVaultLoginAction());
            return false;
        }

        public bool ResponseReceivedFromVault(int requestCode, Result resultCode, Intent data)
        {
            Log.Debug("ResponseReceivedFromVault: " + $"requestCode = {requestCode}"
                + $", resultCode = {resultCode}"
                + $", data = {data}");

            // Returning true tells the activity the result was consumed; false lets it fall
            // through to the base implementation.
            if (requestCode == VaultRequestPublicKeyRequestCode)
            {
                HandleRequestVaultPublicKeyResponse(requestCode, resultCode, data);
                return true;
            }

            if (requestCode == VaultSendEncryptedPasswordRequestCode)
            {
                // The login reply's data is not read; only its result code matters.
                HandleAttemptedLoginResponse(requestCode, resultCode);
                return true;
            }

            return false;
        }

        private void HandleRequestVaultPublicKeyResponse(int requestCode, Result resultCode, Intent data)
        {
            Log.Debug("HandleRequestVaultPublicKeyResponse: ");
            var vaultPublicKeyResponse = CreateVaultInteractionResponse(requestCode, resultCode, data);
            vaultPresenter.OnReceivedPublicKeyResponse(vaultPublicKeyResponse);
        }

        private void HandleAttemptedLoginResponse(int requestCode, Result resultCode)
        {
            Log.Debug("HandleAttemptedLoginResponse: ");
            var vaultAttemptedLoginResponse = CreateVaultAttemptedLoginResponse(requestCode, resultCode);
            vaultPresenter.OnReceivedAttemptedLoginResponse(vaultAttemptedLoginResponse);
        }

        private VaultPublicKeyResponse CreateVaultInteractionResponse(int requestCode, Result resultCode, Intent data)
        {
            // A null data intent still produces a response, holding NoPublicKey, which the key
            // check then rejects.
            return new VaultPublicKeyResponse(requestCode, resultCode, VaultPublicKeyResponseData.NewInstance(data));
        }

        private VaultAttemptedLoginResponse CreateVaultAttemptedLoginResponse(int requestCode, Result resultCode)
        {
            return new VaultAttemptedLoginResponse(requestCode, resultCode);
        }

        private string GetVaultRequestPublicKeyAction()
        {
            return LoginToVaultActivity.VaultRequestPublicKeyAction;
        }

        private string GetVaultLoginAction()
        {
            return LoginToVaultActivity.VaultLoginAction;
        }

        private bool CanIntentBeOpened(Intent intent)
        {
            // Exactly one matching activity is required: none or several both return false, and no
            // launch is attempted.
            return activity.PackageManager.QueryIntentActivities(intent, 0).Count == 1;
        }

        private string GetVaultPackageName()
        {
            return "com.gallarel.android_apps.evdavan";
        }
    }
}
