using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Chat.Core.Helpers;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chat.Core.Client
{
    /// <summary>
    /// The server's routes of this app: POST {server}/taltazo/{command} with a JSON object and the
    /// session's token in "Authorization: Bearer". The answer is a JSON object, or on failure
    /// {"error": code, "message": text}, thrown as a ServerException; "signed_out" ends the session.
    /// </summary>
    public static class ApiClient
    {
        public static async Task<JObject> Post(string command, object body = null)
        {
            using (var client = HttpClientFactory.Instance.GetHttpClient())
            {
                if (client.BaseAddress == null)
                    throw new ServerException("No server is set up for the app.");

                var token = Settings.SessionToken;
                if (!string.IsNullOrEmpty(token))
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                HttpResponseMessage response;
                try
                {
                    var json = new StringContent(JsonConvert.SerializeObject(body ?? new object()), Encoding.UTF8, "application/json");
                    response = await client.PostAsync("taltazo/" + command, json);
                }
                catch (HttpRequestException)
                {
                    throw new ServerException("The server can't be reached. Check the connection and try again.");
                }

                var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
                if (response.IsSuccessStatusCode)
                    return answer;
                if ((string)answer["error"] == "signed_out" && token != null)
                    Mvx.Resolve<SessionService>().SignOut();
                throw new ServerException((string)answer["message"]);
            }
        }

        /// <summary>The address of one of the app's pages on the server, e.g. "page/terms".</summary>
        public static string Url(string path)
        {
            return Environments.ServerUrl?.TrimEnd('/') + "/taltazo/" + path;
        }
    }

    /// <summary>The server's refusal, or no server to reach; the message is for the user.</summary>
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }
}
