// Stand-in for the app's account server (stubs/Server): the sign-in and sign-up commands and the admin controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using SQLite;

namespace Server
{
    /// <summary>
    /// A failure, answered as HTTP Status with {"error": Code, "message": Message}.
    /// </summary>
    internal sealed class ApiException : Exception
    {
        public int Status { get; }
        public string Code { get; }

        public ApiException(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }
    }

    /// <summary>
    /// Runs POST /command/{name} and POST /admin/{name}, one request at a time under Store.Gate.
    /// </summary>
    internal sealed partial class AccountCommands
    {
        private static readonly TimeSpan PendingLife = TimeSpan.FromMinutes(15);
        private static readonly TimeSpan RecoveryLife = TimeSpan.FromMinutes(15);
        private static readonly string[] DuoModes = { "push", "sms", "call" };
        private static readonly Regex PhonePattern = new Regex(@"^\+[1-9][0-9]{6,14}$");
        private const string TwoDigitCountryCodes = "20 27 30 31 32 33 34 36 39 40 41 43 44 45 46 47 48 49 51 52 53 54 55 56 57 58 60 61 62 63 64 65 66 81 82 84 86 90 91 92 93 94 95 98";

        private readonly Store store;
        private readonly SQLiteConnection db;
        private readonly Sso sso;
        private readonly Outbox outbox;
        private readonly Version minVersion;
        private readonly Dictionary<string, Func<JsonObject, HttpRequest, JsonObject>> commands;
        private readonly Dictionary<string, Func<JsonObject, HttpRequest, JsonObject>> admin;

        public AccountCommands(Store store, Sso sso, Outbox outbox, Version minVersion)
        {
            this.store = store;
            db = store.Db;
            this.sso = sso;
            this.outbox = outbox;
            this.minVersion = minVersion;
            commands = new Dictionary<string, Func<JsonObject, HttpRequest, JsonObject>>
            {
                ["version"] = (b, r) => CheckVersion(b),
                ["lookupAccount"] = (b, r) => LookupAccount(b),
                ["register"] = (b, r) => Register(b),
                ["verifyPhone"] = (b, r) => VerifyPhone(b),
                ["setProfile"] = (b, r) => SetProfile(b),
                ["sendEmailCode"] = (b, r) => SendEmailCode(b),
                ["verifyEmail"] = (b, r) => VerifyEmail(b),
                ["resendCode"] = (b, r) => ResendCode(b),
                ["setSecurityQuestion"] = (b, r) => SetSecurityQuestion(b),
                ["login"] = (b, r) => Login(b),
                ["sendSecondFactor"] = (b, r) => SendSecondFactor(b),
                ["verifyLogin"] = (b, r) => VerifyLogin(b),
                ["securityQuestion"] = (b, r) => SecurityQuestion(b),
                ["recoverAccount"] = (b, r) => RecoverAccount(b),
                ["resetPassword"] = (b, r) => ResetPassword(b),
                ["changePassword"] = (b, r) => ChangePassword(b),
                ["changeEmail"] = (b, r) => ChangeEmail(b),
                ["changePhone"] = (b, r) => ChangePhone(b),
                ["sendLog"] = (b, r) => SendLog(b),
                ["ssoProvider"] = SsoProvider,
                ["logout"] = (b, r) => Logout(b),
                ["sync"] = (b, r) => Sync(b),
                ["invites"] = (b, r) => Invites(b),
                ["gifs"] = Gifs,
                ["push"] = (b, r) => Push(b),
                ["invite"] = (b, r) => Invite(b),
                ["saveContact"] = (b, r) => SaveContact(b),
                ["deleteContact"] = (b, r) => DeleteContact(b),
                ["respondInvite"] = (b, r) => RespondInvite(b),
                ["enterpriseInvites"] = (b, r) => EnterpriseInvites(b),
                ["respondEnterpriseInvite"] = (b, r) => RespondEnterpriseInvite(b),
                ["requestEnterpriseInvite"] = (b, r) => RequestEnterpriseInvite(b),
                ["purchase"] = RecordPurchase,
                ["familyMembers"] = (b, r) => FamilyMembers(b),
                ["familyInvite"] = (b, r) => InviteToFamily(b),
                ["familyRemove"] = (b, r) => RemoveFromFamily(b),
                ["setPushToken"] = (b, r) => SetPushToken(b),
                ["changeIterations"] = (b, r) => ChangeIterations(b),
                ["twoFactorSettings"] = (b, r) => TwoFactorSettings(b),
                ["initTwoFactor"] = (b, r) => InitTwoFactor(b),
                ["sendTwoFactorCode"] = (b, r) => SendTwoFactorCode(b),
                ["saveTwoFactor"] = (b, r) => SaveTwoFactor(b),
                ["twoFactorOff"] = (b, r) => TwoFactorOff(b),
            };
            admin = new Dictionary<string, Func<JsonObject, HttpRequest, JsonObject>>
            {
                ["enterprise"] = (b, r) => Enterprise(b),
                ["approve-push"] = (b, r) => ApprovePush(b),
                ["second-factor"] = (b, r) => SetSecondFactor(b),
                ["end-trial"] = (b, r) => EndTrial(b),
                ["popup"] = (b, r) => Popup(b),
                ["enterprise-invite"] = (b, r) => InviteToEnterprise(b),
                ["policy"] = (b, r) => SetPolicy(b),
            };
        }

