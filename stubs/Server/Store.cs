// Stand-in for the app's account server (stubs/Server): its SQLite tables in DIR/server.db.
using System;
using System.Buffers.Text;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SQLite;

namespace Server
{
    /// <summary>
    /// An account, keyed by its lower-case email; verifiers are kept only as SHA-256 hashes.
    /// </summary>
    internal sealed class Account
    {
        [PrimaryKey]
        public string Email { get; set; }
        /// <summary>
        /// The user's number, as contacts and invitations name the user.
        /// </summary>
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Phone { get; set; }
        public bool PhoneVerified { get; set; }
        public bool EmailVerified { get; set; }
        public string EnterpriseDomain { get; set; }
        public string SecondFactor { get; set; }
        /// <summary>
        /// The authenticator app's base32 secret, the RSA token's user and the hashes of the unused backup codes.
        /// </summary>
        public string TotpSecret { get; set; }
        public string RsaUser { get; set; }
        public string BackupCodes { get; set; }
        public string SecondFactorExpiration { get; set; }
        public string StatusMessage { get; set; }
        /// <summary>
        /// The blob id of the profile picture; null when there is none.
        /// </summary>
        public string Picture { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Null on the trial; "enterprise" once the user joined one, or the product id of a subscription bought; paid until PlanExpires.
        /// </summary>
        public string Plan { get; set; }
        public DateTime PlanExpires { get; set; }

        public string Salt { get; set; }
        public int Iterations { get; set; }
        public string VerifierHash { get; set; }
        public string EncryptedDataKey { get; set; }
        public string EncryptedPrivateKey { get; set; }
        public string PublicKey { get; set; }

        public string Question { get; set; }
        public string AnswerSalt { get; set; }
        public int AnswerIterations { get; set; }
        public string AnswerVerifierHash { get; set; }
        public string EncryptedDataKeyBackup { get; set; }
    }

    internal sealed class TrustedDevice
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string Email { get; set; }
        public string DeviceId { get; set; }
    }

    /// <summary>
    /// A signed-in session; Code is the phone verification code last texted to CodePhone.
    /// </summary>
    internal sealed class Session
    {
        [PrimaryKey]
        public string Token { get; set; }
        [Indexed]
        public string Email { get; set; }
        public string Code { get; set; }
        public string CodePhone { get; set; }
        /// <summary>
        /// The code last e-mailed to verify the account's email.
        /// </summary>
        public string EmailCode { get; set; }
    }

    /// <summary>
    /// A login waiting for a code; Prompt is how the last code went out ("sms", "email", "call" or "push").
    /// </summary>
    internal sealed class Pending
    {
        [PrimaryKey]
        public string Token { get; set; }
        [Indexed]
        public string Email { get; set; }
        public string DeviceId { get; set; }
        public string Reason { get; set; }
        public string Method { get; set; }
        public string Prompt { get; set; }
        public string Code { get; set; }
        public bool PushApproved { get; set; }
        public DateTime Expires { get; set; }
    }

