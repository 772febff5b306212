/*
 * Row types for the archive database: ArchiveRecord holds archived items, and its auto-increment
 * Id doubles as the sync position in SQLiteArchive. BufferRecord holds items waiting to be moved
 * into ArchiveRecord.
 */
using SQLite;
using CalraRen.Chat.Model;

namespace CalraRen.Chat.Storage
{
    public class ArchiveRecord
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// KeyId and FloatId form one composite index named KeyId, which serves the delete by both
        /// columns that runs before each insert of an item with a FloatId.
        /// </summary>
        [Indexed("KeyId", 1, Unique = false)]
        public string KeyId { get; set; }

        [Indexed("KeyId", 2, Unique = false)]
        public string FloatId { get; set; }

        [Indexed]
        public string EntityId { get; set; }

        public EntityType EntityType { get; set; }

        public string Data { get; set; }

        public string ShareWith { get; set;  }

        public string StopShares { get; set; }

        public string Attachment { get; set; }

        /// <summary>
        /// True for rows moved in from the buffer, until ResetLocalRecords clears it.
        /// </summary>
        public bool IsLocal { get; set; }

        public long EventId { get; set; }

        public long EraseEvent { get; set; }

        public bool EraseChain { get; set; }

        public bool Silent { get; set; }
    }

    public class BufferRecord
    {
        public string KeyId { get; set; }
        public string FloatId { get; set; }
        public EntityType EntityType { get; set; }
        public string EntityId { get; set; }
        public string Data { get; set; }
        public string ShareWith { get; set;  }
        public string StopShares { get; set; }
        public string Attachment { get; set; }
        public long EraseEvent { get; set; }
        public bool EraseChain { get; set; }
        public bool Silent { get; set; }
    }
}
