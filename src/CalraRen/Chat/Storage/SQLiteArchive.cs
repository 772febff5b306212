/*
 * Keeps one user's archive items in an SQLite file through SQLiteDatabase; SetUser must run first,
 * since the storage members use the connection it opens. Items enter ArchiveRecord directly
 * through AddItems, or wait in BufferRecord after BufferItems until MoveBuffer copies them in
 * marked local. Row Ids act as positions: After returns rows beyond an Id, and rows at or below
 * USP can no longer be removed by DeleteUnsentMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using chat.Shared.API.Models;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Utils;
using SQLite;

namespace CalraRen.Chat.Storage
{
    public class SQLiteArchive : IArchive
    {
        private static readonly Logger Log = new Logger(typeof(SQLiteArchive));
        private readonly IPlatform platform;

        private SQLiteDatabase sqLiteDatabase;

        public SQLiteArchive(IPlatform platform)
        {
            this.platform = platform;
        }

        /// <summary>
        /// Returns -1 when no value is stored, whereas USP and DSP read as 0 when missing because
        /// they go through LongValue.
        /// </summary>
        public long SyncPoint
        {
            get
            {
                var st = sqLiteDatabase["SyncPoint"];
                return st != null ? long.Parse(st) : -1;
            }
            set => sqLiteDatabase["SyncPoint"] = value.ToString();
        }

        public string StreamId { get; private set; }

        public int USP // server sync point
        {
            get => (int) sqLiteDatabase.Longs["USP"];
            set => sqLiteDatabase.Longs["USP"] = value;
        }

        public long DSP // delete sync point
        {
            get => sqLiteDatabase.Longs["DSP"];
            set => sqLiteDatabase.Longs["DSP"] = value;
        }

        /// <summary>
        /// Disposes any previous connection first. Reading StreamId opens the file at once; with no
        /// schema steps given, a file whose stored version is not 3 is deleted and rebuilt.
        /// </summary>
        public void SetUser(string userEmail)
        {
            sqLiteDatabase?.Dispose();
            if (userEmail == null)
            {
                sqLiteDatabase = null;
            }
            else
            {
                sqLiteDatabase = new SQLiteDatabase(platform, "archive", 3, CreateTables, accountEmail: userEmail);
                StreamId = sqLiteDatabase["StreamId"];
            }
        }

        /// <summary>
        /// Closes the prior connection, then creates a database object only to delete its file,
        /// never opening it.
        /// </summary>
        public void EraseUser(string userEmail)
        {
            sqLiteDatabase?.Dispose();
            sqLiteDatabase = new SQLiteDatabase(platform, "archive", 0, null, accountEmail: userEmail);
            sqLiteDatabase.Erase();
            sqLiteDatabase = null;
        }

        /// <summary>
        /// Called by SQLiteDatabase only when it builds a new file. Errors are logged and not
        /// rethrown.
        /// </summary>
        private static void CreateTables(SQLiteConnection connection)
        {
            try
            {
                connection.CreateTable<ArchiveRecord>();
                connection.CreateTable<BufferRecord>();
                SQLiteDatabase.InitSetting(connection, "StreamId", Guid.NewGuid().ToString());
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void AddItems(IEnumerable<ArchiveItem> itemsToAdd)
        {
            var i2Add = itemsToAdd.ToArray();
            // Deletes and inserts run in one transaction, so a failure rolls back the whole batch.
            sqLiteDatabase.Database.RunInTransaction(() =>
            {
                // An item with a FloatId replaces earlier rows with the same KeyId and FloatId,
                // and the new row gets a higher Id. All deletes run before any insert, so two such
                // items with equal keys in one call both stay.
                i2Add.Where((x => !string.IsNullOrEmpty(x.FloatId))).ForEach(x =>
                {
                    sqLiteDatabase.Database.Execute(
                        @"delete from ArchiveRecord where KeyId = ? and FloatId = ?",
                        x.KeyId,
                        x.FloatId);
                });
                // All item fields are copied here; IsLocal keeps its default.
                i2Add.Select(x => new ArchiveRecord
                {
                    KeyId = x.KeyId,
                    EventId = x.EventId,
                    FloatId = x.FloatId,
                    EntityType = x.EntityType,
                    EntityId = x.EntityId,
                    Data = x.Data,
                    ShareWith = x.ShareWith,
                    StopShares = StringExtensions.SerializeStringArray(x.StopShares),
                    Attachment = x.Attachment,
                    EraseEvent = x.EraseEvent,
                    EraseChain = x.EraseChain,
                    Silent = x.Silent
                }).ForEach(x =>
                {
                    sqLiteDatabase.Database.Insert(x);
                });
            });
        }

        /// <summary>
        /// No transaction and no FloatId replacement here; MoveBuffer does the replacement later.
        /// BufferRecord has no EventId, so these items reach the archive with EventId 0.
        /// </summary>
        public void BufferItems(IEnumerable<ArchiveItem> itemsToBuffer)
        {
            itemsToBuffer.Select(x => new BufferRecord
            {
                KeyId = x.KeyId,
                FloatId = x.FloatId,
                EntityType = x.EntityType,
                EntityId = x.EntityId,
                Data = x.Data,
                ShareWith = x.ShareWith,
                StopShares = StringExtensions.SerializeStringArray(x.StopShares),
                Attachment = x.Attachment,
                EraseEvent = x.EraseEvent,
                EraseChain = x.EraseChain,
                Silent = x.Silent,
            }).ForEach(x => { sqLiteDatabase.Database.Insert(x); });
        }

        /// <summary>
        /// The Id filter runs in SQL at once; IsLocal filtering and conversion run in memory on
        /// that snapshot. A syncPoint of -1 returns every row, and no order is requested.
        /// </summary>
        public IEnumerable<ArchiveItem> After(long syncPoint, bool includeLocal)
        {
            return sqLiteDatabase.Database.Table<ArchiveRecord>()
                .Where(x => x.Id > syncPoint).ToArray().Where(x => includeLocal || !x.IsLocal).Select(x => ArchiveItem.FromArchiveStorage(
                    x.Id, x.EventId,
                    x.KeyId, x.Data, x.ShareWith, x.StopShares, x.Attachment, x.FloatId, x.EntityType, x.EntityId,
                    x.EraseEvent, x.EraseChain, x.Silent));
        }

        /// <summary>
        /// Builds one UPDATE with a CASE over Id, taking the first tuple element as the row Id:
        /// [(5, 100), (7, 101)] gives 'set EventId = case Id when 5 then 100 when 7 then 101 end
        /// where id in (5,7)'.
        /// </summary>
        public void UpdateEventIDs((int type, long EventId)[] eventIds)
        {
            var when = string.Join(" ",
                eventIds.Select(x => string.Format("when {0} then {1}", x.Item1, x.Item2)));
            var whereIn = string.Join(",", eventIds.Select(x => string.Format("{0}", x.Item1)));
            var sql = "update ArchiveRecord set EventId = case Id " + when + " end where id in (" + whereIn + ")";
            sqLiteDatabase.Database
                .Execute(sql);
        }

        /// <summary>
        /// ExecuteScalar returns 0 when no row has this EntityId, and that is reported as true
        /// since nothing remains. With USP 40, a row with Id 40 or below is kept and false is
        /// returned; a row with Id 41 is deleted.
        /// </summary>
        public bool DeleteUnsentMessage(string messageId)
        {
            var recordId = sqLiteDatabase.Database.ExecuteScalar<int>(
                @"select id from ArchiveRecord where EntityId = ?", messageId);
            if (recordId == 0) return true;
            if (USP >= recordId) return false;

            sqLiteDatabase.Database.Delete<ArchiveRecord>(recordId);
            return true;
        }

        public void ResetLocalRecords()
        {
            sqLiteDatabase.Database.Execute(@"update ArchiveRecord set IsLocal = 0");
        }

        public (long syncPoint, ArchiveItem[] items) MoveBuffer()
        {
            IEnumerable<ArchiveItem> remainingItems = null;
            var usp = 0L;
            sqLiteDatabase.Database.RunInTransaction((() =>
            {
                var buffer = sqLiteDatabase.Database.Table<BufferRecord>().ToArray();
                // An empty buffer leaves remainingItems null, and the code after the transaction
                // reads USP and the rows itself.
                if (buffer.Length == 0) return;

                buffer.Where(x => !string.IsNullOrEmpty(x.FloatId)).ForEach(x =>
                {
                    sqLiteDatabase.Database.Execute(@"delete from ArchiveRecord where KeyId = ? and FloatId = ?",
                        x.KeyId,
                        x.FloatId);
                });

                // StopShares was already serialized in BufferItems, so it is copied as is; EventId
                // stays 0, and IsLocal marks the row as coming from the buffer.
                buffer.Select(x => new ArchiveRecord
                {
                    KeyId = x.KeyId,
                    FloatId = x.FloatId,
                    EntityType = x.EntityType,
                    EntityId = x.EntityId,
                    Data = x.Data,
                    ShareWith = x.ShareWith,
                    StopShares = x.StopShares,
                    Attachment = x.Attachment,
                    IsLocal = true,
                    EraseEvent = x.EraseEvent,
                    EraseChain = x.EraseChain,
                    Silent = x.Silent
                }).ForEach(x =>
                {
                    sqLiteDatabase.Database.Insert(x);
                });

                // Clears the whole table and compares the count with the rows read; a mismatch is
                // only logged, and the transaction still commits.
                var rows = sqLiteDatabase.Database.Execute("delete from BufferRecord");
                if (buffer.Length != rows)
                {
                    Log.Error($"Error moving the buffer insert:{buffer.Length} delete:{rows}");
                }
                else
                {
                    Log.Debug($"{buffer.Length} records moved from buffer to archive");
                }

                usp = USP;
                // After queries immediately, so the snapshot is taken inside the transaction and
                // includes the rows just inserted.
                remainingItems = After(usp, true);
            }));
            if (remainingItems != null)
            {
                return (usp, remainingItems.ToArray());
            }

            usp = USP;
            return (usp, After(usp, true).ToArray());
        }
    }
}
