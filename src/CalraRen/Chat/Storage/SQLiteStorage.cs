/*
 * Stores one account's chat data (contacts, conversations, messages, gallery items, keys, media
 * uploads, audit events, logs and settings) in a per-email SQLite database. SetUser must run
 * before most members. It opens the database at schema version 19, passing schemaUpdate for older
 * files, and loads or creates clientKey, which the Encrypt/Decrypt overloads use for sensitive
 * columns. Each StorageToModel/ModelToStorage pair maps model objects to table rows, encrypting
 * those columns on write and decrypting them on read. Settings go through the database's string
 * and long indexers, and Disconnect drops both the connection and the key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using SQLite;
using chat.Shared.API.Models;
using chat.Shared.Model;
using chat.Shared.Models;
using chat.SQLite;
using CalraRen.Chat;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Search;
using ConversationParticipant = CalraRen.Chat.Model.ConversationParticipant;

namespace CalraRen.Chat.Storage
{
    /// <summary>
    /// Used to store a user's keychat storage information in a SQLite Database
    /// </summary>
    public class SQLiteStorage : IStorage, IMediaUploadStorage, IBaseStorage
    {
        /// <summary>
        /// Static so the static schema steps and CreateTables can log too.
        /// </summary>
        private static readonly Logger Log = new Logger(typeof(SQLiteStorage));
        /// <summary>
        /// Handed to every SQLiteDatabase this class builds, in SetUser and EraseUser.
        /// </summary>
        private readonly IPlatform platform;

        /// <summary>
        /// Null until SetUser, and again after Disconnect or EraseUser; many members dereference it
        /// without a check, so they require SetUser first.
        /// </summary>
        private SQLiteDatabase sqLiteDatabase;

        /// <summary>
        /// Set only by SetUser and cleared by Disconnect; the string and byte Encrypt/Decrypt
        /// overloads dereference it for non-null input, so they need a connected user.
        /// </summary>
        private EvdavanKey clientKey;

        #region Initializing

        /// <summary>
        /// Maps a target schema version to the step that brings a file up to it; handed to
        /// SQLiteDatabase by SetUser.
        /// </summary>
        private readonly Dictionary<int, Action<SQLiteConnection>> schemaUpdate = new Dictionary<int, Action<SQLiteConnection>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteStorage"/> class.
        /// </summary>
        /// <param name="platform">The platform</param>
        public SQLiteStorage(IPlatform platform)
        {
            this.platform = platform;
            // Every version from 11 to 19 needs a step, or the file is rebuilt. A version with no
            // step of its own brings the tables up to their mapped classes.
            for (var v = 11; v <= 19; v++)
            {
                schemaUpdate[v] = CreateTables;
            }

            // These assignments replace the CreateTables default for 11, 13, 14, 16 and 18;
            // versions 12, 15, 17 and 19 keep CreateTables.
            schemaUpdate[11] = UpdateSchemaV10ToV11;
            schemaUpdate[13] = UpdateSchemaV11ToV13;
            schemaUpdate[14] = UpdateSchemaV13ToV14;
            schemaUpdate[16] = UpdateSchemaV15ToV16;
            schemaUpdate[18] = UpdateSchemaV17ToV18;
        }

        /// <summary>
        /// Copies each event into a row, storing Inputs as JSON text so GetDraneNexEvents can
        /// deserialize it again.
        /// </summary>
        public void AddDraneNexEvents(IEnumerable<EvdavanEvent> evdavanEvents)
        {
            var eventsToAdd = new List<DraneNexEvent>();
            foreach (var e in evdavanEvents)
                eventsToAdd.Add(
                    new DraneNexEvent
                    {
                        AuditEventType = e.AuditEventType,
                        Destination = e.Destination,
                        EventTime = e.EventTime,
                        Inputs = JsonConvert.SerializeObject(e.Inputs),
                    }
                );

            // With no open database the null-conditional skips the insert and the events are
            // dropped without error; insert failures are only logged.
            try
            {
                sqLiteDatabase?.Database?.InsertAll(eventsToAdd);
            }
            catch (Exception e)
            {
                Log.Error("Unable to insert events: " + e.Message);
            }
        }

        /// <summary>
        /// Null or empty text is returned unchanged, so an empty column stays empty and Decrypt
        /// hands it back as is; other text is encrypted and Base64Url-encoded to fit a text column.
        /// </summary>
        private string Encrypt(string source)
        {
            if (!string.IsNullOrEmpty(source))
            {
                var ret = EvdavanCrypto.Base64UrlEncode(clientKey.Encrypt(source));
                return ret;
            }

            return source;
        }

        /// <summary>
        /// Inverse of the string Encrypt: Base64Url-decode, then decrypt with clientKey; null or
        /// empty passes through.
        /// </summary>
        private string Decrypt(string source)
        {
            if (!string.IsNullOrEmpty(source))
            {
                var ret = clientKey.Decrypt(EvdavanCrypto.Base64UrlDecode(source));
                return ret;
            }

            return source;
        }

        /// <summary>
        /// Byte form has no Base64 step; null stays null so an absent avatar stays absent.
        /// </summary>
        private byte[] Encrypt(byte[] source)
        {
            return source != null ? clientKey.EncryptBytes(source) : null;
        }

        private byte[] Decrypt(byte[] source)
        {
            return source != null ? clientKey.DecryptToBytes(source) : null;
        }

        /// <summary>
        /// Issues one delete per event, matched on the Id that GetDraneNexEvents copied from the
        /// row.
        /// </summary>
        public void DeleteDraneNexEvents(IEnumerable<EvdavanEvent> draneNexEvents)
        {
            foreach (var entity in draneNexEvents)
            {
                sqLiteDatabase?.Database?.Execute("delete from DraneNexEvent where Id = ?", entity.Id);
            }
        }

        /// <summary>
        /// After this, members that use sqLiteDatabase without a null check throw until SetUser
        /// runs again.
        /// </summary>
        public void Disconnect()
        {
            sqLiteDatabase?.Dispose();
            sqLiteDatabase = null;
            clientKey = null;
        }

        public IEnumerable<EvdavanEvent> GetDraneNexEvents()
        {
            // Returns null when no database is open; the Select is deferred, so rows are read and
            // Inputs deserialized only when the caller enumerates.
            return sqLiteDatabase?.Database?.Table<DraneNexEvent>().Select(draneNexEvent => new EvdavanEvent
            {
                AuditEventType = draneNexEvent.AuditEventType,
                Destination = draneNexEvent.Destination,
                EventTime = draneNexEvent.EventTime,
                Id = draneNexEvent.Id,
                Inputs = JsonConvert.DeserializeObject<IEventInput>(draneNexEvent.Inputs)
            });
        }

        #endregion

        #region Media uploads

        /// <inheritdoc cref="IMediaUploadStorage"/>
        public long AddMediaUpload(IMediaUploadItem upload, byte[] encryptionKey)
        {
            // The row's id is read with last_insert_rowid on the same connection right after the
            // insert; that value is what DeleteMediaUpload later takes.
            var added = sqLiteDatabase.Database.Insert(MediaUploadToStorage(upload, encryptionKey));
            var id = sqLiteDatabase.Database.ExecuteScalar<long>("select last_insert_rowid()");
            Log.Debug($"{added} media uploads added to storage with id {id}");
            return id;
        }

        /// <inheritdoc cref="IMediaUploadStorage"/>
        public void AddMediaUploads(IEnumerable<IMediaUploadItem> uploads, byte[] encryptionKey)
        {
            // Null or empty input returns before touching the database.
            if (uploads == null || uploads.Count() == 0)
                return;
            var added = sqLiteDatabase.Database.InsertAll(uploads.Select(u => MediaUploadToStorage(u, encryptionKey)));
            Log.Debug($"{added} media uploads added to storage");
        }

        /// <inheritdoc cref="IMediaUploadStorage"/>
        public void DeleteMediaUpload(long id)
        {
            // Deletes the single row whose Id came from AddMediaUpload or
            // GetMediaUploadsByAccountId.
            var deleted = sqLiteDatabase.Database.Execute("delete from DraneNexMediaUpload where Id = ?", id);
            Log.Debug($"{deleted} media uploads deleted from storage");
        }

        /// <inheritdoc cref="IMediaUploadStorage"/>
        public IEnumerable<IMediaUploadItem> GetMediaUploadsByAccountId(string accountId, byte[] encryptionKey)
        {
            // Only AccountId is in clear, so rows are selected by it and decrypted afterwards with
            // the caller's key.
            var uploads = sqLiteDatabase.Database.Query<DraneNexMediaUpload>(
                "select * from DraneNexMediaUpload where AccountId = ?", accountId);
            return MediaUploadToModel(uploads, encryptionKey);
        }

        private IMediaUploadItem MediaUploadToModel(DraneNexMediaUpload upload, byte[] encryptionKey)
        {
            // Data is Base64Url of AES ciphertext over ASCII JSON; fields are read by name, and a
            // missing field yields null.
            var json = JObject.Parse(System.Text.Encoding.ASCII.GetString(
                EvdavanCrypto.AesDecrypt(encryptionKey, EvdavanCrypto.Base64UrlDecode(upload.Data))));
            // The upload type is not read back from the JSON, so every restored item has
            // UploadType.Unknown.
            return new MediaUploadItem(UploadType.Unknown, json["FilePath"]?.ToString(),
                json["ThumbnailPath"]?.ToString())
            {
                EncryptionKey = json["EncryptionKey"] != null
                    ? EvdavanCrypto.Base64UrlDecode(json["EncryptionKey"]?.ToString())
                    : null,
                Id = upload.Id,
                OriginalFileMd5Hash = json["OriginalFileMd5Hash"]?.ToString(),
                OriginalFileName = json["OriginalFileName"]?.ToString()
            };
        }

        /// <summary>
        /// The Select is deferred, so a wrong key makes enumeration fail, not this call.
        /// </summary>
        private IEnumerable<IMediaUploadItem> MediaUploadToModel(IEnumerable<DraneNexMediaUpload> uploads,
            byte[] encryptionKey)
        {
            return uploads.Select(upload => MediaUploadToModel(upload, encryptionKey));
        }

        /// <summary>
        /// The whole item's ToString() text is encrypted with the caller's key, not clientKey, so
        /// reading it back needs that same key.
        /// </summary>
        private DraneNexMediaUpload MediaUploadToStorage(IMediaUploadItem upload, byte[] encryptionKey)
        {
            return new DraneNexMediaUpload
            {
                AccountId = upload.AccountId,
                Data = EvdavanCrypto.Base64UrlEncode(
                    EvdavanCrypto.AesEncrypt(encryptionKey, System.Text.Encoding.ASCII.GetBytes(upload.ToString()),
                        true))
            };
        }

        #endregion

        /// <summary>
        /// A null user is ignored, and the same email as the open database keeps the current
        /// connection and key.
        /// </summary>
        public void SetUser(Model.Account user)
        {
            if (user == null) return;
            if (sqLiteDatabase != null && user.Email == sqLiteDatabase.AccountEmail) return;

            // The previous account's database is closed and its key dropped before the new one
            // opens.
            sqLiteDatabase?.Dispose();
            clientKey = null;

            sqLiteDatabase = new SQLiteDatabase(platform, "storage", 19, CreateTables, schemaUpdate, user.Email);

            // The client key is kept in the "clientKey" setting, encrypted under the user's master
            // key and Base64Url-encoded.
            var clientKeyProtobuf = Strings["clientKey"];
            var clientKeyTitle = user.Email + " client key";
            var masterKey = user.DecryptMasterKey();
            if (!string.IsNullOrEmpty(clientKeyProtobuf))
            {
                clientKey = EvdavanKey.ImportKey(EvdavanCrypto.VerifiedDecrypt(masterKey, EvdavanCrypto.Base64UrlDecode(clientKeyProtobuf)),
                    clientKeyTitle);
                // A key that fails to import means existing rows cannot be decrypted, so the
                // tables are cleared.
                if (clientKey == null)
                {
                    EraseData();
                }
            }

            // A loaded key ends here; the steps below run only when no key was stored or import
            // returned null.
            if (clientKey != null) return;

            // Rows written under a lost key are unreadable, so they are cleared before a fresh key
            // is made; after a failed import this is the second clear and finds the tables already
            // empty.
            EraseData();

            // The new key is saved under the master key at once, so the next SetUser for this
            // email can import it.
            clientKey = EvdavanKey.NewKey(clientKeyTitle, false);
            Strings["clientKey"] =
                EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.VerifiedEncrypt(masterKey, clientKey.GetBytes));
        }

        /// <summary>
        /// Only the wrapping of the client key changes: it is decrypted with oldKey and
        /// re-encrypted with newKey, and data rows stay valid because they use the client key
        /// itself.
        /// </summary>
        public void UpdateMasterKey(byte[] oldKey, byte[] newKey)
        {
            var clientKeyProtobuf = Strings["clientKey"];
            var clearClientKey = EvdavanCrypto.VerifiedDecrypt(oldKey, EvdavanCrypto.Base64UrlDecode(clientKeyProtobuf));
            Strings["clientKey"] = EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.VerifiedEncrypt(newKey, clearClientKey));
        }

        /// <summary>
        /// Clears the five tables holding data encrypted with clientKey and resets DSP to 0;
        /// conversation extras, events, media uploads, cached images, logs and other settings are
        /// kept.
        /// </summary>
        private void EraseData()
        {
            sqLiteDatabase.Database.Execute("delete from DraneNexContact");
            sqLiteDatabase.Database.Execute("delete from DraneNexConversation");
            sqLiteDatabase.Database.Execute("delete from DraneNexGalleryItem");
            sqLiteDatabase.Database.Execute("delete from DraneNexKey");
            sqLiteDatabase.Database.Execute("delete from DraneNexMessage");
            DSP = 0;
        }

        /// <summary>
        /// Builds a SQLiteDatabase for the email with version 0 and no table callbacks, only to
        /// delete its file, then drops the reference without opening it.
        /// </summary>
        public void EraseUser(string userEmail)
        {
            sqLiteDatabase?.Dispose();
            sqLiteDatabase = new SQLiteDatabase(platform, "storage", 0, null, null, userEmail);
            sqLiteDatabase.Erase();
            sqLiteDatabase = null;
        }

        /// <summary>
        /// Requires SetUser first; true when the wrapper has no connection or reports a newly
        /// created file.
        /// </summary>
        public bool IsNew => sqLiteDatabase.Database == null || sqLiteDatabase.IsNew;

        /// <summary>
        /// A failure is logged, not rethrown, so the tables after the failing one are skipped for
        /// that run.
        /// </summary>
        private static void CreateTables(SQLiteConnection connection)
        {
            try
            {
                connection.CreateTable<DraneNexConversation>();
                connection.CreateTable<DraneNexConversationExtra>();
                connection.CreateTable<DraneNexEvent>();
                connection.CreateTable<DraneNexMediaUpload>();
                connection.CreateTable<DraneNexMessage>();
                connection.CreateTable<DraneNexContact>();
                connection.CreateTable<DraneNexGalleryItem>();
                connection.CreateTable<DraneNexKey>();
                connection.CreateTable<CachedImageInfo>();
                connection.CreateTable<DraneNexLogger>();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        #region Schema Update

        /// <summary>
        /// Index on Created backs the "order by Created" message queries.
        /// </summary>
        private static void UpdateSchemaV10ToV11(SQLiteConnection connection)
        {
            connection.CreateIndex("DraneNexMessage_Created", "DraneNexMessage", new[] { "Created" });
        }

        private static void UpdateSchemaV11ToV13(SQLiteConnection connection)
        {
            connection.CreateTable<DraneNexConversation>();
        }

        private static void UpdateSchemaV13ToV14(SQLiteConnection connection)
        {
            // Brings the contact table up to its mapped class before the Status columns are
            // written.
            connection.CreateTable<DraneNexContact>();
            var now = DateTime.UtcNow.Ticks;
            // Rows already accepted get Status 2 stamped with the current time in ticks; other
            // rows keep what CreateTable gave them.
            connection.Execute("update DraneNexContact set Status = 2, StatusTimeStamp = ? where IsAccepted = 1", now);
            // The same tick value is kept as text under the "invitesVisitedOn" setting.
            connection.InsertOrReplace(new Setting { Key = "invitesVisitedOn", Value = now.ToString() });
            connection.CreateTable<DraneNexConversationExtra>();
        }

        private static void UpdateSchemaV15ToV16(SQLiteConnection connection)
        {
            connection.CreateTable<DraneNexMediaUpload>();
        }

        private static void UpdateSchemaV17ToV18(SQLiteConnection connection)
        {
            // A failure, such as the column already existing, is logged and the upgrade goes on.
            try
            {
                connection.Execute("alter table DraneNexContact add column IsEnterpriseContact integer");
            }
            catch (Exception e)
            {
                Log.Error("Failed to create column IsEnterpriseContact: " + e.Message);
            }
        }

        #endregion

        #region Cached Images

        /// <summary>
        /// Returns the storage type, so StoreCachedImageInfo can store it without copying.
        /// </summary>
        public ICachedImageInfo NewCachedImageInfo()
        {
            return new CachedImageInfo();
        }

        public ICachedImageInfo GetCachedImageInfo(string name)
        {
            // First row with a matching Name, or null.
            return sqLiteDatabase.Database.Table<CachedImageInfo>().FirstOrDefault(x => x.Name == name);
        }

        public void StoreCachedImageInfo(ICachedImageInfo imageInfo)
        {
            // Any other ICachedImageInfo implementation is copied into a CachedImageInfo;
            // InsertOrReplace overwrites a row with the same primary key.
            var sqLiteCachedImageInfo = imageInfo as CachedImageInfo ?? new CachedImageInfo(imageInfo);
            sqLiteDatabase.Database.InsertOrReplace(sqLiteCachedImageInfo);
        }

        #endregion
        
        #region Logger

        public void AddLog(LogLevel level, string className, string log)
        {
            // Without a key or database the entry is dropped, since nothing could be encrypted.
            if (clientKey == null || sqLiteDatabase == null) return;

            try
            {
                // Level, class name and text are all encrypted, so DbLogsToStream must run with
                // the same client key.
                var logLevel = Encrypt(level.ToString());
                var encryptClassName = Encrypt(className);
                var encryptLog = Encrypt(log);
                var logTable = sqLiteDatabase.Database.Table<DraneNexLogger>();
                // The count and snapshot are taken before the insert, so the trim below judges the
                // size before this entry.
                var logCount = logTable.Count();
                var logs = logTable.ToList();

                logTable.Connection.Insert(new DraneNexLogger
                {
                    Log = encryptLog,
                    ClassName = encryptClassName,
                    LogLevel = logLevel
                });

                // At 100 or more earlier rows, every row whose Log text equals the first snapshot
                // row's is deleted; with 100 rows and a unique first text, the insert makes 101
                // and the delete brings it back to 100.
                if (logCount >= 100)
                    logTable.Connection.Execute("DELETE FROM DraneNexLogger WHERE Log = ?", logs[0].Log);
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Writes each row as "level/class: text" in UTF-16 and returns the underlying
        /// MemoryStream, whose position is after the last line, so a reader must seek to 0 first.
        /// </summary>
        public Stream DbLogsToStream()
        {
            var logs = sqLiteDatabase.Database.Table<DraneNexLogger>().ToList();
            var wrt = new StreamWriter(new MemoryStream(), new UnicodeEncoding());
            try
            {
                foreach (var item in logs)
                {
                    var dLog = Decrypt(item.Log);
                    var dClassName = Decrypt(item.ClassName);
                    var dLogLevel = Decrypt(item.LogLevel);
                    var message = $"{dLogLevel}/{dClassName}: {dLog}";

                    wrt.WriteLine(message);
                    wrt.Flush();
                }

                return wrt.BaseStream;
            }
            catch (Exception e)
            {
                // Errors are printed to the console and rethrown to the caller.
                Console.WriteLine(e);
                throw;
            }
        }

        #endregion

        #region Keys

        /// <summary>
        /// Returns Id and EncryptedKey pairs exactly as stored; nothing is decrypted here.
        /// </summary>
        public List<Tuple<string, string>> LoadKeys()
        {
            return sqLiteDatabase.Database.Table<DraneNexKey>().ToArray()
                .Select(x => Tuple.Create(x.Id, x.EncryptedKey)).ToList();
        }

        /// <summary>
        /// InsertOrReplace overwrites any row with the same primary key.
        /// </summary>
        public void SaveKey(string keyId, string encryptedKey)
        {
            sqLiteDatabase.Database.InsertOrReplace(new DraneNexKey {Id = keyId, EncryptedKey = encryptedKey});
        }

        #endregion

        #region Contacts

        public void AddContacts(IEnumerable<ChatContact> contacts)
        {
            // Each contact passes through ContactModelToStorage, so its personal fields are
            // encrypted before insert.
            var added = sqLiteDatabase.Database.InsertAll(contacts.Select(ContactModelToStorage));
            Log.Debug($"{added} contacts added to storage");
        }

        /// <summary>
        /// Lookup columns (Id, EmailHash, Status, PublicKey, PubKeyHash, UserId, flags) stay in
        /// clear for queries, while the personal fields are bundled into DraneNexContactEnc,
        /// serialized and encrypted into Encrypted.
        /// </summary>
        private DraneNexContact ContactModelToStorage(ChatContact contact)
        {
            var ce = new DraneNexContactEnc
            {
                Email = contact.Email,
                CountryCode = contact.CountryCode,
                Phone = contact.Phone,
                OrganizationName = contact.OrganizationName,
                FullName = contact.FullName,
                PictureUri = contact.PictureUri,
                ProfileName = contact.ProfileName,
                StatusMessage = contact.StatusMessage
            };
            // StatusTimeStamp is not set here; callers that update must copy or set it, or the row
            // gets the default.
            var storageContact = new DraneNexContact
            {
                Id = contact.Id,
                EmailHash = EvdavanCrypto.HashSha256(contact.Email, false),
                Status = contact.Status,
                PublicKey = contact.PublicKey,
                IsEnterpriseContact = contact.IsEnterpriseContact,
                NeedsPublicKey = contact.Status == ContactStatus.Accepted &&
                                 string.IsNullOrEmpty(contact.PublicKey),
                Encrypted = Encrypt(CalraRen.Chat.Model.Serializer.Serialize(ce)),
                UserId = contact.UserId
            };
            // PubKeyHash stays null without a key, so GetContactByPubKeyHash cannot match such a
            // contact.
            if (!string.IsNullOrEmpty(contact.PublicKey))
            {
                storageContact.PubKeyHash = EvdavanCrypto.HashSha256(contact.PublicKey, true);
            }

            return storageContact;
        }

        /// <summary>
        /// Null input gives null, so Find misses pass straight through; otherwise Encrypted is
        /// decrypted and parsed as JSON to restore the personal fields.
        /// </summary>
        public ChatContact ContactStorageToModel(DraneNexContact contact)
        {
            if (contact == null) return null;

            var ce =
                JsonConvert.DeserializeObject<DraneNexContactEnc>(Decrypt(contact.Encrypted));
            return new ChatContact
            {
                Id = contact.Id,
                Email = ce.Email,
                CountryCode = ce.CountryCode,
                Phone = ce.Phone,
                OrganizationName = ce.OrganizationName,
                FullName = ce.FullName,
                Status = contact.Status,
                StatusTimeStamp = contact.StatusTimeStamp,
                PublicKey = contact.PublicKey,
                PictureUri = ce.PictureUri,
                ProfileName = ce.ProfileName,
                StatusMessage = ce.StatusMessage,
                UserId = contact.UserId,
                IsEnterpriseContact = contact.IsEnterpriseContact
            };
        }

        public ChatContact[] GetAcceptedContactsWithNoPublicKey()
        {
            // Uses the NeedsPublicKey flag set by ContactModelToStorage and cleared by
            // UpdateContactPublicKey.
            return sqLiteDatabase.Database.Query<DraneNexContact>("select * from DraneNexContact where NeedsPublicKey = 1")
                .Select(ContactStorageToModel).ToArray();
        }

        public void UpdateContact(EntityUpdate update)
        {
            // A missing contact makes the update a no-op.
            var contact = GetContact(update.EntityId);
            if (contact == null) return;

            // Each named field present in the update is applied to the decrypted contact before it
            // is re-encrypted.
            update.UpdateField("ProfileName", x => contact.ProfileName = x);
            update.UpdateField("FullName", x => contact.FullName = x);
            update.UpdateField("CountryCode", x => contact.CountryCode = x);
            update.UpdateField("Phone", x => contact.Phone = x);
            update.UpdateField("Email", x => contact.Email = x);
            update.UpdateField("PictureUri", x => contact.PictureUri = x);
            update.UpdateField("StatusMessage", x => contact.StatusMessage = x);

            var stored = ContactModelToStorage(contact);
            // Keeps the stored timestamp, since ContactModelToStorage leaves it unset and Update
            // writes every column.
            stored.StatusTimeStamp = contact.StatusTimeStamp;
            sqLiteDatabase.Database.Update(stored);
        }

        public void UpdateContactAcceptedStatus(ChatContact contact)
        {
            var stored = ContactModelToStorage(contact);
            // The whole row is rewritten with the current UTC time as its status timestamp.
            stored.StatusTimeStamp = DateTime.UtcNow;
            sqLiteDatabase.Database.Update(stored);
            Log.Debug($"Contact status for {contact.Email} updated to {contact.Status}");
        }

        public void UpdateContactInvitedStatus(InviteStatusUpdate update)
        {
            // HasInvite maps to Status 0, otherwise 2, stamped with the update's time in ticks;
            // rows whose Status is 1 are left alone, while null ones are updated.
            var convStatus = update.HasInvite ? 0 : 2;
            var invitedOn = update.Timestamp.Ticks;
            sqLiteDatabase.Database.Execute("update DraneNexContact set Status = ?, StatusTimeStamp = ? where Id = ? and (Status != 1 or Status is null)", convStatus, invitedOn, update.ContactId);
        }

        public void UpdateContactPublicKey(ChatContact contact)
        {
            // An empty key is rejected before any row changes.
            if (string.IsNullOrEmpty(contact.PublicKey))
                throw new Exception("Empty public key to update");

            var pubKeyHash = EvdavanCrypto.HashSha256(contact.PublicKey, true);
            // Key, its hash and the cleared NeedsPublicKey flag are written together, so the
            // contact leaves the no-key query and becomes findable by hash.
            sqLiteDatabase.Database.Execute("update DraneNexContact set PublicKey = ?, PubKeyHash = ?, NeedsPublicKey = 0 where Id = ?",
                contact.PublicKey, pubKeyHash, contact.Id);
            Log.Debug($"Public key for {contact.Email} updated ({contact.PublicKey.Substring(0, 48)}...)");
        }

        /// <summary>
        /// Null when no row has that hash.
        /// </summary>
        public ChatContact GetContactByPubKeyHash(string pubKeyHash)
        {
            var contact = sqLiteDatabase.Database
                .Query<DraneNexContact>("select * from DraneNexContact where PubKeyHash = ?", pubKeyHash)
                .FirstOrDefault();
            return ContactStorageToModel(contact);
        }

        /// <summary>
        /// The argument is compared with the EmailHash column, so callers pass the hash; any
        /// exception gives null.
        /// </summary>
        public string GetContactIdByEmailHash(string email)
        {
            try
            {
                return sqLiteDatabase.Database.ExecuteScalar<string>("select * from DraneNexContact where EmailHash = ?", email);
            }
            catch
            {
                return null;
            }
        }

        public void DeleteContact(string contactId)
        {
            // Only the contact row goes; conversations naming it are untouched.
            sqLiteDatabase.Database.Execute("delete from DraneNexContact where Id = ?", contactId); 
        }

        public ChatContact GetContact(string id)
        {
            var contact = sqLiteDatabase.Database.Find<DraneNexContact>(id);
            return ContactStorageToModel(contact);
        }

        public ChatContacts GetAllContacts()
        {
            // ToArray reads all rows before each one is decrypted.
            return new ChatContacts(sqLiteDatabase.Database.Table<DraneNexContact>().ToArray().Select(ContactStorageToModel));
        }

        public bool HasContacts()
        {
            // Contacts whose Id matches the LIKE prefix do not count; SQLite LIKE ignores ASCII
            // case by default.
            return sqLiteDatabase.Database.Query<DraneNexContact>("select Id from DraneNexContact where Id not like 'support@messenger.%'").Any();
        }

        #endregion

        #region Conversations

        /// <summary>
        /// Null when no row exists; messages load only on request.
        /// </summary>
        public Conversation GetConversation(string id, bool loadMessages = false)
        {
            var rec = sqLiteDatabase.Database.Find<DraneNexConversation>(id);
            if (rec == null) return null;
            return ToConversation(rec, loadMessages);
        }

        public string GetTheme()
        {
            // Empty string when no theme is stored.
            return sqLiteDatabase["theme"] ?? "";
        }

        public void UpdateTheme(string name)
        {
            // Null or empty names are ignored, so the stored theme cannot be cleared here.
            if (!string.IsNullOrEmpty(name))
            {
                sqLiteDatabase["theme"] = name;
            }
        }

        public Conversation GetConversationForContacts(string[] contactIds, bool loadMessages)
        {
            // Same key StoreConversation writes into ToContacts: ids sorted descending and joined
            // with no separator, so ["a","c","b"] gives "cba".
            var ids = string.Concat(contactIds.OrderByDescending(x => x));
            var rec = sqLiteDatabase.Database.Find<DraneNexConversation>(x => x.ToContacts == ids);
            if (rec == null) return null;
            return ToConversation(rec, loadMessages);
        }

        public Conversation GetConversationForMessage(string messageId, bool loadMessages)
        {
            var recs = sqLiteDatabase.Database.Query<DraneNexConversation>(
                "select c.* from DraneNexConversation c join DraneNexMessage m on c.Id == m.ConversationId where m.Id = ?",
                messageId);
            // First() throws when the message is missing or has no matching conversation.
            return ToConversation(recs.First(), loadMessages);
        }

        private Conversation ToConversation(DraneNexConversation rec, bool loadMessages)
        {
            var s = ConversationStorageToModel(rec);
            // Extra is always attached; messages follow only when asked, in Created order.
            s.Extra = GetConversationExtra(s.Id);
            if (!loadMessages)
                return s;

            var messages = sqLiteDatabase.Database.Query<DraneNexMessage>(
                    "select * from DraneNexMessage where ConversationId = ? order by Created",
                    rec.Id);

            s.SetMessages(messages.Select(MessageStorageToModel));
            return s;
        }

        /// <summary>
        /// LastMessage and participants are decrypted here, and the draft is read by a separate
        /// query through GetMessageDraft.
        /// </summary>
        private Conversation ConversationStorageToModel(DraneNexConversation conversation)
        {
            var lastMessage = Decrypt(conversation.LastMessage);
            var participants = Decrypt(conversation.ParticipantsSerialized);
            var draft = GetMessageDraft(conversation.Id);
            return new Conversation(conversation.Id,
                JsonConvert.DeserializeObject<ConversationParticipant[]>(participants), conversation.InvitedOn, lastMessage,
                conversation.LastMessageProtectionState, conversation.NumberOfNewMessages, conversation.TimeStamp,
                conversation.SelfDisplayName, draft);
        }

        public ConversationExtra GetConversationExtra(string conversationId)
        {
            // A missing row or a decryption failure yields an empty avatar and null name, not an
            // error.
            var rec = sqLiteDatabase.Database.Find<DraneNexConversationExtra>(conversationId);
            try
            {
                return rec != null
                    ? new ConversationExtra(Decrypt(rec.Avatar), Decrypt(rec.Name))
                    : new ConversationExtra(new byte[0], null);
            }
            catch
            {
                return new ConversationExtra(new byte[0], null);
            }
        }

        public void UpdateConversation(string conversationId, EntityUpdate update)
        {
            // Upsert: a conversation with no extra row gets one; fields absent from the update
            // keep their stored values.
            var rec = sqLiteDatabase.Database.Find<DraneNexConversationExtra>(conversationId) ??
                      new DraneNexConversationExtra { Id = conversationId };

            // The avatar arrives Base64Url-encoded and is stored as encrypted bytes, which
            // GetConversationExtra decrypts.
            update.UpdateField("Avatar", x => rec.Avatar = Encrypt(EvdavanCrypto.Base64UrlDecode(x)));
            update.UpdateField("Name", x => rec.Name = Encrypt(x));
            sqLiteDatabase.Database.InsertOrReplace(rec);
        }

        public void StoreConversation(Conversation conversation)
        {
            string toContactIds = null;
            // ToContacts is set only when every participant has a ContactId; removed participants
            // are left out of the key, though AllParticipants is still serialized in full.
            if (!conversation.Participants.Any(x => string.IsNullOrEmpty(x.ContactId)))
            {
                toContactIds = string.Concat(conversation.Participants.Where(x => !x.IsRemoved).Select(x => x.ContactId).OrderByDescending(x => x));
            }

            var participantsJson = JsonConvert.SerializeObject(conversation.AllParticipants);
            var rec = new DraneNexConversation
            {
                DraftMessage = Encrypt(conversation.Draft),
                Id = conversation.Id,
                InvitedOn = conversation.InvitedOn,
                ToContacts = toContactIds,
                ParticipantsSerialized = Encrypt(participantsJson),
                LastMessage = Encrypt(conversation.LastMessage),
                LastMessageProtectionState = conversation.LastMessageProtectionState,
                NumberOfNewMessages = conversation.NumberOfNewMessages,
                TimeStamp = conversation.TimeStamp,
                SelfDisplayName = conversation.SelfDisplayName
            };

            // Replaces the whole row, so the draft is overwritten with conversation.Draft.
            sqLiteDatabase.Database.InsertOrReplace(rec);
        }

        public void DeleteConversation(string id)
        {
            // Messages go first, then the conversation and its extra row; gallery items stay.
            sqLiteDatabase.Database.Execute("delete from DraneNexMessage where ConversationId = ?", id);
            sqLiteDatabase.Database.Execute("delete from DraneNexConversation where Id = ?", id);
            sqLiteDatabase.Database.Execute("delete from DraneNexConversationExtra where Id = ?", id);
        }

        #endregion

        #region Messages

        public void AddMessages(string conversationId, IEnumerable<ChatMessageData> messages)
        {
            foreach (var message in messages)
            {
                // Each message is inserted on its own, so one failure is logged and the rest still
                // go in.
                try
                {
                    sqLiteDatabase.Database.Insert(MessageModelToStorage(conversationId, message));
                }
                catch (Exception e)
                {
                    Log.Error($"Error adding message {message.EventId}: {e.Message}");
                }
            }
        }

        public void RemoveMessages(IEnumerable<string> messages2Delete)
        {
            var ids = messages2Delete.ToArray();
            // One "?" per id, so three ids give "in (?,?,?)" with the ids bound in order.
            var placeholders = string.Join(",", ids.Select(x => "?"));
            sqLiteDatabase.Database.Execute($"delete from DraneNexMessage where Id in ({placeholders})", ids.Cast<object>().ToArray());
        }

        public ChatMessageData GetMessage(string id)
        {
            var record = sqLiteDatabase.Database.Find<DraneNexMessage>(id);
            return record != null ? MessageStorageToModel(record) : null;
        }

        public bool ConversationHasMessagesFrom(string conversationId, string senderPubHash,
            bool includeSystemMessages = false)
        {
            var msgs = sqLiteDatabase.Database.Query<DraneNexMessage>(
                "select * from DraneNexMessage where ConversationId = ? and SenderPubHash = ?",
                conversationId, senderPubHash);
            // Rows with EventId 0 are counted only when includeSystemMessages is set.
            if (!includeSystemMessages)
                return msgs.Where(m => m.EventId != 0).Count() > 0;

            return msgs.Count > 0;
        }

        public IEnumerable<string> ConversationMessagesFrom(string conversationId, string senderPubHash,
            bool includeSystemMessages = false)
        {
            var msgs = sqLiteDatabase.Database.Query<DraneNexMessage>(
                "select * from DraneNexMessage where ConversationId = ? and SenderPubHash = ?",
                conversationId, senderPubHash);
            // Same EventId 0 filter as ConversationHasMessagesFrom; the result is deferred.
            if (!includeSystemMessages)
                return msgs.Where(m => m.EventId != 0).Select(x => x.Id);

            return msgs.Select(x => x.Id);
        }

        public void SetDestroyTime(string messageId, long destroyTime)
        {
            sqLiteDatabase.Database.Execute("update DraneNexMessage set DestroyTime = ? where Id = ?",
                destroyTime, messageId);
        }

        public long GetNextMessageDestroyTime()
        {
            // Smallest positive DestroyTime; with none, min returns NULL and the mapped row's
            // DestroyTime reads 0.
            var msg = sqLiteDatabase.Database
                .Query<DraneNexMessage>(
                    "select min(DestroyTime) DestroyTime from DraneNexMessage where DestroyTime > 0").FirstOrDefault();
            return msg != null ? msg.DestroyTime : 0L;
        }

        public (string conversationId, string messageId)[] EraseExpiredMessages(long currentTime)
        {
            // Rows are read before the delete with the same strict bound, so the returned ids
            // match exactly the rows removed.
            var messages = sqLiteDatabase.Database
                .Query<DraneNexMessage>(
                    "select * from DraneNexMessage where DestroyTime > 0 and DestroyTime < ?", currentTime)
                .ToArray();
            sqLiteDatabase.Database.Execute(
                "delete from DraneNexMessage where DestroyTime > 0 and DestroyTime < ?", currentTime);
            return messages.Select(x => (x.ConversationId, x.Id)).ToArray();
        }

        public void UpdateMessageOpenBy(string messageId, MessageOpen[] openedBy)
        {
            // The whole OpenedBy list is replaced, not merged.
            var openedByJson = Model.Serializer.Serialize(openedBy);
            sqLiteDatabase.Database.Execute("update DraneNexMessage set OpenedBy = ? where Id = ?", openedByJson,
                messageId);
        }

        public void UpdateMessageTimer(string messageId, int minutesToDestroy)
        {
            sqLiteDatabase.Database.Execute("update DraneNexMessage set MinutesToDestroy = ? where Id = ?",
                minutesToDestroy, messageId);
        }

        public void UpdateMessageText(string messageId, string messageText)
        {
            // Encrypted the same way MessageModelToStorage does, so MessageStorageToModel can
            // decrypt it.
            var data = Encrypt(messageText);
            sqLiteDatabase.Database.Execute("update DraneNexMessage set Text = ? where Id = ?", data,
                messageId);
        }

        /// <summary>
        /// The table name is interpolated into the SQL; the two callers pass fixed names, and one
        /// update runs per id.
        /// </summary>
        private void UpdateEntityEventIDs((string id, long EventId)[] eventsByEntity, string entityName)
        {
            eventsByEntity.ForEach(x =>
            {
                sqLiteDatabase.Database.Execute($"update {entityName} set EventId = ? where Id = ?", x.EventId,
                    x.id);
            });
        }

        public void UpdateMessageEventIDs((string id, long EventId)[] eventsByMessage)
        {
            UpdateEntityEventIDs(eventsByMessage, "DraneNexMessage");
        }

        public bool HasMessageDraft(string conversationId)
        {
            try
            {
                // Only checks the stored ciphertext is non-empty, without decrypting; any error
                // gives false.
                return !string.IsNullOrEmpty(sqLiteDatabase.Database.ExecuteScalar<string>(
                    "select DraftMessage from DraneNexConversation where Id=?", conversationId));
            }
            catch
            {
                return false;
            }
        }

        public string GetMessageDraft(string conversationId)
        {
            try
            {
                // A null or empty draft is returned as is; errors are logged and give null.
                var encryptedDraft = sqLiteDatabase.Database
                    .ExecuteScalar<string>("select DraftMessage from DraneNexConversation where Id=?",
                        conversationId);
                return Decrypt(encryptedDraft);
            }
            catch (Exception e)
            {
                Log.Error(e);
                return null;
            }
        }

        public void SetMessageDraft(string conversationId, string draft)
        {
            // Encrypt leaves null or empty unchanged, so this also clears the draft.
            sqLiteDatabase.Database.Execute("update DraneNexConversation set DraftMessage = ? where Id = ?",
                Encrypt(draft), conversationId);
        }

        public void UpdateGalleryEventIDs((string id, long EventId)[] eventsByGalleryItem)
        {
            UpdateEntityEventIDs(eventsByGalleryItem, "DraneNexGalleryItem");
        }

        private ChatMessageData MessageStorageToModel(DraneNexMessage message)
        {
            // Text is decrypted in place on the row object before it is copied out.
            message.Text = Decrypt(message.Text);
            var attachment = string.IsNullOrEmpty(message.AttachmentSerialized)
                ? null
                : JsonConvert.DeserializeObject<ChatMessageAttachment>(message.AttachmentSerialized);
            // OpenedBy becomes null when the column is empty.
            var openedBy = new MessageOpen[0];
            openedBy = string.IsNullOrEmpty(message.OpenedBy)
                ? null
                :  JsonConvert.DeserializeObject<MessageOpen[]>(message.OpenedBy);
            if (attachment != null)
            {
                // Only the attachment key is encrypted in storage; its other fields are plain
                // JSON.
                attachment.Key = Decrypt(attachment.Key);
            }

            return new ChatMessageData
            {
                Id = message.Id,
                EventId = message.EventId,
                SenderPubHash = message.SenderPubHash,
                Text = message.Text,
                Uri = message.Uri,
                Created = message.Created.ToLocalTime(),
                Attachment = attachment,
                MinutesToDestroy = message.MinutesToDestroy,
                DestroyTime = message.DestroyTime,
                OpenedBy = openedBy != null ? openedBy.ToList() : null,
                MessageType = message.MessageType
            };
        }

        private DraneNexMessage MessageModelToStorage(string conversationId, ChatMessageData message)
        {
            // Works on a copy so the caller's attachment keeps its plaintext key.
            var quickAttachment = message.Attachment?.MakeCopy();
            if (quickAttachment != null)
            {
                quickAttachment.Key = Encrypt(quickAttachment.Key);
            }

            // DestroyTime and OpenedBy are not written here; they start at the column defaults
            // until SetDestroyTime and UpdateMessageOpenBy set them.
            return new DraneNexMessage
            {
                Id = message.Id,
                EventId = message.EventId,
                ConversationId = conversationId,
                SenderPubHash = message.SenderPubHash,
                Text = Encrypt(message.Text),
                Uri = message.Uri,
                Created = message.Created.ToUniversalTime(),
                AttachmentSerialized = quickAttachment == null
                    ? null
                    : Model.Serializer.Serialize(quickAttachment),
                MinutesToDestroy = message.MinutesToDestroy,
                MessageType = message.MessageType
            };
        }

        public Conversation[] GetAllConversations()
        {
            var conversations = sqLiteDatabase.Database.Table<DraneNexConversation>();
            try
            {
                var conversationResults = conversations.ToArray().Select(ConversationStorageToModel).ToArray();
                foreach (var c in conversationResults)
                {
                    c.Extra = GetConversationExtra(c.Id);
                }

                return conversationResults;
            }
            catch (Exception e)
            {
                // A cipher failure clears the stored client key, so a later SetUser that reopens
                // this database finds none, erases the tables and makes a new key; the exception
                // is still rethrown.
                if (e is InvalidCipherTextException)
                {
                    Strings["clientKey"] = "";
                }

                Log.Error(e);
                throw;
            }
        }

        public string[] GetConversationIds()
        {
            // Ids only, newest conversation first.
            return sqLiteDatabase.Database
                .Query<DraneNexConversationId>("select Id from DraneNexConversation order by Timestamp desc")
                .Select(x => x.Id).ToArray();
        }
        
        /// <summary>
        /// Opens messages to be used for search purposes only. Does not actually mark them as opened.
        /// </summary>
        public IEnumerable<MessageSearchResult> OpenMessagesForSearch()
        {
            // Only MessageType 0 rows that are untimed or already have a destroy time, newest
            // first; after decryption, empty texts and those starting or ending with ':' are
            // dropped, and all of this is deferred until enumeration.
            return sqLiteDatabase.Database
                .Query<DraneNexMessage>(
                    "select Id, ConversationId, Text from DraneNexMessage where Messagetype = 0 and (MinutesToDestroy = 0 or DestroyTime > 0) order by Created desc")
                .Select(x => new MessageSearchResult
                {
                    ConversationId = x.ConversationId,
                    Id = x.Id,
                    Text = x.Text
                })
                .Do(x => x.Text = Decrypt(x.Text))
                .Where(x => !string.IsNullOrEmpty(x.Text) ? (x.Text[0] != ':' && x.Text[x.Text.Length - 1] != ':') : false);
        }

        /// <summary>
        /// Gets the number of new messages in all conversations
        /// </summary>
        public int NumberOfNewMessages
        {
            get
            {
                // A sum over no rows is NULL and maps to 0.
                var record = sqLiteDatabase.Database
                    .Query<DraneNexConversation>(
                        "select sum(NumberOfNewMessages) NumberOfNewMessages from DraneNexConversation")
                    .FirstOrDefault();
                return record?.NumberOfNewMessages ?? 0;
            }
        }

        /// <summary>
        /// Gets the message count in a given conversation
        /// </summary>
        public int MessageCount(string conversationId)
        {
            // The count is aliased to NumberOfNewMessages so it can be read through the
            // conversation row type.
            var record = sqLiteDatabase.Database
                .Query<DraneNexConversation>(
                    "select count(Id) as NumberOfNewMessages from DraneNexMessage where ConversationId = ? and MessageType = 0", conversationId)
                .FirstOrDefault();
            return record?.NumberOfNewMessages ?? 0;
        }

        #endregion

        #region Gallery Items

        public GalleryItem[] GetAllGalleryItems()
        {
            // Every item's key is decrypted.
            return sqLiteDatabase.Database.Table<DraneNexGalleryItem>().ToArray().Select(GalleryStorageToModel).ToArray();
        }

        public GalleryItem GetGalleryItem(string id)
        {
            // Null when not found, since GalleryStorageToModel passes null through.
            var dbItem = sqLiteDatabase.Database.Find<DraneNexGalleryItem>(id);
            return GalleryStorageToModel(dbItem);
        }

        public void AddGalleryItems(IEnumerable<GalleryItem> galleryItems)
        {
            // "OR REPLACE" overwrites items with an existing key, and all inserts run in one
            // transaction.
            var added = sqLiteDatabase.Database.InsertAll(galleryItems.Select(GalleryModelToStorage),
                "OR REPLACE", true);
            Log.Debug($"{added} gallery items added to storage");
        }

        public void DeleteGalleryItem(string galleryItemId)
        {
            sqLiteDatabase.Database.Execute("delete from DraneNexGalleryItem where Id = ?", galleryItemId);
        }

        public GalleryItem GetGalleryItemByMessageId(string origMsgId)
        {
            var item = sqLiteDatabase.Database.Query<DraneNexGalleryItem>(
                "select * from DraneNexGalleryItem where OrigMsgId = ?", origMsgId).FirstOrDefault();
            return GalleryStorageToModel(item);
        }

        public GalleryItem GetGalleryItemByLocalId(string localId)
        {
            var item = sqLiteDatabase.Database.Query<DraneNexGalleryItem>(
                "select * from DraneNexGalleryItem where LocalId = ?", localId).FirstOrDefault();
            return GalleryStorageToModel(item);
        }
        
        public void UpdateFavorite(string itemId, bool value)
        {
            sqLiteDatabase.Database.Execute("update DraneNexGalleryItem set IsFavorite = ? where Id = ?", value, itemId);
        }

        /// <summary>
        /// Null input gives null; the key is decrypted.
        /// </summary>
        public GalleryItem GalleryStorageToModel(DraneNexGalleryItem item)
        {
            if (item == null) return null;
            return new GalleryItem
            {
                Id = item.Id,
                EventId = item.EventId,
                Created = item.Created,
                Key = Decrypt(item.Key),
                OrigMsgId = item.OrigMsgId,
                LocalId = item.LocalId,
                IsFavorite = item.IsFavorite,
                MediaType = item.MediaType
            };
        }

        private DraneNexGalleryItem GalleryModelToStorage(GalleryItem item)
        {
            // Only Key is encrypted; the other fields stay in clear for queries.
            return new DraneNexGalleryItem
            {
                Id = item.Id,
                EventId = item.EventId,
                Created = item.Created,
                OrigMsgId = item.OrigMsgId,
                LocalId = item.LocalId,
                Key = Encrypt(item.Key),
                IsFavorite = item.IsFavorite,
                MediaType = item.MediaType
            };
        }

        #endregion

        #region Settings

        /// <summary>
        /// Long setting that EraseData resets to 0.
        /// </summary>
        public long DSP
        {
            get => sqLiteDatabase.Longs["DSP"];
            set => sqLiteDatabase.Longs["DSP"] = value;
        }

        public long GetAutoLogoutDuration()
        {
            return sqLiteDatabase.Longs["autoLogout"];
        }

        public void SetAutoLogoutDuration(long ticks)
        {
            sqLiteDatabase.Longs["autoLogout"] = ticks;
        }

        public ImageQuality GetImageQuality()
        {
            return ImageQuality.Medium;
        }

        public void SetImageQuality(ImageQuality quality)
        {
            // Stored as its integer value under "imageQuality".
            sqLiteDatabase.Longs["imageQuality"] = (int) quality;
        }
        
        public IEnumerable<ChatContact> GetEnterpriseContacts()
        {
            // Rows are mapped and decrypted eagerly by ToArray.
            return sqLiteDatabase.Database.Query<DraneNexContact>(
                "select * from DraneNexContact where IsEnterpriseContact = ?", true).Select(x => ContactStorageToModel(x)).ToArray();
        }

        public ChatProfile Profile
        {
            // No database, an empty value or unreadable JSON all give a default profile.
            get
            {
                if (sqLiteDatabase == null) return new ChatProfile();
                var str = sqLiteDatabase["profile"];
                if (string.IsNullOrEmpty(str)) return new ChatProfile();
                try
                {
                    return JsonConvert.DeserializeObject<ChatProfile>(str);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return new ChatProfile();
                }
            }
            set
            {
                // Ignored while no database is open.
                if (sqLiteDatabase != null)
                {
                    sqLiteDatabase["profile"] = Model.Serializer.Serialize(value);
                }
            }
        }

        public ChatLicense License
        {
            get
            {
                return new ChatLicense(sqLiteDatabase["license"], sqLiteDatabase["evdavanLicense"]);
            }
            set
            {
                // The license serializes to two strings stored under separate keys and passed back
                // together to the ChatLicense constructor.
                var (license, evdavanLicense) = value.Serialize();
                sqLiteDatabase["license"] = license;
                sqLiteDatabase["evdavanLicense"] = evdavanLicense;
            }
        }

        public Enforcements Enforcements
        {
            // Same fallbacks as Profile, stored under "accountSummary".
            get
            {
                if (sqLiteDatabase == null) return new Enforcements();
                var str = sqLiteDatabase["accountSummary"];
                if (string.IsNullOrEmpty(str)) return new Enforcements();
                try
                {
                    return JsonConvert.DeserializeObject<Enforcements>(str);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return new Enforcements();
                }
            }
            set
            {
                if (sqLiteDatabase != null)
                {
                    sqLiteDatabase["accountSummary"] = Model.Serializer.Serialize(value);
                }
            }
        }

        public ILongValues Longs => sqLiteDatabase.Longs;

        public IBooleanValues Booleans => sqLiteDatabase.Bools;

        /// <summary>
        /// The database object itself serves as the string indexer, which holds "clientKey",
        /// "theme" and the other string settings.
        /// </summary>
        public IStringValues Strings => sqLiteDatabase;

        #endregion

    }
}
