using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat.Contacts;
using CalraRen.Chat.Utils;
using Newtonsoft.Json.Linq;

namespace CalraRen.Chat.UI.Chat
{
    public enum MessageStatus
    {
        Sending,
        Sent,
        Delivered,
        Error
    }

    /// <summary>
    /// A message as a conversation screen shows it.
    /// </summary>
    public class ChatMessage
    {
        public ChatMessage(ChatMessageData data, MessageStatus status, bool isAvatar, string dateHeader)
        {
            Data = data;
            Status = status;
            IsAvatar = isAvatar;
            DateHeader = dateHeader;
        }

        public ChatMessageData Data { get; }
        public MessageStatus Status { get; }

        /// <summary>
        /// True on the first message of a run from one sender, which shows the sender's picture.
        /// </summary>
        public bool IsAvatar { get; }

        /// <summary>
        /// The day, on the first message of each day; otherwise null.
        /// </summary>
        public string DateHeader { get; }

        public ChatMessageAttachment Attachment => Data.Attachment;
        public string Text => Data.Text;
        public string SenderPubHash => Data.SenderPubHash;
        public string TimeString => Data.Created.ToLocalTime().ToString("t", CultureInfo.CurrentCulture);
        public bool IsSticker => Text.IsSticker();

        /// <summary>
        /// A message that is only the address of a GIF picture.
        /// </summary>
        public bool IsGif => Uri.TryCreate(Text, UriKind.Absolute, out var uri)
                             && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                             && uri.AbsolutePath.EndsWith(".gif", StringComparison.OrdinalIgnoreCase);

        public bool IsInlineMessage(ref ChatInLineMessages inline)
        {
            return StringExtensions.IsInlineMessage(Text, ref inline);
        }
    }

    /// <summary>
    /// Whether and how a message can be read now.
    /// </summary>
    public class ProtectionStatus
    {
        public ProtectionStatus(ProtectionState state, bool isViewable, string statusText, float? remainingTimeFraction)
        {
            State = state;
            IsViewable = isViewable;
            StatusText = statusText;
            RemainingTimeFraction = remainingTimeFraction;
        }

        public ProtectionState State { get; }
        public bool IsViewable { get; }
        public string StatusText { get; }

        /// <summary>
        /// The part of a self-destruct message's time still left, from 1 to 0; null for others.
        /// </summary>
        public float? RemainingTimeFraction { get; }
    }

    /// <summary>
    /// The self-destruct timer's slider: Score from 0 to 1 picks one of the intervals.
    /// </summary>
    public class TimerScore
    {
        private static readonly int[] Intervals = {1, 5, 10, 30, 60, 6 * 60, 12 * 60, 24 * 60, 7 * 24 * 60};
        private float score;

        public float Score
        {
            get => score;
            set => score = Math.Max(0, Math.Min(1, value));
        }

        public int IntervalMinutes => Intervals[(int) Math.Round(score * (Intervals.Length - 1))];

        public string IntervalText
        {
            get
            {
                var minutes = IntervalMinutes;
                if (minutes < 60)
                {
                    return "TimerMinutesXXX".TrXXX("XXX min", minutes.ToString(CultureInfo.CurrentCulture));
                }
                if (minutes < 24 * 60)
                {
                    return "TimerHoursXXX".TrXXX("XXX h", (minutes / 60).ToString(CultureInfo.CurrentCulture));
                }
                return "TimerDaysXXX".TrXXX("XXX d", (minutes / (24 * 60)).ToString(CultureInfo.CurrentCulture));
            }
        }
    }

    /// <summary>
    /// How far a blob transfer has got.
    /// </summary>
    public class TransferProgress
    {
        public TransferProgress(StorageTransferStatus status, float fraction)
        {
            Status = status;
            Fraction = fraction;
        }

        public StorageTransferStatus Status { get; }
        public float Fraction { get; }
    }

