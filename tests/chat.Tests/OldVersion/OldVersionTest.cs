using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Server;

namespace chat.Tests.OldVersion
{
    /// <summary>
    /// The other version on the device, with the server in process: its routes, and a quick sign-in.
    /// </summary>
    public abstract class OldVersionTest : chat.Tests.App.ServerTest
    {
        protected override bool OldVersion => true;

        /// <summary>
        /// One of the other version's commands (POST /taltazo/NAME), refused or not.
        /// </summary>
        protected HttpResponseMessage Post(string name, object body)
        {
            using var http = new HttpClient();
            return http.PostAsJsonAsync(ServerProgram.Address(Server) + "/taltazo/" + name, body).Result;
        }

        /// <summary>
        /// Makes an account as registration does, then signs in with it on the login screen and waits for the
        /// conversations.
        /// </summary>
        protected string SignUpAndIn(string email, string password = "secret123", string firstName = "Ann")
        {
            Post("register", new {firstName, lastName = "Lee", email, password}).EnsureSuccessStatusCode();
            return LogIn(email, password, "activity Chat.Droid.Views.ThreadsView");
        }

        /// <summary>An account made as registration does: its session token and user id.</summary>
        protected (string Token, int Id) Register(string email, string firstName)
        {
            var answer = JsonNode.Parse(Post("register", new {firstName, lastName = "Diaz", email, password = "secret123"}).Content.ReadAsStringAsync().Result);
            return ((string)answer["token"], (int)answer["user"]["id"]);
        }

        /// <summary>One of the other version's commands, by the user of the session.</summary>
        protected JsonNode Call(string token, string name, object body)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var answer = http.PostAsJsonAsync(ServerProgram.Address(Server) + "/taltazo/" + name, body).Result;
            return JsonNode.Parse(answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
        }

        protected string LogIn(string email, string password, string expected)
        {
            WaitFor("activity Chat.Droid.Views.LoginView");
            Host.TypeText("UserEmailText", email);
            Host.TypeText("LoginPasswordText", password);
            Host.Tap("LoginButton");
            return WaitFor(expected);
        }
    }
}
