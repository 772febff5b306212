using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Chat.Contacts;
using DraneNex.Models;

namespace CalraRen.Chat.UI.Contacts
{
    /// <summary>
    /// Which contacts a contacts list shows.
    /// </summary>
    public enum ContactSource
    {
        Chat,
        ChatContacts,
        Contacts,
        AllContacts,
        FromContactsManager,
        Invited,
        Other,
        Search
    }

    /// <summary>
    /// A list of contacts grouped under headers (ids by group), with filters.
    /// </summary>
    public interface IChatContacts
    {
        Choice<string>[] ContactFilters { get; }
        string SelectedFilter { get; set; }
        IObservable<IEnumerable<ItemUpdate>> WhenContactsChanged { get; }
        IEnumerable<IGrouping<string, string>> GetContacts(string filter);
        BaseContact GetContactById(string contactId);
        string GetConversationFor(BaseContact contact);
        void Delete(string contactId);
        void ReInvite(ChatContact contact);
    }

    /// <summary>
    /// The device's address book, to invite from.
    /// </summary>
    public interface INativeContacts
    {
        IEnumerable<IGrouping<string, string>> GetContacts(string filter);
        NativeContact GetContactById(string contactId);

        /// <summary>
        /// How many of these contacts can be invited (they have an email or phone number).
        /// </summary>
        int InvitableCount(IEnumerable<string> contactIds);

        void Invite(string contactId);
        void InviteAll();
        void InviteSelected(string[] contactIds);
    }

    /// <summary>
    /// A new or stored contact being edited.
    /// </summary>
    public interface IContactEdit
    {
        string Name { get; set; }
        string Email { get; set; }
        string PhoneNumber { get; set; }
        PhoneRegion PhoneRegion { get; set; }
        PhoneRegion[] PhoneRegions { get; }

        /// <summary>
        /// Saves the contact and invites it; false when what was entered is not enough.
        /// </summary>
        bool Invite();
    }

    public static class ContactVM
    {
        public static IContactEdit CreateNew(AccountManager accountManager, ContactsManager contactsManager, IDialogs dialogs)
        {
            throw new NotImplementedException();
        }

        public static IContactEdit CreateNew(ChatContact contact, AccountManager accountManager,
            ContactsManager contactsManager, IDialogs dialogs)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A contact's profile with the media shared in the conversation with them.
    /// </summary>
    public interface IContactProfile : IDisposable
    {
        ChatContact ChatContact { get; }
        IConversation ConversationVm { get; }
        IEnumerable<IMedia> Attachments { get; }
        IObservable<Unit> WhenAttachmentsLoaded { get; }
        IObservable<Unit> WhenUpdated { get; }
        void DeleteContact();
        void UpdateContact();
        void RetractSentMessages(bool all);
    }
}
