/*
 * Checks the two SQLite stores beside the per-user storage. SQLiteCommon keeps account key
 * records, the last login and email-prefixed settings across reconnects. SQLiteArchive keeps a
 * per-user record log with a sync point, a stream id, a buffer moved in with MoveBuffer, and a USP
 * value that decides which unsent records may still be deleted. Each test instance gets its own
 * TestPlatform, and Dispose deletes its temporary base folder.
 */
using System;
using System.IO;
using System.Linq;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using chat.SQLite;
using Xunit;

namespace chat.Tests.Storage
{
    public class CommonAndArchiveTests : IDisposable
    {
        /// <summary>
        /// A new instance per test, so each test writes to its own temporary folder.
        /// </summary>
        private readonly TestPlatform platform = new TestPlatform();

        public void Dispose() => platform.Dispose();

        [Fact]
        public void CommonStorageKeepsAccountsAndRemovesAUsersSettings()
        {
            var common = new SQLiteCommon(platform);
            common.SaveAccountKeys(new AccountRecord("ann@example.com", "corp", "wrapped", "salt", 1000, "priv"));
            // A record with an empty wrapped data key, which GetAccountKeys later reads as null.
            common.SaveAccountKeys(new AccountRecord("ben@example.com", null, "", "salt", 1000, "priv"));
            common.LastSuccessfulLogin = "ann@example.com";
            // Setting keys start with the email and a colon; the test later checks that RemoveUser
            // clears one user's key and keeps the other's.
            common.Strings["ann@example.com:theme"] = "Blue";
            common.Strings["ben@example.com:theme"] = "Red";
            // Disconnecting and opening a new SQLiteCommon on the same platform shows the data was
            // written to disk and not only held in memory.
            common.Disconnect();

            common = new SQLiteCommon(platform);
            Assert.Equal(new[] { "ann@example.com", "ben@example.com" }, common.GetAccounts().Select(a => a.Email).OrderBy(x => x));
            Assert.Equal(1000, common.GetAccountKeys("ann@example.com").Iterations);
            // No wrapped data key counts as no keys.
            Assert.Null(common.GetAccountKeys("ben@example.com"));
            Assert.Equal("corp", common.GetAccountLoginInfo("ann@example.com").EnterpriseDomain);

            // Changing the email moves the login info and the last login to the new address; the
            // old address then reads as unknown.
            common.ChangeUserEmail("ann@example.com", "anna@example.com");
            Assert.Null(common.GetAccountLoginInfo("ann@example.com"));
            Assert.Equal("anna@example.com", common.LastSuccessfulLogin);

            common.Strings["anna@example.com:theme"] = "Green";
            common.RemoveUser("anna@example.com");
            Assert.Null(common.GetAccountKeys("anna@example.com"));
            Assert.Null(common.Strings["anna@example.com:theme"]);
            Assert.Equal("Red", common.Strings["ben@example.com:theme"]);
            // Removing the user who logged in last clears LastSuccessfulLogin; the ?? accepts
            // either null or empty.
            Assert.Equal("", common.LastSuccessfulLogin ?? "");
            common.Disconnect();
        }

        /// <summary>
        /// Builds an item with only key id, data, floating id and entity id set; every other field
        /// is zero, null, false or default.
        /// </summary>
        private static ArchiveItem Item(string keyId, string floatId, string entityId, string data) =>
            ArchiveItem.FromArchiveStorage(0, 0, keyId, data, null, null, null, floatId, default, entityId, 0, false, false);

        [Fact]
        public void ArchiveBuffersLocalRecordsAndKeepsTheLatestFloatingOne()
        {
            var archive = new SQLiteArchive(platform);
            archive.SetUser("ann@example.com");
            // A user with no records starts at sync point -1 but already has a stream id.
            Assert.Equal(-1, archive.SyncPoint);
            Assert.False(string.IsNullOrEmpty(archive.StreamId));

            // Items with the same floating id replace each other: "new" replaces "old", and the
            // item with no floating id stays, so After lists "synced" then "new".
            archive.AddItems(new[] { Item("k", "f", null, "old"), Item("k", null, null, "synced") });
            archive.AddItems(new[] { Item("k", "f", null, "new") });
            Assert.Equal(new[] { "synced", "new" }, archive.After(0, false).Select(x => x.Data));

            // MoveBuffer returns four items (the two stored and the two buffered) with USP 0,
            // while After(0, false) still counts two, so moved buffer items stay out of that
            // listing.
            archive.BufferItems(new[] { Item("k", null, "msg1", "unsent"), Item("k", null, "msg2", "sent") });
            var (usp, items) = archive.MoveBuffer();
            Assert.Equal(0, usp);
            Assert.Equal(4, items.Length);
            Assert.Equal(2, archive.After(0, false).Count());

            // A record the server has acknowledged (at or below USP) is kept.
            archive.USP = items.Single(x => x.EntityId == "msg2").Id;
            Assert.False(archive.DeleteUnsentMessage("msg1"));
            // With USP one below msg1's id, msg1 counts as unsent and is deleted; an entity id
            // that matches nothing also returns true.
            archive.USP = items.Single(x => x.EntityId == "msg1").Id - 1;
            Assert.True(archive.DeleteUnsentMessage("msg1"));
            Assert.True(archive.DeleteUnsentMessage("unknown"));

            // After the reset, After sees three records: the two stored ones and msg2, since msg1
            // was deleted.
            archive.ResetLocalRecords();
            Assert.Equal(3, archive.After(0, false).Count());

            // EraseUser deletes archive.db from the user's folder under the base folder.
            archive.EraseUser("ann@example.com");
            Assert.False(File.Exists(Path.Combine(platform.BaseFolderPath, "ann@example.com", "archive.db")));
        }
    }
}