        /// <summary>
        /// Runs a command; body is null when the request's body was not a JSON object.
        /// </summary>
        public JsonObject Run(string name, bool isAdmin, JsonObject body, HttpRequest request)
        {
            if (!(isAdmin ? admin : commands).TryGetValue(name, out var command))
            {
                throw new ApiException(404, "unknown_command", $"There is no command {name}.");
            }

            if (body == null)
            {
                throw BadRequest("The body must be a JSON object.");
            }

            lock (store.Gate)
            {
                return command(body, request);
            }
        }

        /// <summary>
        /// "ca1.0.0" becomes 1.0.0; null when what is left does not parse.
        /// </summary>
        public static Version ParseVersion(string text)
        {
            return Version.TryParse(new string(text.SkipWhile(c => !char.IsDigit(c)).ToArray()), out var version) ? version : null;
        }

        private JsonObject CheckVersion(JsonObject b)
        {
            var client = ParseVersion(Str(b, "clientVersion"));
            return new JsonObject { ["obsolete"] = minVersion != null && (client == null || client < minVersion) };
        }

        private JsonObject LookupAccount(JsonObject b)
        {
            var account = db.Find<Account>(Email(b));
            if (account == null)
            {
                return new JsonObject { ["exists"] = false };
            }

            return new JsonObject
            {
                ["exists"] = true,
                ["salt"] = account.Salt,
                ["iterations"] = account.Iterations,
                ["enterpriseDomain"] = account.EnterpriseDomain,
            };
        }

        private JsonObject Register(JsonObject b)
        {
            var account = new Account
            {
                Email = Email(b),
                FullName = Opt(b, "fullName"),
                Phone = Phone(Opt(b, "phone")),
                EnterpriseDomain = Blank(Opt(b, "enterpriseDomain"))?.ToLowerInvariant(),
                Salt = Str(b, "salt"),
                Iterations = Int(b, "iterations"),
                VerifierHash = Store.Hash(Str(b, "verifier")),
                EncryptedDataKey = Str(b, "encryptedDataKey"),
                EncryptedPrivateKey = Str(b, "encryptedPrivateKey"),
                PublicKey = Str(b, "publicKey"),
                Created = DateTime.UtcNow,
                Id = db.ExecuteScalar<int>("select coalesce(max(Id), 0) + 1 from Account"),
            };
            var deviceId = Str(b, "deviceId");
            if (db.Find<Account>(account.Email) != null)
            {
                throw new ApiException(409, "account_exists", "An account with this email already exists.");
            }

            if (account.EnterpriseDomain != null)
            {
                RequireSso(b, account);
                // The provider has vouched for the email.
                account.EmailVerified = true;
            }

            db.Insert(account);
            ProfileChanged(account);
            Trust(account.Email, deviceId);
            var session = NewSession(account);
            var answer = new JsonObject { ["session"] = SessionJson(account, session) };
            if (account.Phone != null)
            {
                answer["verification"] = TextPhoneCode(session, account.Phone);
            }

            return answer;
        }

        private JsonObject VerifyPhone(JsonObject b)
        {
            var session = FindSession(b);
            var code = Str(b, "code");
            return AcceptPhoneCode(session, db.Find<Account>(session.Email).Phone, code);
        }

