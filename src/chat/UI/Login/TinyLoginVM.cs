using System;
using System.Reactive;
using CalraRen.API.Evdavan;
using CalraRen.Chat;

namespace chat.UI.Login
{
    /// <summary>
    /// Signs in silently with the credentials kept in the key store (for sharing into the app).
    /// </summary>
    public class TinyLoginVM
    {
        private readonly EvdavanApp evdavanApp;
        private readonly AccountManager accountManager;
        private readonly Messenger messenger;
        private readonly IKeyStore keyStore;

        public TinyLoginVM(EvdavanApp evdavanApp, AccountManager accountManager, Messenger messenger, IKeyStore keyStore)
        {
            this.evdavanApp = evdavanApp;
            this.accountManager = accountManager;
            this.messenger = messenger;
            this.keyStore = keyStore;
        }

        public IObservable<Unit> Login()
        {
            throw new NotImplementedException();
        }
    }
}
