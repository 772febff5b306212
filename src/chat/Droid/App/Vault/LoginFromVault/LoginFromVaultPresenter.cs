/*
 * Drives the vault login screen. Start verifies the calling app, then either decrypts the supplied
 * credentials and logs in, or answers with a stored or newly generated public key. Credentials are
 * decrypted only when both encrypted extras are present and a key pair exists; any other request
 * is treated as a public-key request. Each handled outcome sets the activity result through the
 * interactor or shows the two-factor step, and then hides the progress shown in Start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using chat.Droid.App.Vault.Data;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.UI.Login;
using CalraRen.Chat.Model;
using chat.Droid.Framework;
using System.Reactive.Linq;

namespace chat.Droid.App.Vault.LoginFromVault
{
	public class LoginFromVaultPresenter : LoginFromVaultContract.IPresenter
	{
		private static readonly Logger Log = new Logger(typeof (LoginFromVaultPresenter));

		/// <summary>
		/// Set only after a failed or erroring vault login. The Username getter returns it once and
		/// resets it to null, so a second read gives null.
		/// </summary>
		private static string username;

		public static string Username
		{
			get
			{
				var username = LoginFromVaultPresenter.username;
				LoginFromVaultPresenter.username = null;
				return username;
			}
		}

		private readonly LoginFromVaultContract.IVaultInteractor vaultInteractor;
		private readonly LoginFromVaultContract.IView view;
		private readonly AppValidator appValidator;
		private readonly IKeyPairStorageProvider keyPairStorageProvider;
		private readonly LoginFromVaultContract.IEvdavanLoginInteractor evdavanLoginInteractor;
		private readonly CallingAppInfo callingAppInfo;

		public LoginFromVaultPresenter(LoginFromVaultContract.IVaultInteractor vaultInteractor,
			LoginFromVaultContract.IView view,
			AppValidator appValidator,
			IKeyPairStorageProvider keyPairStorageProvider,
			LoginFromVaultContract.IEvdavanLoginInteractor evdavanLoginInteractor,
			CallingAppInfo callingAppInfo)
		{
			this.vaultInteractor = vaultInteractor;
			this.view = view;
			this.appValidator = appValidator;
			this.keyPairStorageProvider = keyPairStorageProvider;
			this.evdavanLoginInteractor = evdavanLoginInteractor;
			this.callingAppInfo = callingAppInfo;

			vaultInteractor.SetPresenter(this);
		}

		public void Start()
		{
			Log.Debug("Start: ");

			view.ShowProgress();

			// Verification runs on the calling thread before any credential or key handling; each
			// of the three failure outcomes cancels the request.
			var vaultAppVerificationResult = VerifyVaultApp();
			Log.Debug($"Start: vaultAppVerificationResult = {vaultAppVerificationResult}");
			switch (vaultAppVerificationResult.ResultOutcome)
			{
				case VerifyVaultAppUseCaseResult.Outcome.VaultNotInstalled:
					VaultNotInstalled();
					break;

				case VerifyVaultAppUseCaseResult.Outcome.VaultAppInvalid:
					VaultAppInvalid();
					break;

				case VerifyVaultAppUseCaseResult.Outcome.LaunchedByUnexpectedApp:
					LaunchedByUnexpectedApp();
					break;

				case VerifyVaultAppUseCaseResult.Outcome.Success:
					VaultAppValidated();
					break;

				default:
					break;
			}
		}

		private void VaultNotInstalled()
		{
			Log.Debug("VaultNotInstalled: ");
			vaultInteractor.CancelRequest();
			view.HideProgress();
		}

		private void VaultAppInvalid()
		{
			Log.Debug("VaultAppInvalid: ");
			vaultInteractor.CancelRequest();
			view.HideProgress();
		}

		private void LaunchedByUnexpectedApp()
		{
			Log.Debug("LaunchedByUnexpectedApp: ");
			vaultInteractor.CancelRequest();
			view.HideProgress();
		}

		private void VaultAppValidated()
		{
			Log.Debug("VaultAppValidated: ");
			// All three are required. For example, a request with both extras but no stored pair
			// is answered with a public key and no login is attempted.
			if (vaultInteractor.RequestContainsUsername() &&
			    vaultInteractor.RequestContainsPassword() &&
			    keyPairStorageProvider.KeyPairExists())
			{
				ReceivedCredentialsFromVault();
			}
			else
			{
				HandlePublicKeyRequest();
			}
		}

		private void ReceivedCredentialsFromVault()
		{
			// Any outcome other than Success carries Empty credentials, so only Success reaches
			// AttemptLogin.
			var decryptedCredentialsResult = DecryptVaultCredentials(vaultInteractor.GetEncryptedCredentials());
			Log.Debug($"ReceivedCredentialsFromVault: decryptedCredentialsResult = {decryptedCredentialsResult}");
			if (decryptedCredentialsResult.ResultOutcome == DecryptCredentialsUseCaseResult.Outcome.Success)
			{
				AttemptLogin(decryptedCredentialsResult.VaultDecryptedCredentials);
			}
			else
			{
				vaultInteractor.LoginFailed();
				view.HideProgress();
			}
		}

		private void AttemptLogin(VaultDecryptedCredentials vaultDecryptedCredentials)
		{
			Log.Debug("AttemptLogin: for username " + vaultDecryptedCredentials.DecryptedUsername);
			
			var accountManager = ChatApp.Instance.AccountManager;
			// QuickLoginEmail is set before the attempt and cleared when the stream completes or
			// errors.
			accountManager.QuickLoginEmail = vaultDecryptedCredentials.DecryptedUsername;
			// A new LoginVM is built for each attempt from the app-wide instances; this same
			// object is later handed to ShowTwoFactor.
			var loginVM = new LoginVM(ChatApp.Instance.Messenger, ChatApp.Instance.EvdavanApp, accountManager, ChatApp.Instance.PopupQueue, ChatApp.Instance.Platform);
			evdavanLoginInteractor.ObserveAttemptLogin(vaultDecryptedCredentials.DecryptedUsername, vaultDecryptedCredentials.DecryptedPassword, loginVM)
				.Do((_) => {
                    Log.Debug("AttemptLogin: about to subscribe to observeAttemptLogin");
				})
				.ObserveOn(SynchronizationContext.Current)
                .Subscribe(LoginUseCaseResult => {
					Log.Debug($"AttemptLogin: onNext: loginUseCaseResult = {LoginUseCaseResult}");
					if (LoginUseCaseResult.ResultOutcome == LoginUseCaseResult.Outcome.Success)
					{
						vaultInteractor.LoginSuccessful();
						view.LaunchMainActivity();
					}
					else if (LoginUseCaseResult.ResultOutcome == LoginUseCaseResult.Outcome.NeedsTwoFactor)
					{
						view.ShowTwoFactor(loginVM);
					}
					else
					{
						vaultInteractor.LoginFailed();
                        username = vaultDecryptedCredentials.DecryptedUsername;
					}

					view.HideProgress();
                }, exception => {
					Log.Error(exception);
					// The email is cleared here because the completion handler never runs after an
					// error.
					accountManager.QuickLoginEmail = null;
					vaultInteractor.LoginFailed();
                    username = vaultDecryptedCredentials.DecryptedUsername;
					view.HideProgress();
                }, () =>
				{
					accountManager.QuickLoginEmail = null;
					Log.Debug("AttemptLogin: onComplete");
				});
		}

		private DecryptCredentialsUseCaseResult DecryptVaultCredentials(VaultEncryptedCredentials encryptedCredentials)
		{
			Log.Debug("DecryptVaultCredentials: ");
			var decryptCredentialsUseCase = new DecryptCredentialsUseCase(encryptedCredentials, keyPairStorageProvider);
			return decryptCredentialsUseCase.DecryptCredentials();
		}

		/// <summary>
		/// Key generation runs on a thread-pool thread through Task.Run. The code after the await
		/// resumes on the caller's synchronization context, if there is one.
		/// </summary>
		private async void HandlePublicKeyRequest()
		{
			Log.Debug("HandlePublicKeyRequest: ");

			// GetKeyPair can return null for blank stored values even though KeyPairExists
			// passed; such a pair is replaced by a new one below.
			if (keyPairStorageProvider.KeyPairExists() && keyPairStorageProvider.GetKeyPair() is { } keyPair)
			{
				Log.Debug("HandlePublicKeyRequest: key pair already exists");
				vaultInteractor.RespondWithPublicKey(keyPair.PublicKey);
				view.HideProgress();
			}
			else
			{
				// GeneratePublicKeyUseCase clears the old pair before generating, so an Error here
				// leaves no pair stored and the request is cancelled.
				var keyPairUseCaseResult = await Task.Run(() => GenerateKeyPair());
				Log.Debug($"HandlePublicKeyRequest: keyPairUseCaseResult outcome = {keyPairUseCaseResult.ResultOutcome}");

				switch (keyPairUseCaseResult.ResultOutcome)
				{
					case GenerateKeyPairUseCaseResult.Outcome.Success:
						vaultInteractor.RespondWithPublicKey(keyPairUseCaseResult.PublicKey);
						break;

					case GenerateKeyPairUseCaseResult.Outcome.Error:
						vaultInteractor.CancelRequest();
						break;

					default:
						break;
				}

				view.HideProgress();
			}
		}

		private GenerateKeyPairUseCaseResult GenerateKeyPair()
		{
			var generatePublicKeyUseCase = new GeneratePublicKeyUseCase(keyPairStorageProvider);
			return generatePublicKeyUseCase.GenerateKeyPair();
		}

		private VerifyVaultAppUseCaseResult VerifyVaultApp()
		{
			var verifyVaultAppUseCase = new VerifyVaultAppUseCase(appValidator);
			return verifyVaultAppUseCase.ValidateVaultApp(callingAppInfo);
		}
	}
}
