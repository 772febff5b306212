/*
 * Account-key storage on a SQLite database named "common" at schema version 2. Each account is one
 * DraneNexAccountKeys row, looked up by email. The wrapper also exposes typed setting stores and
 * string settings, including AppVersion and LastSuccessfulLogin. Removing a user deletes the key
 * row, the user's prefixed settings and, when it matches, the last-login marker.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using CalraRen.Chat.Logging;

namespace chat.SQLite
{
    public class SQLiteCommon : ICommonStorage
    {
        private static readonly Logger Log = new Logger(typeof(SQLiteCommon));
        private readonly SQLiteDatabase sqLiteDatabase;
        /// <summary>
        /// Maps a schema version to the routine that brings an older database up to it.
        /// </summary>
        private readonly Dictionary<int, Action<SQLiteConnection>> schemaUpdate = new Dictionary<int, Action<SQLiteConnection>>();
        public SQLiteCommon(IPlatform platform)
        {
            Log.Debug("Created");
            // The same table-creation routine serves as the creator and as the version-2 step;
            // sqlite-net's CreateTable adds missing columns to an existing table.
            schemaUpdate.Add(2, CreateTables);
            sqLiteDatabase = new SQLiteDatabase(platform, "common", 2, CreateTables, schemaUpdate, null);
        }

        public ILongValues Longs => sqLiteDatabase.Longs;

        public IBooleanValues Booleans => sqLiteDatabase.Bools;

        public IStringValues Strings => sqLiteDatabase;

        public void SaveAccountKeys(AccountRecord accountRecord)
        {
            // InsertOrReplace overwrites any earlier row for the same email and stamps the current
            // UTC time in Unix seconds as LastLoggedIn.
            sqLiteDatabase.Database.InsertOrReplace(new DraneNexAccountKeys
            {
                Email = accountRecord.Email,
                EnterpriseDomain = accountRecord.EnterpriseDomain,
                LastLoggedIn = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                EncryptedDataKey = accountRecord.EncryptedDataKey,
                EncryptedPrivateKey = accountRecord.EncryptedPrivateKey,
                Salt = accountRecord.Salt,
                Iterations = accountRecord.Iterations,
            });
        }

        private static void CreateTables(SQLiteConnection connection)
        {
            try
            {
                connection.CreateTable<DraneNexAccountKeys>();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public IEnumerable<AccountLoginInfo> GetAccounts()
        {
            // ToArray loads every row first; Select is lazy, so new AccountLoginInfo objects are
            // built on each enumeration.
            return sqLiteDatabase.Database.Table<DraneNexAccountKeys>().ToArray().Select(x =>
                new AccountLoginInfo(x.Email, x.EnterpriseDomain, x.LastLoggedIn));
        }

        public AccountLoginInfo GetAccountLoginInfo(string email)
        {
            // Find looks up the row by its primary key, so the email is that key.
            var accountKeys = sqLiteDatabase.Database.Find<DraneNexAccountKeys>(email);
            if (accountKeys != null)
            {
                return new AccountLoginInfo(accountKeys.Email, accountKeys.EnterpriseDomain, accountKeys.LastLoggedIn);
            }

            return null;
        }


        public AccountRecord GetAccountKeys(string email)
        {
            var record = sqLiteDatabase.Database.Find<DraneNexAccountKeys>(email);
            if (record == null)
            {
                return null;
            }

            // A row without an encrypted data key counts as having no stored keys, so the caller
            // gets null just as when no row exists.
            if (string.IsNullOrEmpty(record.EncryptedDataKey))
            {
                return null;
            }

            return new AccountRecord(email, record.EnterpriseDomain, record.EncryptedDataKey, record.Salt, record.Iterations, record.EncryptedPrivateKey);
        }

        public void ClearAccountKeys(string email)
        {
            var accountKeys = sqLiteDatabase.Database.Find<DraneNexAccountKeys>(email);
            if (accountKeys == null)
            {
                return;
            }

            sqLiteDatabase.Database.Delete(accountKeys);
        }

        public void ChangeUserEmail(string oldEmail, string newEmail)
        {
            // The email is the primary key, so the old row is deleted and a copy under the new
            // email is inserted instead of updated. LastSuccessfulLogin is then set to the new
            // email.
            var accountKeys = sqLiteDatabase.Database.Find<DraneNexAccountKeys>(oldEmail);
            accountKeys.Email = newEmail;
            sqLiteDatabase.Database.Delete<DraneNexAccountKeys>(oldEmail);
            sqLiteDatabase.Database.Insert(accountKeys);
            LastSuccessfulLogin = newEmail;
        }

        public void RemoveUser(string email)
        {
            // Only the marker for this user is cleared; another user's last login is kept.
            if (LastSuccessfulLogin == email)
            {
                LastSuccessfulLogin = "";
            }

            ClearAccountKeys(email);
            sqLiteDatabase.Database.Execute("delete from Setting where Key like ?", email + ":%");
        }

        public void Reset()
        {
            // Passes true to the database wrapper's initialisation routine.
            sqLiteDatabase.InitiateDatabase(true);
        }

        public void Disconnect()
        {
            // Null-conditional, so calling this with no database does nothing.
            sqLiteDatabase?.Dispose();
        }

        public string AppVersion
        {
            // Stored as a string setting under the fixed key "AppVersion".
            get => sqLiteDatabase["AppVersion"];
            set => sqLiteDatabase["AppVersion"] = value;
        }

        public string LastSuccessfulLogin
        {
            get => sqLiteDatabase["LastSuccessfulLogin"];
            set => sqLiteDatabase["LastSuccessfulLogin"] = value;
        }
    }
}
