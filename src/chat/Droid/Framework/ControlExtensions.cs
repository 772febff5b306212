/*
 * Turns Android view events into Rx observables. Each Register method adds the handler when its
 * flag is true and removes it when false, and the When methods hand one of them to WhenHandler.
 * WhenTextChanged is built directly with Observable.Create, and each subscription attaches its own
 * TextChanged handler. Disposing that subscription detaches the handler.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Text;
using Android.Views;
using Android.Widget;
using CalraRen.Chat.Utils;

namespace chat.Droid.Framework
{
    internal static class ControlExtensions
    {
        /// <summary>
        /// Removal only detaches the handler if it is the same delegate instance that was added.
        /// </summary>
        public static void RegisterClickHandler(View view, EventHandler handler, bool register)
        {
            if (register) {
                view.Click += handler;
            }
            else {
                view.Click -= handler;
            }
        }

        public static void RegisterLongClickHandler(View view, EventHandler<View.LongClickEventArgs> handler, bool register)
        {
            if (register) {
                view.LongClick += handler;
            }
            else {
                view.LongClick -= handler;
            }
        }

        public static void RegisterChangedHandler(EditText editText, EventHandler<TextChangedEventArgs> handler, bool register)
        {
            if (register) {
                editText.TextChanged += handler;
            }
            else {
                editText.TextChanged -= handler;
            }
        }

        /// <summary>
        /// WhenClicked passes RegisterClickHandler to WhenHandler and gets back an observable of
        /// the view.
        /// </summary>
        public static IObservable<View> WhenClicked(this View source)
        {
            return source.WhenHandler(RegisterClickHandler);
        }

        public static IObservable<View> WhenLongClicked(this View source)
        {
            return source.WhenHandler<View, View.LongClickEventArgs>(RegisterLongClickHandler);
        }

        public static IObservable<EditText> WhenChanged(this EditText source)
        {
            return source.WhenHandler<EditText, TextChangedEventArgs>(RegisterChangedHandler);
        }

        /// <summary>
        /// It emits the full current text of the box after each change, not the change details.
        /// </summary>
        public static IObservable<string> WhenTextChanged(this EditText source)
        {
            return Observable.Create<string>(observer => {
                EventHandler<TextChangedEventArgs> handler = (o, e) => observer.OnNext(source.Text);

                source.TextChanged += handler;

                // Disposing the subscription detaches this handler, so a disposed subscriber gets
                // no more values.
                return Disposable.Create(() => source.TextChanged -= handler);
            });
        }
    }
}
