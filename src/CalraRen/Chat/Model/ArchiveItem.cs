using CalraRen.Chat.Utils;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// The kinds of entity an archive record changes; stored as a number.
    /// </summary>
    public enum EntityType
    {
        None = 0,

        /// <summary>
        /// A user's name and status, written by the server: {fullName, status}; the entity is the
        /// user's email.
        /// </summary>
        Profile = 1,

        /// <summary>
        /// One of the user's contacts, written by the server: {id, name, email, phone, status,
        /// userId, publicKey, profileName, enterprise, deleted}.
        /// </summary>
        Contact = 2,

        /// <summary>
        /// The invitations to the user changed (written by the server).
        /// </summary>
        Invitation = 3,

        /// <summary>
        /// A shared key for the user, wrapped with the user's public key; the entity is its id.
        /// </summary>
        Key = 4,

        /// <summary>
        /// A conversation with its participants, encrypted with its key.
        /// </summary>
        Conversation = 5,

        /// <summary>
        /// A message of a conversation, encrypted with the conversation's key: {id, conversationId,
        /// text, created, sender (public key hash), minutesToDestroy, attachment}.
        /// </summary>
        Message = 6,

        /// <summary>
        /// A change to messages of a conversation, encrypted with its key: {conversationId,
        /// messageIds, retracted, minutesToDestroy, openedBy}.
        /// </summary>
        MessageUpdate = 7,

        /// <summary>
        /// An item of the user's gallery, for the user's own devices, encrypted with the data key:
        /// the item's fields, or {deleted: true}; the entity is the item's id.
        /// </summary>
        GalleryItem = 8,

        /// <summary>
        /// A popup for the user, written by the server: {kind: "inviteFriends"} or
        /// {kind: "enterpriseInvite", domain, companyName}.
        /// </summary>
        Popup = 9
    }

    /// <summary>
    /// One record of the user's event archive. Id is the local record number that the sync points
    /// (USP) count.
    /// </summary>
    public class ArchiveItem
    {
        public int Id { get; private set; }
        public long EventId { get; private set; }
        public string KeyId { get; private set; }
        public string Data { get; private set; }
        public string ShareWith { get; private set; }
        public string[] StopShares { get; private set; }
        public string Attachment { get; private set; }
        public string FloatId { get; private set; }
        public EntityType EntityType { get; private set; }
        public string EntityId { get; private set; }
        public long EraseEvent { get; private set; }
        public bool EraseChain { get; private set; }
        public bool Silent { get; private set; }

        public static ArchiveItem FromArchiveStorage(int id, long eventId, string keyId, string data, string shareWith,
            string stopShares, string attachment, string floatId, EntityType entityType, string entityId,
            long eraseEvent, bool eraseChain, bool silent)
        {
            return new ArchiveItem
            {
                Id = id,
                EventId = eventId,
                KeyId = keyId,
                Data = data,
                ShareWith = shareWith,
                StopShares = StringExtensions.DeserializeStringArray(stopShares),
                Attachment = attachment,
                FloatId = floatId,
                EntityType = entityType,
                EntityId = entityId,
                EraseEvent = eraseEvent,
                EraseChain = eraseChain,
                Silent = silent
            };
        }
    }
}