    /// <summary>
    /// One conversation: its messages, what is being written and sending.
    /// </summary>
    public interface IConversation : IDisposable
    {
        Conversation Conversation { get; }
        GalleryCache GalleryCache { get; }
        string MessageText { set; }
        int MinutesToDestroy { set; }
        void AddAttachments(IEnumerable<IAttachment> attachments);
        void RemoveAttachments(IEnumerable<IAttachment> attachments);
        void Send();
        void RetrySend();
        void SendSticker(string stickerKey);
        void SendGif(string url);
        void SelfDestructMessage(string messageId, int minutes);
        void AddContacts(string[] contactIds);
        void RetractSentMessages(bool? all);
        void DisplayProtectedMessage(ChatMessage message);
        ProtectionStatus GetProtectionStatus(ChatMessage message);
        bool IsMessageFromMe(ChatMessage message);
        ChatContact LookupContact(ConversationParticipant participant);
        ChatContact LookupContactByHash(string publicKeyHash);
        Task<Stream> GetImage(ChatMessageAttachment attachment);
        Task<Stream> GetThumbnail(ChatMessageAttachment attachment);
        Task<Stream> GetThumbnail(GalleryItem galleryItem);
        void PerformStandardAction(string action);
    }

    /// <summary>
    /// One conversation of the storage, kept current by sync. A message written here is kept at
    /// once and goes to each participant as a record encrypted with the conversation's key; the
    /// others' messages come in at sync. Self-destruct messages are erased when their time, counted
    /// from sending, runs out.
    /// </summary>
    public class ConversationVM : IConversation
    {
        private readonly string conversationId;
        private readonly SyncManager sync;
        private readonly AccountManager accountManager;
        private readonly Subject<IEnumerable<ItemUpdate>> whenMessagesChanged = new Subject<IEnumerable<ItemUpdate>>();
        private readonly IDisposable subscription;
        private readonly List<IAttachment> attachments = new List<IAttachment>();
        private string messageText;
        private int minutesToDestroy;

        public ConversationVM(string conversationId, SyncManager sync, AccountManager accountManager)
        {
            this.conversationId = conversationId;
            this.sync = sync;
            this.accountManager = accountManager;
            subscription = sync.WhenMessagesChanged.Where(x => x.ConversationId == conversationId)
                .Subscribe(x => whenMessagesChanged.OnNext(new[] {x.Update}));
        }

        private Account Account => accountManager.CurrentAccount;

        public Conversation Conversation => sync.Storage.GetConversation(conversationId, true);
        public GalleryCache GalleryCache { get; } = new GalleryCache();

        /// <summary>
        /// The conversation's messages with an attachment, oldest first.
        /// </summary>
        public IEnumerable<ChatMessageData> ConversationAttachments =>
            Conversation?.Messages.Where(x => x.Attachment != null).OrderBy(x => x.Created) ?? Enumerable.Empty<ChatMessageData>();
        public IObservable<IEnumerable<ItemUpdate>> WhenMessagesChanged => whenMessagesChanged;

        /// <summary>
        /// The messages as the screen shows them, oldest first: each day's first one with its
        /// date, each sender's run with the picture on its first message.
        /// </summary>
        public List<ChatMessage> Messages
        {
            get
            {
                var messages = Conversation?.Messages.OrderBy(x => x.Created).ToList() ?? new List<ChatMessageData>();
                return messages.Select((x, i) =>
                {
                    var day = x.Created.ToLocalTime().Date;
                    var header = i == 0 || messages[i - 1].Created.ToLocalTime().Date != day ? day.ToString("D", CultureInfo.CurrentCulture) : null;
                    var firstOfRun = header != null || messages[i - 1].SenderPubHash != x.SenderPubHash;
                    return new ChatMessage(x, x.EventId == 0 ? MessageStatus.Sending : MessageStatus.Sent, firstOfRun, header);
                }).ToList();
            }
        }

        /// <summary>
        /// The text being written, kept as the conversation's draft until it is sent.
        /// </summary>
        public string MessageText
        {
            set
            {
                messageText = value;
                sync.Storage.SetMessageDraft(conversationId, value);
            }
        }

        /// <summary>
        /// The self-destruct time of the messages sent from now on; zero for none.
        /// </summary>
        public int MinutesToDestroy
        {
            set => minutesToDestroy = value;
        }

        public void Refresh()
        {
            sync.Sync().Subscribe(_ => { }, e => { });
        }

