// Stand-in for an enterprise single sign-on provider: its domains, members and sign-in page, apart from the account tables;
// and for the other version's Auth0 tenant, whose "ad" strategy lists the domains whose members have a directory password.
using System;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using SQLite;

namespace Server
{
    /// <summary>
    /// A known domain and the member signed in at the provider for it.
    /// </summary>
    internal sealed class SsoDomain
    {
        [PrimaryKey]
        public string Domain { get; set; }
        public string SignedIn { get; set; }
    }

    internal sealed class SsoMember
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string Domain { get; set; }
        public string Email { get; set; }
        public string Secret { get; set; }
        /// <summary>The hash of the member's password in the domain's directory (Auth0's "ad" connection); null when none.</summary>
        public string DirectoryPassword { get; set; }
    }

    internal sealed class SsoSession
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Email { get; set; }
        public string Domain { get; set; }
        public DateTime Expires { get; set; }
    }

    internal sealed class Sso
    {
        private static readonly TimeSpan SessionLife = TimeSpan.FromMinutes(10);
        private readonly Store store;
        private readonly SQLiteConnection db;

        public Sso(Store store)
        {
            this.store = store;
            db = store.Db;
            db.CreateTable<SsoDomain>();
            db.CreateTable<SsoMember>();
            db.CreateTable<SsoSession>();
        }

        public bool Knows(string domain) => db.Find<SsoDomain>(domain) != null;

        public bool IsLive(string sessionId, string email, string domain)
        {
            var session = sessionId == null ? null : db.Find<SsoSession>(sessionId);
            return session != null && session.Email == email && session.Domain == domain && session.Expires > DateTime.UtcNow;
        }

        /// <summary>
        /// Makes the domain known and the email its member (with a new secret the first time), signed in there;
        /// a directory password puts the member in the domain's directory.
        /// </summary>
        public void Enroll(string domain, string email, string directoryPassword = null)
        {
            db.InsertOrReplace(new SsoDomain { Domain = domain, SignedIn = email });
            if (Member(domain, email) == null)
            {
                db.Insert(new SsoMember { Domain = domain, Email = email, Secret = Store.NewToken() });
            }
            if (directoryPassword != null)
            {
                db.Execute("UPDATE SsoMember SET DirectoryPassword = ? WHERE Domain = ? AND Email = ?", Store.Hash(directoryPassword), domain, email);
            }
        }

        /// <summary>
        /// The Auth0 tenant's client info: the "ad" strategy with a connection for each domain that has a directory.
        /// </summary>
        public IResult ClientInfo()
        {
            var connections = new JsonArray();
            lock (store.Gate)
            {
                foreach (var domain in db.Table<SsoMember>().Where(m => m.DirectoryPassword != null).Select(m => m.Domain).Distinct().ToList())
                {
                    connections.Add(new JsonObject { ["name"] = domain });
                }
            }
            var info = new JsonObject { ["strategies"] = new JsonArray(new JsonObject { ["name"] = "ad", ["connections"] = connections }) };
            return Results.Text(info.ToJsonString(), "application/json");
        }

        /// <summary>
        /// The Auth0 tenant's sign-in: a member of the connection's directory with its password.
        /// </summary>
        public IResult DirectoryLogin(JsonObject b)
        {
            lock (store.Gate)
            {
                var member = Member((string)b?["connection"], ((string)b?["username"])?.Trim().ToLowerInvariant());
                return member?.DirectoryPassword != null && member.DirectoryPassword == Store.Hash((string)b["password"] ?? "")
                    ? Results.Text(new JsonObject { ["email"] = member.Email }.ToJsonString(), "application/json")
                    : Results.Text("Wrong email or password.", "text/plain", Encoding.UTF8, 401);
            }
        }

        /// <summary>
        /// The provider's sign-in page: a script that hands the signed-in member and a new SSO session to the app.
        /// </summary>
        public IResult LoginPage(string domain)
        {
            domain = domain.ToLowerInvariant();
            JsonObject token;
            lock (store.Gate)
            {
                var known = db.Find<SsoDomain>(domain);
                if (known == null)
                {
                    return Results.Text("<html><body>Unknown domain.</body></html>", "text/html", Encoding.UTF8, 404);
                }

                var member = known.SignedIn == null ? null : Member(domain, known.SignedIn);
                if (member == null)
                {
                    token = new JsonObject { ["result"] = "error", ["message"] = $"No one is signed in at {domain}." };
                }
                else
                {
                    var session = new SsoSession { Id = Store.NewToken(), Email = member.Email, Domain = domain, Expires = DateTime.UtcNow + SessionLife };
                    db.Insert(session);
                    token = new JsonObject
                    {
                        ["result"] = "success",
                        ["message"] = "",
                        ["email"] = member.Email,
                        ["password"] = member.Secret,
                        ["provider_name"] = domain,
                        ["session_id"] = session.Id,
                    };
                }
            }

            // The default encoder escapes <, > and &, so the JSON cannot close the script.
            var html = $"<html><head><title>{HtmlEncoder.Default.Encode(domain)}</title></head><body><script>var token = {token.ToJsonString()};</script></body></html>";
            return Results.Text(html, "text/html", Encoding.UTF8);
        }

        private SsoMember Member(string domain, string email) =>
            db.Table<SsoMember>().Where(m => m.Domain == domain && m.Email == email).FirstOrDefault();
    }
}
