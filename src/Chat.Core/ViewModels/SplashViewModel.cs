using Chat.Core.Helpers;
using Chat.Core.Helpers.Telemetry;

namespace Chat.Core.ViewModels
{
    /// <summary>
    /// The first screen: once shown, it hands over to the conversations when a session is kept,
    /// else to the login screen, and the cold start's timing ends.
    /// </summary>
    public class SplashViewModel : BaseViewModel
    {
        public override void OnActivated()
        {
            base.OnActivated();
            CTQ.End(CTQ.Scenarios.ColdStart);

            if (string.IsNullOrEmpty(Settings.SessionToken))
                ShowViewModel<LoginViewModel>();
            else
                ShowViewModel<ThreadsViewModel>(new { clearBackStack = true });
        }
    }
}
