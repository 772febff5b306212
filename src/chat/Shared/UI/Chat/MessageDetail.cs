using System;
using System.Reactive;
using CalraRen.Chat.Model;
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

        public MessageDetailVM(ChatMessage message)
        {
            this.message = message;
        }

        public MessageRecipient[] Recipients => throw new NotImplementedException();
        public bool AllRecipientsReadMessage => throw new NotImplementedException();
        public IObservable<Unit> WhenUpdated => throw new NotImplementedException();
        public IObservable<Unit> WhenRemoved => throw new NotImplementedException();

        public void Dispose()
        {
        }
    }
}
