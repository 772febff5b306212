using Chat.Core.Helpers;
using Chat.Core.Helpers.Telemetry;
using Chat.Core.Model;
using Chat.Core.Services;
using Cirrious.CrossCore;

namespace Chat.Core.ViewModels
{
    /// <summary>
    /// The first screen: once shown, it hands over to the conversations when a session is kept
    /// (after the passcode, when one is set), else to the login screen, and the cold start's
    /// timing ends.
    /// </summary>
    public class SplashViewModel : BaseViewModel
    {
        public override void OnActivated()
        {
            base.OnActivated();
            CTQ.End(CTQ.Scenarios.ColdStart);

            var session = Mvx.Resolve<SessionService>();
            session.Connect();
            if (string.IsNullOrEmpty(Settings.SessionToken))
                ShowViewModel<LoginViewModel>();
            else if (Settings.Passcode != null)
                ShowViewModel<PasscodeViewModel>(new { mode = PasscodeMode.Authenticate, clearBackStack = true });
            else
                session.ShowHome();
        }
    }
}
