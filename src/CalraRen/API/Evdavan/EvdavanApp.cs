using System;
using System.Threading.Tasks;
using CalraRen.Chat;

namespace CalraRen.API.Evdavan
{
    /// <summary>
    /// The client of the account server. Its address comes from the DRANENEX_SERVER_URL
    /// environment variable, else from the "ServerUrl" common setting.
    /// </summary>
    public class EvdavanApp
    {
        public const string ServerUrlVariable = "DRANENEX_SERVER_URL";
        public const string ServerUrlSetting = "ServerUrl";

        /// <summary>
        /// The server's base address; null when none is configured.
        /// </summary>
        public string ChatBaseUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable(ServerUrlVariable);
                if (string.IsNullOrEmpty(url))
                {
                    url = ChatApp.Instance.CommonStorage?.Strings[ServerUrlSetting];
                }
                return string.IsNullOrEmpty(url) ? null : url;
            }
        }

        /// <summary>
        /// True when the server no longer accepts this version of the app.
        /// </summary>
        public Task<bool> IsChatObsolete()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// What every server command carries.
    /// </summary>
    public static class EvdavanCommand
    {
        private const string LocaleSetting = "CurrentLocale";
        private static string currentLocale;

        /// <summary>
        /// The user's locale, e.g. "iw_IL"; kept in the common settings once they are there.
        /// </summary>
        public static string CurrentLocale
        {
            get => currentLocale ?? (currentLocale = ChatApp.Instance.CommonStorage?.Strings[LocaleSetting]);
            set
            {
                currentLocale = value;
                var common = ChatApp.Instance.CommonStorage;
                if (common != null)
                {
                    common.Strings[LocaleSetting] = value;
                }
            }
        }
    }

    /// <summary>
    /// How long a second-factor code, once entered, stays valid on this device.
    /// </summary>
    public enum TwoFactorExpiration
    {
        EveryLogin,
        ThirtyDays,
        Forever
    }
}
