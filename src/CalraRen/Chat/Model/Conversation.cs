using System;
using System.Collections.Generic;
using System.Linq;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Storage;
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

        /// <summary>
        /// The participant's account, to which the conversation's records go.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// The stored contact by public-key hash, else by contact id; null when neither is stored.
        /// </summary>
        public ChatContact LookupContact(IStorage storage)
        {
            ChatContact contact = null;
            if (!string.IsNullOrEmpty(PublicKeyHash))
            {
                contact = storage.GetContactByPubKeyHash(PublicKeyHash);
            }
            if (contact == null && !string.IsNullOrEmpty(ContactId))
            {
                contact = storage.GetContact(ContactId);
            }
            return contact;
        }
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

        /// <summary>
        /// The participants still in the conversation.
        /// </summary>
        public ConversationParticipant[] ActiveParticipants => Participants.Where(x => !x.IsRemoved).ToArray();

        public string ParticipantsAsString => string.Join(", ", ActiveParticipants.Select(x => x.DisplayName));
        public bool HasDraft => !string.IsNullOrEmpty(Draft);

        /// <summary>
        /// Set for the service's own channel, whose messages are notices.
        /// </summary>
        public bool IsEvdavanChannel { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Rows of conversations that everyone else has left are dimmed.
        /// </summary>
        public float OpacityAlpha => Participants.Length > 0 && ActiveParticipants.Length == 0 ? 0.5f : 1f;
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

        /// <summary>
        /// The same conversation, as each read of the storage gives a new object.
        /// </summary>
        public override bool Equals(object obj) => obj is Conversation other && other.Id == Id;

        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// A conversation's own avatar and name, when it has them.
    /// </summary>
    public class ConversationExtra
    {
        private readonly SKBitmap avatar;

        public ConversationExtra(byte[] avatar, string name)
        {
            this.avatar = avatar != null && avatar.Length > 0 ? SKBitmap.Decode(avatar) : null;
            Name = name;
        }

        /// <summary>
        /// The avatar (a plain round picture when the group has none), with a border drawn round it
        /// when BorderAvatar is set.
        /// </summary>
        public SKBitmap Avatar => BorderAvatar ? Picture.BorderedBitmap() : Picture;

        private SKBitmap Picture => avatar ?? string.Empty.UserpicImage(96, null);

        public bool BorderAvatar { get; set; }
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
        /// <summary>
        /// Who opened the message (their public key hash), and when.
        /// </summary>
        public string PublicKeyHash { get; set; }
        public DateTime Opened { get; set; }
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

        public ChatAttachmentType AttachmentType() => MediaTypes.AttachmentTypeOf(MediaType);

        /// <summary>
        /// The name of the attachment's file in the local cache.
        /// </summary>
        public string FileName() => Id + MediaTypes.ExtensionOf(MediaType);

        public byte[] KeyBytes() => string.IsNullOrEmpty(Key) ? null : EvdavanCrypto.Base64UrlDecode(Key);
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

        /// <summary>
        /// The same message, as each read of the storage gives a new object.
        /// </summary>
        public override bool Equals(object obj) => obj is ChatMessageData other && other.Id == Id;

        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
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

        /// <summary>
        /// The key of the item's thumbnail in the image cache.
        /// </summary>
        public string ThumbnailImageName => Id;

        /// <summary>
        /// The blob of a frame of a video uploaded to the gallery, encrypted with the item's key.
        /// </summary>
        public string VideoFrameId => Id + "-frame";

        public ChatAttachmentType AttachmentType() => MediaTypes.AttachmentTypeOf(MediaType);
    }

    public enum ChatAttachmentType
    {
        Image,
        Video
    }

    internal static class MediaTypes
    {
        public static ChatAttachmentType AttachmentTypeOf(string mediaType)
        {
            return mediaType != null && mediaType.StartsWith("video", StringComparison.OrdinalIgnoreCase)
                ? ChatAttachmentType.Video
                : ChatAttachmentType.Image;
        }

        public static string ExtensionOf(string mediaType)
        {
            switch (mediaType?.ToLowerInvariant())
            {
                case "image/jpeg":
                case "image/jpg":
                    return ".jpg";
                case "image/png":
                    return ".png";
                case "image/gif":
                    return ".gif";
                case "video/mp4":
                    return ".mp4";
                default:
                    return "";
            }
        }
    }
}
