using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Services;
using Chat.Core.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core
{
    /// <summary>
    /// The app: registers the core's services and starts on the splash, which goes on to the login
    /// screen or, when a session is kept, to the conversations.
    /// </summary>
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            Mvx.RegisterSingleton<IChatService>(() => new ChatService());
            Mvx.RegisterSingleton<IDataService>(() => new DataService());
            Mvx.RegisterSingleton<ICacheService>(() => new CacheService());
            Mvx.RegisterSingleton<ISettingsService>(() => new SettingsService());
            Mvx.RegisterSingleton(() => new SessionService());
            var calls = new CallService();
            Mvx.RegisterSingleton(calls);
            Mvx.RegisterSingleton<ICallAgService>(calls);

            RegisterAppStart<SplashViewModel>();
            Settings.AppIsInitialized = true;
        }
    }
}
