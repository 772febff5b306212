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
        /// The user's profile and licence as the server holds them.
        /// </summary>
        private JsonObject Sync(JsonObject b)
        {
            var account = FindAccount(FindSession(b).Email);
            return new JsonObject
            {
                ["profile"] = new JsonObject { ["fullName"] = account.FullName, ["status"] = account.StatusMessage },
                ["license"] = new JsonObject
                {
                    ["status"] = "trial",
                    ["expiration"] = (account.Created + TrialLength).ToString("o"),
                    ["totalStorage"] = TrialStorage,
                    ["usedStorage"] = 0,
                },
            };
        }
    }
}
