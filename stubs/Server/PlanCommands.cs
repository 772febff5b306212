// Stand-in for the app's account server (stubs/Server): the plans bought through the store and family-plan invitations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using SQLite;

namespace Server
{
    /// <summary>
    /// A store purchase, by its token; one account holds it.
    /// </summary>
    internal sealed class Purchase
    {
        [PrimaryKey]
        public string Token { get; set; }
        public string Email { get; set; }
        public string Sku { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>
    /// An email that the head of a family plan invited to it.
    /// </summary>
    internal sealed class FamilyInvite
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string Owner { get; set; }
        public string Email { get; set; }
        public DateTime Created { get; set; }
    }

    internal sealed partial class AccountCommands
    {
        private const int FamilySize = 5;

        /// <summary>
        /// The store's subscriptions: product id to its storage and whether it is a family plan.
        /// </summary>
        private static readonly Dictionary<string, (long Storage, bool Family)> Subscriptions = new Dictionary<string, (long, bool)>
        {
            ["chat.plus.100gb"] = (100L << 30, false),
            ["chat.plus.1tb"] = (1L << 40, false),
            ["chat.family.100gb"] = (100L << 30, true),
            ["chat.family.1tb"] = (1L << 40, true),
        };

        /// <summary>
        /// Records the plan of a store purchase once Play vouches for it (the store's signature over
        /// the purchase); a purchase another account already holds is refused.
        /// </summary>
        private JsonObject RecordPurchase(JsonObject b, HttpRequest request)
        {
            var account = FindAccount(FindSession(b).Email);
            var sku = Str(b, "sku");
            var token = Str(b, "token");
            if (!Subscriptions.ContainsKey(sku)
                || request.HttpContext.RequestServices.GetRequiredService<Play>().Check(Opt(b, "data"), Opt(b, "signature"), sku, token) == null)
            {
                throw new ApiException(402, "purchase_not_verified", "The store does not confirm this purchase.");
            }

            var held = db.Find<Purchase>(token);
            if (held != null && held.Email != account.Email)
            {
                throw new ApiException(409, "purchase_used", "This purchase belongs to another account.");
            }

            db.InsertOrReplace(new Purchase { Token = token, Email = account.Email, Sku = sku, Created = held?.Created ?? DateTime.UtcNow });
            account.Plan = sku;
            account.PlanExpires = (held?.Created ?? DateTime.UtcNow).AddMonths(1);
            db.Update(account);
            return new JsonObject { ["plan"] = sku };
        }

        /// <summary>
        /// The licence that sync reports: the bought plan or the enterprise's while paid, else the trial.
        /// </summary>
        private JsonObject License(Account account)
        {
            var paid = account.Plan != null && account.PlanExpires > DateTime.UtcNow;
            var bought = paid && Subscriptions.TryGetValue(account.Plan, out var plan) ? plan : ((long, bool)?) null;
            var family = bought?.Item2 == true;
            return new JsonObject
            {
                ["status"] = paid ? "paid" : "trial",
                ["plan"] = !paid ? null : bought == null ? account.Plan : family ? "family" : "plus",
                ["expiration"] = (paid ? account.PlanExpires : account.Created + TrialLength).ToString("o"),
                ["totalStorage"] = TotalStorage(account, store),
                ["usedStorage"] = store.UsedStorage(account.Email),
                ["familyHead"] = family,
                ["availableInvites"] = family ? FamilySize - db.Table<FamilyInvite>().Count(x => x.Owner == account.Email) : 0,
            };
        }

        /// <summary>
        /// The blob storage of the account's plan: its subscription's, or the trial's.
        /// </summary>
        internal static long TotalStorage(Account account, Store store) =>
            account.Plan != null && account.PlanExpires > DateTime.UtcNow && Subscriptions.TryGetValue(account.Plan, out var plan) ? plan.Storage : store.PlanStorage;

        private Account FamilyHead(JsonObject b)
        {
            var account = FindAccount(FindSession(b).Email);
            if (License(account)["familyHead"].GetValue<bool>() != true)
            {
                throw new ApiException(403, "not_family_head", "Only the holder of a family plan can invite to it.");
            }

            return account;
        }

        /// <summary>
        /// The emails invited to the user's family plan and the invitations left.
        /// </summary>
        private JsonObject FamilyMembers(JsonObject b)
        {
            var account = FamilyHead(b);
            var invites = db.Table<FamilyInvite>().Where(x => x.Owner == account.Email).OrderBy(x => x.Id).ToList();
            return new JsonObject
            {
                ["available"] = FamilySize - invites.Count,
                ["members"] = new JsonArray(invites.Select(x => (JsonNode) new JsonObject
                {
                    ["email"] = x.Email, ["name"] = db.Find<Account>(x.Email)?.FullName,
                }).ToArray()),
            };
        }

        /// <summary>
        /// Invites the email to the user's family plan while invitations are left, and mails it.
        /// </summary>
        private JsonObject InviteToFamily(JsonObject b)
        {
            var account = FamilyHead(b);
            var email = Email(b);
            var invites = db.Table<FamilyInvite>().Where(x => x.Owner == account.Email).ToList();
            if (email == account.Email || invites.Any(x => x.Email == email))
            {
                throw new ApiException(409, "already_invited", $"{email} is already in your family plan.");
            }

            if (invites.Count >= FamilySize)
            {
                throw new ApiException(403, "no_invites_left", "Your family plan has no invitations left.");
            }

            db.Insert(new FamilyInvite { Owner = account.Email, Email = email, Created = DateTime.UtcNow });
            outbox.Add("familyInvite", email, null, account.Email);
            return FamilyMembers(b);
        }

        /// <summary>
        /// Takes the email off the user's family plan, which frees its invitation.
        /// </summary>
        private JsonObject RemoveFromFamily(JsonObject b)
        {
            var account = FamilyHead(b);
            var email = Email(b);
            db.Execute("DELETE FROM FamilyInvite WHERE Owner = ? AND Email = ?", account.Email, email);
            return FamilyMembers(b);
        }
    }
}