    /// <summary>
    /// An invitation to become contacts; Response is null until it is answered.
    /// </summary>
    internal sealed class Invitation
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string ToEmail { get; set; }
        public string FromEmail { get; set; }
        public string Response { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>
    /// One of Owner's contacts, by the contact's lower-case Email; Status is 0 (invited) or 2 (accepted).
    /// </summary>
    internal sealed class ContactEntry
    {
        [PrimaryKey]
        public string Id { get; set; }
        [Indexed]
        public string Owner { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// An invitation to join an enterprise; Code is the one last e-mailed, Response null, "yes" or "no".
    /// </summary>
    internal sealed class EnterpriseInvite
    {
        [PrimaryKey]
        public string Id { get; set; }
        [Indexed]
        public string Email { get; set; }
        public string Domain { get; set; }
        public string CompanyName { get; set; }
        public string Code { get; set; }
        public string Response { get; set; }
    }

    /// <summary>
    /// One event of a user's stream (Owner), in the order of Id. Data is what the client sent,
    /// encrypted under KeyId, or for the server's own events (no KeyId) plain JSON. StreamId is the
    /// device stream that pushed it, whose own pulls skip it.
    /// </summary>
    internal sealed class Event
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [Indexed]
        public string Owner { get; set; }
        public int EntityType { get; set; }
        public string EntityId { get; set; }
        public string KeyId { get; set; }
        public string FloatId { get; set; }
        public string Data { get; set; }
        public string Author { get; set; }
        public string StreamId { get; set; }
        public string Attachment { get; set; }
        public long EraseEvent { get; set; }
        public bool EraseChain { get; set; }
        public bool Silent { get; set; }
        public DateTime Created { get; set; }

        /// <summary>
        /// The same event, unsaved, for another user's stream.
        /// </summary>
        public Event CopyFor(string owner)
        {
            var copy = (Event) MemberwiseClone();
            copy.Owner = owner;
            return copy;
        }
    }

    /// <summary>
    /// A device's push token for a user (a device may serve several users; a user several devices).
    /// </summary>
    internal sealed class PushToken
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string Email { get; set; }
        public string Token { get; set; }
        public string DeviceId { get; set; }
        public string Platform { get; set; }
    }

    /// <summary>
    /// A data message (JSON of string values) waiting at the push service for the device of Token.
    /// </summary>
    internal sealed class PushMessage
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [Indexed]
        public string Token { get; set; }
        public string Data { get; set; }
    }

    internal sealed class Recovery
    {
        [PrimaryKey]
        public string Token { get; set; }
        public string Email { get; set; }
        public DateTime Expires { get; set; }
    }

    /// <summary>
    /// The open database; callers hold Gate for each request, so one connection serves all.
    /// </summary>
    internal sealed class Store : IDisposable
    {
        public readonly object Gate = new object();

        public SQLiteConnection Db { get; }

        /// <summary>
        /// The blob storage of every plan, in bytes (--storage).
        /// </summary>
        public long PlanStorage { get; init; } = 1L << 30;

        /// <summary>
        /// The bytes of the blobs the user stored.
        /// </summary>
        public long UsedStorage(string email) => Db.ExecuteScalar<long>("select coalesce(sum(Size), 0) from Blob where Owner = ?", email);

        public Store(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            Db = new SQLiteConnection(Path.Combine(dataDir, "server.db"));
            Db.CreateTable<Account>();
            Db.CreateTable<TrustedDevice>();
            Db.CreateTable<Session>();
            Db.CreateTable<Pending>();
            Db.CreateTable<Recovery>();
            Db.CreateTable<Invitation>();
            Db.CreateTable<Event>();
            Db.CreateTable<ContactEntry>();
            Db.CreateTable<EnterpriseInvite>();
            Db.CreateTable<Purchase>();
            Db.CreateTable<FamilyInvite>();
            Db.CreateTable<PushToken>();
            Db.CreateTable<PushMessage>();
            Db.CreateTable<Blob>();
            Db.CreateTable<TwoFactorSetup>();
            Db.CreateTable<EnterprisePolicy>();
            Db.CreateTable<PasswordChangeDemand>();
            Db.CreateTable<SecondFactorPassed>();
        }

        public void Dispose()
        {
            Db.Dispose();
        }

        /// <summary>
        /// 32 random bytes, base64url.
        /// </summary>
        public static string NewToken() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

        public static string NewCode() => RandomNumberGenerator.GetInt32(1000000).ToString("D6");

        /// <summary>
        /// SHA-256 of the verifier's UTF-8 text, base64url.
        /// </summary>
        public static string Hash(string verifier) => Base64Url.EncodeToString(SHA256.HashData(Encoding.UTF8.GetBytes(verifier)));

        public static bool Matches(string verifier, string hash) =>
            hash != null && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Hash(verifier)), Encoding.ASCII.GetBytes(hash));
    }
}
