/*
 * Decides whether the app that started the activity is the expected vault app. The checks run in a
 * fixed order and the first failure decides the outcome. First the vault package must be
 * installed, then the calling package must equal it, and then the installed package's signature
 * must match EvdavanEnvironment.EvdavanSignature through AppValidator.
 */
using System;
using CalraRen.Chat.Logging;
using chat.Droid.App.Vault.Data;

namespace chat.Droid.App.Vault.LoginFromVault
{
    public class VerifyVaultAppUseCase
    {
        private static readonly Logger Log = new Logger(typeof(VerifyVaultAppUseCase));
        
        private readonly AppValidator appValidator;
        
        public VerifyVaultAppUseCase(AppValidator appValidator)
        {
            this.appValidator = appValidator;
        }
        
        public VerifyVaultAppUseCaseResult ValidateVaultApp(CallingAppInfo callingAppInfo)
        {
            var vaultPackageName = GetVaultPackageName();
            
            Log.Debug("ValidateVaultApp: vaultPackageName = " + vaultPackageName);
            Log.Debug($"ValidateVaultApp: callingAppInfo = {callingAppInfo}");
            
            if (!IsVaultAppInstalled())
            {
                return new VerifyVaultAppUseCaseResult(
                    VerifyVaultAppUseCaseResult.Outcome.VaultNotInstalled
                );
            }
            
            // A null CallingPackage, as when the activity was not started for a result, fails here
            // because string Equals returns false for null.
            if (!IsCallingPackageNameCorrect(callingAppInfo.CallingPackage))
            {
                return new VerifyVaultAppUseCaseResult(
                    VerifyVaultAppUseCaseResult.Outcome.LaunchedByUnexpectedApp
                );
            }
            
            // The signature is checked on the package found by name, which the previous check has
            // already matched to the caller.
            if (!appValidator.IsAppSignatureValid(vaultPackageName, GetExpectedVaultFingerprint()))
            {
                return new VerifyVaultAppUseCaseResult(
                    VerifyVaultAppUseCaseResult.Outcome.VaultAppInvalid
                );
            }
            
            return new VerifyVaultAppUseCaseResult(
                VerifyVaultAppUseCaseResult.Outcome.Success
            );
        }
        
        private bool IsCallingPackageNameCorrect(string callingPackage)
        {
            return GetVaultPackageName().Equals(callingPackage);
        }
        
        private bool IsVaultAppInstalled()
        {
            return appValidator.IsAppInstalled(GetVaultPackageName());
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
