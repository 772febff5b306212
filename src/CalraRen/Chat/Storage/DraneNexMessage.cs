/*
 * Stored chat message row keyed by Id, with separate indexes on conversation, destroy time and
 * creation time so lookups or cleanup by those columns can use an index.
 */
using SQLite;
using System;
using CalraRen.Chat.Model;

namespace CalraRen.Chat.Storage
{
    internal class DraneNexMessage
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string ConversationId { get; set; }

        [Indexed]
        public long DestroyTime { get; set; }

        public string SenderPubHash { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }

        /// <summary>
        /// Given an explicit index name instead of the generated one.
        /// </summary>
        [Indexed(Name = "DraneNexMessage_Created")]
        public DateTime Created { get; set; }

        public int MinutesToDestroy { get; set; }
        public string OpenedBy { get; set; }
        public MessageType MessageType { get; set; }
        public long EventId { get; set; }
        public string AttachmentSerialized { get; set; }
    }
}
