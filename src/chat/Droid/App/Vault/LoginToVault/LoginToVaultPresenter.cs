/*
 * Decides each step of signing the vault app in with the current chat account. Start runs the
 * pre-checks once; on success the interactor asks the vault for its public key, the reply is
 * encrypted with that key and sent back, and the vault's answer to that login ends the screen.
 * Each branch that cannot go on shows an error where there is one and asks the view to quit.
 * Use-case objects are created fresh per call and share the one AppValidator.
 */
using chat.Droid.App.Vault.Data;
using CalraRen.Chat.Logging;
using CalraRen.Chat;

namespace chat.Droid.App.Vault.LoginToVault
{
    public class LoginToVaultPresenter : LoginToVaultContract.IPresenter
    {
        private static readonly Logger Log = new Logger(typeof(LoginToVaultPresenter));
        private readonly LoginToVaultContract.IView view;
        private readonly LoginToVaultContract.IVaultInteractor interactor;

        /// <summary>
        /// Set on the first Start so that later resumes, such as coming back from a vault activity,
        /// do not send a second key request.
        /// </summary>
        private bool publicKeyRequested;
        private readonly AppValidator appValidator;

        public LoginToVaultPresenter(LoginToVaultContract.IView view, LoginToVaultContract.IVaultInteractor interactor, AppValidator appValidator)
        {
            this.view = view;
            this.interactor = interactor;
            this.appValidator = appValidator;
            // Registers with the interactor so that vault results reach
            // OnReceivedPublicKeyResponse and OnReceivedAttemptedLoginResponse.
            this.interactor.SetPresenter(this);
        }

        public void Start()
        {
            Log.Debug("Start: ");

            if (!publicKeyRequested)
            {
                publicKeyRequested = true;
                RequestPublicKey();
            }
        }

        private void RequestPublicKey()
        {
            var requestVaultPublicKeyUseCaseResult = GetRequestVaultPublicKeyUseCase().PerformPublicKeyChecks();
            Log.Debug($"RequestPublicKey: requestVaultPublicKeyUseCaseResult = {requestVaultPublicKeyUseCaseResult}");

            switch (requestVaultPublicKeyUseCaseResult.ResultOutcome)
            {
                // The key exchange signs the vault in with this account; when the vault cannot take
                // the request, it is just opened.
                case RequestVaultPublicKeyUseCaseResult.Outcome.Success:
                    // A false return leaves no result to wait for, so the screen closes right
                    // after opening the vault.
                    if (!interactor.LaunchVaultPublicKeyRequest())
                    {
                        view.LaunchVaultApp();
                        Quit();
                    }
                    break;
                case RequestVaultPublicKeyUseCaseResult.Outcome.VaultAppInvalid:
                    DisplayVaultAppInvalidError();
                    Quit();
                    break;
                // Nothing is shown here; the use case has already logged the missing master
                // password.
                case RequestVaultPublicKeyUseCaseResult.Outcome.MasterPasswordNotSet:
                    Quit();
                    break;
                case RequestVaultPublicKeyUseCaseResult.Outcome.VaultNotInstalled:
                    // No Quit here: the store dialog closes the screen when it is dismissed.
                    HandleVaultNotInstalled();
                    break;
            }
        }

