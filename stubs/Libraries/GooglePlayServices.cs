// Stand-in for Google Play services base (Android.Gms.Common): the services this device offers are the Firebase stand-in beside this file.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            { ConnectionResult.Success, "SUCCESS" },
            { ConnectionResult.ServiceMissing, "SERVICE_MISSING" },
            { ConnectionResult.ServiceVersionUpdateRequired, "SERVICE_VERSION_UPDATE_REQUIRED" },
            { ConnectionResult.ServiceDisabled, "SERVICE_DISABLED" },
            { ConnectionResult.ServiceInvalid, "SERVICE_INVALID" },
        };

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The services are the stand-ins in this library, which are always installed and current, so
        /// the only check left is the caller's context.
        /// </summary>
        public virtual int IsGooglePlayServicesAvailable(Context context)
        {
            return context == null ? ConnectionResult.ServiceInvalid : ConnectionResult.Success;
        }

        /// <summary>The errors the user can fix by installing, updating or enabling the services.</summary>
        public virtual bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing
                || errorCode == ConnectionResult.ServiceVersionUpdateRequired
                || errorCode == ConnectionResult.ServiceDisabled
                || errorCode == ConnectionResult.ServiceInvalid;
        }

        public virtual string GetErrorString(int errorCode)
        {
            return names.TryGetValue(errorCode, out var name) ? name : $"UNKNOWN_ERROR_CODE({errorCode})";
        }
    }
}
