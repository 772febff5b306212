/*
 * Adapts the Samsung Pass fingerprint SDK to IFingerprint. The constructor initializes the SDK and
 * sets it to null if initialization throws, which makes IsSupported false so Biometrics skips this
 * backend. Scans report through one listener that shares this instance's two subjects.
 * StartScanner and StopScanner only log SDK exceptions, so a scan that fails to start emits
 * nothing.
 */
using Android.Content;
using Com.Samsung.Android.Sdk.Pass;
using CalraRen.Chat.Logging;
using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace chat.Droid.App
{
    public class SamsungFingerprint : IFingerprint
    {
        private static readonly Logger Log = new Logger(typeof(SamsungFingerprint));

        /// <summary>
        /// Only OnFinished carries a result; the ready, started and completed notifications are
        /// ignored.
        /// </summary>
        public class IdentifyListener : Java.Lang.Object, SpassFingerprint.IIdentifyListener
        {
            private readonly Subject<Unit> whenAuthenticated;
            private readonly Subject<Unit> whenFail;

            public IdentifyListener(Subject<Unit> whenAuthenticated, Subject<Unit> whenFail)
            {
                this.whenAuthenticated = whenAuthenticated;
                this.whenFail = whenFail;
            }

            public void OnReady()
            {
            }

            public void OnStarted()
            {
            }

            public void OnCompleted()
            {
            }

            public void OnFinished([Android.Runtime.GeneratedEnum]SpassFingerprintStatus fingerprintStatus)
            {
                // Only the success status counts as authenticated; every other status, whatever
                // its cause, is pushed to the failure stream.
                if (fingerprintStatus == SpassFingerprintStatus.AuthentificationSuccess)
                {
                    whenAuthenticated.OnNext(Unit.Default);
                }
                else
                {
                    whenFail.OnNext(Unit.Default);
                }
            }
        }

        private readonly Spass spass;
        private readonly SpassFingerprint spassFingerprint;

        private readonly Subject<Unit> whenAuthenticated = new Subject<Unit>();
        private readonly Subject<Unit> whenFail = new Subject<Unit>();
        private readonly IdentifyListener identifyListener;

        public IObservable<Unit> WhenAuthenticated => whenAuthenticated;
        public IObservable<Unit> WhenFail => whenFail;

        /// <summary>
        /// Null-conditional, so a null spass gives false rather than throwing.
        /// </summary>
        public bool IsSupported => spass?.IsFeatureEnabled(Spass.DeviceFingerprint) == true;

        /// <summary>
        /// Requires at least one registered finger on top of device support.
        /// </summary>
        public bool IsAvailable => IsSupported && spassFingerprint?.HasRegisteredFinger == true;

        public SamsungFingerprint(Context context)
        {
            identifyListener = new IdentifyListener(whenAuthenticated, whenFail);
            // The fingerprint object is created even when SDK initialization later fails; only
            // spass is cleared.
            spassFingerprint = new SpassFingerprint(context);
            spass = new Spass();
            try
            {
                spass.Initialize(context);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                spass = null;
            }
        }

        public void StartScanner()
        {
            try
            {
                spassFingerprint.StartIdentify(identifyListener);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void StopScanner()
        {
            try
            {
                spassFingerprint.CancelIdentify();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}
