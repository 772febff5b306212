// Stand-in for the app's account server (stubs/Server): the settings screen's changes of password, email and phone, and the debug log sent to support.
using System;
using System.Text.Json.Nodes;

namespace Server
{
    internal sealed partial class AccountCommands
    {
        private const string SupportAddress = "support@messenger.example";

        /// <summary>
        /// The data key wrapped with a new password: the current password's verifier must match.
        /// The account's other sessions end.
        /// </summary>
        private JsonObject ChangePassword(JsonObject b)
        {
            var session = FindSession(b);
            var account = db.Find<Account>(session.Email);
            if (!Store.Matches(Str(b, "currentVerifier"), account.VerifierHash))
            {
                throw new ApiException(403, "wrong_password", "The password is not correct.");
            }

            account.Salt = Str(b, "salt");
            account.Iterations = Int(b, "iterations");
            account.VerifierHash = Store.Hash(Str(b, "verifier"));
            account.EncryptedDataKey = Str(b, "encryptedDataKey");
            db.Update(account);
            db.Table<Session>().Delete(s => s.Email == account.Email && s.Token != session.Token);
            db.Table<Pending>().Delete(p => p.Email == account.Email);
            return new JsonObject();
        }

        /// <summary>
        /// Without a code: e-mails one to the new address (the password's verifier must match). With
        /// the code: the account, its sessions, devices, contacts, invitations, events, blobs, purchases,
        /// family plan, push tokens and passed second factors move to the new email, which is verified.
        /// </summary>
        private JsonObject ChangeEmail(JsonObject b)
        {
            var session = FindSession(b);
            var account = db.Find<Account>(session.Email);
            var email = Email(b);
            if (!Store.Matches(Str(b, "verifier"), account.VerifierHash))
            {
                throw new ApiException(403, "wrong_password", "The password is not correct.");
            }

            if (db.Find<Account>(email) != null)
            {
                throw new ApiException(409, "account_exists", "An account with this email already exists.");
            }

            var code = Opt(b, "code");
            if (code == null)
            {
                // The session's code goes with the address it was sent to.
                session.Code = Store.NewCode();
                session.CodePhone = email;
                db.Update(session);
                outbox.Add("email", email, session.Code);
                return new JsonObject { ["verification"] = new JsonObject { ["reason"] = "changeEmail", ["method"] = "email", ["address"] = MaskEmail(email) } };
            }

            if (session.Code == null || code != session.Code || session.CodePhone != email)
            {
                throw WrongCode();
            }

            var old = account.Email;
            db.Delete(account);
            account.Email = email;
            account.EmailVerified = true;
            db.Insert(account);
            db.Execute("update TrustedDevice set Email = ? where Email = ?", email, old);
            db.Execute("update Invitation set ToEmail = ? where ToEmail = ?", email, old);
            db.Execute("update Invitation set FromEmail = ? where FromEmail = ?", email, old);
            db.Execute("update ContactEntry set Owner = ? where Owner = ?", email, old);
            db.Execute("update ContactEntry set Email = ? where Email = ?", email, old);
            db.Execute("update EnterpriseInvite set Email = ? where Email = ?", email, old);
            db.Execute("update Event set Owner = ? where Owner = ?", email, old);
            db.Execute("update Blob set Owner = ? where Owner = ?", email, old);
            db.Execute("update Purchase set Email = ? where Email = ?", email, old);
            db.Execute("update FamilyInvite set Owner = ? where Owner = ?", email, old);
            db.Execute("update FamilyInvite set Email = ? where Email = ?", email, old);
            db.Execute("update PushToken set Email = ? where Email = ?", email, old);
            db.Execute("update SecondFactorPassed set Email = ? where Email = ?", email, old);
            db.Execute("update PasswordChangeDemand set Email = ? where Email = ?", email, old);
            db.Execute("update Session set Email = ?, Code = null, CodePhone = null where Email = ?", email, old);
            db.Execute("delete from Pending where Email = ?", old);
            ProfileChanged(account);
            return new JsonObject();
        }

        /// <summary>
        /// Without a code: texts one to the new phone. With the code texted to that phone: the
        /// account's phone becomes it, verified.
        /// </summary>
        private JsonObject ChangePhone(JsonObject b)
        {
            var session = FindSession(b);
            var phone = Phone(Str(b, "phone"));
            var code = Opt(b, "code");
            if (code == null)
            {
                return new JsonObject { ["verification"] = TextPhoneCode(session, phone) };
            }

            return AcceptPhoneCode(session, phone, code);
        }

        /// <summary>
        /// Forwards the app's debug log to the support mailbox.
        /// </summary>
        private JsonObject SendLog(JsonObject b)
        {
            var email = FindSession(b).Email;
            outbox.Add("log", SupportAddress, Opt(b, "log") ?? "", email);
            return new JsonObject();
        }
    }
}
