using System;
using System.Reactive;

namespace DraneNex.Models
{
    /// <summary>
    /// The dialogs the core asks the platform to show.
    /// </summary>
    public interface IDialogs
    {
        IObservable<Unit> MessageDialog(string title, string message);

        /// <summary>
        /// Emits once when the user says yes; nothing when the user says no.
        /// </summary>
        IObservable<Unit> ConfirmationDialog(string title, string message, string noText, string yesText);

        IObservable<string> InputDialog(string title, string message);
        IObservable<T> SingleChoiceDialog<T>(string title, string message, T[] choices, Func<T, string> labelSelector);

        /// <summary>
        /// Each message sent opens a progress dialog with it as the title; OnError closes it.
        /// </summary>
        IObserver<string> ShowProgressDialog(string title);
    }
}
