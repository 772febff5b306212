// Stand-in for the app's account server (stubs/Server): what a signed-in user's devices pull.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    internal sealed partial class AccountCommands
    {
        /// <summary>
        /// The server grants no paid plan: every account is on a trial of this length from sign-up.
        /// </summary>
        private static readonly TimeSpan TrialLength = TimeSpan.FromDays(30);

        private const long TrialStorage = 1L << 30;

        private const int EventsPage = 200;

        /// <summary>
        /// The client's EntityType numbers of the events the server writes itself.
        /// </summary>
        private const int ProfileEntity = 1;

        /// <summary>
        /// The invitations to the user that wait for an answer.
        /// </summary>
        private JsonObject Invites(JsonObject b)
        {
            var email = FindSession(b).Email;
            var received = new JsonArray();
            foreach (var invitation in db.Table<Invitation>().Where(x => x.ToEmail == email && x.Response == null))
            {
                var from = FindAccount(invitation.FromEmail);
                received.Add(new JsonObject { ["userId"] = from.Id, ["username"] = from.FullName, ["email"] = from.Email });
            }
            return new JsonObject { ["received"] = received };
        }

        /// <summary>
        /// The user's events after the one given (those the asking device pushed left out), at
        /// most a page, with "more" when others follow; and the licence.
        /// </summary>
        private JsonObject Sync(JsonObject b)
        {
            var account = FindAccount(FindSession(b).Email);
            var after = b["after"]?.GetValue<long>() ?? 0;
            var streamId = Opt(b, "streamId");
            var events = db.Table<Event>().Where(x => x.Owner == account.Email && x.Id > after && (x.StreamId == null || x.StreamId != streamId))
                .OrderBy(x => x.Id).Take(EventsPage + 1).ToList();
            return new JsonObject
            {
                ["events"] = new JsonArray(events.Take(EventsPage).Select(x => (JsonNode) new JsonObject
                {
                    ["id"] = x.Id, ["entityType"] = x.EntityType, ["entityId"] = x.EntityId, ["keyId"] = x.KeyId, ["floatId"] = x.FloatId,
                    ["data"] = x.Data, ["author"] = x.Author, ["attachment"] = x.Attachment, ["eraseEvent"] = x.EraseEvent,
                    ["eraseChain"] = x.EraseChain, ["silent"] = x.Silent, ["created"] = x.Created.ToString("o"),
                }).ToArray()),
                ["more"] = events.Count > EventsPage,
                ["license"] = new JsonObject
                {
                    ["status"] = "trial",
                    ["expiration"] = (account.Created + TrialLength).ToString("o"),
                    ["totalStorage"] = TrialStorage,
                    ["usedStorage"] = 0,
                },
            };
        }

        /// <summary>
        /// Tells the user's devices the new name and status, as a Profile event of the server.
        /// </summary>
        private void ProfileChanged(Account account)
        {
            Append(account.Email, ProfileEntity, account.Email,
                new JsonObject { ["fullName"] = account.FullName, ["status"] = account.StatusMessage }.ToJsonString(), null);
        }

        private void Append(string owner, int entityType, string entityId, string data, string author)
        {
            db.Insert(new Event
            {
                Owner = owner, EntityType = entityType, EntityId = entityId, Data = data, Author = author, Created = DateTime.UtcNow
            });
        }
    }
}
