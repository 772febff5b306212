using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using CalraRen.Chat;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Contacts;

namespace chat.Shared.ViewModels
{
    /// <summary>
    /// Someone in a group conversation, who can be invited as a contact or removed.
    /// </summary>
    public class GroupConversationParticipant
    {
        private readonly string conversationId;

        public GroupConversationParticipant(string conversationId, ConversationParticipant participant)
        {
            this.conversationId = conversationId;
            ConversationParticipant = participant;
        }

        public ConversationParticipant ConversationParticipant { get; }

        /// <summary>
        /// True while the user has this member neither as a contact nor as someone invited.
        /// </summary>
        public bool CanInvite
        {
            get
            {
                var storage = ChatApp.Instance.Sync.Storage;
                var email = ConversationParticipant.Email;
                return !string.IsNullOrEmpty(email) && ConversationParticipant.LookupContact(storage) == null
                       && storage.GetContactIdByEmailHash(EvdavanCrypto.HashSha256(email.ToLowerInvariant())) == null;
            }
        }

        /// <summary>
        /// CanInvite again each time the user's contacts change, as after an invitation.
        /// </summary>
        public IObservable<bool> WhenCanInvite => ChatApp.Instance.Sync.WhenContactsChanged.Select(_ => CanInvite);

        /// <summary>
        /// Invites the member's email, under the name the conversation gives them.
        /// </summary>
        public void Invite()
        {
            ContactsVM.Run(ChatApp.Instance.ContactsManager.Invite(ConversationParticipant.Email, ConversationParticipant.DisplayName, null));
        }

        public void RemoveFromGroup()
        {
            ChatApp.Instance.ContactsManager.RemoveFromConversation(conversationId, ConversationParticipant);
        }
    }

    public interface IGroupDetails
    {
        IConversation ConversationVm { get; }
        IList<GroupConversationParticipant> PeopleInGroup { get; }

        /// <summary>
        /// The media shared in the conversation, oldest first.
        /// </summary>
        IList<IMedia> Attachments { get; }
    }

    /// <summary>
    /// A group conversation's members and media, read from the storage at each call.
    /// </summary>
    public class GroupDetailsVM : IGroupDetails
    {
        private readonly ConversationVM conversationVm;
        private readonly string conversationId;

        public GroupDetailsVM(ConversationVM conversationVm)
        {
            this.conversationVm = conversationVm;
            conversationId = conversationVm.Conversation.Id;
        }

        public IConversation ConversationVm => conversationVm;

        public IList<GroupConversationParticipant> PeopleInGroup =>
            (ChatApp.Instance.Sync.Storage.GetConversation(conversationId)?.ActiveParticipants ?? new ConversationParticipant[0])
            .Select(x => new GroupConversationParticipant(conversationId, x)).ToList();

        public IList<IMedia> Attachments => conversationVm.ConversationAttachments.Select(x =>
        {
            var media = ViewModelFactory.CreateMediaVM();
            media.SetMessage(x);
            return media;
        }).ToList();
    }
}
