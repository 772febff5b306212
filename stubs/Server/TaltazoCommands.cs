// Stand-in for the other version's server (stubs/Server): its accounts, sessions, profiles, away messages, log uploads,
// web pages and live events (a WebSocket), under /taltazo/ beside DraneNex's routes, in the same database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SQLite;

namespace Server
{
    /// <summary>
    /// A user of the other version; the password is kept only as a salted PBKDF2 hash (none for a user that an
    /// organisation's single sign-on made).
    /// </summary>
    internal sealed class TaltazoUser
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Unique]
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public byte[] Picture { get; set; }
        /// <summary>The key of the picture among the files, for the other user's list of conversations.</summary>
        public string PictureKey { get; set; }
        public string Salt { get; set; }
        public string PasswordHash { get; set; }
        public bool AwayEnabled { get; set; }
        public string AwayText { get; set; }
        public bool AwayDaily { get; set; }
        public DateTime AwayStart { get; set; }
        public DateTime AwayEnd { get; set; }
        public bool Escalate { get; set; }
        public int EscalationUserId { get; set; }
    }

    internal sealed class TaltazoSession
    {
        [PrimaryKey]
        public string Token { get; set; }
        [Indexed]
        public int UserId { get; set; }
    }

    /// <summary>
    /// A password reset mailed to the user, until its page sets the new password.
    /// </summary>
    internal sealed class TaltazoReset
    {
        [PrimaryKey]
        public string Token { get; set; }
        public int UserId { get; set; }
        public DateTime Expires { get; set; }
    }

    /// <summary>
    /// Runs POST /taltazo/{name} (JSON; the session in "Authorization: Bearer TOKEN"), the pages under /taltazo/ and
    /// the WebSocket /taltazo/socket, whose first frame {"type":"auth","token":T} names the session; the server then
    /// sends {"type":"ready"} and pushes each event of the user as {"type":...} to all the user's phones (Push).
    /// </summary>
    internal sealed partial class TaltazoCommands
    {
        private const string SupportAddress = "support@taltazo.example";
        private static readonly TimeSpan ResetLife = TimeSpan.FromHours(1);
        private static readonly Dictionary<string, (string Title, string Text)> Pages = new Dictionary<string, (string, string)>
        {
            ["help&about"] = ("Help & About", "Messages, calls and notifications for your organisation. Write to " + SupportAddress + " for help."),
            ["terms"] = ("Terms of Use", "Use the app for your organisation's work only, keep your password to yourself and sign out of shared phones."),
        };

        private readonly Store store;
        private readonly SQLiteConnection db;
        private readonly Sso sso;
        private readonly Outbox outbox;
        private readonly Dictionary<string, Func<JsonObject, TaltazoUser, HttpRequest, JsonObject>> commands;
        private readonly Dictionary<int, List<WebSocket>> sockets = new Dictionary<int, List<WebSocket>>();

        public TaltazoCommands(Store store, Sso sso, Outbox outbox)
        {
            this.store = store;
            db = store.Db;
            this.sso = sso;
            this.outbox = outbox;
            db.CreateTable<TaltazoUser>();
            db.CreateTable<TaltazoSession>();
            db.CreateTable<TaltazoReset>();
            // Those that take no session; the others answer 401 without one.
            commands = new Dictionary<string, Func<JsonObject, TaltazoUser, HttpRequest, JsonObject>>
            {
                ["register"] = (b, u, r) => Register(b),
                ["login"] = (b, u, r) => Login(b),
                ["sso"] = Sso,
                ["resetPassword"] = ResetPassword,
                ["log"] = (b, u, r) => Log(b, u),
                ["profile"] = (b, u, r) => UserJson(Me(u)),
                ["saveProfile"] = (b, u, r) => SaveProfile(b, Me(u)),
                ["away"] = (b, u, r) => Away(Me(u)),
                ["saveAway"] = (b, u, r) => SaveAway(b, Me(u)),
            };
            AddChatCommands();
            AddDirectoryCommands();
            AddCalls();
        }

        public static void Map(WebApplication app)
        {
            app.UseWebSockets();
            app.MapPost("/taltazo/{name}", (string name, HttpRequest request, TaltazoCommands t) => t.Answer(name, request));
            app.MapGet("/taltazo/page/{name}", (string name) =>
                Pages.TryGetValue(name, out var page) ? Html(page.Title, page.Text) : Results.NotFound());
            app.MapGet("/taltazo/sso/{domain}", (string domain, TaltazoCommands t) => t.SsoPage(domain.ToLowerInvariant()));
            app.MapGet("/taltazo/reset/{token}", (string token) => Html("New password",
                "<form method=\"post\"><input type=\"password\" name=\"password\"><button>Set the password</button></form>"));
            app.MapPost("/taltazo/reset/{token}", (string token, HttpRequest request, TaltazoCommands t) => t.SetPassword(token, request));
            app.Map("/taltazo/socket", (HttpContext context, TaltazoCommands t) => t.Socket(context));
            MapChat(app);
            MapCalls(app);
        }

        /// <summary>
        /// Sends the event to each of the user's phones that is connected now.
        /// </summary>
        public void Push(int userId, JsonObject message)
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
            List<WebSocket> open;
            lock (sockets)
            {
                open = sockets.TryGetValue(userId, out var list) ? list.ToList() : new List<WebSocket>();
            }
            foreach (var socket in open)
            {
                lock (socket)
                {
                    try
                    {
                        socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    }
                    catch (AggregateException)
                    {
                        // The phone went away; its loop drops the socket.
                    }
                }
            }
        }

        private async Task<IResult> Answer(string name, HttpRequest request, Func<JsonObject, TaltazoUser, HttpRequest, JsonObject> command = null)
        {
            int status = 200;
            JsonObject answer;
            try
            {
                var body = await JsonNode.ParseAsync(request.Body) as JsonObject ?? throw BadRequest("The body must be a JSON object.");
                if (command == null && !commands.TryGetValue(name, out command))
                {
                    throw new ApiException(404, "unknown_command", $"There is no command {name}.");
                }
                var header = request.Headers.Authorization.ToString();
                lock (store.Gate)
                {
                    var session = header.StartsWith("Bearer ") ? db.Find<TaltazoSession>(header.Substring(7)) : null;
                    answer = command(body, session == null ? null : db.Find<TaltazoUser>(session.UserId), request);
                }
            }
            catch (ApiException e)
            {
                status = e.Status;
                answer = new JsonObject { ["error"] = e.Code, ["message"] = e.Message };
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                status = 400;
                answer = new JsonObject { ["error"] = "bad_request", ["message"] = e.Message };
            }

            SendQueued();
            return Results.Text(answer.ToJsonString(), "application/json", Encoding.UTF8, status);
        }

        private JsonObject Register(JsonObject b)
        {
            var email = Email(b);
            if (db.Table<TaltazoUser>().Where(u => u.Email == email).Count() > 0)
            {
                throw new ApiException(409, "email_taken", "An account with this email exists already.");
            }
            var user = new TaltazoUser { Email = email, FirstName = Str(b, "firstName"), LastName = Str(b, "lastName") };
            SetHash(user, Password(Str(b, "password")));
            db.Insert(user);
            return SignedIn(user);
        }

        private JsonObject Login(JsonObject b)
        {
            var email = Email(b);
            var user = db.Table<TaltazoUser>().Where(u => u.Email == email).FirstOrDefault();
            if (user?.PasswordHash == null || !CryptographicOperations.FixedTimeEquals(Hash(Str(b, "password"), user.Salt), Convert.FromBase64String(user.PasswordHash)))
            {
                throw new ApiException(401, "wrong_password", "The email or password is wrong.");
            }
            return SignedIn(user);
        }

        /// <summary>
        /// The organisation of the email's domain: its name and the page that signs its members in.
        /// </summary>
        private JsonObject Sso(JsonObject b, TaltazoUser me, HttpRequest request)
        {
            var domain = Email(b).Split('@')[1];
            if (!sso.Knows(domain))
            {
                throw new ApiException(404, "unknown_domain", $"No single sign-on is known for {domain}.");
            }
            return new JsonObject { ["organization"] = domain, ["url"] = $"{Root(request)}/taltazo/sso/{Uri.EscapeDataString(domain)}" };
        }

        /// <summary>
        /// The page the organisation's single sign-on ends on: the member signed in at the provider (Sso.cs) gets a
        /// session, whose token the page holds in its element jwtToken; the member's first sign-in makes the user.
        /// </summary>
        private IResult SsoPage(string domain)
        {
            lock (store.Gate)
            {
                var email = db.Find<SsoDomain>(domain)?.SignedIn;
                if (email == null)
                {
                    return Html(domain, $"No one is signed in at {WebUtility.HtmlEncode(domain)}.");
                }
                var user = db.Table<TaltazoUser>().Where(u => u.Email == email).FirstOrDefault();
                if (user == null)
                {
                    user = new TaltazoUser { Email = email, FirstName = email.Split('@')[0], LastName = "" };
                    db.Insert(user);
                }
                var token = SignedIn(user)["token"].GetValue<string>();
                return Html(domain, $"Signed in as {WebUtility.HtmlEncode(email)}.<input type=\"hidden\" id=\"jwtToken\" value=\"{token}\">");
            }
        }

        /// <summary>
        /// Mails a link to the page that sets a new password, when the email has an account (the answer is the same
        /// either way).
        /// </summary>
        private JsonObject ResetPassword(JsonObject b, TaltazoUser me, HttpRequest request)
        {
            var email = Email(b);
            var user = db.Table<TaltazoUser>().Where(u => u.Email == email).FirstOrDefault();
            if (user != null)
            {
                var reset = new TaltazoReset { Token = Store.NewToken(), UserId = user.Id, Expires = DateTime.UtcNow + ResetLife };
                db.Insert(reset);
                outbox.Add("email", email, $"{Root(request)}/taltazo/reset/{reset.Token}");
            }
            return new JsonObject();
        }

        /// <summary>
        /// The reset page's form: the new password ends every session of the user, whose phones hear "signedOut".
        /// </summary>
        private async Task<IResult> SetPassword(string token, HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            int userId;
            lock (store.Gate)
            {
                var reset = db.Find<TaltazoReset>(token);
                if (reset == null || reset.Expires < DateTime.UtcNow)
                {
                    return Html("New password", "This link has expired.");
                }
                var user = db.Find<TaltazoUser>(reset.UserId);
                try
                {
                    SetHash(user, Password(form["password"]));
                }
                catch (ApiException e)
                {
                    return Html("New password", e.Message);
                }
                db.Update(user);
                db.Delete(reset);
                db.Execute("DELETE FROM TaltazoSession WHERE UserId = ?", user.Id);
                userId = user.Id;
            }
            Push(userId, new JsonObject { ["type"] = "signedOut" });
            return Html("New password", "Your password is set. Sign in with it in the app.");
        }

        /// <summary>
        /// Keeps the log sent (signed in or not) for support, under the name it answers.
        /// </summary>
        private JsonObject Log(JsonObject b, TaltazoUser me)
        {
            var name = Store.NewToken().Substring(0, 8);
            outbox.Add("log", SupportAddress, Opt(b, "log") ?? "", $"{me?.Email ?? "a phone"} ({name}, {Opt(b, "reason")})");
            return new JsonObject { ["name"] = name };
        }

        private JsonObject SaveProfile(JsonObject b, TaltazoUser user)
        {
            user.FirstName = Str(b, "firstName");
            user.LastName = Str(b, "lastName");
            user.Phone = Opt(b, "phone");
            if (Opt(b, "picture") is string picture)
            {
                user.Picture = Convert.FromBase64String(picture);
                db.Insert(new TaltazoFile { Key = user.PictureKey = Store.NewToken(), OwnerId = user.Id, Data = user.Picture });
            }
            db.Update(user);
            return UserJson(user);
        }

        /// <summary>
        /// The away message, and the colleagues (same email domain) that urgent messages can escalate to.
        /// </summary>
        private JsonObject Away(TaltazoUser user)
        {
            var domain = "%@" + user.Email.Split('@')[1];
            var colleagues = db.Query<TaltazoUser>("SELECT * FROM TaltazoUser WHERE Email LIKE ? AND Id <> ? ORDER BY FirstName, LastName", domain, user.Id);
            return new JsonObject
            {
                ["enabled"] = user.AwayEnabled,
                ["text"] = user.AwayText,
                ["daily"] = user.AwayDaily,
                ["start"] = user.AwayEnd == default ? null : JsonValue.Create(user.AwayStart),
                ["end"] = user.AwayEnd == default ? null : JsonValue.Create(user.AwayEnd),
                ["escalate"] = user.Escalate,
                ["escalationUserId"] = user.EscalationUserId,
                ["contacts"] = new JsonArray(colleagues.Select(c => (JsonNode)new JsonObject { ["userId"] = c.Id, ["name"] = Name(c) }).ToArray()),
            };
        }

        /// <summary>
        /// Refuses one that ends before it starts, or a daily one that ends when it starts.
        /// </summary>
        private JsonObject SaveAway(JsonObject b, TaltazoUser user)
        {
            var start = b["start"].GetValue<DateTime>();
            var end = b["end"].GetValue<DateTime>();
            var daily = b["daily"]?.GetValue<bool>() ?? false;
            if (daily ? start.TimeOfDay == end.TimeOfDay : end <= start)
            {
                throw BadRequest("The away message has to end after it starts.");
            }
            user.AwayEnabled = b["enabled"]?.GetValue<bool>() ?? false;
            user.AwayText = Opt(b, "text");
            user.AwayDaily = daily;
            user.AwayStart = start;
            user.AwayEnd = end;
            user.Escalate = b["escalate"]?.GetValue<bool>() ?? false;
            user.EscalationUserId = b["escalationUserId"]?.GetValue<int>() ?? 0;
            db.Update(user);
            return new JsonObject();
        }

        private async Task Socket(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            // The server's stop ends the wait for the phone's frames.
            var stopping = context.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
            var hello = JsonNode.Parse(await Receive(socket, stopping) ?? "{}") as JsonObject;
            TaltazoSession session;
            lock (store.Gate)
            {
                session = hello?["type"]?.GetValue<string>() == "auth" ? db.Find<TaltazoSession>(hello["token"]?.GetValue<string>() ?? "") : null;
            }
            if (session == null)
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes("{\"type\":\"signedOut\"}"), WebSocketMessageType.Text, true, CancellationToken.None);
                await socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "signed_out", CancellationToken.None);
                return;
            }
            lock (sockets)
            {
                if (!sockets.TryGetValue(session.UserId, out var list))
                {
                    sockets[session.UserId] = list = new List<WebSocket>();
                }
                list.Add(socket);
            }
            try
            {
                Push(session.UserId, new JsonObject { ["type"] = "ready" });
                RingAgain(session.UserId);
                // The phones send nothing after their credentials yet; the loop waits for the close.
                while (await Receive(socket, stopping) != null)
                {
                }
            }
            finally
            {
                lock (sockets)
                {
                    sockets[session.UserId].Remove(socket);
                }
            }
        }

        /// <summary>
        /// The next text frame; null once the phone closes or goes away, or the server stops.
        /// </summary>
        private static async Task<string> Receive(WebSocket socket, CancellationToken stopping)
        {
            var buffer = new byte[4096];
            using var text = new MemoryStream();
            try
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, stopping);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    text.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
                return null;
            }
            return Encoding.UTF8.GetString(text.ToArray());
        }

        private JsonObject SignedIn(TaltazoUser user)
        {
            var session = new TaltazoSession { Token = Store.NewToken(), UserId = user.Id };
            db.Insert(session);
            return new JsonObject { ["token"] = session.Token, ["user"] = UserJson(user) };
        }

        private static JsonObject UserJson(TaltazoUser user) => new JsonObject
        {
            ["id"] = user.Id,
            ["email"] = user.Email,
            ["firstName"] = user.FirstName,
            ["lastName"] = user.LastName,
            ["phone"] = user.Phone,
            ["picture"] = user.Picture == null ? null : Convert.ToBase64String(user.Picture),
        };

        private static string Name(TaltazoUser user) => (user.FirstName + " " + user.LastName).Trim();

        private static TaltazoUser Me(TaltazoUser user) => user ?? throw new ApiException(401, "signed_out", "Sign in again.");

        private static void SetHash(TaltazoUser user, string password)
        {
            user.Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            user.PasswordHash = Convert.ToBase64String(Hash(password, user.Salt));
        }

        private static byte[] Hash(string password, string salt) =>
            Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 100000, HashAlgorithmName.SHA256, 32);

        private static string Password(string password) =>
            password?.Length >= 8 ? password : throw BadRequest("The password needs at least 8 characters.");

        private static string Email(JsonObject b)
        {
            var email = Str(b, "email").Trim().ToLowerInvariant();
            return email.IndexOf('@') > 0 && email.IndexOf('@') < email.Length - 1 ? email : throw BadRequest($"{email} is not an email address.");
        }

        private static string Opt(JsonObject b, string name) => b[name]?.GetValue<string>();

        private static string Str(JsonObject b, string name) =>
            string.IsNullOrWhiteSpace(Opt(b, name)) ? throw BadRequest($"{name} is missing.") : Opt(b, name).Trim();

        private static string Root(HttpRequest request) => $"{request.Scheme}://{request.Host}";

        private static IResult Html(string title, string body) => Results.Text(
            $"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1><p>{body}</p></body></html>",
            "text/html", Encoding.UTF8);

        private static ApiException BadRequest(string message) => new ApiException(400, "bad_request", message);
    }
}