        /// <summary>
        /// The user has seen the conversation: none of its messages counts as new any more.
        /// </summary>
        public void MarkRead()
        {
            var conversation = sync.Storage.GetConversation(conversationId);
            if (conversation != null && conversation.NumberOfNewMessages > 0)
            {
                conversation.NumberOfNewMessages = 0;
                sync.Storage.StoreConversation(conversation);
            }
        }

        /// <summary>
        /// Stars the attachment in the gallery, or takes its star off; one not in the gallery yet
        /// is kept there, starred.
        /// </summary>
        public void FavoriteMedia(ChatMessageAttachment attachment)
        {
            var item = sync.Storage.GetGalleryItem(attachment.Id);
            if (item != null)
            {
                sync.Storage.UpdateFavorite(item.Id, !item.IsFavorite);
            }
            else
            {
                MediaVM.AddToGallery(sync, ConversationAttachments.First(x => x.Attachment.Id == attachment.Id), true);
            }
        }

        /// <summary>
        /// The attachments to send with the next message.
        /// </summary>
        public void AddAttachments(IEnumerable<IAttachment> toSend) => attachments.AddRange(toSend.Except(attachments).ToArray());

        public void RemoveAttachments(IEnumerable<IAttachment> toKeep) => attachments.RemoveAll(toKeep.ToArray().Contains);

        /// <summary>
        /// Sends the text written and each attachment as a message of its own, its file encrypted
        /// and uploaded first; nothing is sent when there is neither.
        /// </summary>
        public async void Send()
        {
            var text = messageText?.Trim();
            var files = attachments.ToArray();
            MessageText = null;
            attachments.Clear();
            if (!string.IsNullOrEmpty(text))
            {
                SendMessage(text, null);
            }
            foreach (var file in files)
            {
                try
                {
                    SendMessage(null, await GalleryCache.Upload(file));
                }
                catch (Exception e)
                {
                    ChatApp.Instance.Platform?.Dialogs.MessageDialog("Error".Tr("Error"), e.Message).Subscribe();
                }
            }
        }

        /// <summary>
        /// Keeps the message and sends it to the participants.
        /// </summary>
        private void SendMessage(string text, ChatMessageAttachment attachment)
        {
            var message = new ChatMessageData
            {
                Id = Guid.NewGuid().ToString("N"),
                SenderPubHash = Account.PublicKeyHash,
                Text = text,
                Created = DateTime.UtcNow,
                MinutesToDestroy = minutesToDestroy,
                Attachment = attachment
            };
            sync.AddMessage(Account, conversationId, message);
            var data = new JObject
            {
                ["id"] = message.Id, ["conversationId"] = conversationId, ["text"] = text, ["created"] = message.Created,
                ["sender"] = message.SenderPubHash, ["minutesToDestroy"] = minutesToDestroy,
                ["attachment"] = attachment == null ? null : JObject.FromObject(attachment)
            };
            sync.Send(sync.NewRecord(EntityType.Message, message.Id, conversationId, data.ToString(), Recipients()));
        }

        /// <summary>
        /// The emails of the conversation's participants and the user's own.
        /// </summary>
        private IEnumerable<string> Recipients()
        {
            return Conversation.ActiveParticipants.Select(x => x.Email).Where(x => x != null).Append(Account.Email);
        }

        /// <summary>
        /// Sends again what did not reach the server.
        /// </summary>
        public void RetrySend() => Refresh();

        /// <summary>
        /// Sends each attachment again as a message of its own: one that a message of the user's
        /// conversations carries, else the gallery item's. Its blob is not uploaded again; the key
        /// goes with the message.
        /// </summary>
        public void ForwardAttachments(IEnumerable<string> attachmentIds)
        {
            foreach (var id in attachmentIds)
            {
                var attachment = sync.Storage.GetConversationIds()
                    .SelectMany(x => sync.Storage.GetConversation(x, true)?.Messages ?? new List<ChatMessageData>())
                    .FirstOrDefault(x => x.Attachment?.Id == id)?.Attachment;
                var item = attachment == null ? sync.Storage.GetGalleryItem(id) : null;
                if (item != null)
                {
                    attachment = new ChatMessageAttachment {Id = item.Id, ThumbnailImageName = item.ThumbnailImageName, MediaType = item.MediaType, Key = item.Key};
                }
                if (attachment != null)
                {
                    SendMessage(null, attachment.MakeCopy());
                }
            }
        }

