// Stand-in for the app's account server (stubs/Server): what a signed-in user's devices pull.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    internal sealed partial class AccountCommands
    {
        /// <summary>
        /// Every account is on a trial of this length from sign-up until it joins an enterprise.
        /// </summary>
        private static readonly TimeSpan TrialLength = TimeSpan.FromDays(30);

        private const int EventsPage = 200;

        /// <summary>
        /// The client's EntityType numbers of the events the server writes itself.
        /// </summary>
        private const int ProfileEntity = 1, ContactEntity = 2, InvitationEntity = 3, PopupEntity = 9;

        /// <summary>
        /// The client's EntityType of a message, a record the server relays and pushes to its recipients.
        /// </summary>
        private const int MessageEntity = 6;

        /// <summary>
        /// The client's ContactStatus of an accepted contact (0 is invited).
        /// </summary>
        private const int AcceptedStatus = 2;

        /// <summary>
        /// The invitations to and from the user that wait for an answer.
        /// </summary>
        private JsonObject Invites(JsonObject b)
        {
            var email = FindSession(b).Email;
            var received = db.Table<Invitation>().Where(x => x.ToEmail == email && x.Response == null).ToList();
            var sent = db.Table<Invitation>().Where(x => x.FromEmail == email && x.Response == null).ToList();
            return new JsonObject
            {
                ["received"] = new JsonArray(received.Select(x => (JsonNode) InviterJson(FindAccount(x.FromEmail))).ToArray()),
                ["sent"] = new JsonArray(sent.Select(x => (JsonNode) new JsonObject
                {
                    ["userId"] = db.Find<Account>(x.ToEmail)?.Id ?? 0, ["username"] = Entry(email, x.ToEmail).Name ?? x.ToEmail, ["email"] = x.ToEmail,
                }).ToArray()),
            };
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
                ["enforcements"] = Enforcements(account),
                ["license"] = License(account),
            };
        }

        /// <summary>
        /// Tells the user's devices, and those of each user who accepted them as a contact, the new
        /// name and status, as a Profile event of the server.
        /// </summary>
        private void ProfileChanged(Account account)
        {
            var profile = new JsonObject { ["fullName"] = account.FullName, ["status"] = account.StatusMessage, ["picture"] = account.Picture };
            var owners = db.Table<ContactEntry>().Where(x => x.Email == account.Email && x.Status == AcceptedStatus).ToList().Select(x => x.Owner);
            foreach (var owner in owners.Prepend(account.Email).Distinct())
            {
                Append(owner, ProfileEntity, account.Email, profile);
            }
        }

        /// <summary>
        /// Appends an event of the server (plain JSON, no author) to the owner's stream.
        /// </summary>
        private void Append(string owner, int entityType, string entityId, JsonObject data, string floatId = null)
        {
            db.Insert(new Event
            {
                Owner = owner, EntityType = entityType, EntityId = entityId, FloatId = floatId, Data = data.ToJsonString(), Created = DateTime.UtcNow
            });
        }
    }
}
