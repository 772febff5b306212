/*
 * Chooses one fingerprint backend at construction and exposes it as a single authenticate call.
 * The platform implementation is tried first, and the Samsung one only if the platform reports no
 * hardware. When neither is supported, no backend is kept and both IsSupported and IsAvailable
 * read false. Authenticate returns a cold observable: each subscription hooks the backend's
 * success and failure streams, starts the scanner and yields one bool.
 */
using System;
using Android.Support.V4.Hardware.Fingerprint;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using CalraRen.Chat;
using Com.Samsung.Android.Sdk.Pass;
using Java.Lang;
using System.Reactive.Subjects;
using System.Reactive;
using CalraRen.Chat.Logging;
using static Android.Support.V4.OS.CancellationSignal;
using Android.Content;
using Android.Support.V4.Content;

namespace chat.Droid.App
{
    public class Biometrics : IBiometrics
    {
        private static readonly Logger Log = new Logger(typeof(Biometrics));

        private readonly Context context;
        private IFingerprint fingerprint;

        public bool IsSupported => IsFingerprintSupported;

        public bool IsAvailable => IsFingerprintAvailable;

        public bool IsFingerprintSupported => fingerprint?.IsSupported == true;

        public bool IsFingerprintAvailable => fingerprint?.IsAvailable == true;

        public Biometrics(Android.App.Application application)
        {
            context = application;

            InitFingerprint();
        }

        private void InitFingerprint()
        {
            var androidFp = new AndroidFingerprint(context);
            if (androidFp.IsSupported)
            {
                Log.Debug("Android fingerprint supported");
                fingerprint = androidFp;
                return;
            }

            var samsungFp = new SamsungFingerprint(context);
            if (samsungFp.IsSupported)
            {
                Log.Debug("Samsung fingerprint supported");
                fingerprint = samsungFp;
                return;
            }

            Log.Debug("Fingerprint NOT supported");
        }

        public IObservable<bool> Authenticate(string reason)
        {
            return Observable.Create<bool>(observer =>
            {
                // Completes the observer before stopping the scanner, so the first result of a
                // scan is the only value emitted.
                Action whenDone = () =>
                {
                    observer.OnCompleted();
                    fingerprint.StopScanner();
                };

                fingerprint.WhenAuthenticated
                    .Subscribe(_ =>
                    {
                        observer.OnNext(true);
                        whenDone();
                    });

                fingerprint.WhenFail
                    .Subscribe(_ =>
                    {
                        observer.OnNext(false);
                        whenDone();
                    });

                // Started only after both subscriptions exist, since the backend streams are hot
                // and a result arriving earlier would be lost.
                fingerprint.StartScanner();
                // Disposing the subscription before any result stops the scan.
                return Disposable.Create(() =>
                {
                    fingerprint.StopScanner();
                });
            });
        }
    }
}