        public void OnReceivedPublicKeyResponse(VaultPublicKeyResponse vaultPublicKeyResponse)
        {
            var publicKeyUseCaseResult = GetProcessPublicKeyUseCase().ProcessPublicKeyResponse(vaultPublicKeyResponse);
            Log.Debug($"OnReceivedPublicKeyResponse: publicKeyUseCaseResult = {publicKeyUseCaseResult}");

            switch (publicKeyUseCaseResult.ResultOutcome)
            {
                case ProcessPublicKeyUseCaseResult.Outcome.Success:
                    // Success is built from the outputs of encryption, which are checked here
                    // before anything is sent.
                    if (AreUsernameAndPasswordNonNull(publicKeyUseCaseResult))
                    {
                        if (!interactor.SendEncryptedValuesToVault(publicKeyUseCaseResult.EncryptedUsername,
                            publicKeyUseCaseResult.EncryptedPassword))
                        {
                            // When the login intent cannot be resolved the vault never answers, so
                            // the screen reports the failure and closes at once.
                            DisplayFailedToLaunchVault();
                            Quit();
                        }
                    }
                    else
                    {
                        Log.Error($"OnReceivedPublicKeyResponse: encrypted username and/or password is null");
                        DisplayFailedToLoginToVault();
                        Quit();
                    }

                    break;
                case ProcessPublicKeyUseCaseResult.Outcome.ReceivedErrorFromVault:
                    // The vault returned a result code other than Ok for the key request.
                    HandleUnsuccessfulPublicKeyResponse();
                    Quit();
                    break;
                case ProcessPublicKeyUseCaseResult.Outcome.PublicKeyMissingFromResponse:
                    DisplayFailedToLoginToVault();
                    Quit();
                    break;
                // The vault package failed the validator's check on its login action.
                case ProcessPublicKeyUseCaseResult.Outcome.VaultAppInvalid:
                    DisplayVaultAppInvalidError();
                    Quit();
                    break;
            }
        }

        public void OnReceivedAttemptedLoginResponse(VaultAttemptedLoginResponse vaultAttemptedLoginResponse)
        {
            // A vault login with any result other than Ok still opens the vault app; either way
            // the screen then closes.
            if (!vaultAttemptedLoginResponse.IsSuccess())
            {
                view.LaunchVaultApp();
            }

            Quit();
        }

        /// <summary>
        /// Only both non-null passes; one missing array is enough to stop the login.
        /// </summary>
        private bool AreUsernameAndPasswordNonNull(ProcessPublicKeyUseCaseResult publicKeyUseCaseResult)
        {
            return publicKeyUseCaseResult.EncryptedUsername != null && publicKeyUseCaseResult.EncryptedPassword != null;
        }

        /// <summary>
        /// A new use case per call; no state is kept between checks beyond the shared validator.
        /// </summary>
        private RequestVaultPublicKeyUseCase GetRequestVaultPublicKeyUseCase()
        {
            return new RequestVaultPublicKeyUseCase(appValidator);
        }

        private ProcessVaultPublicKeyUseCase GetProcessPublicKeyUseCase()
        {
            return new ProcessVaultPublicKeyUseCase(appValidator);
        }

        private void HandleVaultNotInstalled()
        {
            Log.Debug($"HandleVaultNotInstalled: ");

            view.LaunchPlayStoreForVault();
        }

        private void Quit()
        {
            Log.Debug($"Quit: ");

            view.Quit();
        }

        private void HandleUnsuccessfulPublicKeyResponse()
        {
            Log.Debug($"HandleUnsuccessfulPublicKeyResponse: ");

            view.DisplayError(CalraRen.Chat.TranslationExtensions.Tr("vault_request_public_key_failed"));
        }

        private void DisplayVaultAppInvalidError()
        {
            Log.Debug($"DisplayVaultAppInvalidError: ");

            view.DisplayError(CalraRen.Chat.TranslationExtensions.Tr("vault_invalid_fingerprint"));
        }

        private void DisplayFailedToLoginToVault()
        {
            Log.Debug($"DisplayFailedToLoginToVault: ");

            view.DisplayError(CalraRen.Chat.TranslationExtensions.Tr("vault_login_to_vault_failed"));
        }

        /// <summary>
        /// Uses the same translated text as DisplayFailedToLoginToVault, differing only in its log
        /// entry.
        /// </summary>
        private void DisplayFailedToLaunchVault()
        {
            Log.Debug($"DisplayFailedToLaunchVault: ");

            view.DisplayError(CalraRen.Chat.TranslationExtensions.Tr("vault_login_to_vault_failed"));
        }
    }
}
