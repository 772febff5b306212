/*
 * Drives a login of a known account through the shared LoginVM and reports it as one observable
 * stream of LoginUseCaseResult. An email not found among the known accounts yields InvalidAccount
 * at once; otherwise the work is deferred until subscription, when the password is set, the view
 * model's error and state streams and the messenger's authentication stream are watched, and the
 * login step is triggered. Success or failure completes the stream, while a two-factor state only
 * emits NeedsTwoFactor and leaves it open.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;
using chat.Droid.App.Vault.Data;
using static chat.Droid.App.Vault.Data.LoginUseCaseResult;

namespace chat.Droid.App.Vault.LoginFromVault
{
    public class EvdavanLoginInteractor : LoginFromVaultContract.IEvdavanLoginInteractor
    {
        private static readonly Logger Log = new Logger(typeof(EvdavanLoginInteractor));

        public IObservable<LoginUseCaseResult> ObserveAttemptLogin(string username, string password, LoginVM loginVM)
        {
            Log.Debug("ObserveAttemptLogin: ");
            // The match is exact string equality on Email, so an address cased differently from
            // the stored one is treated as unknown.
            if (!ChatApp.Instance.AccountManager.KnownAccounts.Any(x => x.Email == username))
            {
                return Observable.Return(new LoginUseCaseResult(Outcome.InvalidAccount));
            }

            return Observable.Create<LoginUseCaseResult>(observer =>
            {
                ((ILoginPassword) loginVM.State).SetPassword(password, false);

                var errorSubscription = loginVM.WhenError.Subscribe(error =>
                {
                    observer.OnNext(new LoginUseCaseResult(Outcome.LoginFailed));
                    observer.OnCompleted();
                });

                var stateSubscription = loginVM.WhenState.Subscribe(state =>
                {
                    if (state is ILoginTwoFactor)
                    {
                        observer.OnNext(new LoginUseCaseResult(Outcome.NeedsTwoFactor));
                    }
                    else
                    {
                        observer.OnNext(new LoginUseCaseResult(Outcome.LoginFailed));
                        observer.OnCompleted();
                    }
                });

                var authSubscription = ChatApp.Instance.Messenger.WhenAuthenticated
                    .Subscribe(result =>
                    {
                        observer.OnNext(new LoginUseCaseResult(Outcome.Success));
                        observer.OnCompleted();
                    });

                // Next runs only after all three subscriptions exist, so an error, state change or
                // authentication it raises reaches the observer.
                loginVM.Next();
                // The inner subscriptions are disposed when the caller unsubscribes or the stream ends.
                return new CompositeDisposable(errorSubscription, stateSubscription, authSubscription);
            });
        }
    }
}
