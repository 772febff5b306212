// Stand-in for the Samsung Pass SDK (Com.Samsung.Android.Sdk.Pass): this device is not a Samsung device and has no fingerprint sensor.
using System;
using Android.Content;
using Android.Runtime;

namespace Com.Samsung.Android.Sdk
{
    /// <summary>What the SDK throws from Initialize on a device it does not support.</summary>
    public class SsdkUnsupportedException : Java.Lang.Exception
    {
        public const int VendorNotSupported = 0;
        public const int DeviceNotSupported = 1;

        public SsdkUnsupportedException(string message, int type) : base(message)
        {
            Type = type;
        }

        public int Type { get; }
    }
}

namespace Com.Samsung.Android.Sdk.Pass
{
    public enum SpassFingerprintStatus
    {
        AuthentificationSuccess = 0
    }

    public class Spass : Java.Lang.Object
    {
        public const int DeviceFingerprint = 0;

        /// <summary>The SDK refuses every device that is not made by Samsung; this one is not.</summary>
        public void Initialize(Context context)
        {
            if (context == null)
            {
                throw new Java.Lang.IllegalArgumentException("context is null.");
            }
            throw new SsdkUnsupportedException("This is not Samsung device.", SsdkUnsupportedException.VendorNotSupported);
        }

        /// <summary>No Samsung Pass feature is present on this device.</summary>
        public bool IsFeatureEnabled(int type)
        {
            if (type != DeviceFingerprint)
            {
                throw new Java.Lang.IllegalArgumentException("type passed is not valid");
            }
            return false;
        }
    }

    public class SpassFingerprint : Java.Lang.Object
    {
        public interface IIdentifyListener : IJavaObject
        {
            void OnReady();
            void OnStarted();
            void OnFinished([GeneratedEnum] SpassFingerprintStatus fingerprintStatus);
            void OnCompleted();
        }

        public SpassFingerprint(Context context)
        {
            if (context == null)
            {
                throw new Java.Lang.IllegalArgumentException("context is null.");
            }
        }

        /// <summary>There is no sensor, so no finger can be registered.</summary>
        public bool HasRegisteredFinger => false;

        /// <summary>The SDK refuses to identify when the fingerprint service is not there.</summary>
        public void StartIdentify(IIdentifyListener listener)
        {
            if (listener == null)
            {
                throw new Java.Lang.IllegalArgumentException("listener is null.");
            }
            throw new Java.Lang.IllegalStateException("Fingerprint Service is not supported in the platform.");
        }

        /// <summary>No identify request can be running, so there is nothing to cancel.</summary>
        public void CancelIdentify()
        {
            throw new Java.Lang.IllegalStateException("No Identify request.");
        }
    }
}
