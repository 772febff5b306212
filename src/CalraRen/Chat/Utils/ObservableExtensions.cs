using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace CalraRen.Chat.Utils
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// The buttons of a popup.
        /// </summary>
        public enum DialogOptions
        {
            Ok,
            Later,
            Dismiss
        }

        /// <summary>
        /// Hands the subscription to the composite, which disposes it with the others.
        /// </summary>
        public static IDisposable AddToDisposable(this IDisposable disposable, CompositeDisposable composite)
        {
            composite.Add(disposable);
            return disposable;
        }

        /// <summary>
        /// Like TakeWhile, but the first value that fails the test is passed on before the end.
        /// </summary>
        public static IObservable<T> TakeWhileInclusive<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Observable.Create<T>(observer => source.Subscribe(value =>
            {
                observer.OnNext(value);
                if (!predicate(value))
                {
                    observer.OnCompleted();
                }
            }, observer.OnError, observer.OnCompleted));
        }

        /// <summary>
        /// Emits the source on each event; register attaches the handler with true and detaches it
        /// with false when the subscription is disposed.
        /// </summary>
        public static IObservable<T> WhenHandler<T>(this T source, Action<T, EventHandler, bool> register)
        {
            return Observable.Create<T>(observer =>
            {
                EventHandler handler = (sender, args) => observer.OnNext(source);
                register(source, handler, true);
                return Disposable.Create(() => register(source, handler, false));
            });
        }

        public static IObservable<T> WhenHandler<T, TArgs>(this T source, Action<T, EventHandler<TArgs>, bool> register)
        {
            return Observable.Create<T>(observer =>
            {
                EventHandler<TArgs> handler = (sender, args) => observer.OnNext(source);
                register(source, handler, true);
                return Disposable.Create(() => register(source, handler, false));
            });
        }
    }
}