        /// <summary>
        /// With the code last texted to the phone, the account's phone becomes it, verified.
        /// </summary>
        private JsonObject AcceptPhoneCode(Session session, string phone, string code)
        {
            if (session.Code == null || code != session.Code || session.CodePhone != phone)
            {
                throw WrongCode();
            }

            var account = db.Find<Account>(session.Email);
            account.Phone = phone;
            account.PhoneVerified = true;
            session.Code = null;
            session.CodePhone = null;
            db.Update(account);
            db.Update(session);
            return new JsonObject();
        }

        private JsonObject SetProfile(JsonObject b)
        {
            var session = FindSession(b);
            var account = db.Find<Account>(session.Email);
            var fullName = Opt(b, "fullName");
            var phone = Opt(b, "phone");
            var status = Opt(b, "status");
            var picture = Opt(b, "picture");
            var answer = new JsonObject();
            if ((fullName != null && fullName != account.FullName) || (status != null && status != account.StatusMessage)
                || (picture != null && picture != account.Picture))
            {
                account.FullName = fullName ?? account.FullName;
                account.StatusMessage = status ?? account.StatusMessage;
                account.Picture = picture ?? account.Picture;
                ProfileChanged(account);
            }

            // An empty phone removes it; a different one is unverified until its code comes back.
            if (phone != null && Phone(phone) != account.Phone)
            {
                account.Phone = Phone(phone);
                account.PhoneVerified = false;
                if (account.Phone != null)
                {
                    answer["verification"] = TextPhoneCode(session, account.Phone);
                }
            }

            db.Update(account);
            return answer;
        }

        /// <summary>
        /// E-mails a new code that verifies the account's email.
        /// </summary>
        private JsonObject SendEmailCode(JsonObject b)
        {
            var session = FindSession(b);
            session.EmailCode = Store.NewCode();
            db.Update(session);
            outbox.Add("email", session.Email, session.EmailCode);
            return new JsonObject();
        }

        private JsonObject VerifyEmail(JsonObject b)
        {
            var session = FindSession(b);
            if (session.EmailCode == null || Str(b, "code") != session.EmailCode)
            {
                throw WrongCode();
            }

            var account = db.Find<Account>(session.Email);
            account.EmailVerified = true;
            session.EmailCode = null;
            db.Update(account);
            db.Update(session);
            return new JsonObject();
        }

        private JsonObject ResendCode(JsonObject b)
        {
            if (Blank(Opt(b, "authorization")) != null)
            {
                var session = FindSession(b);
                if (session.CodePhone == null)
                {
                    throw BadRequest("No phone is waiting for its code in this session.");
                }

                return new JsonObject { ["verification"] = TextPhoneCode(session, session.CodePhone) };
            }

            if (Blank(Opt(b, "pending")) == null)
            {
                throw BadRequest("authorization or pending is missing.");
            }

            var pending = FindPending(b);
            if (pending.Prompt == null)
            {
                throw BadRequest("No code has been sent for this login yet; use sendSecondFactor.");
            }

            return new JsonObject { ["verification"] = Prompt(pending, db.Find<Account>(pending.Email), pending.Prompt) };
        }

        private JsonObject SetSecurityQuestion(JsonObject b)
        {
            var account = db.Find<Account>(FindSession(b).Email);
            account.Question = Str(b, "question");
            account.AnswerSalt = Str(b, "answerSalt");
            account.AnswerIterations = Int(b, "answerIterations");
            account.AnswerVerifierHash = Store.Hash(Str(b, "answerVerifier"));
            account.EncryptedDataKeyBackup = Str(b, "encryptedDataKeyBackup");
            db.Update(account);
            return new JsonObject();
        }

