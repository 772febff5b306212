/*
 * Checks the per-user SQLite storage that is opened with a master key. Contacts, conversations,
 * messages and settings are written in one session, the storage is disconnected and reopened with
 * the same key, and everything has to read back while the sensitive text stays out of the file.
 * Other tests alter the file directly through SQLiteConnection to cover a wrong master key, a
 * stale client key, a value encrypted with another key and an older schema version. Each test has
 * a fresh TestPlatform and a random 32-byte master key, and it reopens storage through OpenStorage
 * after each Disconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using CalraRen.Chat.UI.Chat;
using Org.BouncyCastle.Crypto;
using SQLite;
using Xunit;

namespace chat.Tests.Storage
{
    public class SQLiteStorageTests : IDisposable
    {
        private const string Email = "ann@example.com";
        private readonly TestPlatform platform = new TestPlatform();
        /// <summary>
        /// Random per test instance; passing this same key again is what lets a later session read
        /// earlier rows.
        /// </summary>
        private readonly byte[] masterKey = RandomNumberGenerator.GetBytes(32);

        public void Dispose() => platform.Dispose();

        /// <summary>
        /// Each call makes a new SQLiteStorage and sets the user on it, which is where a wrong key
        /// throws; a null key means the test's master key.
        /// </summary>
        private SQLiteStorage OpenStorage(byte[] key = null)
        {
            var storage = new SQLiteStorage(platform);
            storage.SetUser(new Account(Email, key ?? masterKey));
            return storage;
        }

        private static ChatContact Contact(string id, string email, ContactStatus status = ContactStatus.Accepted) =>
            new ChatContact
            {
                Id = id, Email = email, FullName = "Bob " + id, Phone = "555", Status = status,
                PublicKey = "pk-" + id + new string('x', 48)
            };

        /// <summary>
        /// The last message "hello", unread count 2 and draft "draft text" are the values later
        /// asserts read back.
        /// </summary>
        private static Conversation NewConversation(string id, params string[] contactIds) =>
            new Conversation(id, contactIds.Select(c => new ConversationParticipant { ContactId = c }).ToArray(),
                new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc), "hello", ProtectionState.Decrypted, 2,
                new DateTime(2026, 1, 3, 0, 0, 0, DateTimeKind.Utc), "Ann", "draft text");

        /// <summary>
        /// storage.db lies in a folder named by the email under the base folder; some tests open it
        /// directly to alter it.
        /// </summary>
        private string StorageFile => Path.Combine(platform.BaseFolderPath, Email, "storage.db");

        [Fact]
        public void StoresAndReadsBackTheUsersDataAcrossSessions()
        {
            var storage = OpenStorage();
            storage.AddContacts(new[] { Contact("c1", "bob@example.com"), Contact("c2", "carl@example.com") });
            storage.StoreConversation(NewConversation("conv1", "c1", "c2"));
            storage.AddMessages("conv1", new[]
            {
                new ChatMessageData
                {
                    Id = "m1", EventId = 7, Text = "secret words", SenderPubHash = "h1",
                    Created = DateTime.Now, Attachment = new ChatMessageAttachment { Id = "a1", Key = "attachment key" }
                }
            });
            storage.Booleans["FingerprintEnabled"] = true;
            storage.Disconnect();

            storage = OpenStorage();
            Assert.Equal("Bob c1", storage.GetContact("c1").FullName);
            Assert.Equal(new[] { "c1", "c2" }, storage.GetAllContacts().AllContacts.Select(c => c.Id).OrderBy(x => x));
            // Contact ids given in the reverse order still find conv1, so the lookup does not
            // depend on the order of the ids.
            var conversation = storage.GetConversationForContacts(new[] { "c2", "c1" }, true);
            Assert.Equal("conv1", conversation.Id);
            Assert.Equal("hello", conversation.LastMessage);
            Assert.Equal("draft text", conversation.Draft);
            var message = Assert.Single(conversation.Messages);
            Assert.Equal("secret words", message.Text);
            Assert.Equal("attachment key", message.Attachment.Key);
            Assert.True(storage.Booleans["FingerprintEnabled"]);
            // Two is the unread count that NewConversation passes in.
            Assert.Equal(2, storage.NumberOfNewMessages);
            storage.Disconnect();

            // The sensitive columns are not in the file as plain text.
            var raw = File.ReadAllBytes(StorageFile);
            // Decoding the whole file as UTF-8 lets a plain substring search catch any unencrypted
            // copy of the message text or the contact email.
            var text = System.Text.Encoding.UTF8.GetString(raw);
            Assert.DoesNotContain("secret words", text);
            Assert.DoesNotContain("bob@example.com", text);
        }

        [Fact]
        public void AnotherKeyCannotReadTheData()
        {
            var storage = OpenStorage();
            storage.AddContacts(new[] { Contact("c1", "bob@example.com") });
            storage.Disconnect();

            // A different random master key fails while decrypting during SetUser; the data stays
            // readable with the right key afterwards.
            Assert.Throws<InvalidCipherTextException>(() => OpenStorage(RandomNumberGenerator.GetBytes(32)));

            storage = OpenStorage();
            Assert.Equal("bob@example.com", storage.GetContact("c1").Email);
        }

        [Fact]
        public void RowsOfAnotherClientKeyAreErasedAtTheNextSignIn()
        {
            var storage = OpenStorage();
            storage.StoreConversation(NewConversation("conv1", "c1"));
            // A new client key, wrapped with the same master key, no longer matches the stored rows.
            storage.Strings["clientKey"] = "";
            storage.Disconnect();
            storage = OpenStorage();
            storage.Disconnect();
            // SetUser made a new key and erased the rows it can't read; this session adds a row with it.
            storage = OpenStorage();
            // conv1 is gone after the erase, and the new client key works: a conversation stored
            // now reads back.
            Assert.Empty(storage.GetAllConversations());
            storage.StoreConversation(NewConversation("conv2", "c2"));
            Assert.Single(storage.GetAllConversations());
        }

        [Fact]
        public void UnreadableConversationsClearTheClientKey()
        {
            var storage = OpenStorage();
            storage.StoreConversation(NewConversation("conv1", "c1"));
            storage.Disconnect();
            using (var db = new SQLiteConnection(StorageFile))
            {
                // A value encrypted with a key the storage does not hold replaces LastMessage, so
                // conv1 can no longer be decrypted.
                var otherKey = CalraRen.Chat.Crypto.EvdavanKey.NewKey("other", false);
                db.Execute("update DraneNexConversation set LastMessage = ?",
                    CalraRen.Chat.Crypto.EvdavanCrypto.Base64UrlEncode(otherKey.Encrypt("x")));
            }

            storage = OpenStorage();
            // Reading the bad row throws and also clears clientKey, so the next open starts with a
            // new key and no readable conversations.
            Assert.Throws<InvalidCipherTextException>(() => storage.GetAllConversations());
            Assert.Null(storage.Strings["clientKey"]);
            storage.Disconnect();

            storage = OpenStorage();
            Assert.Empty(storage.GetAllConversations());
        }

        [Fact]
        public void DisconnectAndEraseUser()
        {
            var storage = OpenStorage();
            storage.Profile = new ChatProfile();
            storage.Disconnect();
            // With no user set, the profile reads as a new one and logging does nothing.
            Assert.NotNull(storage.Profile);
            storage.AddLog(CalraRen.Chat.Logging.LogLevel.Info, "x", "y");
            // Disconnect leaves the file in place; only EraseUser removes it.
            Assert.True(File.Exists(StorageFile));

            storage.EraseUser(Email);
            Assert.False(File.Exists(StorageFile));
            storage = OpenStorage();
            // After the erase, opening creates a fresh file, which IsNew reports.
            Assert.True(storage.IsNew);
        }

        [Fact]
        public void SchemaUpdateKeepsTheDataAndMovesAcceptedContacts()
        {
            var storage = OpenStorage();
            storage.AddContacts(new[] { Contact("c1", "bob@example.com", ContactStatus.Invited) });
            storage.Disconnect();
            using (var db = new SQLiteConnection(StorageFile))
            {
                // Rebuilds an earlier schema: an IsAccepted column set to 1 on every contact and
                // user_version 13.
                db.Execute("alter table DraneNexContact add column IsAccepted integer");
                db.Execute("update DraneNexContact set IsAccepted = 1");
                db.Execute("Pragma user_version=13;");
            }

            // Reopening runs the schema update: the contact stored as Invited comes back Accepted,
            // taken from IsAccepted.
            storage = OpenStorage();
            Assert.False(storage.IsNew);
            Assert.Equal(ContactStatus.Accepted, storage.GetContact("c1").Status);
            storage.Disconnect();
            using (var db = new SQLiteConnection(StorageFile))
            {
                // The update leaves the file at user_version 19.
                Assert.Equal(19, db.ExecuteScalar<int>("PRAGMA user_version;"));
            }
        }

        [Fact]
        public void ContactRules()
        {
            var storage = OpenStorage();
            var noKey = Contact("c1", "bob@example.com");
            // Only c1 lacks a public key, and it is accepted, so it is the single result below;
            // the Pending contact has a key.
            noKey.PublicKey = null;
            storage.AddContacts(new[] { noKey, Contact("support@messenger.x", "s@x.com", ContactStatus.Pending) });
            Assert.True(storage.HasContacts());
            Assert.Equal("c1", Assert.Single(storage.GetAcceptedContactsWithNoPublicKey()).Id);

            noKey.PublicKey = "new-key" + new string('k', 48);
            storage.UpdateContactPublicKey(noKey);
            Assert.Empty(storage.GetAcceptedContactsWithNoPublicKey());
            // The lookup by the SHA-256 hash of the new key finds c1, so UpdateContactPublicKey
            // also updates the stored hash.
            Assert.Equal("c1", storage.GetContactByPubKeyHash(
                CalraRen.Chat.Crypto.EvdavanCrypto.HashSha256(noKey.PublicKey, true)).Id);
            noKey.PublicKey = "";
            // An empty key is refused with an exception of exactly type Exception, as
            // Assert.Throws checks the exact type.
            Assert.Throws<Exception>(() => storage.UpdateContactPublicKey(noKey));

            // A pending contact keeps its status; the others follow the invitation.
            storage.UpdateContactInvitedStatus(new InviteStatusUpdate { ContactId = "support@messenger.x", HasInvite = true });
            storage.UpdateContactInvitedStatus(new InviteStatusUpdate { ContactId = "c1", HasInvite = true });
            Assert.Equal(ContactStatus.Pending, storage.GetContact("support@messenger.x").Status);
            Assert.Equal(ContactStatus.Invited, storage.GetContact("c1").Status);

            // The update changes only the fields named in the dictionary, so Phone keeps 555.
            storage.UpdateContact(new EntityUpdate("c1", new Dictionary<string, string> { ["FullName"] = "Robert" }));
            Assert.Equal("Robert", storage.GetContact("c1").FullName);
            Assert.Equal("555", storage.GetContact("c1").Phone);

            storage.DeleteContact("c1");
            Assert.False(storage.HasContacts());
        }

        [Fact]
        public void MessageTimersAndExpiry()
        {
            var storage = OpenStorage();
            storage.StoreConversation(NewConversation("conv1", "c1"));
            // Two entries share id m1; only the first, with text "one", is kept, so MessageCount
            // is 2.
            storage.AddMessages("conv1", new[]
            {
                new ChatMessageData { Id = "m1", EventId = 1, Text = "one", SenderPubHash = "me", Created = DateTime.Now },
                new ChatMessageData { Id = "m1", EventId = 1, Text = "duplicate", Created = DateTime.Now },
                new ChatMessageData { Id = "m2", EventId = 0, Text = "system", SenderPubHash = "me", Created = DateTime.Now }
            });
            Assert.Equal("one", storage.GetMessage("m1").Text);
            Assert.Equal(2, storage.MessageCount("conv1"));
            // m2, the message with EventId 0, is left out of the senders' list by default and
            // included when the third argument is true.
            Assert.Equal(new[] { "m1" }, storage.ConversationMessagesFrom("conv1", "me"));
            Assert.Equal(2, storage.ConversationMessagesFrom("conv1", "me", true).Count());

            // Zero means no message has a destroy time yet.
            Assert.Equal(0, storage.GetNextMessageDestroyTime());
            storage.SetDestroyTime("m1", 100);
            storage.SetDestroyTime("m2", 200);
            // The next destroy time is the smallest one set: 100 from m1, not 200 from m2.
            Assert.Equal(100, storage.GetNextMessageDestroyTime());
            // At time 200 only m1 (100) is erased and m2 (200) stays, so a message expires only
            // when its time is below the given one.
            Assert.Equal(new[] { ("conv1", "m1") }, storage.EraseExpiredMessages(200));
            Assert.Null(storage.GetMessage("m1"));

            // Deleting the conversation also removes the message still in it.
            storage.DeleteConversation("conv1");
            Assert.Null(storage.GetMessage("m2"));
            Assert.Null(storage.GetConversation("conv1"));
        }
    }
}
