using System;
using System.Collections.Generic;
using System.Linq;
using CalraRen.Chat.UI.Chat;
using SkiaSharp;

namespace CalraRen.Chat.Model
{
    public class ConversationParticipant
    {
        public string ContactId { get; set; }
        public string PublicKeyHash { get; set; }
        public string DisplayName { get; set; }
        public bool IsRemoved { get; set; }
    }

    public class Conversation
    {
        public Conversation(string id, ConversationParticipant[] participants, DateTime invitedOn, string lastMessage,
            ProtectionState lastMessageProtectionState, int numberOfNewMessages, DateTime timeStamp,
            string selfDisplayName, string draft)
        {
            Id = id;
            Participants = participants ?? new ConversationParticipant[0];
            InvitedOn = invitedOn;
            LastMessage = lastMessage;
            LastMessageProtectionState = lastMessageProtectionState;
            NumberOfNewMessages = numberOfNewMessages;
            TimeStamp = timeStamp;
            SelfDisplayName = selfDisplayName;
            Draft = draft;
        }

        public string Id { get; }

        /// <summary>
        /// Every participant, removed ones included.
        /// </summary>
        public ConversationParticipant[] Participants { get; }

        public IList<ConversationParticipant> AllParticipants => Participants.ToList();
        public DateTime InvitedOn { get; }
        public string LastMessage { get; set; }
        public ProtectionState LastMessageProtectionState { get; set; }
        public int NumberOfNewMessages { get; set; }
        public DateTime TimeStamp { get; set; }
        public string SelfDisplayName { get; }
        public string Draft { get; set; }
        public ConversationExtra Extra { get; set; }
        public IList<ChatMessageData> Messages { get; private set; } = new List<ChatMessageData>();

        public void SetMessages(IEnumerable<ChatMessageData> messages)
        {
            Messages = messages.ToList();
        }
    }

    /// <summary>
    /// A conversation's own avatar and name, when it has them.
    /// </summary>
    public class ConversationExtra
    {
        public ConversationExtra(byte[] avatar, string name)
        {
            Avatar = avatar != null && avatar.Length > 0 ? SKBitmap.Decode(avatar) : null;
            Name = name;
        }

        public SKBitmap Avatar { get; }
        public string Name { get; }
    }

    public enum MessageType
    {
        Regular = 0,
        Evdavan = 1
    }

    /// <summary>
    /// One opening of a message, kept as JSON with the message.
    /// </summary>
    public class MessageOpen
    {
    }

    public class ChatMessageAttachment
    {
        public string Id { get; set; }
        public string MediaType { get; set; }
        public string ThumbnailImageName { get; set; }
        public string Key { get; set; }

        public ChatMessageAttachment MakeCopy()
        {
            return (ChatMessageAttachment) MemberwiseClone();
        }
    }

    public class ChatMessageData
    {
        public string Id { get; set; }
        public long EventId { get; set; }
        public string SenderPubHash { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
        public DateTime Created { get; set; }
        public ChatMessageAttachment Attachment { get; set; }
        public int MinutesToDestroy { get; set; }
        public long DestroyTime { get; set; }
        public List<MessageOpen> OpenedBy { get; set; }
        public MessageType MessageType { get; set; }
    }

    public class GalleryItem
    {
        public string Id { get; set; }
        public long EventId { get; set; }
        public DateTime Created { get; set; }
        public string Key { get; set; }
        public string OrigMsgId { get; set; }
        public string LocalId { get; set; }
        public bool IsFavorite { get; set; }
        public string MediaType { get; set; }
    }
}
