/*
 * Defines the storage contracts: IPlatform's base folder, typed key-value settings shared by the
 * common and per-user stores, the device-wide account store, the media upload queue, the signed-in
 * user's store and the event archive. In SyncManager, records made on this device go into the
 * archive's buffer, come out through MoveBuffer and are pushed, and the event ids the server
 * returns are written back to both the archive and the storage. Pulled events are applied to
 * IStorage, added to the archive, and advance SyncPoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using chat.Shared.API.Models;
using chat.Shared.Models;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Search;

namespace CalraRen.Chat.Storage
{
    /// <summary>
    /// What the storage needs of the device it runs on.
    /// </summary>
    public interface IPlatform
    {
        /// <summary>
        /// Folder that holds the common database and one folder per account.
        /// </summary>
        string BaseFolderPath { get; }
    }

    public interface IStringValues
    {
        string this[string key] { get; set; }
    }

    public interface ILongValues
    {
        long this[string key] { get; set; }
    }

    public interface IBooleanValues
    {
        /// <summary>
        /// StorageExtensions reads an unset SoundOff flag as sound on, which holds only if this
        /// indexer yields false for a key that was never written.
        /// </summary>
        bool this[string key] { get; set; }
    }

    /// <summary>
    /// Settings kept as typed key-value pairs.
    /// </summary>
    public interface IBaseStorage
    {
        ILongValues Longs { get; }
        IBooleanValues Booleans { get; }
        IStringValues Strings { get; }
    }

    /// <summary>
    /// Storage shared by every account on the device: the wrapped account keys and common settings.
    /// </summary>
    public interface ICommonStorage : IBaseStorage
    {
        string AppVersion { get; set; }
        string LastSuccessfulLogin { get; set; }
        void SaveAccountKeys(AccountRecord accountRecord);
        IEnumerable<AccountLoginInfo> GetAccounts();
        AccountLoginInfo GetAccountLoginInfo(string email);
        AccountRecord GetAccountKeys(string email);
        void ClearAccountKeys(string email);
        void ChangeUserEmail(string oldEmail, string newEmail);
        void RemoveUser(string email);
        void Reset();
        void Disconnect();
    }

    public interface IMediaUploadStorage
    {
        /// <summary>
        /// AddMediaUpload returns the id that DeleteMediaUpload takes; the encryption key comes
        /// with each call instead of being held by the store.
        /// </summary>
        long AddMediaUpload(IMediaUploadItem upload, byte[] encryptionKey);
        void AddMediaUploads(IEnumerable<IMediaUploadItem> uploads, byte[] encryptionKey);
        void DeleteMediaUpload(long id);
        IEnumerable<IMediaUploadItem> GetMediaUploadsByAccountId(string accountId, byte[] encryptionKey);
    }

    /// <summary>
    /// The signed-in user's storage: contacts, conversations, messages, gallery and settings, with
    /// the sensitive columns encrypted.
    /// </summary>
    public interface IStorage : IBaseStorage
    {
        void SetUser(Account user);
        void UpdateMasterKey(byte[] oldKey, byte[] newKey);
        void EraseUser(string userEmail);
        void Disconnect();
        bool IsNew { get; }

        void AddDraneNexEvents(IEnumerable<EvdavanEvent> evdavanEvents);
        IEnumerable<EvdavanEvent> GetDraneNexEvents();
        void DeleteDraneNexEvents(IEnumerable<EvdavanEvent> draneNexEvents);

        ICachedImageInfo NewCachedImageInfo();
        ICachedImageInfo GetCachedImageInfo(string name);
        void StoreCachedImageInfo(ICachedImageInfo imageInfo);

        void AddLog(LogLevel level, string className, string log);
        Stream DbLogsToStream();

        /// <summary>
        /// Each pair is a key id and that key, wrapped under the account's data key, as Base64Url.
        /// SyncManager.GetKey scans this whole list for an id it has not cached and throws
        /// KeyNotFoundException when the id is absent.
        /// </summary>
        List<Tuple<string, string>> LoadKeys();
        void SaveKey(string keyId, string encryptedKey);

        void AddContacts(IEnumerable<ChatContact> contacts);
        ChatContact[] GetAcceptedContactsWithNoPublicKey();
        void UpdateContact(EntityUpdate update);
        void UpdateContactAcceptedStatus(ChatContact contact);
        void UpdateContactInvitedStatus(InviteStatusUpdate update);
        void UpdateContactPublicKey(ChatContact contact);
        ChatContact GetContactByPubKeyHash(string pubKeyHash);
        /// <summary>
        /// SyncManager passes the SHA-256 hash of the email here, not the email itself, and treats
        /// a null result as meaning there is no such contact.
        /// </summary>
        string GetContactIdByEmailHash(string email);
        void DeleteContact(string contactId);
        ChatContact GetContact(string id);
        ChatContacts GetAllContacts();
        bool HasContacts();
        IEnumerable<ChatContact> GetEnterpriseContacts();

        /// <summary>
        /// RefreshLastMessage passes loadMessages as true because it reads the conversation's
        /// Messages.
        /// </summary>
        Conversation GetConversation(string id, bool loadMessages = false);
        string GetTheme();
        void UpdateTheme(string name);
        Conversation GetConversationForContacts(string[] contactIds, bool loadMessages);
        Conversation GetConversationForMessage(string messageId, bool loadMessages);
        ConversationExtra GetConversationExtra(string conversationId);
        void UpdateConversation(string conversationId, EntityUpdate update);
        /// <summary>
        /// SyncManager calls this both for a new conversation and to write back one it read and
        /// changed.
        /// </summary>
        void StoreConversation(Conversation conversation);
        void DeleteConversation(string id);
        Conversation[] GetAllConversations();
        string[] GetConversationIds();

        /// <summary>
        /// SyncManager checks GetMessage for the id first, so a message that is already kept is not
        /// added twice.
        /// </summary>
        void AddMessages(string conversationId, IEnumerable<ChatMessageData> messages);
        void RemoveMessages(IEnumerable<string> messages2Delete);
        ChatMessageData GetMessage(string id);
        bool ConversationHasMessagesFrom(string conversationId, string senderPubHash, bool includeSystemMessages = false);
        IEnumerable<string> ConversationMessagesFrom(string conversationId, string senderPubHash, bool includeSystemMessages = false);
        /// <summary>
        /// Destroy times are UTC ticks. A message created at 12:00 UTC with 5 minutes gets the
        /// ticks of 12:05. EraseExpiredMessages, called once a second with the current UTC ticks,
        /// returns the conversation and message id of each message it erased.
        /// </summary>
        void SetDestroyTime(string messageId, long destroyTime);
        long GetNextMessageDestroyTime();
        (string conversationId, string messageId)[] EraseExpiredMessages(long currentTime);
        void UpdateMessageOpenBy(string messageId, MessageOpen[] openedBy);
        void UpdateMessageTimer(string messageId, int minutesToDestroy);
        void UpdateMessageText(string messageId, string messageText);
        void UpdateMessageEventIDs((string id, long EventId)[] eventsByMessage);
        bool HasMessageDraft(string conversationId);
        string GetMessageDraft(string conversationId);
        void SetMessageDraft(string conversationId, string draft);
        IEnumerable<MessageSearchResult> OpenMessagesForSearch();
        int NumberOfNewMessages { get; }
        int MessageCount(string conversationId);

        GalleryItem[] GetAllGalleryItems();
        GalleryItem GetGalleryItem(string id);
        void AddGalleryItems(IEnumerable<GalleryItem> galleryItems);
        void DeleteGalleryItem(string galleryItemId);
        GalleryItem GetGalleryItemByMessageId(string origMsgId);
        GalleryItem GetGalleryItemByLocalId(string localId);
        void UpdateFavorite(string itemId, bool value);
        void UpdateGalleryEventIDs((string id, long EventId)[] eventsByGalleryItem);

        long DSP { get; set; }
        long GetAutoLogoutDuration();
        void SetAutoLogoutDuration(long ticks);
        ImageQuality GetImageQuality();
        void SetImageQuality(ImageQuality quality);
        /// <summary>
        /// Profile is replaced when the user's own profile event is pulled. Enforcements is
        /// replaced after every finished pull loop, with an empty Enforcements when the answer has
        /// none.
        /// </summary>
        ChatProfile Profile { get; set; }
        ChatLicense License { get; set; }
        Enforcements Enforcements { get; set; }
    }

    /// <summary>
    /// The user's local event archive: synced records and the buffer of records still to send.
    /// </summary>
    public interface IArchive
    {
        /// <summary>
        /// Id of the last event pulled. The sync request sends Math.Max(0, SyncPoint), so a
        /// negative value goes out as 0.
        /// </summary>
        long SyncPoint { get; set; }
        string StreamId { get; }
        /// <summary>
        /// Set to the highest Id among the items MoveBuffer returned, whether the server took the
        /// push or refused it. It is not touched when none of those items still needs sending.
        /// </summary>
        int USP { get; set; }
        long DSP { get; set; }
        void SetUser(string userEmail);
        void EraseUser(string userEmail);
        void AddItems(IEnumerable<ArchiveItem> itemsToAdd);
        /// <summary>
        /// BufferItems holds records made on this device until MoveBuffer hands them to a push,
        /// which sends only those whose EventId is 0. AddItems takes the events pulled from the
        /// server, together with their ids.
        /// </summary>
        void BufferItems(IEnumerable<ArchiveItem> itemsToBuffer);
        IEnumerable<ArchiveItem> After(long syncPoint, bool includeLocal);
        /// <summary>
        /// SyncManager passes each pushed record's Id together with the event id the server gave
        /// it, matched by position in the answer.
        /// </summary>
        void UpdateEventIDs((int type, long EventId)[] eventIds);
        bool DeleteUnsentMessage(string messageId);
        void ResetLocalRecords();
        (long syncPoint, ArchiveItem[] items) MoveBuffer();
    }
}
