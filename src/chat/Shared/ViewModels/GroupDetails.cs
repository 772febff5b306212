using System;
using System.Collections.Generic;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;

namespace chat.Shared.ViewModels
{
    /// <summary>
    /// Someone in a group conversation, who can be invited as a contact or removed.
    /// </summary>
    public class GroupConversationParticipant
    {
        public GroupConversationParticipant(ConversationParticipant participant)
        {
            ConversationParticipant = participant;
        }

        public ConversationParticipant ConversationParticipant { get; }
        public bool CanInvite => throw new NotImplementedException();
        public IObservable<bool> WhenCanInvite => throw new NotImplementedException();

        public void Invite()
        {
            throw new NotImplementedException();
        }

        public void RemoveFromGroup()
        {
            throw new NotImplementedException();
        }
    }

    public interface IGroupDetails
    {
        IConversation ConversationVm { get; }
        IList<GroupConversationParticipant> PeopleInGroup { get; }
    }
}
