/*
 * Lets the user choose how many key-derivation rounds the account uses. AdvancedSettingsVM reads
 * the current count from AccountManager and maps it to a preset. Choosing a new preset starts
 * AccountManager.ChangeIterations without waiting for it. When that task ends, the outcome is
 * posted to the main thread, where an error dialog appears on failure and WhenUpdateResult emits
 * whether the change succeeded.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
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
        /// <summary>
        /// A Subject is hot, so a subscriber hears only of results that arrive after it subscribes.
        /// </summary>
        private readonly Subject<bool> whenUpdateResult = new Subject<bool>();

        public AdvancedSettingsVM(AccountManager accountManager, EvdavanApp evdavanApp, SyncManager sync, IDialogs dialogs)
        {
            this.accountManager = accountManager;
            this.evdavanApp = evdavanApp;
            this.sync = sync;
            this.dialogs = dialogs;
        }

        /// <summary>
        /// The preset the account's key now uses (NoSelection for another count); setting one
        /// re-wraps the data key with it.
        /// </summary>
        public EvdavanIterations Selected
        {
            // Enum.IsDefined checks the raw int against the preset values. For example, 10000
            // gives TenK, while 5000 matches no preset and gives NoSelection.
            get => Enum.IsDefined(typeof(EvdavanIterations), accountManager.Iterations) ? (EvdavanIterations) accountManager.Iterations : EvdavanIterations.NoSelection;
            set
            {
                if (value == EvdavanIterations.NoSelection)
                {
                    // Choosing NoSelection changes nothing and emits no result.
                    return;
                }
                var platform = ChatApp.Instance.Platform;
                // The setter returns before the change completes, so Selected can still read the
                // old count until AccountManager has it.
                accountManager.ChangeIterations((int) value).ContinueWith(t => platform.BeginInvokeOnMainThread(() =>
                {
                    if (t.IsFaulted)
                    {
                        // A faulted task wraps its error in an AggregateException, which is why
                        // the inner exception's message is the one shown.
                        dialogs.MessageDialog("Error".Tr("Error"), t.Exception?.InnerException?.Message).Subscribe();
                    }
                    whenUpdateResult.OnNext(!t.IsFaulted);
                }));
            }
        }

        public IObservable<bool> WhenUpdateResult => whenUpdateResult;
    }
}
