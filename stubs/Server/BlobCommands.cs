// Stand-in for the app's account server (stubs/Server): the blobs of attachments, kept in DIR/blobs.
using System;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using SQLite;

namespace Server
{
    /// <summary>
    /// A stored blob and who stored it, so that a user's storage can be counted.
    /// </summary>
    internal sealed class Blob
    {
        [PrimaryKey]
        public string Id { get; set; }
        [Indexed]
        public string Owner { get; set; }
        public long Size { get; set; }
    }

    /// <summary>
    /// Runs PUT, GET and DELETE /blob/{id} for a signed-in user (header Authorization: the
    /// session token). The bytes are ciphertext the client made; the server never opens them. A
    /// blob that would take the user past the plan's storage is refused.
    /// </summary>
    internal sealed class BlobCommands
    {
        private static readonly Regex IdPattern = new Regex("^[A-Za-z0-9_-]{1,100}$");
        private readonly Store store;
        private readonly SQLiteConnection db;
        private readonly string dir;

        public BlobCommands(Store store)
        {
            this.store = store;
            db = store.Db;
            db.CreateTable<Blob>();
            dir = Path.Combine(Path.GetDirectoryName(db.DatabasePath), "blobs");
            Directory.CreateDirectory(dir);
        }

        public async Task<IResult> Put(string id, HttpRequest request)
        {
            var data = new MemoryStream();
            await request.Body.CopyToAsync(data);
            return Run(id, request, email =>
            {
                if (store.UsedStorage(email) - (db.Find<Blob>(id)?.Size ?? 0) + data.Length > AccountCommands.TotalStorage(db.Find<Account>(email), store))
                {
                    return Error(413, "storage_full", "The plan's storage is full.");
                }
                File.WriteAllBytes(Path.Combine(dir, id), data.ToArray());
                db.InsertOrReplace(new Blob { Id = id, Owner = email, Size = data.Length });
                return Results.Text("{}", "application/json");
            });
        }

        /// <summary>
        /// Frees the user's own blob (the plan's storage counts it no longer).
        /// </summary>
        public IResult Delete(string id, HttpRequest request) => Run(id, request, email =>
        {
            if (db.Find<Blob>(id)?.Owner != email)
            {
                return Error(404, "unknown_blob", "There is no blob of yours with this id.");
            }
            File.Delete(Path.Combine(dir, id));
            db.Delete<Blob>(id);
            return Results.Text("{}", "application/json");
        });

        public IResult Get(string id, HttpRequest request) => Run(id, request, email =>
            db.Find<Blob>(id) == null
                ? Error(404, "unknown_blob", "There is no blob with this id.")
                : Results.Bytes(File.ReadAllBytes(Path.Combine(dir, id)), "application/octet-stream"));

        /// <summary>
        /// Checks the id and the session, then runs the action for the user under Store.Gate.
        /// </summary>
        private IResult Run(string id, HttpRequest request, Func<string, IResult> action)
        {
            if (!IdPattern.IsMatch(id))
            {
                return Error(400, "bad_request", "The blob id must be 1 to 100 of A-Z, a-z, 0-9, _ and -.");
            }

            lock (store.Gate)
            {
                var session = db.Find<Session>(request.Headers.Authorization.ToString());
                return session == null ? Error(401, "unauthorized", "The session is unknown.") : action(session.Email);
            }
        }

        private static IResult Error(int status, string code, string message) =>
            Results.Text(new JsonObject { ["error"] = code, ["message"] = message }.ToJsonString(), "application/json", Encoding.UTF8, status);
    }
}
