/*
 * Fills the dialog and popup interfaces by sending each call to DialogHelper with the activity
 * from CrossCurrentActivity. The constructor initializes DialogHelper once for each new instance.
 * The static CancelAction is shared by all instances. A "no" answer in ConfirmationDialog runs it,
 * and any answer clears it. EmailVerificationDialog shows its dialog at call time, not on
 * subscribe, and starts email verification when the user says yes.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Android.Support.V7.App;
using DraneNex.Models;
using CalraRen.Chat;
using CalraRen.Chat.Utils;

namespace chat.Droid.Framework
{
    public class Dialogs : IDialogs, CalraRen.Chat.IPopups
    {
        /// <summary>
        /// The value is static, so all Dialogs instances share it. Whether it is null is passed as
        /// the last YesNoDialog argument.
        /// </summary>
        public static Action CancelAction;

        public Dialogs()
        {
            DialogHelper.Initialize();
        }

        public PopupStyler PopupStyler { get; set; }

        public IObservable<Unit> MessageDialog(String title, String message)
        {
            return DialogHelper.MessageDialog(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, title, message);
        }

        public IObservable<Unit> ConfirmationDialog(String title, String message, String noText, String yesText)
        {
            // Each answer runs this filter. A "no" runs CancelAction and emits nothing. A "yes"
            // emits Unit. Each answer also sets CancelAction to null, so a later dialog passes
            // true and will not run it.
            return DialogHelper.YesNoDialog(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, title, message, yesText, noText, CancelAction == null).Where(x => {
                if (!x)
                {
                    CancelAction?.Invoke();
                }
                CancelAction = null;
                return x;
            }).Select(_ => Unit.Default);
        }

        public IObservable<String> InputDialog(String title, String message)
        {
            return DialogHelper.InputDialog(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, title, message);
        }

        /// <summary>
        /// The message argument is not passed to DialogHelper.
        /// </summary>
        public IObservable<T> SingleChoiceDialog<T>(String title, String message, T[] choices, Func<T, String> labelSelector)
        {
            return DialogHelper.SingleChoiceDialog(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, title, choices, labelSelector);
        }

        /// <summary>
        /// The subject is returned as an observer. Each OnNext opens a new progress dialog with
        /// that text as its title. OnError dismisses the newest dialog.
        /// </summary>
        public IObserver<string> ShowProgressDialog(string title)
        {
            var msgObserver = new System.Reactive.Subjects.Subject<string>();

            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            Android.App.ProgressDialog dlg = null;
            msgObserver.Subscribe(msg => {
                title = msg;
                dlg = DialogHelper.ShowProgressDialog(activity, title);
            }, _ => {
                dlg?.Dismiss();
            });

            return msgObserver;
        }

        /// <summary>
        /// The hasInput argument is not passed on. The popup is styled with the current PopupStyler
        /// property.
        /// </summary>
        public IObservable<CalraRen.Chat.Utils.ObservableExtensions.DialogOptions> ShowPopup(string title, string message, string remindMeLaterText, string yesText, string noText, bool hasInput)
        {
            return DialogHelper.ShowPopup(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, title, message, remindMeLaterText, yesText, noText, PopupStyler);
        }

        public IObservable<bool> EmailVerificationDialog(chat.Shared.ViewModels.EmailVerificationVm emailVerificationVm)
        {
            // Replay with Connect subscribes at once, so the verify step runs even if the caller
            // never subscribes. Later subscribers get the answer replayed.
            var result = DialogHelper.YesNoDialog(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, 
                    "recovery_email_verification".Tr("Verify Your Email*"), 
                    "VerifyEmailAddressBody".Tr("To protect your security, please verify the email address associated with your account.*"), 
                    "verify".Tr("Verify*"), 
                    "ChatNotNow".Tr("Not Now"), CancelAction == null)
                    .Replay();
            result.Subscribe(yes => {
                        if(yes)
                            ChatApp.Instance.Platform.VerifyEmail();
                    });
            result.Connect();
            return result;
        }
    }
}
