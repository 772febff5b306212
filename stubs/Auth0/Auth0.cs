// Stand-in for the Auth0 SDK (Auth0.SDK), a sign-in service: the app's tenant is kept by the server replacement that
// TALTAZO_SERVER_URL names (its /auth0/ routes, stubs/Server/Sso.cs): its "ad" strategy lists the organisations'
// directories set there, and a sign-in holds for a user of the directory with the directory's password.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Auth0.SDK
{
    public class Auth0Client
    {
        private static readonly HttpClient Http = new HttpClient();

        public Auth0Client(string domain, string clientId)
        {
            Domain = domain;
            ClientId = clientId;
        }

        public string Domain { get; }

        public string ClientId { get; }

        private static string Tenant => Environment.GetEnvironmentVariable("TALTAZO_SERVER_URL") + "/auth0/";

        /// <summary>Signs the user in at the connection's directory; a wrong user or password throws.</summary>
        public async Task<Auth0User> LoginAsync(string userName, string password, string connection, bool withRefreshToken, string scope)
        {
            var answer = await Http.PostAsJsonAsync(Tenant + "login", new { username = userName, password, connection });
            if (!answer.IsSuccessStatusCode)
                throw new UnauthorizedAccessException(await answer.Content.ReadAsStringAsync());
            return new Auth0User();
        }

        /// <summary>The client's sign-in strategies and their connections.</summary>
        public Task<ClientInfo> GetClientInfoAsync() => Http.GetFromJsonAsync<ClientInfo>(Tenant + "client");
    }

    public class Auth0User
    {
    }

    public class ClientInfo
    {
        public List<Strategy> strategies { get; set; }
    }

    public class Strategy
    {
        public string name { get; set; }

        public List<Connection> connections { get; set; }
    }

    public class Connection
    {
        public string name { get; set; }
    }
}
