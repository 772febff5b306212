using System;
using CalraRen.API.Evdavan;
using CalraRen.Chat;
using DraneNex.Models;

namespace chat.UI.Security
{
    /// <summary>
    /// How many key-derivation rounds the master password goes through.
    /// </summary>
    public enum EvdavanIterations
    {
        NoSelection = 0,
        Thousand = 1000,
        TenK = 10000,
        HundredK = 100000
    }

    public interface IAdvancedSettings
    {
        EvdavanIterations Selected { get; set; }

        /// <summary>
        /// Whether the change was saved.
        /// </summary>
        IObservable<bool> WhenUpdateResult { get; }
    }

    public class AdvancedSettingsVM : IAdvancedSettings
    {
        private readonly AccountManager accountManager;
        private readonly EvdavanApp evdavanApp;
        private readonly SyncManager sync;
        private readonly IDialogs dialogs;

        public AdvancedSettingsVM(AccountManager accountManager, EvdavanApp evdavanApp, SyncManager sync, IDialogs dialogs)
        {
            this.accountManager = accountManager;
            this.evdavanApp = evdavanApp;
            this.sync = sync;
            this.dialogs = dialogs;
        }

        public EvdavanIterations Selected
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public IObservable<bool> WhenUpdateResult => throw new NotImplementedException();
    }
}