        /// <summary>
        /// Answers a session, or a pending login when a second factor or an untrusted device needs a code first.
        /// </summary>
        private JsonObject Login(JsonObject b)
        {
            var email = Email(b);
            var verifier = Str(b, "verifier");
            var deviceId = Str(b, "deviceId");
            var account = FindAccount(email);
            if (!Store.Matches(verifier, account.VerifierHash))
            {
                throw new ApiException(403, "wrong_password", "The password is not correct.");
            }

            if (account.EnterpriseDomain != null)
            {
                RequireSso(b, account);
            }

            var pending = new Pending { Token = Store.NewToken(), Email = email, DeviceId = deviceId, Expires = DateTime.UtcNow + PendingLife };
            JsonObject verification;
            if (SecondFactorAsked(account, deviceId))
            {
                pending.Reason = "secondFactor";
                pending.Method = account.SecondFactor;
                if (pending.Method == "duo" || pending.Method == "totp")
                {
                    // Nothing goes out until the client picks a mode with sendSecondFactor.
                    db.Insert(pending);
                    verification = VerificationJson(pending, account);
                }
                else
                {
                    verification = Prompt(pending, account, pending.Method == "rsa" ? "rsa" : "sms");
                }
            }
            else if (!IsTrusted(email, deviceId))
            {
                pending.Reason = "deviceApproval";
                pending.Method = account.Phone != null && account.PhoneVerified ? "sms" : "email";
                verification = Prompt(pending, account, pending.Method);
            }
            else
            {
                return new JsonObject { ["session"] = SessionJson(account, NewSession(account)) };
            }

            return new JsonObject { ["pending"] = pending.Token, ["verification"] = verification };
        }

        private JsonObject SendSecondFactor(JsonObject b)
        {
            var pending = FindPending(b);
            var mode = Str(b, "mode");
            if (!DuoModes.Contains(mode))
            {
                throw BadRequest("mode must be push, sms or call.");
            }

            return new JsonObject { ["verification"] = Prompt(pending, db.Find<Account>(pending.Email), mode) };
        }

        private JsonObject VerifyLogin(JsonObject b)
        {
            var pending = FindPending(b);
            var code = Opt(b, "code");
            if (pending.Prompt == "push" && string.IsNullOrEmpty(code))
            {
                if (!pending.PushApproved)
                {
                    throw new ApiException(403, "push_pending", "The push has not been approved yet.");
                }
            }
            else if (!SecondFactorPasses(pending, db.Find<Account>(pending.Email), code))
            {
                throw WrongCode();
            }

            var account = db.Find<Account>(pending.Email);
            if (pending.Prompt == "email")
            {
                account.EmailVerified = true;
                db.Update(account);
            }

            db.Delete(pending);
            if (pending.Reason == "secondFactor")
            {
                SecondFactorPassedOn(account, pending.DeviceId);
            }

            Trust(account.Email, pending.DeviceId);
            return new JsonObject { ["session"] = SessionJson(account, NewSession(account)) };
        }

        private JsonObject SecurityQuestion(JsonObject b)
        {
            var account = FindAccountWithQuestion(b);
            return new JsonObject
            {
                ["question"] = account.Question,
                ["answerSalt"] = account.AnswerSalt,
                ["answerIterations"] = account.AnswerIterations,
            };
        }

        private JsonObject RecoverAccount(JsonObject b)
        {
            var account = FindAccountWithQuestion(b);
            if (!Store.Matches(Str(b, "answerVerifier"), account.AnswerVerifierHash))
            {
                throw new ApiException(403, "wrong_answer", "The answer is not correct.");
            }

            var recovery = new Recovery { Token = Store.NewToken(), Email = account.Email, Expires = DateTime.UtcNow + RecoveryLife };
            db.Insert(recovery);
            return new JsonObject { ["recoveryToken"] = recovery.Token, ["encryptedDataKeyBackup"] = account.EncryptedDataKeyBackup };
        }

        /// <summary>
        /// Replaces the password data, spends the token and ends the account's sessions and pending logins.
        /// </summary>
        private JsonObject ResetPassword(JsonObject b)
        {
            var recovery = db.Find<Recovery>(Str(b, "recoveryToken"));
            var salt = Str(b, "salt");
            var iterations = Int(b, "iterations");
            var verifier = Str(b, "verifier");
            var dataKey = Str(b, "encryptedDataKey");
            if (recovery == null || recovery.Expires < DateTime.UtcNow)
            {
                throw Unauthorized("The recovery token is unknown or has expired.");
            }

            var account = db.Find<Account>(recovery.Email);
            account.Salt = salt;
            account.Iterations = iterations;
            account.VerifierHash = Store.Hash(verifier);
            account.EncryptedDataKey = dataKey;
            db.Update(account);
            db.Delete(recovery);
            db.Table<Session>().Delete(s => s.Email == account.Email);
            db.Table<Pending>().Delete(p => p.Email == account.Email);
            return new JsonObject();
        }

