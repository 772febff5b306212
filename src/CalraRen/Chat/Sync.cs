using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Chat.Contacts;
using CalraRen.Chat.Utils;
using Newtonsoft.Json.Linq;

namespace CalraRen.Chat
{
    /// <summary>
    /// Keeps the user's storage in step with the server. The server keeps each user's events in
    /// order; a sync first pushes the records this device buffered in the archive, then pulls the
    /// events after the last one the device has, applies each to the storage, keeps it in the
    /// archive, and reports the lists that changed, with the licence. It runs at sign-in, after the
    /// app's own commands, when a screen asks, and every few seconds while a screen of the app is in
    /// front. WhenSyncStatus goes Syncing, FullContactsSync when contacts changed, Completed, Done,
    /// then Enforcements, where it rests: the screens may check the organisation's rules.
    ///
    /// Records the clients share are encrypted: a conversation's records with its key, which goes
    /// to each participant wrapped with their public key; the server's own events (profiles,
    /// contacts, invitations) are plain JSON.
    /// </summary>
    public class SyncManager
    {
        private static readonly Logger Log = new Logger(typeof(SyncManager));
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(5);
        private readonly BehaviorSubject<SyncStatus> syncStatus = new BehaviorSubject<SyncStatus>(SyncStatus.Done);
        private readonly Subject<IEnumerable<ItemUpdate>> whenConversationsChanged = new Subject<IEnumerable<ItemUpdate>>();
        private readonly Subject<IEnumerable<ItemUpdate>> whenContactsChanged = new Subject<IEnumerable<ItemUpdate>>();
        private readonly Subject<IEnumerable<ItemUpdate>> whenGalleryChanged = new Subject<IEnumerable<ItemUpdate>>();
        private readonly Subject<(string ConversationId, ItemUpdate Update)> whenMessagesChanged = new Subject<(string, ItemUpdate)>();
        private readonly ConcurrentDictionary<string, byte[]> keys = new ConcurrentDictionary<string, byte[]>();
        private readonly IArchive archive;
        private readonly EvdavanApp evdavanApp;
        private Task running;
        private bool again;

        public SyncManager(IStorage storage, IArchive archive, EvdavanApp evdavanApp)
        {
            Storage = storage;
            this.archive = archive;
            this.evdavanApp = evdavanApp;
            Observable.Interval(Period).Where(_ => InFront && ChatApp.Instance.Sync == this && ChatApp.Instance.AccountManager.CurrentAccount != null)
                .Subscribe(_ => Sync().Subscribe(x => { }, e => { }));
            Observable.Interval(TimeSpan.FromSeconds(1)).Where(_ => ChatApp.Instance.Sync == this && ChatApp.Instance.AccountManager.CurrentAccount != null)
                .Subscribe(_ => EraseExpired());
        }

        public IStorage Storage { get; }
        public SyncStatus SyncStatus => syncStatus.Value;

        /// <summary>
        /// Set while a screen of the app is in front; the periodic sync runs only then.
        /// </summary>
        public bool InFront { get; set; }

        /// <summary>
        /// Each change of SyncStatus, starting with the current one.
        /// </summary>
        public IObservable<SyncStatus> WhenSyncStatus => syncStatus;

        public IObservable<IEnumerable<ItemUpdate>> WhenConversationsChanged => whenConversationsChanged;
        public IObservable<IEnumerable<ItemUpdate>> WhenContactsChanged => whenContactsChanged;
        public IObservable<IEnumerable<ItemUpdate>> WhenGalleryChanged => whenGalleryChanged;

        /// <summary>
        /// Tells the gallery's screens that its items changed on this device.
        /// </summary>
        internal void ReportGalleryChanged(IEnumerable<ItemUpdate> updates) => whenGalleryChanged.OnNext(updates.ToArray());

