/*
 * Declares three SQLite tables that share a string Id primary key: the main conversation row, a
 * row with an avatar and a name, and a bare id row.
 */
using SQLite;
using System;
using CalraRen.Chat.UI.Chat;

namespace CalraRen.Chat.Storage
{
    public class DraneNexConversation
    {
		[PrimaryKey]
		public string Id { get; set; }
        [Indexed]
		public string ToContacts { get; set; }
		public string ParticipantsSerialized { get; set; }
        public DateTime InvitedOn { get; set; }
        public string LastMessage { get; set; }
        public string DraftMessage { get; set; }
        public ProtectionState LastMessageProtectionState { get; set; }
        public int NumberOfNewMessages { get; set; }
        public DateTime TimeStamp { get; set; }
        public string SelfDisplayName { get; set; }
    }

    /// <summary>
    /// Holds the avatar bytes and the name in a separate table with the same key.
    /// </summary>
    public class DraneNexConversationExtra
    {
        [PrimaryKey]
        public string Id { get; set; }
        public byte[] Avatar { get; set; }
        public string Name { get; set; }
    }

    public class DraneNexConversationId
    {
        [PrimaryKey]
        public string Id { get; set; }
    }
}