        private JsonObject SsoProvider(JsonObject b, HttpRequest request)
        {
            var domain = Str(b, "domain").ToLowerInvariant();
            if (!sso.Knows(domain))
            {
                throw new ApiException(404, "unknown_domain", $"No single sign-on is known for {domain}.");
            }

            return new JsonObject { ["loginUrl"] = $"{request.Scheme}://{request.Host}/sso/{Uri.EscapeDataString(domain)}/login" };
        }

        private JsonObject Logout(JsonObject b)
        {
            db.Delete<Session>(Str(b, "authorization"));
            return new JsonObject();
        }

        private JsonObject Enterprise(JsonObject b)
        {
            sso.Enroll(Str(b, "domain").ToLowerInvariant(), Email(b), (string)b["directoryPassword"]);
            return new JsonObject();
        }

        private JsonObject ApprovePush(JsonObject b)
        {
            var email = Email(b);
            var now = DateTime.UtcNow;
            var waiting = db.Table<Pending>().Where(p => p.Email == email && p.Prompt == "push" && p.Expires > now).ToList();
            var setups = db.Table<TwoFactorSetup>().Where(x => x.Email == email && x.Prompt == "push").ToList();
            setups.ForEach(x => db.Execute("UPDATE TwoFactorSetup SET PushApproved = 1 WHERE Session = ?", x.Session));
            if (waiting.Count == 0 && setups.Count == 0)
            {
                throw new ApiException(404, "no_push", $"No push is waiting for {email}.");
            }

            foreach (var pending in waiting)
            {
                pending.PushApproved = true;
                db.Update(pending);
            }

            return new JsonObject();
        }

        /// <summary>
        /// The account's trial ended yesterday, as if it had been made that long ago.
        /// </summary>
        private JsonObject EndTrial(JsonObject b)
        {
            var account = FindAccount(Email(b));
            account.Created = DateTime.UtcNow - TrialLength - TimeSpan.FromDays(1);
            db.Update(account);
            return new JsonObject();
        }

        private JsonObject SetSecondFactor(JsonObject b)
        {
            var account = FindAccount(Email(b));
            var method = Str(b, "method");
            if (method != "sms" && method != "duo" && method != "none")
            {
                throw BadRequest("method must be sms, duo or none.");
            }

            if (method == "sms" && account.Phone == null)
            {
                throw BadRequest("The account has no phone for an sms second factor.");
            }

            account.SecondFactor = method == "none" ? null : method;
            db.Update(account);
            return new JsonObject();
        }

        /// <summary>
        /// Sends the pending login a new code by prompt ("sms", "email", "call") or a push, and answers its verification.
        /// </summary>
        private JsonObject Prompt(Pending pending, Account account, string prompt)
        {
            var address = prompt == "email" || prompt == "push" ? account.Email : prompt == "rsa" ? account.RsaUser : account.Phone;
            if (address == null)
            {
                throw BadRequest("The account has no phone.");
            }

            pending.Prompt = prompt;
            pending.Code = prompt == "push" ? null : Store.NewCode();
            pending.PushApproved = false;
            db.InsertOrReplace(pending);
            outbox.Add(prompt, address, pending.Code);
            return VerificationJson(pending, account);
        }

        private static JsonObject VerificationJson(Pending pending, Account account)
        {
            var verification = new JsonObject
            {
                ["reason"] = pending.Reason,
                ["method"] = pending.Method,
                ["address"] = pending.Method == "totp" ? "authenticator" : pending.Method == "rsa" ? account.RsaUser
                    : pending.Method == "email" || account.Phone == null ? MaskEmail(account.Email) : MaskPhone(account.Phone),
            };
            if (pending.Method == "duo")
            {
                verification["modes"] = new JsonArray("push", "sms", "call");
            }

            return verification;
        }

        private JsonObject TextPhoneCode(Session session, string phone)
        {
            session.Code = Store.NewCode();
            session.CodePhone = phone;
            db.Update(session);
            outbox.Add("sms", phone, session.Code);
            return new JsonObject { ["reason"] = "deviceApproval", ["method"] = "sms", ["address"] = MaskPhone(phone) };
        }

        private Session NewSession(Account account)
        {
            var session = new Session { Token = Store.NewToken(), Email = account.Email };
            db.Insert(session);
            return session;
        }

