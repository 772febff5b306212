// Stand-in for the other version's server (stubs/Server): the organisation's directory (the users of one email domain
// and the groups they made) and the user's contacts (colleagues, and the users the phone book names).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    internal sealed partial class TaltazoCommands
    {
        private const int DirectoryPage = 20;

        private void AddDirectoryCommands()
        {
            commands["directory"] = (b, u, r) => Directory(b, Me(u));
            commands["contacts"] = (b, u, r) => Contacts(b, Me(u));
        }

        /// <summary>
        /// A page (from offset) of the organisation's groups then its users, or of a group's members (groupId), those
        /// whose name or email holds the search; more when another page follows. The user is not listed.
        /// </summary>
        private JsonObject Directory(JsonObject b, TaltazoUser me)
        {
            var search = "%" + Opt(b, "search") + "%";
            var groupId = int.TryParse(Opt(b, "groupId"), out var id) ? id : 0;
            var entries = new List<JsonNode>();
            if (groupId == 0)
            {
                entries.AddRange(db.Query<TaltazoGroup>("SELECT g.* FROM TaltazoGroup g JOIN TaltazoUser u ON u.Id = g.CreatedBy " +
                    "WHERE g.Kind = 'Group' AND u.Email LIKE ? AND g.Name LIKE ? ORDER BY g.Name", "%" + Domain(me), search)
                    .Select(g => new JsonObject { ["kind"] = "group", ["id"] = g.Id.ToString(), ["name"] = g.Name }));
            }
            else if (db.Find<TaltazoGroup>(groupId) is not TaltazoGroup group || group.Kind != "Group" ||
                db.Find<TaltazoUser>(group.CreatedBy)?.Email.EndsWith(Domain(me)) != true)
            {
                throw new ApiException(404, "unknown_group", "The organisation has no such group.");
            }
            var users = db.Query<TaltazoUser>("SELECT * FROM TaltazoUser WHERE Id <> ? AND " +
                (groupId == 0 ? "Email LIKE ?" : "Id IN (SELECT UserId FROM TaltazoMember WHERE GroupId = ?)") +
                " AND (FirstName || ' ' || LastName LIKE ? OR Email LIKE ?) ORDER BY FirstName, LastName",
                me.Id, groupId == 0 ? "%" + Domain(me) : groupId, search, search);
            entries.AddRange(users.Select(u => ContactJson(u, "contact")));
            var offset = b["offset"]?.GetValue<int>() ?? 0;
            return new JsonObject
            {
                ["entries"] = new JsonArray(entries.Skip(offset).Take(DirectoryPage).ToArray()),
                ["more"] = entries.Count > offset + DirectoryPage,
            };
        }

        /// <summary>
        /// The user's contacts: the colleagues, and the users whose email or phone (digits only) the phone book has.
        /// </summary>
        private JsonObject Contacts(JsonObject b, TaltazoUser me)
        {
            static string Digits(string phone) => new string((phone ?? "").Where(char.IsDigit).ToArray());
            var emails = (b["emails"] as JsonArray ?? new JsonArray()).Select(e => e.GetValue<string>().Trim().ToLowerInvariant()).ToHashSet();
            var phones = (b["phones"] as JsonArray ?? new JsonArray()).Select(p => Digits(p.GetValue<string>())).ToHashSet();
            var domain = Domain(me);
            var contacts = db.Table<TaltazoUser>().ToList().Where(u => u.Id != me.Id &&
                (u.Email.EndsWith(domain) || emails.Contains(u.Email) || (u.Phone != null && phones.Contains(Digits(u.Phone)))));
            return new JsonObject { ["contacts"] = new JsonArray(contacts.Select(u => ContactJson(u, null)).ToArray()) };
        }

        /// <summary>How the emails of the user's organisation end: "@domain".</summary>
        private static string Domain(TaltazoUser me) => "@" + me.Email.Split('@')[1];

        private static JsonNode ContactJson(TaltazoUser u, string kind) => new JsonObject
        {
            ["kind"] = kind, ["id"] = u.Id.ToString(), ["userId"] = u.Id, ["name"] = Name(u), ["email"] = u.Email, ["phone"] = u.Phone,
        };
    }
}
