// Part of the Android host stand-in: stands in for the phone's fingerprint sensor (the hardware behind
// FingerprintManagerCompat). It has an enrolled finger when the device starts with --fingerprint; the device
// command `finger ok|bad` touches it, and `finger enrol` enrols another finger.
using System;
using System.Linq;

namespace Android.App
{
    public sealed class FingerprintSensor
    {
        private readonly AndroidHost host;
        private Action<bool> listener;

        internal FingerprintSensor(AndroidHost host)
        {
            this.host = host;
        }

        /// <summary>A finger is enrolled (which, as on a phone, needs a secure lock screen).</summary>
        public bool Enrolled { get; set; }

        internal void Listen(Action<bool> onTouch) => listener = onTouch;

        internal void StopListening(Action<bool> onTouch)
        {
            if (listener == onTouch)
            {
                listener = null;
            }
        }

        /// <summary>A finger on the sensor: a matching one (ok) or another one. False when nothing listens.</summary>
        public bool Touch(bool matching)
        {
            var touched = listener;
            if (touched == null)
            {
                return false;
            }
            host.MainLooper.Post(() => touched(matching));
            host.WaitForIdle();
            return true;
        }

        /// <summary>
        /// Enrols another finger: keys kept in the AndroidKeyStore that need the user's authentication are
        /// permanently invalidated, as Android does.
        /// </summary>
        public void Enrol()
        {
            Enrolled = true;
            var all = Java.Security.KeyStore.ReadAll("AndroidKeyStore");
            foreach (var alias in all.Keys.Where(a => all[a].UserAuthenticationRequired).ToList())
            {
                all[alias].Invalidated = true;
                Java.Security.KeyStore.Put("AndroidKeyStore", alias, all[alias]);
            }
        }
    }
}
