using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chat.Core.ViewModels
{
    /// <summary>
    /// The organisation's directory: its groups and contacts, or a group's members, searched by name or email, a page
    /// at a time. Picked contacts stay picked across searches, for a chat with them.
    /// </summary>
    public class DirectoryViewModel : BaseViewModel
    {
        readonly Dictionary<int, Contact> _selected = new Dictionary<int, Contact>();
        string _searchText;
        bool _hasSelection;
        string _groupId;
        int _search;
        int _pending;

        public DirectoryViewModel()
        {
            NewSearchCommand = new MvxCommand<DirectoryNavigationData>(async data =>
            {
                _groupId = data.GroupId;
                _searchText = data.SearchText;
                RaisePropertyChanged(nameof(SearchText));
                await Load(true);
            });
            ShowDirectoryContactProfileCommand = new MvxCommand<string>(contactId =>
            {
                var contact = Entries.OfType<DirectoryContact>().First(c => c.eb_contact_id == contactId);
                Mvx.Resolve<IDialogService>().Show($"Email: {contact.Email}\nPhone: {contact.Phone ?? "none"}", contact.Name);
            });
            SelectionChangedCommand = new MvxCommand<int>(userId =>
            {
                if (!_selected.Remove(userId))
                    _selected.Add(userId, new Contact { UserId = userId, Name = Entries.OfType<DirectoryContact>().First(c => c.SmId == userId).Name, IsRegisteredUser = true });
                HasSelection = _selected.Count > 0;
                // The row is put back, so that the list shows its new mark.
                for (var i = 0; i < Entries.Count; i++)
                    if (Entries[i] is DirectoryContact contact && contact.SmId == userId)
                    {
                        contact.IsSelected = _selected.ContainsKey(userId);
                        Entries[i] = contact;
                    }
            });
            StartChatCommand = new MvxCommand(() =>
            {
                ShowViewModel<ChatViewModel>(new { contacts = JsonConvert.SerializeObject(_selected.Values) });
                foreach (var userId in _selected.Keys.ToList())
                    SelectionChangedCommand.Execute(userId);
            });
        }

        public override async void Start()
        {
            base.Start();
            await Load(true);
        }

        /// <summary>Each change searches again, in the group shown.</summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if ((value ?? "") == (_searchText ?? ""))
                    return;
                SetProperty(ref _searchText, value);
                Load(true);
            }
        }

        /// <summary>Groups and contacts, then a loading row while the next page comes, or the end-of-data row.</summary>
        public ObservableCollection<DirectoryEntry> Entries { get; } = new ObservableCollection<DirectoryEntry>();

        /// <summary>True while some contact is picked.</summary>
        public bool HasSelection { get => _hasSelection; set => SetProperty(ref _hasSelection, value); }

        /// <summary>Takes where to search (DirectoryNavigationData).</summary>
        public IMvxCommand NewSearchCommand { get; }

        /// <summary>Takes the directory contact's id.</summary>
        public IMvxCommand ShowDirectoryContactProfileCommand { get; }

        /// <summary>Takes the user id of the contact whose selection changes.</summary>
        public IMvxCommand SelectionChangedCommand { get; }

        /// <summary>A new chat with the picked contacts, which its first message starts; the picks are cleared.</summary>
        public IMvxCommand StartChatCommand { get; }

        /// <summary>The loading row came into sight: the next page comes.</summary>
        public Task LoadMore()
        {
            return _pending > 0 || !(Entries.LastOrDefault() is DirectoryLoading) ? Task.CompletedTask : Load(false);
        }

        /// <summary>The next page, or the first of a new search; a page of a search that another replaced is dropped.</summary>
        Task Load(bool fresh) => Call(async () =>
        {
            if (fresh)
            {
                _search++;
                Entries.Clear();
                Entries.Add(new DirectoryLoading());
            }
            var search = _search;
            _pending++;
            JObject page;
            try
            {
                page = await ApiClient.Post("directory", new { groupId = _groupId, search = SearchText, offset = Entries.Count - 1 });
            }
            finally
            {
                _pending--;
            }
            if (search != _search)
                return;
            Entries.RemoveAt(Entries.Count - 1);
            foreach (var entry in page["entries"])
                Entries.Add((string)entry["kind"] == "group"
                    ? new DirectoryGroup { group_id = (string)entry["id"], Name = (string)entry["name"] }
                    : (DirectoryEntry)new DirectoryContact
                    {
                        eb_contact_id = (string)entry["id"], SmId = (int)entry["userId"], Name = (string)entry["name"], IsRegisteredUser = true,
                        Email = (string)entry["email"], Phone = (string)entry["phone"], IsSelected = _selected.ContainsKey((int)entry["userId"]),
                    });
            Entries.Add((bool)page["more"] ? new DirectoryLoading() : (DirectoryEntry)new DirectoryEndOfData());
        }, "Directory");
    }

    /// <summary>
    /// Picks contacts from the user's contacts: the users the server names (colleagues, and those the phone book has)
    /// and the rest of the phone book, who can be invited. They are fetched once, then filtered and shown a page at a
    /// time.
    /// </summary>
    public abstract class BaseContactsPickerViewModel : BaseViewModel
    {
        const int PageSize = 20;
        string _filterBy;
        Task<List<Contact>> _all;
        bool _loading;

        public ObservableCollection<Contact> Contacts { get; } = new ObservableCollection<Contact>();
        public bool AllContactsAreLoaded { get; protected set; }
        public string FilterBy { get => _filterBy; set => SetProperty(ref _filterBy, value); }

        /// <summary>Loads the next page of contacts that match the filter (from the start when reset); true when some came.</summary>
        public async Task<bool> LoadFilteredLocalContacts(string filter, bool reset)
        {
            if (reset)
            {
                FilterBy = filter;
                Contacts.Clear();
                AllContactsAreLoaded = false;
            }
            else if (_loading)
                return false;
            _loading = true;
            List<Contact> all;
            try
            {
                // The rows being shown ask for the next page: it comes once they are done.
                await Task.Yield();
                all = await (_all ?? (_all = FetchContacts()));
            }
            catch
            {
                _all = null;
                throw;
            }
            finally
            {
                _loading = false;
            }
            var matching = all.Where(c => string.IsNullOrWhiteSpace(FilterBy) || c.Name.IndexOf(FilterBy.Trim(), StringComparison.OrdinalIgnoreCase) >= 0
                || (c.Emails ?? new List<string>()).Any(e => e.StartsWith(FilterBy.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            var page = matching.Skip(Contacts.Count).Take(PageSize).ToList();
            foreach (var contact in page)
                Contacts.Add(contact);
            AllContactsAreLoaded = Contacts.Count >= matching.Count;
            return page.Count > 0;
        }

        static async Task<List<Contact>> FetchContacts()
        {
            string Digits(string phone) => new string((phone ?? "").Where(char.IsDigit).ToArray());
            var book = await Mvx.Resolve<IDeviceService>().GetFullAddressBookData();
            var emails = book.SelectMany(c => c.emails ?? new string[0]).ToList();
            var phones = book.SelectMany(c => c.phones ?? new string[0]).ToList();
            var users = (await ApiClient.Post("contacts", new { emails, phones }))["contacts"].Select(u => new Contact
            {
                UserId = (int)u["userId"], Name = (string)u["name"], IsRegisteredUser = true,
                Emails = new List<string> { (string)u["email"] }, Phones = new List<string> { (string)u["phone"] },
            }).ToList();
            // A person of the phone book who has an account is that user.
            var invitees = book.Where(c => !users.Any(u => (c.emails ?? new string[0]).Contains(u.Emails[0], StringComparer.OrdinalIgnoreCase)
                || (c.phones ?? new string[0]).Any(p => Digits(p) == Digits(u.Phones[0]))))
                .Select(c => new Contact { Name = $"{c.first_name} {c.last_name}".Trim(), Emails = c.emails?.ToList(), Phones = c.phones?.ToList() });
            return users.Concat(invitees).OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    public class ContactsPickerViewModel : BaseContactsPickerViewModel
    {
        public ContactsPickerViewModel()
        {
            SelectContactCommand = new MvxCommand<Contact>(contact =>
            {
                if (!contact.IsRegisteredUser)
                    Mvx.Resolve<BaseContactInviteService>().Invite(contact);
                else if (IsContactSelected(contact))
                    SelectedContacts.Remove(SelectedContacts.First(c => c.UserId == contact.UserId));
                else
                    SelectedContacts.Add(contact);
            });
        }

        public ObservableCollection<Contact> SelectedContacts { get; } = new ObservableCollection<Contact>();

        /// <summary>Takes the tapped contact: picks it or leaves it, or invites one without an account.</summary>
        public IMvxCommand SelectContactCommand { get; }

        public bool IsContactSelected(Contact contact)
        {
            return SelectedContacts.Any(c => c.UserId == contact.UserId);
        }
    }

    /// <summary>The list of screens the app's settings lead to.</summary>
    public class SettingsViewModel : BaseViewModel
    {
    }
}
