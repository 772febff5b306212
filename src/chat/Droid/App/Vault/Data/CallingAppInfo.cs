/*
 * Immutable pair of the calling package name and the calling activity component, both set once by
 * the constructor; ToString formats them for logging.
 */
using Android.Content;

namespace chat.Droid.App.Vault.Data
{
    public class CallingAppInfo
    {
        public string CallingPackage { get; }
        public ComponentName CallingActivity { get; }

        public CallingAppInfo(string callingPackage, ComponentName callingActivity)
        {
            CallingActivity = callingActivity;
            CallingPackage = callingPackage;
        }

        public override string ToString()
        {
            return $"CallingAppInfo(callingPackage='{CallingPackage}', callingActivity='{CallingActivity}'";
        }
    }
}
