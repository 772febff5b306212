using Chat.Core.Helpers;
using Chat.Core.Helpers.Telemetry;
using Chat.Core.Interfaces;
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

            // The app's version state: an update since the version the phone had before, and the first launch.
            var versioning = Mvx.Resolve<IVersioningService>();
            var version = Mvx.Resolve<IDeviceService>().GetAppVersion();
            var previous = versioning.GetPreviouslyInstalledVersion();
            if (previous == null)
                versioning.OnSuccessfulUpdate(version);
            else if (previous != version)
                versioning.OnApplicationUpdate(previous, version);
            if (versioning.IsFirstLaunch())
                versioning.CompleteFirstLaunch();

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
