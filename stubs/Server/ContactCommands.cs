// Stand-in for the app's account server (stubs/Server): contacts, invitations, shared records, popups and enterprise invitations.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    internal sealed partial class AccountCommands
    {
        /// <summary>
        /// Appends each record to the stream of every email it is shared with, all or nothing, and
        /// answers per record the Id of its event in the user's own stream, else of its first.
        /// </summary>
        private JsonObject Push(JsonObject b)
        {
            var email = FindSession(b).Email;
            var streamId = Opt(b, "streamId");
            var batches = (b["records"] as JsonArray ?? throw BadRequest("records is missing.")).Select(node =>
            {
                var r = node as JsonObject ?? throw BadRequest("Each record must be an object.");
                var shareWith = (r["shareWith"] as JsonArray ?? new JsonArray()).Select(x =>
                    x is JsonValue value && value.TryGetValue(out string to) ? to.ToLowerInvariant() : throw BadRequest("shareWith must hold emails.")).Distinct().ToList();
                if (shareWith.Count == 0)
                {
                    throw BadRequest("shareWith is missing.");
                }

                // A group's members need not be each other's contacts, so any account may be named.
                var stranger = shareWith.FirstOrDefault(x => db.Find<Account>(x) == null);
                if (stranger != null)
                {
                    throw new ApiException(404, "unknown_account", $"{stranger} has no account.");
                }

                var record = new Event
                {
                    Author = email, StreamId = streamId, EntityType = Int(r, "entityType"), EntityId = Opt(r, "entityId"), KeyId = Opt(r, "keyId"),
                    FloatId = Opt(r, "floatId"), Data = Opt(r, "data"), Attachment = Opt(r, "attachment"), EraseEvent = Val<long>(r, "eraseEvent"),
                    EraseChain = Val<bool>(r, "eraseChain"), Silent = Val<bool>(r, "silent"), Created = DateTime.UtcNow,
                };
                // The user's own copy first, as its Id answers for the record.
                return shareWith.OrderBy(x => x != email).Select(record.CopyFor).ToList();
            }).ToList();
            db.InsertAll(batches.SelectMany(x => x));
            foreach (var message in batches.SelectMany(x => x).Where(x => x.Owner != email && x.EntityType == MessageEntity))
            {
                Notify(message.Owner, "event", message.KeyId, message.Silent);
            }
            return new JsonObject { ["eventIds"] = new JsonArray(batches.Select(x => (JsonNode) x[0].Id).ToArray()) };
        }

        /// <summary>
        /// Adds or updates the user's contact for the email and (re-)sends the invitation.
        /// </summary>
        private JsonObject Invite(JsonObject b)
        {
            var user = FindAccount(FindSession(b).Email);
            var email = Email(b);
            if (email == user.Email)
            {
                throw BadRequest("You cannot invite yourself.");
            }

            var accepted = AreContacts(user.Email, email);
            var entry = Entry(user.Email, email, Blank(Opt(b, "contactId")));
            // Invited waits for the user of the email; Pending for the email to get an account.
            entry.Status = accepted ? AcceptedStatus : db.Find<Account>(email) != null ? 0 : 1;
            Save(entry, b);
            if (!accepted && db.Table<Invitation>().Where(x => x.FromEmail == user.Email && x.ToEmail == email && x.Response == null).Count() == 0)
            {
                db.Insert(new Invitation { ToEmail = email, FromEmail = user.Email, Created = DateTime.UtcNow });
            }

            outbox.Add("invite", email, null, user.Email);
            InvitationsChanged(email, user);
            if (!accepted)
            {
                Notify(email, "invitation", user.Email);
            }
            return new JsonObject { ["contactId"] = entry.Id };
        }

        private JsonObject SaveContact(JsonObject b)
        {
            Save(FindEntry(b), b);
            return new JsonObject();
        }

        /// <summary>
        /// Deletes the contact and withdraws the user's pending invitation to its email.
        /// </summary>
        private JsonObject DeleteContact(JsonObject b)
        {
            var entry = FindEntry(b);
            db.Delete(entry);
            if (db.Table<Invitation>().Delete(x => x.FromEmail == entry.Owner && x.ToEmail == entry.Email && x.Response == null) > 0)
            {
                InvitationsChanged(entry.Email, FindAccount(entry.Owner));
            }

            ContactChanged(entry, true);
            return new JsonObject();
        }

        /// <summary>
        /// Accepting makes the inviter and the user each other's accepted contacts; declining only answers the invitation.
        /// </summary>
        private JsonObject RespondInvite(JsonObject b)
        {
            var user = FindAccount(FindSession(b).Email);
            var userId = Int(b, "userId");
            var response = Str(b, "response");
            if (response != "accepted" && response != "declined")
            {
                throw BadRequest("response must be accepted or declined.");
            }

            var inviter = db.Table<Account>().Where(x => x.Id == userId).FirstOrDefault();
            var from = inviter?.Email;
            var invitation = db.Table<Invitation>().Where(x => x.FromEmail == from && x.ToEmail == user.Email && x.Response == null).FirstOrDefault()
                ?? throw new ApiException(404, "unknown_invitation", "No invitation from this user is waiting.");
            invitation.Response = response;
            db.Update(invitation);
            if (response == "accepted")
            {
                Befriend(inviter.Email, user);
                Befriend(user.Email, inviter);
                Notify(inviter.Email, "invitation accepted", user.Email);
            }

            InvitationsChanged(user.Email, inviter);
            return new JsonObject();
        }

        private JsonObject EnterpriseInvites(JsonObject b)
        {
            var email = FindSession(b).Email;
            var invites = db.Table<EnterpriseInvite>().Where(x => x.Email == email && x.Response == null).ToList();
            return new JsonObject
            {
                ["invites"] = new JsonArray(invites.Select(x => (JsonNode) new JsonObject { ["domain"] = x.Domain, ["companyName"] = x.CompanyName }).ToArray()),
            };
        }

        /// <summary>
        /// "yes" with the e-mailed code puts the account on the enterprise plan for a year; "no" declines.
        /// </summary>
        private JsonObject RespondEnterpriseInvite(JsonObject b)
        {
            var invite = FindEnterpriseInvite(b);
            var response = Str(b, "response");
            if (response == "yes")
            {
                if (Opt(b, "code") != invite.Code)
                {
                    throw WrongCode();
                }

                var account = FindAccount(invite.Email);
                account.Plan = "enterprise";
                account.PlanExpires = DateTime.UtcNow.AddYears(1);
                db.Update(account);
            }
            else if (response != "no")
            {
                throw BadRequest("response must be yes or no.");
            }

            invite.Response = response;
            db.Update(invite);
            // Answered: its popup no longer waits for the user's other phones.
            db.Execute("delete from Event where Owner = ? and EntityType = ? and EntityId = ?", invite.Email, PopupEntity, invite.Domain);
            return new JsonObject();
        }

        private JsonObject RequestEnterpriseInvite(JsonObject b)
        {
            MailCode(FindEnterpriseInvite(b));
            return new JsonObject();
        }

        private JsonObject Popup(JsonObject b)
        {
            var account = FindAccount(Email(b));
            if (Str(b, "kind") != "inviteFriends")
            {
                throw BadRequest("kind must be inviteFriends.");
            }

            Append(account.Email, PopupEntity, "inviteFriends", new JsonObject { ["kind"] = "inviteFriends" });
            return new JsonObject();
        }

        /// <summary>
        /// A pending invitation to the enterprise (the one there is, with a new code), e-mailed and shown as a popup.
        /// </summary>
        private JsonObject InviteToEnterprise(JsonObject b)
        {
            var email = FindAccount(Email(b)).Email;
            var domain = Str(b, "domain").ToLowerInvariant();
            var invite = PendingEnterpriseInvite(email, domain) ?? new EnterpriseInvite { Id = Guid.NewGuid().ToString(), Email = email, Domain = domain };
            invite.CompanyName = Str(b, "companyName");
            MailCode(invite);
            Append(email, PopupEntity, domain, new JsonObject { ["kind"] = "enterpriseInvite", ["domain"] = domain, ["companyName"] = invite.CompanyName });
            return new JsonObject();
        }

        /// <summary>
        /// Whether the two share an accepted invitation, in either direction.
        /// </summary>
        private bool AreContacts(string a, string c) =>
            db.Table<Invitation>().Where(x => x.Response == "accepted" && ((x.FromEmail == a && x.ToEmail == c) || (x.FromEmail == c && x.ToEmail == a))).Count() > 0;

        /// <summary>
        /// The owner's contact entry for the email, or a new unsaved one.
        /// </summary>
        /// <summary>
        /// The owner's entry for the email, else a new one (with the id the client chose, if it did).
        /// </summary>
        private ContactEntry Entry(string owner, string email, string id = null) =>
            db.Table<ContactEntry>().Where(x => x.Owner == owner && x.Email == email).FirstOrDefault()
            ?? new ContactEntry { Id = id != null && db.Find<ContactEntry>(id) == null ? id : Guid.NewGuid().ToString(), Owner = owner, Email = email };

        private ContactEntry FindEntry(JsonObject b)
        {
            var owner = FindSession(b).Email;
            var entry = db.Find<ContactEntry>(Str(b, "contactId"));
            return entry?.Owner == owner ? entry : throw new ApiException(404, "unknown_contact", "You have no such contact.");
        }

        /// <summary>
        /// Takes the name and phone the body gives (absent ones stay), saves the entry and appends its Contact event.
        /// </summary>
        private void Save(ContactEntry entry, JsonObject b)
        {
            entry.Name = Opt(b, "name") ?? entry.Name;
            entry.Phone = Opt(b, "phone") ?? entry.Phone;
            db.InsertOrReplace(entry);
            ContactChanged(entry, false);
        }

        /// <summary>
        /// Makes the other account the owner's accepted contact, named after the other's full name when new.
        /// </summary>
        private void Befriend(string owner, Account other)
        {
            var entry = Entry(owner, other.Email);
            entry.Name ??= other.FullName;
            entry.Status = AcceptedStatus;
            Save(entry, new JsonObject());
        }

        private void ContactChanged(ContactEntry entry, bool deleted)
        {
            var other = db.Find<Account>(entry.Email);
            var shown = entry.Status == AcceptedStatus ? other : null;
            var domain = FindAccount(entry.Owner).EnterpriseDomain;
            Append(entry.Owner, ContactEntity, entry.Id, new JsonObject
            {
                ["id"] = entry.Id, ["name"] = entry.Name, ["email"] = entry.Email, ["phone"] = entry.Phone, ["status"] = entry.Status,
                ["userId"] = other?.Id ?? 0, ["publicKey"] = shown?.PublicKey, ["profileName"] = shown?.FullName,
                ["statusMessage"] = shown?.StatusMessage,
                ["enterprise"] = domain != null && other?.EnterpriseDomain == domain, ["deleted"] = deleted,
            }, entry.Id);
        }

        /// <summary>
        /// Tells a registered invitee that their received invitations changed, naming the inviter.
        /// </summary>
        private void InvitationsChanged(string invitee, Account inviter)
        {
            if (db.Find<Account>(invitee) != null)
            {
                Append(invitee, InvitationEntity, inviter.Email, InviterJson(inviter));
            }
        }

        private static JsonObject InviterJson(Account inviter) =>
            new JsonObject { ["userId"] = inviter.Id, ["username"] = inviter.FullName, ["email"] = inviter.Email };

        private EnterpriseInvite PendingEnterpriseInvite(string email, string domain) =>
            db.Table<EnterpriseInvite>().Where(x => x.Email == email && x.Domain == domain && x.Response == null).FirstOrDefault();

        private EnterpriseInvite FindEnterpriseInvite(JsonObject b)
        {
            var email = FindSession(b).Email;
            var domain = Str(b, "domain").ToLowerInvariant();
            return PendingEnterpriseInvite(email, domain) ?? throw new ApiException(404, "unknown_invitation", $"No invitation to {domain} is waiting.");
        }

        /// <summary>
        /// Saves the invitation with a new code and e-mails the code to the invited account.
        /// </summary>
        private void MailCode(EnterpriseInvite invite)
        {
            invite.Code = Store.NewCode();
            db.InsertOrReplace(invite);
            outbox.Add("email", invite.Email, invite.Code);
        }

        /// <summary>
        /// The value of an optional field, default when absent.
        /// </summary>
        private static T Val<T>(JsonObject b, string name) =>
            b[name] == null ? default : b[name] is JsonValue value && value.TryGetValue(out T x) ? x : throw BadRequest($"{name} is malformed.");
    }
}
