using System;
using System.Linq;

namespace Chat.Core.Helpers
{
    /// <summary>
    /// The servers the app can talk to, by their fixed ids. Whichever is in use, its address is
    /// this machine's server replacement, named by the TALTAZO_SERVER_URL environment variable.
    /// </summary>
    public static class Environments
    {
        public const string ServerUrlVariable = "TALTAZO_SERVER_URL";
        public const string DefaultId = "prod";

        public static readonly ServerEnvironment[] EnvironmentList =
        {
            new ServerEnvironment("prod", "Production"),
            new ServerEnvironment("stage", "Staging"),
            new ServerEnvironment("qa", "QA"),
            new ServerEnvironment("dev", "Development"),
        };

        /// <summary>Null for an id that is not in the list.</summary>
        public static ServerEnvironment GetEnvironment(string id)
        {
            return EnvironmentList.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>The environment in use: the one chosen in the settings, else production.</summary>
        public static ServerEnvironment Current => GetEnvironment(Settings.EnvironmentId) ?? GetEnvironment(DefaultId);

        /// <summary>The server's base address; null when none is set.</summary>
        public static string ServerUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable(ServerUrlVariable);
                return string.IsNullOrEmpty(url) ? null : url;
            }
        }
    }

    public class ServerEnvironment
    {
        public ServerEnvironment(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }
}
