using System;
using System.Runtime.CompilerServices;
using Chat.Core.Model;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Newtonsoft.Json.Linq;

namespace Chat.Core.Helpers
{
    /// <summary>
    /// The app's settings. The kept ones live in settings.json in the app's folder (through the
    /// file store): read on first use of that store, written on each change. AppIsActive and AppIsInitialized
    /// last as long as the process, so a process the system re-creates starts with them false.
    /// </summary>
    public static class Settings
    {
        const string FileName = "settings.json";
        const string DefaultAgoraAppId = "YOUR_AGORA_APP_ID";
        static readonly object SyncRoot = new object();
        static JObject _values;
        static IMvxFileStore _store;

        /// <summary>True while one of the app's screens is in front.</summary>
        public static bool AppIsActive { get; set; }

        /// <summary>True once the app's setup has run in this process.</summary>
        public static bool AppIsInitialized { get; set; }

        /// <summary>The id of the environment in use (Environments); null until one is chosen.</summary>
        public static string EnvironmentId { get => Get<string>(); set => Set(value); }

        /// <summary>The token of the kept session; empty when nobody is signed in.</summary>
        public static string SessionToken { get => Get<string>(); set => Set(value); }

        /// <summary>The passcode's salted hash ("salt:hash", base64); null when none is set.</summary>
        public static string Passcode { get => Get<string>(); set => Set(value); }

        /// <summary>The organisation of the last single sign-on, which the login screen offers again.</summary>
        public static string SsoOrganization { get => Get<string>(); set => Set(value); }

        /// <summary>The signed-in user's id.</summary>
        public static int Me { get => Get<int>(); set => Set(value); }

        /// <summary>The signed-in user's private RSA key, PEM.</summary>
        public static string MyKey { get => Get<string>(); set => Set(value); }

        /// <summary>The signed-in user's profile; an empty one when nobody is signed in.</summary>
        public static UserProfile LoggedUser { get => Get<UserProfile>() ?? new UserProfile(); set => Set(value); }

        /// <summary>The app's Agora id: the one kept, else the app's own (which the engine needs at setup).</summary>
        public static string AgoraAppId { get => Get<string>() ?? DefaultAgoraAppId; set => Set(value); }

        public static string AgoraAppCert { get => Get<string>(); set => Set(value); }

        /// <summary>Shown once the help screen's version entry was tapped often enough.</summary>
        public static bool ShowHiddenOptions { get => Get<bool>(); set => Set(value); }

        /// <summary>Traces the network figures of a call's incoming streams.</summary>
        public static bool ShowCallNetStat { get => Get<bool>(); set => Set(value); }

        /// <summary>The last valid quick-registration link, until the registration takes it.</summary>
        public static QuickRegistrationAttempt QuickRegistration { get => Get<QuickRegistrationAttempt>(); set => Set(value); }

        /// <summary>A new file name in the app's folder for a recorded audio message.</summary>
        public static string GetAudioId()
        {
            return $"audio_{Guid.NewGuid():N}.aac";
        }

        static T Get<T>([CallerMemberName] string key = null)
        {
            lock (SyncRoot)
            {
                var value = Values[key];
                return value == null || value.Type == JTokenType.Null ? default : value.ToObject<T>();
            }
        }

        static void Set<T>(T value, [CallerMemberName] string key = null)
        {
            lock (SyncRoot)
            {
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = JToken.FromObject(value);
                Mvx.Resolve<IMvxFileStore>().WriteFile(FileName, Values.ToString());
            }
        }

        static JObject Values
        {
            get
            {
                // A new setup (a new app on the host) reads its own folder's settings.
                var store = Mvx.Resolve<IMvxFileStore>();
                if (_values == null || store != _store)
                {
                    string text;
                    _store = store;
                    _values = store.TryReadTextFile(FileName, out text) ? JObject.Parse(text) : new JObject();
                }
                return _values;
            }
        }
    }
}
