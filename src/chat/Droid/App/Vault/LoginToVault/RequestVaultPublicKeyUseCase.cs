/*
 * Runs the checks that must pass before this app asks the vault for its public key.
 * PerformPublicKeyChecks tests, in order, that the current account has a non-empty master
 * password, that the vault package is installed, and that its signature matches the expected one;
 * the first failure decides the outcome. For example, an account without a master password on a
 * device without the vault gets MasterPasswordNotSet, not VaultNotInstalled.
 */
using System.Linq;
using Android.Content.PM;
using chat.Droid.App.Vault.Data;
using CalraRen.Chat;
using CalraRen.Chat.Logging;

namespace chat.Droid.App.Vault.LoginToVault
{
    public class RequestVaultPublicKeyUseCase
    {
        private static readonly Logger Log = new Logger(typeof(RequestVaultPublicKeyUseCase));
        private readonly AppValidator appValidator;

        public RequestVaultPublicKeyUseCase(AppValidator appValidator)
        {
            this.appValidator = appValidator;
        }

        public RequestVaultPublicKeyUseCaseResult PerformPublicKeyChecks()
        {
            // Checked first because the later key exchange encrypts this password and has nothing
            // to send without it.
            if (!IsMasterPasswordAvailable())
            {
                Log.Error("PerformPublicKeyChecks: master password not set");
                return new RequestVaultPublicKeyUseCaseResult(RequestVaultPublicKeyUseCaseResult.Outcome.MasterPasswordNotSet);
            }

            if (!IsVaultAppInstalled())
            {
                return new RequestVaultPublicKeyUseCaseResult(RequestVaultPublicKeyUseCaseResult.Outcome.VaultNotInstalled);
            }

            // Only the signature is compared at this stage; the login action is validated later,
            // in ProcessVaultPublicKeyUseCase.
            if (!IsVaultAppValid())
            {
                Log.Warning("PerformPublicKeyChecks: vault app fingerprint is invalid");
                return new RequestVaultPublicKeyUseCaseResult(RequestVaultPublicKeyUseCaseResult.Outcome.VaultAppInvalid);
            }

            return new RequestVaultPublicKeyUseCaseResult(RequestVaultPublicKeyUseCaseResult.Outcome.Success);
        }

        private bool IsVaultAppInstalled()
        {
            return appValidator.IsAppInstalled(GetVaultPackageName());
        }

        private bool IsVaultAppValid()
        {
            return IsVaultAppFingerprintValid();
        }

        /// <summary>
        /// Asks appValidator whether the public-key request action can be opened securely in the
        /// vault package.
        /// </summary>
        private bool IsRequestPublicKeyActionValid()
        {
            return appValidator.CanActionBeOpenedSecurely(GetVaultRequestPublicKeyAction(), GetVaultPackageName());
        }

        private bool IsVaultAppFingerprintValid()
        {
            var vaultPackageName = GetVaultPackageName();
            Log.Debug("IsVaultAppFingerprintValid: vaultPackageName = " + vaultPackageName);
            // The signature is compared with the expected vault signature of the
            // environment (EvdavanEnvironment).
            return appValidator.IsAppSignatureValid(vaultPackageName, GetExpectedVaultFingerprint());
        }

        /// <summary>
        /// Asks appValidator whether the public-key request action resolves to the vault package
        /// name.
        /// </summary>
        private bool IsVaultActionResolvedToVaultPackageName()
        {
            var vaultPackageName = GetVaultPackageName();
            var vaultRequestPublicKeyAction = GetVaultRequestPublicKeyAction();
            Log.Debug("IsVaultActionResolvedToVaultPackageName: vaultPackageName = " + vaultPackageName);
            Log.Debug("IsVaultActionResolvedToVaultPackageName: vaultRequestPublicKeyAction = " + vaultRequestPublicKeyAction);
            return appValidator.DoesActionResolveToPackageName(vaultPackageName, vaultRequestPublicKeyAction);
        }

        private bool IsMasterPasswordAvailable()
        {
            var masterPassword = GetMasterPassword();

            // Any is true for a string of at least one character, so both null and an empty string
            // count as not set.
            return masterPassword != null && masterPassword.Any();
        }

        private string GetMasterPassword()
        {
            return ChatApp.Instance.AccountManager.CurrentAccount.DecryptMasterPassword();
        }

        private string GetVaultRequestPublicKeyAction()
        {
            return LoginToVaultActivity.VaultRequestPublicKeyAction;
        }

        private string GetVaultPackageName()
        {
            return "com.gallarel.android_apps.evdavan";
        }

        private string GetExpectedVaultFingerprint()
        {
            return EvdavanEnvironment.EvdavanSignature;
        }
    }
}
