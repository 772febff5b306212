/*
 * Backs the help screen and the two screens it opens. HelpViewModel exposes the app version and
 * the current server environment, and builds commands that open the status screen, switch
 * environment, open a server page in the in-app web view and start a feedback mail. Navigation
 * passes values as an anonymous object whose property names match the target's Init parameters, so
 * startAddress reaches InAppWebViewModel.Init. StatusViewModel publishes the uploaded log's name
 * through LogToken. InAppWebViewModel's PageLoadingIsInProgress is driven only by the web view's
 * start, stop and failure commands.
 */
using System;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    public class HelpViewModel : BaseViewModel
    {
        /// <summary>
        /// The only recipient of the mail SendFeedbackCommand composes.
        /// </summary>
        const string FeedbackAddress = "support@taltazo.example";
        /// <summary>
        /// Supplies the version, version code, device name and OS version that the properties and
        /// the feedback body read.
        /// </summary>
        readonly IDeviceService _device;

        public HelpViewModel(IDeviceService device)
        {
            _device = device;
            StatusCommand = new MvxCommand(() => ShowViewModel<StatusViewModel>());
            // The session belongs to the environment it was made in.
            SwitchEnvironmentCommand = new MvxCommand<string>(id =>
            {
                Settings.EnvironmentId = id;
                Mvx.Resolve<SessionService>().SignOut();
            }, id => Environments.GetEnvironment(id) != null);
            OpenWebPageCommand = new MvxCommand<string>(page =>
                ShowViewModel<InAppWebViewModel>(new { startAddress = ApiClient.Url("page/" + Uri.EscapeDataString(page)) }));
            // The body starts with two empty lines, leaving room to type above a line such as
            // "<device>, Android <os>, app <version> (<code>)"; the word Android is fixed text.
            SendFeedbackCommand = new MvxCommand(() => Mvx.Resolve<IComposeEmailService>().ComposeEmail("Feedback",
                $"\n\n{_device.GetDeviceName()}, Android {_device.GetDeviceOsVersion()}, app {ApplicationVersion} ({ApplicationVersionCode})", new[] { FeedbackAddress }));
        }

        public string ApplicationVersion => _device.GetAppVersion().ToString();
        public string ApplicationVersionCode => _device.GetAppVersionCode();

        /// <summary>How many taps on the version show the hidden options.</summary>
        public int EnvironmentSwitchTrigger => 7;

        public ServerEnvironment Environment => Environments.Current;

        public IMvxCommand StatusCommand { get; }

        /// <summary>Takes an environment's id.</summary>
        public IMvxCommand SwitchEnvironmentCommand { get; }

        /// <summary>Takes the page's name ("help&amp;about", "terms").</summary>
        public IMvxCommand OpenWebPageCommand { get; }

        public IMvxCommand SendFeedbackCommand { get; }
    }

    public class StatusViewModel : BaseViewModel
    {
        string _logToken;

        public string LogToken { get => _logToken; set => SetProperty(ref _logToken, value); }

        /// <summary>Sends the log; LogToken then names it.</summary>
        public async Task UploadLog()
        {
            // The name of the uploaded log becomes LogToken; the second argument is the title Call
            // is given for this action.
            await Call(async () => LogToken = (await Mvx.Resolve<IChatService>().UploadLog(UploadLogReason.User)).name, "Upload log");
        }
    }

    /// <summary>A web page shown in the app; the web view reports its loading and title.</summary>
    public class InAppWebViewModel : BaseViewModel
    {
        string _webTitle;
        bool _pageLoadingIsInProgress;

        public InAppWebViewModel()
        {
            // The page address is ignored; only the loading flag changes.
            OnStartLoadingPage = new MvxCommand<string>(url => PageLoadingIsInProgress = true);
            OnStopLoadingPage = new MvxCommand(() => PageLoadingIsInProgress = false);
            // A failed load clears the flag as a finished one does, so the loading indicator does
            // not stay up.
            OnFailedLoadingPage = new MvxCommand(() => PageLoadingIsInProgress = false);
        }

        /// <summary>
        /// Receives the startAddress value of the navigation object, before the view reads
        /// StartAddress.
        /// </summary>
        public void Init(string startAddress)
        {
            StartAddress = startAddress;
        }

        public string StartAddress { get; private set; }
        public string WebTitle { get => _webTitle; set => SetProperty(ref _webTitle, value); }
        public bool PageLoadingIsInProgress { get => _pageLoadingIsInProgress; set => SetProperty(ref _pageLoadingIsInProgress, value); }

        /// <summary>Takes the page's address.</summary>
        public IMvxCommand OnStartLoadingPage { get; }

        public IMvxCommand OnStopLoadingPage { get; }
        public IMvxCommand OnFailedLoadingPage { get; }

        /// <summary>Opens a file of the app's folder in the app that shows its kind.</summary>
        public void OpenFile(string fileName)
        {
            // The name is relative to the app's file store and is turned into its native path
            // before the device opens it.
            Mvx.Resolve<IDeviceService>().OpenFile(Mvx.Resolve<IMvxFileStore>().NativePath(fileName));
        }
    }
}
