/*
 * Wraps the platform fingerprint manager behind IFingerprint and turns its callbacks into two Rx
 * streams. The constructor builds one callback object that shares this instance's two subjects, so
 * every scan reports through the same WhenAuthenticated and WhenFail streams. StartScanner begins
 * an authentication using the current cancellation signal, and StopScanner cancels that signal. A
 * later StartScanner swaps in a fresh signal, because a cancelled one stays cancelled. The
 * subjects are hot, so only observers subscribed before a result arrives see it.
 */
using Android.Content;
using Android.Support.V4.Content;
using Android.Support.V4.Hardware.Fingerprint;
using Android.Support.V4.OS;
using CalraRen.Chat.Logging;
using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace chat.Droid.App
{
    public class AndroidFingerprint : IFingerprint
    {
        private static readonly Logger Log = new Logger(typeof(AndroidFingerprint));

        /// <summary>
        /// Forwards a recognised finger to the success subject and a read that matched no enrolled
        /// finger to the failure subject; other callbacks keep the base behavior and emit nothing.
        /// </summary>
        public class FingerprintAuthenticationCallback : FingerprintManagerCompat.AuthenticationCallback
        {
            private readonly Subject<Unit> whenAuthenticated;
            private readonly Subject<Unit> whenFail;

            public FingerprintAuthenticationCallback(Subject<Unit> whenAuthenticated, Subject<Unit> whenFail)
            {
                this.whenAuthenticated = whenAuthenticated;
                this.whenFail = whenFail;
            }

            public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
            {
                base.OnAuthenticationSucceeded(result);
                whenAuthenticated.OnNext(Unit.Default);
            }

            public override void OnAuthenticationFailed()
            {
                base.OnAuthenticationFailed();
                whenFail.OnNext(Unit.Default);
            }
        }

        private readonly Context context;
        private readonly FingerprintManagerCompat fingerprintManager;
        /// <summary>
        /// Replaced rather than reset once cancelled, because a cancelled signal cannot be reused.
        /// </summary>
        private CancellationSignal fingerprintCancellationSignal;

        private readonly Subject<Unit> whenAuthenticated = new Subject<Unit>();
        private readonly Subject<Unit> whenFail = new Subject<Unit>();
        private readonly FingerprintAuthenticationCallback FingerprintResults;

        public IObservable<Unit> WhenAuthenticated => whenAuthenticated;
        public IObservable<Unit> WhenFail => whenFail;

        public bool IsSupported => fingerprintManager.IsHardwareDetected;

        /// <summary>
        /// True only when hardware exists, the fingerprint permission is granted, at least one
        /// finger is enrolled and the lock screen is secured; any exception from these checks is
        /// logged and reported as false.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                try
                {
                    var keyguardManager = context.GetSystemService(Context.KeyguardService) as Android.App.KeyguardManager;
                    var isKeyguardSecure = keyguardManager != null && keyguardManager.IsKeyguardSecure;

                    var permissionCheck = ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.UseFingerprint) == Android.Content.PM.Permission.Granted;
                    return IsSupported && permissionCheck && fingerprintManager.HasEnrolledFingerprints && isKeyguardSecure;
                }
                catch (System.Exception e)
                {
                    Log.Error(e.Message);
                    return false;
                }
            }
        }

        public AndroidFingerprint(Context context)
        {
            this.context = context;
            fingerprintCancellationSignal = new CancellationSignal();
            fingerprintManager = FingerprintManagerCompat.From(context);
            FingerprintResults = new FingerprintAuthenticationCallback(whenAuthenticated, whenFail);
        }

        public void StartScanner()
        {
            if (fingerprintCancellationSignal.IsCanceled)
            {
                fingerprintCancellationSignal = new CancellationSignal();
            }

            // No crypto object, zero flags and no handler are passed, so the result only says
            // whether a finger matched.
            fingerprintManager.Authenticate(null,
                0,
                fingerprintCancellationSignal,
                FingerprintResults,
                null);
        }

        public void StopScanner()
        {
            if (fingerprintCancellationSignal != null && !fingerprintCancellationSignal.IsCanceled)
            {
                fingerprintCancellationSignal.Cancel();
            }
        }
    }
}
