using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CalraRen.Chat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Sends a command with its input as JSON, with the user's locale, and returns the server's
        /// JSON answer. A server that can't be reached, or no server set, ends in
        /// HttpRequestException; a refusal the server explains ({error, message}) in
        /// EvdavanException.
        /// </summary>
        public async Task<JObject> Command(string name, object input)
        {
            var baseUrl = ChatBaseUrl ?? throw new HttpRequestException("No server address is set.");
            var body = JObject.FromObject(input);
            body["locale"] = EvdavanCommand.CurrentLocale;
            var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            using (var response = await Http.PostAsync(baseUrl.TrimEnd('/') + "/command/" + name, content))
            {
                var text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    var error = text.StartsWith("{") ? JObject.Parse(text) : null;
                    if (error?["error"] != null)
                    {
                        throw new EvdavanException(error.Value<string>("error"), error.Value<string>("message"));
                    }
                    response.EnsureSuccessStatusCode();
                }
                return JObject.Parse(text);
            }
        }

        /// <summary>
        /// True when the server no longer accepts this version of the app. When the server can't be
        /// reached the app goes on offline, so the answer is false.
        /// </summary>
        public async Task<bool> IsChatObsolete()
        {
            try
            {
                var answer = await Command("version", new { clientVersion = ChatApp.Instance.Platform?.ClientVersion });
                return answer.Value<bool>("obsolete");
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A command the server refused, with its reason: Code for the program (e.g. "wrong_password"),
    /// Message for the user.
    /// </summary>
    public class EvdavanException : Exception
    {
        public EvdavanException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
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
