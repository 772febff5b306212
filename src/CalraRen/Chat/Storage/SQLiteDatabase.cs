/*
 * Wraps one SQLite file, kept in the account's folder when an email is given and in a common
 * folder otherwise, and opens it on first use of Database or the string indexer. On open, the
 * stored user_version is compared with the expected version. A mismatch either runs registered
 * per-version steps or deletes the file and rebuilds the tables. A Setting table backs a string
 * key/value store, which LongValue and BoolValue expose as numbers and flags. Dispose closes the
 * connection, and a later access reopens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalraRen.Chat.Logging;
using SQLite;
using System.IO;
using CalraRen.Chat.Utils;

namespace CalraRen.Chat.Storage
{
    public class SQLiteDatabase : IStringValues, IDisposable
    {
        /// <summary>
        /// InitiateDatabase takes this lock and rechecks database inside it, since callers test it
        /// without the lock.
        /// </summary>
        private readonly object dbInitLock = new object();
        private readonly Logger log;

        public string AccountEmail { get; private set; }
        private SQLiteConnection database;

        private readonly string dbFileName;
        private readonly IPlatform platform;

        private readonly Action<SQLiteConnection> createTables;
        private readonly Dictionary<int, Action<SQLiteConnection>> schemaUpdate;
        private readonly int version;

        public SQLiteConnection Database
        {
            get
            {
                if (database == null)
                {
                    InitiateDatabase();
                }

                return database;
            }
        }

        public SQLiteDatabase(IPlatform platform, string dbFileName, int version,
            Action<SQLiteConnection> createTables,
            Dictionary<int, Action<SQLiteConnection>> schemaUpdate = null, string accountEmail = null)
        {
            this.log = new Logger(GetType(), dbFileName);
            this.platform = platform;
            this.createTables = createTables;
            this.schemaUpdate = schemaUpdate;
            this.dbFileName = dbFileName + ".db";
            this.version = version;
            AccountEmail = accountEmail;
            Longs = new LongValue(this);
            Bools = new BoolValue(this);
        }


        public void Dispose()
        {
            database?.Dispose();
            database = null;
        }

        private string BaseFolderPath =>
            AccountEmail != null ? ChatPath.AccountFolderPath(platform, AccountEmail) : ChatPath.CommonPath(platform);

        /// <summary>
        /// With forceInit, an open connection is closed and its file deleted, so the database
        /// restarts empty; the file is kept if no connection was open.
        /// </summary>
        public void InitiateDatabase(bool forceInit = false)
        {
            lock (dbInitLock)
            {
                if (database != null && !forceInit)
                {
                    return;
                }

                // database stays null until setup finishes, so if anything below throws, the next
                // access tries again.
                var priorDb = database;
                database = null;

                var baseFolder = BaseFolderPath;
                if (!Directory.Exists(baseFolder))
                {
                    Directory.CreateDirectory(baseFolder);
                }

                var filePath = Path.Combine(baseFolder, dbFileName);

                if (forceInit && priorDb != null)
                {
                    priorDb.Dispose();
                    File.Delete(filePath);
                }

                var db = new SQLiteConnection(
                    filePath,
                    SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache);
                // A newly created file reports 0, so it takes the mismatch path whenever version
                // is not 0.
                var storedVersion = db.ExecuteScalar<int>("PRAGMA user_version;");
                if (storedVersion != version)
                {
                    // Rebuilding is the default, and it deletes the file, settings included;
                    // canUpgrade turns true when a step is missing, which keeps the rebuild. With
                    // stored 1 and version 3, steps {2,3} run in place, while steps {3} alone
                    // cause a rebuild. A stored version above version skips the loop, so with
                    // steps registered the data is kept and only restamped.
                    var needToUpgrade = true;
                    if (schemaUpdate != null)
                    {
                        var canUpgrade = false;
                        for (var i = storedVersion + 1; i <= version; i++)
                        {
                            if (!schemaUpdate.ContainsKey(i))
                            {
                                canUpgrade = true;
                                break;
                            }
                        }

                        if (!canUpgrade)
                        {
                            needToUpgrade = false;
                        }
                    }

                    if (needToUpgrade)
                    {
                        db.Dispose();
                        File.Delete(filePath);
                        db = new SQLiteConnection(
                            filePath,
                            SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache);
                        CreateTables(db);
                    }
                    else
                    {
                        for (var i = storedVersion + 1; i <= version; i++)
                        {
                            schemaUpdate[i](db);
                        }
                    }

                    // Skipped if a step throws, so the steps run again on the next open.
                    db.Execute($"Pragma user_version={version};");
                }

                db.GetMapping<Setting>();

                database = db;
            }
        }

        /// <summary>
        /// Does not close a connection itself; EraseUser disposes first and never opens its
        /// instance. Success is logged only when the file is gone afterwards.
        /// </summary>
        public void Erase()
        {
            var filePath = Path.Combine(BaseFolderPath, dbFileName);
            log.Warning("Erasing " + filePath);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);

                if (!File.Exists(filePath))
                {
                    log.Warning(filePath + " successfully erased");
                }
            }
        }

        /// <summary>
        /// Runs only for a rebuilt file. Setting is created before the caller's tables so their
        /// callback can write settings with InitSetting.
        /// </summary>
        private void CreateTables(SQLiteConnection connection)
        {
            IsNew = true;
            connection.CreateTable<Setting>();
            createTables(connection);
        }

        public bool IsNew { get; private set; }
        public LongValue Longs { get; }
        public BoolValue Bools { get; }

        /// <summary>
        /// A missing key reads as null. Writing null or empty deletes the key, so empty and missing
        /// read alike.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (database == null)
                {
                    InitiateDatabase();
                }

                return database.Table<Setting>().Where(x => x.Key == key).FirstOrDefault()?.Value;
            }

            set
            {
                if (database == null)
                {
                    InitiateDatabase();
                }

                if (string.IsNullOrEmpty(value))
                {
                    database.Delete(new Setting {Key = key});
                }
                else
                {
                    database.InsertOrReplace(new Setting {Key = key, Value = value});
                }
            }
        }

        /// <summary>
        /// Takes the raw connection because it is called from createTables, before the database
        /// field is assigned.
        /// </summary>
        public static void InitSetting(SQLiteConnection connection, string key, string value)
        {
            connection.InsertOrReplace(new Setting {Key = key, Value = value});
        }

        public class LongValue : ILongValues
        {
            private readonly SQLiteDatabase db;
            public LongValue(SQLiteDatabase db)
            {
                this.db = db;
            }

            /// <summary>
            /// A missing or unparsable value reads as 0; writing 0 stores "0" rather than deleting
            /// the key.
            /// </summary>
            public long this[string key]
            {
                get
                {
                    var st = db[key];
                    return long.TryParse(st, out var v) ? v : 0;
                }
                set { db[key] = value.ToString(); }
            }
        }

        public class BoolValue : IBooleanValues
        {
            private readonly SQLiteDatabase db;

            public BoolValue(SQLiteDatabase db)
            {
                this.db = db;
            }

            /// <summary>
            /// Missing or unparsable values read as false; ToString writes "True" or "False", which
            /// bool.TryParse reads back.
            /// </summary>
            public bool this[string key]
            {
                get
                {
                    var st = db[key];
                    return bool.TryParse(st, out var v) && v;
                }
                set { db[key] = value.ToString(); }
            }
        }
    }
}