        /// <summary>
        /// Sends the gallery items as this device holds them, or their deletion, to the user's other devices.
        /// </summary>
        internal void SendGalleryItems(IEnumerable<string> itemIds)
        {
            var account = ChatApp.Instance.AccountManager.CurrentAccount;
            Send(itemIds.Select(id => NewRecord(EntityType.GalleryItem, id, null, EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.VerifiedEncrypt(
                account.KeyChain.DataKey, System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(
                    (object) Storage.GetGalleryItem(id) ?? new {deleted = true})))), new[] {account.Email})).ToArray());
        }

        /// <summary>
        /// Each message added, changed or removed, with its conversation.
        /// </summary>
        public IObservable<(string ConversationId, ItemUpdate Update)> WhenMessagesChanged => whenMessagesChanged;

        /// <summary>
        /// Pushes what this device wrote and pulls the user's changes. A sync asked for while one
        /// runs runs once more after it, so that nothing asked for is missed. It completes when the
        /// storage holds the changes, and fails with the error that stopped it.
        /// </summary>
        public IObservable<Unit> Sync()
        {
            lock (syncStatus)
            {
                if (running == null || running.IsCompleted)
                {
                    running = Task.Run(Run);
                }
                else
                {
                    again = true;
                }
                return running.ToObservable();
            }
        }

        /// <summary>
        /// Keeps the records to send in the archive's buffer and syncs.
        /// </summary>
        public void Send(params ArchiveItem[] records)
        {
            archive.BufferItems(records);
            Sync().Subscribe(_ => { }, e => { });
        }

        /// <summary>
        /// A new record for Send: its data encrypted under the key (plain when keyId is null),
        /// for the users of these emails.
        /// </summary>
        public ArchiveItem NewRecord(EntityType type, string entityId, string keyId, string data, IEnumerable<string> shareWith,
            string floatId = null)
        {
            var encrypted = keyId == null ? data : EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.VerifiedEncrypt(GetKey(keyId),
                System.Text.Encoding.UTF8.GetBytes(data)));
            return ArchiveItem.FromArchiveStorage(0, 0, keyId, encrypted, StringExtensions.SerializeStringArray(shareWith.ToArray()), null, null,
                floatId, type, entityId, 0, false, false);
        }

        /// <summary>
        /// A new shared key, kept on this device wrapped with the data key; the records give it to
        /// each of the users, wrapped with their public keys.
        /// </summary>
        public ArchiveItem[] NewKey(Account account, string keyId, IEnumerable<(string Email, string PublicKey)> users)
        {
            var key = CryptoUtils.NewKey();
            SaveKey(account, keyId, key);
            return users.Select(x => ArchiveItem.FromArchiveStorage(0, 0, keyId,
                EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.PublicKeyEncrypt(EvdavanCrypto.Base64UrlDecode(x.PublicKey), key)),
                StringExtensions.SerializeStringArray(new[] {x.Email}), null, null, null, EntityType.Key, keyId, 0, false, false)).ToArray();
        }

        /// <summary>
        /// The key this device holds, for more users, wrapped with their public keys.
        /// </summary>
        public ArchiveItem[] ShareKey(Account account, string keyId, IEnumerable<(string Email, string PublicKey)> users)
        {
            var key = GetKey(keyId);
            return users.Select(x => ArchiveItem.FromArchiveStorage(0, 0, keyId,
                EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.PublicKeyEncrypt(EvdavanCrypto.Base64UrlDecode(x.PublicKey), key)),
                StringExtensions.SerializeStringArray(new[] {x.Email}), null, null, null, EntityType.Key, keyId, 0, false, false)).ToArray();
        }

        private void SaveKey(Account account, string keyId, byte[] key)
        {
            Storage.SaveKey(keyId, EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.VerifiedEncrypt(account.KeyChain.DataKey, key)));
            keys[keyId] = key;
        }

        /// <summary>
        /// A shared key this device holds.
        /// </summary>
        private byte[] GetKey(string keyId)
        {
            if (!keys.TryGetValue(keyId, out var key))
            {
                var stored = Storage.LoadKeys().FirstOrDefault(x => x.Item1 == keyId)
                             ?? throw new KeyNotFoundException("No key " + keyId);
                key = keys[keyId] = EvdavanCrypto.VerifiedDecrypt(ChatApp.Instance.AccountManager.CurrentAccount.KeyChain.DataKey,
                    EvdavanCrypto.Base64UrlDecode(stored.Item2));
            }
            return key;
        }

        private async Task Run()
        {
            do
            {
                again = false;
                await Pull();
            } while (again);
        }

        private async Task Pull()
        {
            var account = ChatApp.Instance.AccountManager.CurrentAccount;
            if (account == null)
            {
                return;
            }
            syncStatus.OnNext(SyncStatus.Syncing);
            try
            {
                await Push(account);
                var changed = new List<(EntityType Type, ItemUpdate Update)>();
                var invitesChanged = false;
                JObject answer;
                do
                {
                    answer = await evdavanApp.Command("sync",
                        new {authorization = account.Authorization, after = Math.Max(0, archive.SyncPoint), streamId = archive.StreamId});
                    if (account != ChatApp.Instance.AccountManager.CurrentAccount)
                    {
                        return;
                    }
                    var events = answer["events"].Select(x => (JObject) x).ToArray();
                    // A contact's event holds all of it, so the lists never show one half way through a page.
                    var lastOfContact = events.Where(x => x.Value<int>("entityType") == (int) EntityType.Contact)
                        .GroupBy(x => x.Value<string>("entityId")).Select(x => x.Last()).ToList();
                    foreach (var item in events.Where(x => x.Value<int>("entityType") != (int) EntityType.Contact || lastOfContact.Contains(x)))
                    {
                        var update = Apply(account, item);
                        if (update.Update != null)
                        {
                            changed.Add(update);
                        }
                        invitesChanged |= update.Type == EntityType.Invitation;
                    }
                    if (events.Length > 0)
                    {
                        archive.AddItems(events.Select(ToArchiveItem).ToArray());
                        archive.SyncPoint = events.Last().Value<long>("id");
                    }
                } while (answer.Value<bool>("more"));
                ChatApp.Instance.LicenseManager.Update(new ChatLicense(answer["license"]?.ToString(Newtonsoft.Json.Formatting.None), null));
                Storage.Enforcements = answer["enforcements"]?.ToObject<Enforcements>() ?? new Enforcements();
                if (Report(changed, EntityType.Contact, whenContactsChanged))
                {
                    syncStatus.OnNext(SyncStatus.FullContactsSync);
                }
                Report(changed, EntityType.Conversation, whenConversationsChanged);
                if (invitesChanged)
                {
                    var invites = await evdavanApp.Command("invites", new {authorization = account.Authorization});
                    ChatApp.Instance.AccountManager.InvitesChanged(invites["received"].ToObject<Invite[]>());
                }
                syncStatus.OnNext(SyncStatus.Completed);
                syncStatus.OnNext(SyncStatus.Done);
                syncStatus.OnNext(SyncStatus.Enforcements);
            }
            catch (Exception e)
            {
                Log.Error(e);
                syncStatus.OnNext(SyncStatus.Done);
                throw;
            }
        }

        private static bool Report(List<(EntityType Type, ItemUpdate Update)> changed, EntityType type, IObserver<IEnumerable<ItemUpdate>> observer)
        {
            var updates = changed.Where(x => x.Type == type).Select(x => x.Update).ToArray();
            if (updates.Length > 0)
            {
                observer.OnNext(updates);
            }
            return updates.Length > 0;
        }

        /// <summary>
        /// Sends the records buffered since the server's last answer; the server numbers them.
        /// </summary>
        private async Task Push(Account account)
        {
            var (_, items) = archive.MoveBuffer();
            var records = items.Where(x => x.EventId == 0).ToArray();
            if (records.Length == 0)
            {
                return;
            }
            JObject answer;
            try
            {
                answer = await PushRecords(account, records);
            }
            catch (EvdavanException e)
            {
                // Refused records would hold back all that follow; they stay on this device unsent.
                Log.Error(e);
                archive.USP = items.Max(x => x.Id);
                return;
            }
            var eventIds = answer["eventIds"].Values<long>().ToArray();
            archive.UpdateEventIDs(records.Select((x, i) => (x.Id, eventIds[i])).ToArray());
            archive.USP = items.Max(x => x.Id);
            // A message the server took counts as sent.
            var sent = records.Select((x, i) => (Record: x, EventId: eventIds[i])).Where(x => x.Record.EntityType == EntityType.Message).ToArray();
            Storage.UpdateMessageEventIDs(sent.Select(x => (x.Record.EntityId, x.EventId)).ToArray());
            foreach (var message in sent)
            {
                whenMessagesChanged.OnNext((message.Record.KeyId, new ItemUpdate(UpdateType.Update, message.Record.EntityId)));
            }
        }

        private Task<JObject> PushRecords(Account account, ArchiveItem[] records)
        {
            return evdavanApp.Command("push", new
            {
                authorization = account.Authorization,
                streamId = archive.StreamId,
                records = records.Select(x => new
                {
                    entityType = (int) x.EntityType, entityId = x.EntityId, keyId = x.KeyId, floatId = x.FloatId, data = x.Data,
                    shareWith = StringExtensions.DeserializeStringArray(x.ShareWith), attachment = x.Attachment, eraseEvent = x.EraseEvent,
                    eraseChain = x.EraseChain, silent = x.Silent
                })
            });
        }

        /// <summary>
        /// Brings one event into the storage; gives the list it changed.
        /// </summary>
        private (EntityType Type, ItemUpdate Update) Apply(Account account, JObject item)
        {
            var type = (EntityType) item.Value<int>("entityType");
            var entityId = item.Value<string>("entityId");
            var keyId = item.Value<string>("keyId");
            var data = item.Value<string>("data");
            switch (type)
            {
                case EntityType.Key:
                    SaveKey(account, entityId, EvdavanCrypto.PrivateKeyDecrypt(account.KeyChain.PrivateKey, EvdavanCrypto.Base64UrlDecode(data)));
                    return (type, null);
                case EntityType.Profile:
                    var profile = JObject.Parse(data);
                    if (entityId == account.Email)
                    {
                        Storage.Profile = new ChatProfile {Name = profile.Value<string>("fullName"), StatusMessage = profile.Value<string>("status"),
                            PictureUri = profile.Value<string>("picture")};
                        return (type, null);
                    }
                    var contactId = Storage.GetContactIdByEmailHash(EvdavanCrypto.HashSha256(entityId));
                    if (contactId == null)
                    {
                        return (type, null);
                    }
                    Storage.UpdateContact(new EntityUpdate(contactId, new Dictionary<string, string> {["ProfileName"] = profile.Value<string>("fullName"),
                        ["PictureUri"] = profile.Value<string>("picture"), ["StatusMessage"] = profile.Value<string>("status")}));
                    return (EntityType.Contact, new ItemUpdate(UpdateType.Update, contactId));
                case EntityType.Contact:
                    return (type, ApplyContact(JObject.Parse(data)));
                case EntityType.Conversation:
                    return (type, ApplyConversation(account, JObject.Parse(Decrypt(keyId, data))));
                case EntityType.Message:
                    var message = JObject.Parse(Decrypt(keyId, data));
                    return (EntityType.Conversation, AddMessage(account, message.Value<string>("conversationId"), ToMessage(message, item.Value<long>("id"))));
                case EntityType.MessageUpdate:
                    var messageUpdate = JObject.Parse(Decrypt(keyId, data));
                    return (EntityType.Conversation, UpdateMessages(messageUpdate.Value<string>("conversationId"), messageUpdate));
                case EntityType.GalleryItem:
                    var galleryItem = JObject.Parse(System.Text.Encoding.UTF8.GetString(EvdavanCrypto.VerifiedDecrypt(account.KeyChain.DataKey,
                        EvdavanCrypto.Base64UrlDecode(data))));
                    var galleryUpdate = new ItemUpdate(galleryItem.Value<bool>("deleted") ? UpdateType.Delete : UpdateType.Add, entityId);
                    if (galleryUpdate.Type == UpdateType.Delete)
                    {
                        Storage.DeleteGalleryItem(entityId);
                    }
                    else
                    {
                        Storage.AddGalleryItems(new[] {galleryItem.ToObject<GalleryItem>()});
                    }
                    ReportGalleryChanged(new[] {galleryUpdate});
                    return (type, null);
                case EntityType.Popup:
                    var popup = JObject.Parse(data);
                    ChatApp.Instance.PopupQueue.Enqueue(popup.Value<string>("kind") == "inviteFriends"
                        ? new UI.Popups.InviteFriendsVM()
                        : (object) new UI.Popups.EnterpriseInviteVM(popup.Value<string>("domain"), popup.Value<string>("companyName")));
                    return (type, null);
                default:
                    return (type, null);
            }
        }

        private string Decrypt(string keyId, string data)
        {
            return System.Text.Encoding.UTF8.GetString(EvdavanCrypto.VerifiedDecrypt(GetKey(keyId), EvdavanCrypto.Base64UrlDecode(data)));
        }

        private ItemUpdate ApplyContact(JObject data)
        {
            var id = data.Value<string>("id");
            if (data.Value<bool>("deleted"))
            {
                Storage.DeleteContact(id);
                return new ItemUpdate(UpdateType.Delete, id);
            }
            var contact = new ChatContact
            {
                Id = id,
                FullName = data.Value<string>("name"),
                Email = data.Value<string>("email"),
                Phone = data.Value<string>("phone"),
                Status = (ContactStatus) data.Value<int>("status"),
                UserId = data.Value<int>("userId"),
                PublicKey = data.Value<string>("publicKey"),
                ProfileName = data.Value<string>("profileName"),
                StatusMessage = data.Value<string>("statusMessage"),
                IsEnterpriseContact = data.Value<bool>("enterprise")
            };
            if (Storage.GetContact(id) == null)
            {
                Storage.AddContacts(new[] {contact});
                return new ItemUpdate(UpdateType.Add, id);
            }
            Storage.UpdateContactAcceptedStatus(contact);
            return new ItemUpdate(UpdateType.Update, id);
        }

        /// <summary>
        /// A conversation as one of its participants shares it: {id, created, participants:
        /// [{email, publicKeyHash, name}]}. The user is left out of the participants, and each
        /// other participant is matched to the user's contact with that public key.
        /// </summary>
        internal ItemUpdate ApplyConversation(Account account, JObject data)
        {
            var id = data.Value<string>("id");
            if (data["participants"].All(x => x.Value<string>("publicKeyHash") != account.PublicKeyHash))
            {
                // The user left it, or was taken out.
                Storage.DeleteConversation(id);
                return new ItemUpdate(UpdateType.Delete, id);
            }
            var participants = data["participants"].Where(x => x.Value<string>("publicKeyHash") != account.PublicKeyHash).Select(x =>
            {
                var contact = Storage.GetContactByPubKeyHash(x.Value<string>("publicKeyHash"));
                return new ConversationParticipant
                {
                    ContactId = contact?.Id,
                    PublicKeyHash = x.Value<string>("publicKeyHash"),
                    DisplayName = contact?.DisplayName ?? x.Value<string>("name"),
                    Email = x.Value<string>("email")
                };
            }).ToArray();
            var existing = Storage.GetConversation(id);
            var created = data.Value<DateTime>("created");
            Storage.StoreConversation(new Conversation(id, participants, existing?.InvitedOn ?? created, existing?.LastMessage,
                existing?.LastMessageProtectionState ?? default, existing?.NumberOfNewMessages ?? 0, existing?.TimeStamp ?? created,
                Storage.Profile?.Name, existing?.Draft));
            return new ItemUpdate(existing == null ? UpdateType.Add : UpdateType.Update, id);
        }

        /// <summary>
        /// A message of the conversation, sent from this device or received: kept, and shown as
        /// the conversation's last message; one from someone else counts as new.
        /// </summary>
        internal ItemUpdate AddMessage(Account account, string conversationId, ChatMessageData message)
        {
            var conversation = Storage.GetConversation(conversationId);
            if (conversation == null || Storage.GetMessage(message.Id) != null)
            {
                return null;
            }
            Storage.AddMessages(conversationId, new[] {message});
            if (message.MinutesToDestroy > 0)
            {
                Storage.SetDestroyTime(message.Id, message.Created.ToUniversalTime().AddMinutes(message.MinutesToDestroy).Ticks);
            }
            conversation.LastMessage = message.Text;
            conversation.LastMessageProtectionState = message.MinutesToDestroy > 0 ? ProtectionState.DecryptedSelfDestruct : ProtectionState.Decrypted;
            conversation.TimeStamp = message.Created;
            if (message.SenderPubHash != account.PublicKeyHash)
            {
                conversation.NumberOfNewMessages++;
            }
            Storage.StoreConversation(conversation);
            whenMessagesChanged.OnNext((conversationId, new ItemUpdate(UpdateType.Add, message.Id)));
            return new ItemUpdate(UpdateType.Update, conversationId);
        }

        /// <summary>
        /// A change to messages: retracted ones go; a new self-destruct time counts from now; an
        /// opening is added to each message's readers.
        /// </summary>
        internal ItemUpdate UpdateMessages(string conversationId, JObject update)
        {
            var ids = update["messageIds"].Values<string>().Where(x => Storage.GetMessage(x) != null).ToArray();
            if (update.Value<bool>("retracted"))
            {
                Storage.RemoveMessages(ids);
                RefreshLastMessage(conversationId);
            }
            foreach (var id in ids.Where(x => !update.Value<bool>("retracted")))
            {
                var minutes = update.Value<int?>("minutesToDestroy");
                if (minutes != null)
                {
                    Storage.UpdateMessageTimer(id, minutes.Value);
                    Storage.SetDestroyTime(id, DateTime.UtcNow.AddMinutes(minutes.Value).Ticks);
                }
                var reader = update.Value<string>("openedBy");
                var opened = Storage.GetMessage(id).OpenedBy ?? new List<MessageOpen>();
                if (reader != null && opened.All(x => x.PublicKeyHash != reader))
                {
                    opened.Add(new MessageOpen {PublicKeyHash = reader, Opened = DateTime.UtcNow});
                    Storage.UpdateMessageOpenBy(id, opened.ToArray());
                }
            }
            foreach (var id in ids)
            {
                whenMessagesChanged.OnNext((conversationId, new ItemUpdate(update.Value<bool>("retracted") ? UpdateType.Delete : UpdateType.Update, id)));
            }
            return new ItemUpdate(UpdateType.Update, conversationId);
        }

        /// <summary>
        /// The conversation's last message is the latest one left, once others are gone.
        /// </summary>
        private void RefreshLastMessage(string conversationId)
        {
            var conversation = Storage.GetConversation(conversationId, true);
            if (conversation == null)
            {
                return;
            }
            var last = conversation.Messages.LastOrDefault();
            conversation.LastMessage = last?.Text;
            conversation.LastMessageProtectionState = last?.MinutesToDestroy > 0 ? ProtectionState.DecryptedSelfDestruct : ProtectionState.Decrypted;
            Storage.StoreConversation(conversation);
        }

        /// <summary>
        /// Erases the self-destruct messages whose time has run out.
        /// </summary>
        private void EraseExpired()
        {
            try
            {
                foreach (var (conversation, message) in Storage.EraseExpiredMessages(DateTime.UtcNow.Ticks))
                {
                    RefreshLastMessage(conversation);
                    whenMessagesChanged.OnNext((conversation, new ItemUpdate(UpdateType.Delete, message)));
                    whenConversationsChanged.OnNext(new[] {new ItemUpdate(UpdateType.Update, conversation)});
                }
            }
            catch (Exception e)
            {
                // The user may be signing out; the next turn tries again.
                Log.Error(e);
            }
        }

        /// <summary>
        /// A message record's JSON as the storage keeps it.
        /// </summary>
        internal static ChatMessageData ToMessage(JObject message, long eventId)
        {
            return new ChatMessageData
            {
                Id = message.Value<string>("id"),
                EventId = eventId,
                SenderPubHash = message.Value<string>("sender"),
                Text = message.Value<string>("text"),
                Created = message.Value<DateTime>("created"),
                MinutesToDestroy = message.Value<int>("minutesToDestroy"),
                Attachment = message["attachment"]?.ToObject<ChatMessageAttachment>()
            };
        }

        private static ArchiveItem ToArchiveItem(JObject item)
        {
            return ArchiveItem.FromArchiveStorage(0, item.Value<long>("id"), item.Value<string>("keyId"), item.Value<string>("data"), null, null,
                item.Value<string>("attachment"), item.Value<string>("floatId"), (EntityType) item.Value<int>("entityType"),
                item.Value<string>("entityId"), item.Value<long>("eraseEvent"), item.Value<bool>("eraseChain"), item.Value<bool>("silent"));
        }
    }
}
