using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Contacts;

namespace CalraRen.Chat.UI.Search
{
    public enum SearchCategory
    {
        All,
        Contact,
        Native
    }

    public class ContactSearchResult
    {
        public string ContactId { get; set; }
        public string SearchText { get; set; }
        public bool IsEnterpriseContact { get; set; }
    }

    public class NativeContactSearchResult
    {
        public NativeContact NativeContact { get; set; }
        public string SearchText { get; set; }
        public bool IsInvited { get; set; }
    }

    /// <summary>
    /// What a search found, by kind.
    /// </summary>
    public class SearchResults
    {
        public List<ContactSearchResult> Contacts { get; } = new List<ContactSearchResult>();
        public List<MessageSearchResult> Messages { get; } = new List<MessageSearchResult>();
        public List<NativeContactSearchResult> NativeContacts { get; } = new List<NativeContactSearchResult>();
    }

    /// <summary>
    /// Searches contacts, address-book contacts and messages as the user types.
    /// </summary>
    public interface ISearch
    {
        string SearchText { get; set; }
        bool IsInSearchMode { get; set; }
        IObservable<SearchResults> WhenSearchResultsChanged { get; }

        /// <summary>
        /// Messages found after the first results, one at a time.
        /// </summary>
        IObservable<MessageSearchResult> WhenSearchMessagesAdded { get; }

        void Reload();
        void ForceLoadContacts();
        void Delete(string contactId);
        void Invite(NativeContactSearchResult result);
        BaseContact LookupContactById(string contactId);

        /// <summary>
        /// The id of the stored contact with the address-book contact's email; null when none.
        /// </summary>
        string LookupContactIdByEmail(NativeContact contact);
    }

    /// <summary>
    /// Searches the signed-in user's contacts and messages and the address book: All takes the
    /// three, Contact the contacts, Native the address book. Outside search mode every contact of
    /// the category is listed; in search mode an empty text finds nothing.
    /// </summary>
    public class SearchVM : ISearch
    {
        private readonly SearchCategory category;
        private readonly SyncManager sync;
        private readonly ContactsManager contactsManager;
        private readonly Subject<SearchResults> whenSearchResultsChanged = new Subject<SearchResults>();
        private NativeContact[] nativeContacts;
        private string searchText = "";

        public SearchVM(SearchCategory category, SyncManager sync, ContactsManager contactsManager)
        {
            this.category = category;
            this.sync = sync;
            this.contactsManager = contactsManager;
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value ?? "";
                Reload();
            }
        }

        public bool IsInSearchMode { get; set; }
        public IObservable<SearchResults> WhenSearchResultsChanged => whenSearchResultsChanged;
        public IObservable<MessageSearchResult> WhenSearchMessagesAdded => Observable.Never<MessageSearchResult>();

        public void Reload()
        {
            var text = searchText;
            var results = new SearchResults();
            if (!IsInSearchMode || text != "")
            {
                if (category != SearchCategory.Native)
                {
                    results.Contacts.AddRange(Find(sync.Storage.GetAllContacts().AllContacts, text).Select(x =>
                        new ContactSearchResult {ContactId = x.Id, SearchText = text, IsEnterpriseContact = x.IsEnterpriseContact}));
                }
                if (category == SearchCategory.All && text != "")
                {
                    results.Messages.AddRange(sync.Storage.OpenMessagesForSearch().Where(x => Has(x.Text, text)).Select(x =>
                    {
                        x.SearchText = text;
                        return x;
                    }));
                }
                if (category != SearchCategory.Contact)
                {
                    nativeContacts ??= (ChatApp.Instance.Platform as IPlatformContacts)?.GetNativeContacts() ?? new NativeContact[0];
                    results.NativeContacts.AddRange(Find(nativeContacts, text).Select(x =>
                        new NativeContactSearchResult {NativeContact = x, SearchText = text, IsInvited = LookupContactIdByEmail(x) != null}));
                }
            }
            whenSearchResultsChanged.OnNext(results);
        }

        /// <summary>
        /// The contacts whose name or email holds the text, A to Z.
        /// </summary>
        private static IEnumerable<T> Find<T>(IEnumerable<T> contacts, string text) where T : BaseContact =>
            contacts.Where(x => Has(x.DisplayName, text) || Has(x.Email, text)).OrderBy(x => x.DisplayName, StringComparer.CurrentCultureIgnoreCase);

        private static bool Has(string value, string text) => (value ?? "").IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;

        /// <summary>
        /// Reads the address book again, as when the permission to read it was just granted.
        /// </summary>
        public void ForceLoadContacts()
        {
            nativeContacts = null;
            Reload();
        }

        /// <summary>
        /// Deletes the contact through the server; the results follow once it is gone.
        /// </summary>
        public void Delete(string contactId)
        {
            var work = contactsManager.DeleteContact(contactId);
            ContactsVM.Run(work);
            work.ContinueWith(_ => Reload(), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public void Invite(NativeContactSearchResult result)
        {
            if (result.NativeContact.Email != null)
            {
                contactsManager.Invite(result.NativeContact);
                result.IsInvited = true;
            }
        }

        public BaseContact LookupContactById(string contactId) => sync.Storage.GetContact(contactId);

        public string LookupContactIdByEmail(NativeContact contact) =>
            contact.Email == null ? null : sync.Storage.GetContactIdByEmailHash(EvdavanCrypto.HashSha256(contact.Email.ToLowerInvariant()));
    }
}
