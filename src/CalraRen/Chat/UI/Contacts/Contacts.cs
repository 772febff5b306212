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
    /// The user's contacts from the storage, A to Z under their first letter, kept current by sync.
    /// The filter "enterprise" keeps the contacts of the user's organisation.
    /// </summary>
    public class ContactsVM : IChatContacts
    {
        public const string AllFilter = "all";
        public const string EnterpriseFilter = "enterprise";

        private readonly SyncManager sync;
        private readonly ContactsManager contactsManager;

        public ContactsVM(SyncManager sync, ContactsManager contactsManager)
        {
            this.sync = sync;
            this.contactsManager = contactsManager;
        }

        public Choice<string>[] ContactFilters { get; } =
        {
            new Choice<string>("ContactsFilterAll".Tr("All Contacts"), AllFilter),
            new Choice<string>("ContactsFilterEnterprise".Tr("Enterprise"), EnterpriseFilter)
        };

        public string SelectedFilter { get; set; } = AllFilter;
        public IObservable<IEnumerable<ItemUpdate>> WhenContactsChanged => sync.WhenContactsChanged;

        /// <summary>
        /// The ids of the contacts whose name or email holds the text, grouped by the name's
        /// first letter ("#" for anything else).
        /// </summary>
        public IEnumerable<IGrouping<string, string>> GetContacts(string filter)
        {
            var contacts = SelectedFilter == EnterpriseFilter
                ? sync.Storage.GetEnterpriseContacts()
                : sync.Storage.GetAllContacts().AllContacts;
            return contacts
                .Where(x => string.IsNullOrEmpty(filter) || (x.DisplayName ?? "").IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0
                            || (x.Email ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(x => x.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .GroupBy(x => char.IsLetter((x.DisplayName ?? "#").FirstOrDefault()) ? x.DisplayName.Substring(0, 1).ToUpperInvariant() : "#", x => x.Id)
                .OrderBy(x => x.Key == "#" ? "\uffff" : x.Key, StringComparer.Ordinal)
                .ToArray();
        }

        public BaseContact GetContactById(string contactId) => sync.Storage.GetContact(contactId);

        public string GetConversationFor(BaseContact contact) => contactsManager.GetConversationFor(contact.Id);

        public void Delete(string contactId)
        {
            throw new NotImplementedException();
        }

        public void ReInvite(ChatContact contact)
        {
            throw new NotImplementedException();
        }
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
