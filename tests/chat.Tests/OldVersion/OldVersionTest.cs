using System.Net.Http;
using System.Net.Http.Json;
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