        public void SendSticker(string stickerKey) => SendMessage(StringExtensions.ToStickerMessage(stickerKey), null);

        /// <summary>
        /// A GIF goes as a message that is only its address.
        /// </summary>
        public void SendGif(string url) => SendMessage(url, null);

        /// <summary>
        /// Gives a sent message a self-destruct time, counted from now, on every participant's device.
        /// </summary>
        public void SelfDestructMessage(string messageId, int minutes)
        {
            UpdateMessages(new[] {messageId}, new JObject {["minutesToDestroy"] = minutes});
        }

        /// <summary>
        /// Adds the contacts to the conversation: they get its key and everyone the new list.
        /// </summary>
        public void AddContacts(string[] contactIds)
        {
            var added = contactIds.Select(sync.Storage.GetContact).Where(x => !string.IsNullOrEmpty(x?.PublicKey)
                && Conversation.ActiveParticipants.All(p => p.Email != x.Email)).ToArray();
            if (added.Length > 0)
            {
                ChatApp.Instance.ContactsManager.ShareConversation(conversationId, added);
            }
        }

        /// <summary>
        /// Takes back the user's messages on every participant's device: all of them, or (false)
        /// only those nobody has opened yet.
        /// </summary>
        public void RetractSentMessages(bool? all)
        {
            var mine = Conversation.Messages.Where(x => x.SenderPubHash == Account.PublicKeyHash && (all != false || x.OpenedBy == null || x.OpenedBy.Count == 0));
            UpdateMessages(mine.Select(x => x.Id).ToArray(), new JObject {["retracted"] = true});
        }

        /// <summary>
        /// Tells the participants that the user opened these messages.
        /// </summary>
        public void MarkOpened(IEnumerable<ChatMessage> messages)
        {
            var unread = messages.Where(x => !IsMessageFromMe(x) && x.Data.OpenedBy?.Any(o => o.PublicKeyHash == Account.PublicKeyHash) != true)
                .Select(x => x.Data.Id).ToArray();
            if (unread.Length > 0)
            {
                UpdateMessages(unread, new JObject {["openedBy"] = Account.PublicKeyHash});
            }
        }

        /// <summary>
        /// Deletes the message from the user's devices; the others keep theirs.
        /// </summary>
        public void DeleteMessage(string messageId)
        {
            UpdateMessages(new[] {messageId}, new JObject {["retracted"] = true}, new[] {Account.Email});
        }

        private void UpdateMessages(string[] messageIds, JObject update, IEnumerable<string> recipients = null)
        {
            if (messageIds.Length == 0)
            {
                return;
            }
            update["conversationId"] = conversationId;
            update["messageIds"] = new JArray(messageIds);
            sync.UpdateMessages(conversationId, update);
            sync.Send(sync.NewRecord(EntityType.MessageUpdate, messageIds[0], conversationId, update.ToString(), recipients ?? Recipients()));
        }

        /// <summary>
        /// A self-destruct message counts down from when it was sent, so showing it changes nothing.
        /// </summary>
        public void DisplayProtectedMessage(ChatMessage message)
        {
        }

        /// <summary>
        /// A self-destruct message is readable with the part of its time still left; others are plain.
        /// </summary>
        public ProtectionStatus GetProtectionStatus(ChatMessage message)
        {
            if (message.Data.MinutesToDestroy <= 0)
            {
                return new ProtectionStatus(ProtectionState.Decrypted, true, null, null);
            }
            var left = TimeSpan.FromTicks(Math.Max(0, message.Data.Created.AddMinutes(message.Data.MinutesToDestroy).Ticks - DateTime.UtcNow.Ticks));
            var text = left.TotalMinutes >= 1
                ? "TimeLeftMinutesXXX".TrXXX("XXX min", ((int) Math.Ceiling(left.TotalMinutes)).ToString(CultureInfo.CurrentCulture))
                : "TimeLeftSecondsXXX".TrXXX("XXX s", ((int) left.TotalSeconds).ToString(CultureInfo.CurrentCulture));
            return new ProtectionStatus(ProtectionState.DecryptedSelfDestruct, true, text, (float) (left.TotalMinutes / message.Data.MinutesToDestroy));
        }

