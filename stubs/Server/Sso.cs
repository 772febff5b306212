// Stand-in for an enterprise single sign-on provider: its domains, members and sign-in page, apart from the account tables.
using System;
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
        /// Makes the domain known and the email its member (with a new secret the first time), signed in there.
        /// </summary>
        public void Enroll(string domain, string email)
        {
            db.InsertOrReplace(new SsoDomain { Domain = domain, SignedIn = email });
            if (Member(domain, email) == null)
            {
                db.Insert(new SsoMember { Domain = domain, Email = email, Secret = Store.NewToken() });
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
