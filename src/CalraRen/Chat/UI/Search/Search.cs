using System;
using System.Collections.Generic;
using CalraRen.Chat.Model;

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
}