        public bool IsMessageFromMe(ChatMessage message) => message.SenderPubHash == Account.PublicKeyHash;

        /// <summary>
        /// The participant's contact; someone the user has not as a contact, by the name the
        /// conversation gives.
        /// </summary>
        public ChatContact LookupContact(ConversationParticipant participant)
        {
            return participant.LookupContact(sync.Storage) ?? new ChatContact
            {
                Id = participant.PublicKeyHash, FullName = participant.DisplayName, Email = participant.Email, Status = ContactStatus.Registered
            };
        }

        public ChatContact LookupContactByHash(string publicKeyHash)
        {
            if (publicKeyHash == Account.PublicKeyHash)
            {
                return Account.AsChatContact(sync.Storage.Profile);
            }
            var participant = Conversation?.Participants.FirstOrDefault(x => x.PublicKeyHash == publicKeyHash)
                              ?? new ConversationParticipant {PublicKeyHash = publicKeyHash};
            return LookupContact(participant);
        }

        public Task<Stream> GetImage(ChatMessageAttachment attachment) => GalleryCache.GetImage(attachment);
        public Task<Stream> GetThumbnail(ChatMessageAttachment attachment) => GalleryCache.GetThumbnail(attachment);
        public Task<Stream> GetThumbnail(GalleryItem galleryItem) => GalleryCache.GetImage(new ChatMessageAttachment {Id = galleryItem.Id, Key = galleryItem.Key});

        /// <summary>
        /// The actions of the app's own inline messages; none of them asks anything of a conversation.
        /// </summary>
        public void PerformStandardAction(string action)
        {
        }

        public void Dispose()
        {
            subscription.Dispose();
        }
    }

    /// <summary>
    /// The list of conversations.
    /// </summary>
    public interface IConversations
    {
        int NumberOfNewMessages { get; }
        IObservable<IEnumerable<ItemUpdate>> WhenConversationsChanged { get; }
        IEnumerable<Conversation> GetConversations();
        ConversationExtra GetConversationExtra(string conversationId);
        void DeleteConversation(string conversationId);
        IObservable<Unit> ForceSync();
        ChatContact LookupContact(ConversationParticipant participant);
    }

    /// <summary>
    /// The conversations in the user's storage, newest first, kept current by sync.
    /// </summary>
    public class ConversationsVM : IConversations
    {
        private readonly SyncManager sync;

        public ConversationsVM(SyncManager sync)
        {
            this.sync = sync;
        }

        public int NumberOfNewMessages => sync.Storage.NumberOfNewMessages;
        public IObservable<IEnumerable<ItemUpdate>> WhenConversationsChanged => sync.WhenConversationsChanged;

        public IEnumerable<Conversation> GetConversations()
        {
            return sync.Storage.GetAllConversations().OrderByDescending(x => x.TimeStamp);
        }

        public ConversationExtra GetConversationExtra(string conversationId) => sync.Storage.GetConversationExtra(conversationId);

        /// <summary>
        /// Leaves the conversation.
        /// </summary>
        public void DeleteConversation(string conversationId)
        {
            ChatApp.Instance.ContactsManager.LeaveConversation(conversationId);
        }

        public IObservable<Unit> ForceSync() => sync.Sync();

        public ChatContact LookupContact(ConversationParticipant participant) => participant.LookupContact(sync.Storage);
    }

    /// <summary>
    /// One attachment or gallery item opened full screen.
    /// </summary>
    public interface IMedia
    {
        ChatMessageAttachment Attachment { get; }
        ChatMessageData AsChatMessageData { get; }
        GalleryCache GalleryCache { get; }
        bool IsFavorite { get; }
        bool IsSaveEnabled { get; }
        IObservable<Unit> WhenMediaRemoved { get; }
        void SetGalleryItem(GalleryItem galleryItem);
        void SetMessage(ChatMessageData message);

        /// <summary>
        /// The download's progress (0 to 1), completing once the media is here.
        /// </summary>
        IObservable<float> DownloadMedia();

        void SaveToGallery();
        void Delete(ConversationVM conversation);
    }
}
