// Stand-in for the Auth0 SDK (Auth0.SDK), a sign-in service: the tenant it reaches here has no connections (no
// directory of users), so the client lists none and refuses every sign-in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Auth0.SDK
{
    public class Auth0Client
    {
        public Auth0Client(string domain, string clientId)
        {
            Domain = domain;
            ClientId = clientId;
        }

        public string Domain { get; }

        public string ClientId { get; }

        public Task<Auth0User> LoginAsync(string userName, string password, string connection, bool withRefreshToken, string scope) =>
            Task.FromException<Auth0User>(new UnauthorizedAccessException("Connection '" + connection + "' does not exist on " + Domain + "."));

        /// <summary>The client's sign-in strategies and their connections.</summary>
        public Task<ClientInfo> GetClientInfoAsync() => Task.FromResult(new ClientInfo { strategies = new List<Strategy>() });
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
