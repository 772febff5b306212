/*
 * Describes a fingerprint backend: result streams plus hardware and readiness checks.
 */
using System;
using System.Reactive;

namespace chat.Droid.App
{
    public partial interface IFingerprint
    {
        IObservable<Unit> WhenAuthenticated { get; }
        IObservable<Unit> WhenFail { get; }

        bool IsSupported { get; }
        bool IsAvailable { get; }
    }
}
