/*
 * Gallery entry row keyed by Id; OrigMsgId and LocalId are each indexed so lookups by either
 * column avoid a full scan.
 */
using SQLite;
using System;

namespace CalraRen.Chat.Storage
{
    public class DraneNexGalleryItem
    {
        [PrimaryKey]
        public string Id { get;  set; }
        public DateTime Created { get;  set; }
        public string Key { get; set; }
        [Indexed]
        public string OrigMsgId { get; set; }
        [Indexed]
        public string LocalId { get; set; }
        public bool IsFavorite { get; set; }
        public string MediaType { get; set; }
        public long EventId { get; set; }
    }
}
