/*
 * Tracks, for one sent message, which participants have opened it. Removed participants and the
 * sender are left out. One MessageRecipient is built per participant at construction, and Show
 * fills each one's read state and status text from the message's OpenedBy list. A subscription to
 * the sync manager's changes for this message id then keeps them current. An update re-reads the
 * stored message and raises WhenUpdated; a delete empties Recipients and raises WhenRemoved.
 * Dispose ends that subscription.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat.Contacts;
using CalraRen.Chat.UI.Chat;

namespace chat.Shared.UI.Chat
{
    /// <summary>
    /// How one recipient has dealt with a message.
    /// </summary>
    public class MessageRecipient
    {
        public ConversationParticipant Participant { get; set; }
        public string StatusText { get; set; }
        public bool HasReadNotProtectedMessage { get; set; }
        public bool OpenedSelfDestructMessage { get; set; }
        public bool ShowProgress { get; set; }
        public float? RemainingTimeFraction { get; set; }
    }

    /// <summary>
    /// Who has received and read a sent message.
    /// </summary>
    public interface IMessageDetail : IDisposable
    {
        MessageRecipient[] Recipients { get; }
        bool AllRecipientsReadMessage { get; }
        IObservable<Unit> WhenUpdated { get; }
        IObservable<Unit> WhenRemoved { get; }
    }

    public class MessageDetailVM : IMessageDetail
    {
        private readonly ChatMessage message;
        private readonly Subject<Unit> whenUpdated = new Subject<Unit>();
        private readonly Subject<Unit> whenRemoved = new Subject<Unit>();
        private readonly IDisposable subscription;

        public MessageDetailVM(ChatMessage message)
        {
            this.message = message;
            var sync = ChatApp.Instance.Sync;
            // If no conversation is found, the list is empty, so there are no recipients and
            // AllRecipientsReadMessage is false.
            var participants = sync.Storage.GetConversationForMessage(message.Data.Id, false)?.Participants
                .Where(x => !x.IsRemoved && x.PublicKeyHash != message.SenderPubHash).ToArray() ?? new ConversationParticipant[0];
            Recipients = participants.Select(x => new MessageRecipient {Participant = x}).ToArray();
            // Must come after Recipients is set, because Show walks that array.
            Show(message.Data);
            subscription = sync.WhenMessagesChanged.Where(x => x.Update.Id == message.Data.Id).Subscribe(x =>
            {
                if (x.Update.Type == UpdateType.Delete)
                {
                    // Emptying the array first means any reader woken by WhenRemoved sees no
                    // recipients.
                    Recipients = new MessageRecipient[0];
                    whenRemoved.OnNext(Unit.Default);
                    return;
                }
                // Falls back to the constructor's data when storage no longer returns the message.
                Show(sync.Storage.GetMessage(message.Data.Id) ?? message.Data);
                whenUpdated.OnNext(Unit.Default);
            });
        }

        public MessageRecipient[] Recipients { get; private set; }
        /// <summary>
        /// An empty list gives false rather than the vacuous true that All alone would return.
        /// </summary>
        public bool AllRecipientsReadMessage => Recipients.Length > 0 && Recipients.All(x => x.HasReadNotProtectedMessage || x.OpenedSelfDestructMessage);
        public IObservable<Unit> WhenUpdated => whenUpdated;
        public IObservable<Unit> WhenRemoved => whenRemoved;

        /// <summary>
        /// Each recipient's read state from the message's openings.
        /// </summary>
        private void Show(ChatMessageData data)
        {
            foreach (var recipient in Recipients)
            {
                // Matches the first opening by public key hash. A null OpenedBy means nobody has
                // read it.
                var opened = data.OpenedBy?.FirstOrDefault(x => x.PublicKeyHash == recipient.Participant.PublicKeyHash);
                // Exactly one of the two flags is true once a recipient has opened the message.
                // For example, with MinutesToDestroy 5 an opening sets OpenedSelfDestructMessage,
                // and with 0 it sets HasReadNotProtectedMessage.
                recipient.HasReadNotProtectedMessage = opened != null && data.MinutesToDestroy <= 0;
                recipient.OpenedSelfDestructMessage = opened != null && data.MinutesToDestroy > 0;
                // The read time is converted to local time and shown in the general short date and
                // time pattern of the current culture.
                recipient.StatusText = opened == null
                    ? "ChatNotReadYet".Tr("Not read yet")
                    : "ChatReadAtXXX".TrXXX("Read XXX", opened.Opened.ToLocalTime().ToString("g", CultureInfo.CurrentCulture));
            }
        }

        public void Dispose()
        {
            // Only stops listening; the two subjects are not completed.
            subscription.Dispose();
        }
    }
}
