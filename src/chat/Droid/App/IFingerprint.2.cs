using Java.Security;
using Javax.Crypto;
using System;
using System.Reactive;

namespace chat.Droid.App
{
    /// <summary>
    /// Scanning runs between StartScanner and StopScanner, and each result is reported through the
    /// observables.
    /// </summary>
    public interface IFingerprint
    {
        void StartScanner();
        void StopScanner();

        bool IsSupported { get; }
        bool IsAvailable { get; }
        IObservable<Unit> WhenAuthenticated { get; }
        IObservable<Unit> WhenFail { get; }
    }
}
