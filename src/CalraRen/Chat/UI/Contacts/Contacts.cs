using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Chat.Contacts;
using CalraRen.Chat.Utils;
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

        public IEnumerable<IGrouping<string, string>> GetContacts(string filter)
        {
            var contacts = SelectedFilter == EnterpriseFilter
                ? sync.Storage.GetEnterpriseContacts()
                : sync.Storage.GetAllContacts().AllContacts;
            return Grouped(contacts, filter);
        }

        /// <summary>
        /// The ids of the contacts whose name or email holds the text, A to Z under their name's
        /// first letter ("#" for anything else, last).
        /// </summary>
        internal static IEnumerable<IGrouping<string, string>> Grouped(IEnumerable<BaseContact> contacts, string filter)
        {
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
            Run(contactsManager.DeleteContact(contactId));
        }

        public void ReInvite(ChatContact contact)
        {
            Run(contactsManager.Invite(contact.Email, contact.FullName, contact.Phone, contact.Id));
        }

        /// <summary>
        /// The server's work goes on in the background; its failure shows as the app's errors.
        /// </summary>
        internal static void Run(System.Threading.Tasks.Task work)
        {
            work.ContinueWith(x => ChatApp.Instance.Platform?.Dialogs.MessageDialog("Error".Tr("Error"), x.Exception.GetBaseException().Message)
                .Subscribe(), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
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
        /// How many of these contacts can be invited (they have an email).
        /// </summary>
        int InvitableCount(IEnumerable<string> contactIds);

        void Invite(string contactId);
        void InviteAll();
        void InviteSelected(string[] contactIds);
    }

    /// <summary>
    /// The device's address book; inviting one of its contacts invites its email.
    /// </summary>
    public class NativeContactsVM : INativeContacts
    {
        private readonly NativeContact[] contacts;
        private readonly ContactsManager contactsManager;

        public NativeContactsVM(NativeContact[] contacts, ContactsManager contactsManager)
        {
            this.contacts = contacts;
            this.contactsManager = contactsManager;
        }

        public IEnumerable<IGrouping<string, string>> GetContacts(string filter) => ContactsVM.Grouped(contacts, filter);
        public NativeContact GetContactById(string contactId) => contacts.FirstOrDefault(x => x.Id == contactId);
        public int InvitableCount(IEnumerable<string> contactIds) => contactIds.Count(x => GetContactById(x)?.Email != null);
        public void Invite(string contactId) => InviteSelected(new[] {contactId});
        public void InviteAll() => InviteSelected(contacts.Select(x => x.Id).ToArray());

        public void InviteSelected(string[] contactIds)
        {
            foreach (var contact in contactIds.Select(GetContactById).Where(x => x?.Email != null))
            {
                contactsManager.Invite(contact);
            }
        }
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

    /// <summary>
    /// A new contact, or one of the user's contacts, being edited. Saving a new one invites its
    /// email through the server; saving a stored one keeps its name and phone.
    /// </summary>
    public class ContactVM : IContactEdit
    {
        private readonly ChatContact contact;
        private readonly ContactsManager contactsManager;
        private readonly IDialogs dialogs;

        private ContactVM(ChatContact contact, ContactsManager contactsManager, IDialogs dialogs)
        {
            this.contact = contact;
            this.contactsManager = contactsManager;
            this.dialogs = dialogs;
            Name = contact?.FullName;
            Email = contact?.Email;
            PhoneRegion = PhoneRegions.FirstOrDefault(x => contact?.Phone != null && contact.Phone.StartsWith("+" + x.RegionPrefix))
                          ?? PhoneRegions.FirstOrDefault(x => x.CountryCode == Region.DefaultCountryCode) ?? PhoneRegions[0];
            PhoneNumber = contact?.Phone?.Substring(PhoneRegion.RegionPrefix.Length + 1);
        }

        public static IContactEdit CreateNew(AccountManager accountManager, ContactsManager contactsManager, IDialogs dialogs)
        {
            return new ContactVM(null, contactsManager, dialogs);
        }

        public static IContactEdit CreateNew(ChatContact contact, AccountManager accountManager,
            ContactsManager contactsManager, IDialogs dialogs)
        {
            return new ContactVM(contact, contactsManager, dialogs);
        }

        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public PhoneRegion PhoneRegion { get; set; }
        public PhoneRegion[] PhoneRegions => PhoneRegion.All;

        public bool Invite()
        {
            var email = Email?.Trim();
            if (contact == null && !email.IsEmail())
            {
                dialogs.MessageDialog("Error".Tr("Error"), "Email_invalidError".Tr("Please enter a valid email address.")).Subscribe();
                return false;
            }
            var name = string.IsNullOrWhiteSpace(Name) ? null : Name.Trim();
            var phone = PhoneRegion.FullNumber(PhoneNumber);
            ContactsVM.Run(contact == null ? contactsManager.Invite(email, name, phone) : contactsManager.SaveContact(contact.Id, name, phone));
            return true;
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

    /// <summary>
    /// A contact's profile, kept current by sync.
    /// </summary>
    public class ContactProfileVM : IContactProfile
    {
        private readonly SyncManager sync;
        private readonly ContactsManager contactsManager;
        private readonly Subject<Unit> whenUpdated = new Subject<Unit>();
        private readonly IDisposable subscription;
        private ConversationVM conversationVm;

        public ContactProfileVM(ChatContact contact, SyncManager sync, ContactsManager contactsManager)
        {
            ChatContact = contact;
            this.sync = sync;
            this.contactsManager = contactsManager;
            subscription = sync.WhenContactsChanged.Where(x => x.Any(u => u.Id == contact.Id)).Subscribe(_ =>
            {
                ChatContact = sync.Storage.GetContact(contact.Id) ?? ChatContact;
                whenUpdated.OnNext(Unit.Default);
            });
        }

        public ChatContact ChatContact { get; private set; }

        /// <summary>
        /// The conversation with the contact alone; null while there is none.
        /// </summary>
        public IConversation ConversationVm => conversationVm ??= sync.Storage.GetConversationForContacts(new[] {ChatContact.Id}, false) is Conversation c
            ? ViewModelFactory.CreateConversationVM(c.Id)
            : null;

        /// <summary>
        /// The pictures and videos of that conversation, oldest first.
        /// </summary>
        public IEnumerable<IMedia> Attachments => (ConversationVm as ConversationVM)?.ConversationAttachments.Select(x =>
        {
            var media = ViewModelFactory.CreateMediaVM();
            media.SetMessage(x);
            return media;
        }) ?? Enumerable.Empty<IMedia>();

        public IObservable<Unit> WhenAttachmentsLoaded => Observable.Return(Unit.Default);
        public IObservable<Unit> WhenUpdated => whenUpdated;

        public void DeleteContact()
        {
            ContactsVM.Run(contactsManager.DeleteContact(ChatContact.Id));
        }

        /// <summary>
        /// Sends the invitation again.
        /// </summary>
        public void UpdateContact()
        {
            ContactsVM.Run(contactsManager.Invite(ChatContact.Email, ChatContact.FullName, ChatContact.Phone, ChatContact.Id));
        }

        /// <summary>
        /// Takes back the user's messages in the conversation with this contact, if there is one.
        /// </summary>
        public void RetractSentMessages(bool all)
        {
            var conversation = sync.Storage.GetConversationForContacts(new[] {ChatContact.Id}, false);
            if (conversation == null)
            {
                return;
            }
            using (var conversationVm = ViewModelFactory.CreateConversationVM(conversation.Id))
            {
                conversationVm.RetractSentMessages(all);
            }
        }

        public void Dispose()
        {
            subscription.Dispose();
            conversationVm?.Dispose();
        }
    }
}
