// Stand-in for the app's account server (stubs/Server): the key-derivation rounds (changeIterations), two-factor set-up (text message, authenticator app with
// RFC 6238 codes, RSA token, Duo), its check at sign-in, and the enterprise policies (admin `policy`) that sync hands on.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using SQLite;

namespace Server
{
    /// <summary>
    /// A second factor being set up in a session, until its code comes back; Prompt is how the last code went out.
    /// </summary>
    internal sealed class TwoFactorSetup
    {
        [PrimaryKey]
        public string Session { get; set; }
        public string Email { get; set; }
        public string Method { get; set; }
        public string Phone { get; set; }
        public string RsaUser { get; set; }
        public string Secret { get; set; }
        public string Prompt { get; set; }
        public string Code { get; set; }
        public bool PushApproved { get; set; }
        public string Expiration { get; set; }
    }

    /// <summary>
    /// A device that passed the second factor and need not again until Until (the expiration the user chose).
    /// </summary>
    internal sealed class SecondFactorPassed
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string Email { get; set; }
        public string DeviceId { get; set; }
        public DateTime Until { get; set; }
    }

    /// <summary>
    /// An organisation's rules for its members' accounts.
    /// </summary>
    internal sealed class EnterprisePolicy
    {
        [PrimaryKey]
        public string Domain { get; set; }
        public bool RequireTwoFactor { get; set; }
        public bool RestrictFingerprint { get; set; }
    }

    /// <summary>
    /// A master-password change the organisation asked for: due while the account's verifier is still this one.
    /// </summary>
    internal sealed class PasswordChangeDemand
    {
        [PrimaryKey]
        public string Email { get; set; }
        public string VerifierHash { get; set; }
    }

    internal sealed partial class AccountCommands
    {
        private const int BackupCodeCount = 5;

        /// <summary>
        /// The same data key wrapped again with a key derived in another number of rounds; the current verifier
        /// proves the password.
        /// </summary>
        private JsonObject ChangeIterations(JsonObject b)
        {
            var account = FindAccount(FindSession(b).Email);
            if (!Store.Matches(Str(b, "currentVerifier"), account.VerifierHash))
            {
                throw new ApiException(403, "wrong_password", "The password is not correct.");
            }

            account.Salt = Str(b, "salt");
            account.Iterations = Int(b, "iterations");
            account.VerifierHash = Store.Hash(Str(b, "verifier"));
            account.EncryptedDataKey = Str(b, "encryptedDataKey");
            db.Update(account);
            return new JsonObject();
        }

        private JsonObject TwoFactorSettings(JsonObject b)
        {
            var account = FindAccount(FindSession(b).Email);
            return new JsonObject { ["method"] = account.SecondFactor, ["phone"] = account.Phone, ["rsaUser"] = account.RsaUser };
        }

        /// <summary>
        /// Starts setting up a method: texts a code (sms), makes the authenticator's secret (totp), has the RSA token
        /// show its code (rsa), or waits for sendTwoFactorCode (duo).
        /// </summary>
        private JsonObject InitTwoFactor(JsonObject b)
        {
            var session = FindSession(b);
            var account = FindAccount(session.Email);
            var setup = new TwoFactorSetup { Session = session.Token, Email = account.Email, Method = Str(b, "method"), Expiration = Opt(b, "expiration") };
            var answer = new JsonObject();
            switch (setup.Method)
            {
                case "sms":
                    setup.Phone = Phone(Str(b, "phone"));
                    SendSetupCode(setup, "sms", setup.Phone);
                    break;
                case "totp":
                    setup.Secret = Totp.NewSecret();
                    answer["secret"] = setup.Secret;
                    break;
                case "rsa":
                    setup.RsaUser = Str(b, "rsaUser");
                    SendSetupCode(setup, "rsa", setup.RsaUser);
                    break;
                case "duo":
                    answer["modes"] = new JsonArray("push", "sms", "call");
                    break;
                default:
                    throw BadRequest("method must be sms, totp, rsa or duo.");
            }

            db.InsertOrReplace(setup);
            return answer;
        }

        /// <summary>
        /// Duo set-up: a push to approve, or a code by text message or call to the account's phone.
        /// </summary>
        private JsonObject SendTwoFactorCode(JsonObject b)
        {
            var setup = FindSetup(b);
            var mode = Str(b, "mode");
            if (setup.Method != "duo" || !DuoModes.Contains(mode))
            {
                throw BadRequest("mode must be push, sms or call, for a duo set-up.");
            }

            var account = FindAccount(setup.Email);
            SendSetupCode(setup, mode, mode == "push" ? account.Email : account.Phone ?? throw BadRequest("The account has no phone."));
            db.Update(setup);
            return new JsonObject();
        }

        /// <summary>
        /// Checks the set-up's code; the method then becomes the account's second factor, with new backup codes.
        /// </summary>
        private JsonObject SaveTwoFactor(JsonObject b)
        {
            var setup = FindSetup(b);
            var code = Opt(b, "code");
            var passed = setup.Method == "totp" ? Totp.Matches(setup.Secret, code)
                : setup.Prompt == "push" && string.IsNullOrEmpty(code) ? setup.PushApproved
                : setup.Code != null && code == setup.Code;
            if (!passed)
            {
                throw WrongCode();
            }

            var account = FindAccount(setup.Email);
            account.SecondFactor = setup.Method;
            account.TotpSecret = setup.Secret;
            account.RsaUser = setup.RsaUser;
            account.SecondFactorExpiration = setup.Expiration;
            db.Table<SecondFactorPassed>().Delete(x => x.Email == account.Email);
            if (setup.Method == "sms")
            {
                account.Phone = setup.Phone;
                account.PhoneVerified = true;
            }

            var backupCodes = Enumerable.Range(0, BackupCodeCount).Select(_ => RandomNumberGenerator.GetInt32(100000000).ToString("D8")).ToArray();
            account.BackupCodes = string.Join(",", backupCodes.Select(Store.Hash));
            db.Update(account);
            db.Delete(setup);
            return new JsonObject { ["backupCodes"] = new JsonArray(backupCodes.Select(x => (JsonNode) x).ToArray()) };
        }

        private JsonObject TwoFactorOff(JsonObject b)
        {
            var account = FindAccount(FindSession(b).Email);
            account.SecondFactor = null;
            account.TotpSecret = null;
            account.BackupCodes = null;
            db.Update(account);
            return new JsonObject();
        }

        /// <summary>
        /// A pending sign-in's second factor: the authenticator's code, the code sent, or an unused backup code (spent).
        /// </summary>
        private bool SecondFactorPasses(Pending pending, Account account, string code)
        {
            if (pending.Method == "totp" ? Totp.Matches(account.TotpSecret, code) : pending.Code != null && code == pending.Code)
            {
                return true;
            }

            var codes = (account.BackupCodes ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            var used = code == null ? null : codes.FirstOrDefault(x => Store.Matches(code, x));
            if (pending.Reason != "secondFactor" || used == null)
            {
                return false;
            }

            codes.Remove(used);
            account.BackupCodes = string.Join(",", codes);
            db.Update(account);
            return true;
        }

        /// <summary>
        /// The device passed the second factor: it is not asked again for 30 days (ThirtyDays) or at all (Forever).
        /// </summary>
        private void SecondFactorPassedOn(Account account, string deviceId)
        {
            var days = account.SecondFactorExpiration == "ThirtyDays" ? 30 : account.SecondFactorExpiration == "Forever" ? 36500 : 0;
            if (days > 0)
            {
                db.Insert(new SecondFactorPassed { Email = account.Email, DeviceId = deviceId, Until = DateTime.UtcNow.AddDays(days) });
            }
        }

        private bool SecondFactorAsked(Account account, string deviceId)
        {
            var now = DateTime.UtcNow;
            return account.SecondFactor != null &&
                   db.Table<SecondFactorPassed>().Where(x => x.Email == account.Email && x.DeviceId == deviceId && x.Until > now).Count() == 0;
        }

        private void SendSetupCode(TwoFactorSetup setup, string prompt, string address)
        {
            setup.Prompt = prompt;
            setup.Code = prompt == "push" ? null : Store.NewCode();
            setup.PushApproved = false;
            outbox.Add(prompt, address, setup.Code);
        }

        private TwoFactorSetup FindSetup(JsonObject b) =>
            db.Find<TwoFactorSetup>(FindSession(b).Token) ?? throw BadRequest("No two-factor set-up was started in this session.");

        /// <summary>
        /// Admin: the organisation's rules; requirePasswordChange asks each member for a new master password.
        /// </summary>
        private JsonObject SetPolicy(JsonObject b)
        {
            var domain = Str(b, "domain").ToLowerInvariant();
            bool Flag(string name) => b[name]?.GetValue<bool>() ?? false;
            db.InsertOrReplace(new EnterprisePolicy { Domain = domain, RequireTwoFactor = Flag("requireTwoFactor"), RestrictFingerprint = Flag("restrictFingerprint") });
            var joined = db.Table<EnterpriseInvite>().Where(x => x.Domain == domain && x.Response == "yes").ToList().Select(x => x.Email);
            foreach (var email in db.Table<Account>().Where(x => x.EnterpriseDomain == domain).ToList().Select(x => x.Email).Concat(joined).Distinct())
            {
                db.Delete<PasswordChangeDemand>(email);
                if (Flag("requirePasswordChange"))
                {
                    db.Insert(new PasswordChangeDemand { Email = email, VerifierHash = db.Find<Account>(email).VerifierHash });
                }
            }

            return new JsonObject();
        }

        /// <summary>
        /// What the member's organisation still asks of the account, as sync hands it on.
        /// </summary>
        private JsonObject Enforcements(Account account)
        {
            var domain = account.EnterpriseDomain ??
                         db.Table<EnterpriseInvite>().Where(x => x.Email == account.Email && x.Response == "yes").FirstOrDefault()?.Domain;
            var policy = domain == null ? null : db.Find<EnterprisePolicy>(domain);
            var demand = db.Find<PasswordChangeDemand>(account.Email);
            return new JsonObject
            {
                ["requireTwoFactor"] = policy?.RequireTwoFactor == true && account.SecondFactor == null,
                ["requirePasswordChange"] = demand != null && demand.VerifierHash == account.VerifierHash,
                ["restrictAndroidFingerprint"] = policy?.RestrictFingerprint == true,
            };
        }

        /// <summary>
        /// Time-based one-time passwords (RFC 6238: HMAC-SHA1, 30-second steps, 6 digits) with base32 secrets.
        /// </summary>
        internal static class Totp
        {
            private const string Base32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

            public static string NewSecret() => Encode(RandomNumberGenerator.GetBytes(20));

            /// <summary>
            /// The code of this step, or of the one before or after (clocks drift).
            /// </summary>
            public static bool Matches(string secret, string code)
            {
                var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
                return secret != null && code != null && new[] { step - 1, step, step + 1 }.Any(s => CryptographicOperations.FixedTimeEquals(
                    Encoding.ASCII.GetBytes(Code(secret, s)), Encoding.ASCII.GetBytes(code.Trim())));
            }

            public static string Code(string secret, long step)
            {
                var counter = BitConverter.GetBytes(step);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(counter);
                }

                var hash = HMACSHA1.HashData(Decode(secret), counter);
                var offset = hash[^1] & 0x0f;
                var binary = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
                return (binary % 1000000).ToString("D6");
            }

            private static string Encode(byte[] data)
            {
                var text = new StringBuilder();
                for (var bit = 0; bit < data.Length * 8; bit += 5)
                {
                    var value = 0;
                    for (var i = 0; i < 5; i++)
                    {
                        var b = bit + i;
                        value = (value << 1) | (b < data.Length * 8 ? (data[b / 8] >> (7 - b % 8)) & 1 : 0);
                    }

                    text.Append(Base32[value]);
                }

                return text.ToString();
            }

            private static byte[] Decode(string text)
            {
                var bits = string.Concat(text.TrimEnd('=').ToUpperInvariant().Select(c => Convert.ToString(Base32.IndexOf(c), 2).PadLeft(5, '0')));
                return Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
            }
        }
    }
}