        private static JsonObject SessionJson(Account account, Session session)
        {
            return new JsonObject
            {
                ["authorization"] = session.Token,
                ["email"] = account.Email,
                ["enterpriseDomain"] = account.EnterpriseDomain,
                ["salt"] = account.Salt,
                ["iterations"] = account.Iterations,
                ["encryptedDataKey"] = account.EncryptedDataKey,
                ["encryptedPrivateKey"] = account.EncryptedPrivateKey,
                ["publicKey"] = account.PublicKey,
                ["fullName"] = account.FullName,
                ["phone"] = account.Phone,
                ["phoneVerified"] = account.PhoneVerified,
                ["emailVerified"] = account.EmailVerified,
                ["hasSecurityQuestion"] = account.Question != null,
            };
        }

        private bool IsTrusted(string email, string deviceId) =>
            db.Table<TrustedDevice>().Where(d => d.Email == email && d.DeviceId == deviceId).Count() > 0;

        private void Trust(string email, string deviceId)
        {
            if (!IsTrusted(email, deviceId))
            {
                db.Insert(new TrustedDevice { Email = email, DeviceId = deviceId });
            }
        }

        private void RequireSso(JsonObject b, Account account)
        {
            if (!sso.IsLive(Blank(Opt(b, "ssoSessionId")), account.Email, account.EnterpriseDomain))
            {
                throw new ApiException(403, "sso_required", $"Sign in through {account.EnterpriseDomain}'s single sign-on first.");
            }
        }

        private Account FindAccount(string email) =>
            db.Find<Account>(email) ?? throw new ApiException(404, "unknown_account", "There is no account with this email.");

        private Account FindAccountWithQuestion(JsonObject b)
        {
            var account = FindAccount(Email(b));
            if (account.Question == null)
            {
                throw new ApiException(404, "no_security_question", "The account has no security question.");
            }

            return account;
        }

        private Session FindSession(JsonObject b) =>
            db.Find<Session>(Str(b, "authorization")) ?? throw Unauthorized("The session is unknown.");

        private Pending FindPending(JsonObject b)
        {
            var pending = db.Find<Pending>(Str(b, "pending"));
            if (pending == null || pending.Expires < DateTime.UtcNow)
            {
                throw Unauthorized("The login is unknown or has expired.");
            }

            return pending;
        }

        /// <summary>
        /// "+15551234567" becomes "+1 ••••••4567": the country code, then bullets for all but the last four digits.
        /// </summary>
        private static string MaskPhone(string phone)
        {
            var digits = phone.Substring(1);
            var country = digits[0] == '1' || digits[0] == '7' ? 1 : TwoDigitCountryCodes.Contains(digits.Substring(0, 2)) ? 2 : 3;
            return "+" + digits.Substring(0, country) + " " + new string('•', digits.Length - country - 4) + digits.Substring(digits.Length - 4);
        }

        private static string MaskEmail(string email) => email[0] + "•••" + email.Substring(email.IndexOf('@'));

        private static string Opt(JsonObject b, string name)
        {
            var node = b[name];
            if (node == null)
            {
                return null;
            }

            return node is JsonValue value && value.TryGetValue(out string text) ? text : throw BadRequest($"{name} must be a string.");
        }

        private static string Str(JsonObject b, string name) => Blank(Opt(b, name)) ?? throw BadRequest($"{name} is missing.");

        private static int Int(JsonObject b, string name) =>
            b[name] is JsonValue value && value.TryGetValue(out int number) && number > 0 ? number : throw BadRequest($"{name} must be a positive whole number.");

        private static string Email(JsonObject b)
        {
            var email = Str(b, "email").ToLowerInvariant();
            var at = email.IndexOf('@');
            return at > 0 && at < email.Length - 1 ? email : throw BadRequest("email is malformed.");
        }

        /// <summary>
        /// Null for a null or empty phone; otherwise it must be E.164.
        /// </summary>
        private static string Phone(string phone) =>
            Blank(phone) == null ? null : PhonePattern.IsMatch(phone) ? phone : throw BadRequest("phone must look like +15551234567.");

        private static string Blank(string text) => string.IsNullOrEmpty(text) ? null : text;

        private static ApiException BadRequest(string message) => new ApiException(400, "bad_request", message);

        private static ApiException Unauthorized(string message) => new ApiException(401, "unauthorized", message);

        private static ApiException WrongCode() => new ApiException(403, "wrong_code", "The code is not correct.");
    }
}
