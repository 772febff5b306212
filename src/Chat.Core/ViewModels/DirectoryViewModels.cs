using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Chat.Core.Model;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    /// <summary>The organisation's directory: its groups and contacts, paged and searched.</summary>
    public class DirectoryViewModel : BaseViewModel
    {
        string _searchText;
        bool _hasSelection;

        public DirectoryViewModel()
        {
            NewSearchCommand = new MvxCommand<DirectoryNavigationData>(data => throw new NotImplementedException());
            ShowDirectoryContactProfileCommand = new MvxCommand<string>(contactId => throw new NotImplementedException());
            SelectionChangedCommand = new MvxCommand<int>(userId => throw new NotImplementedException());
            StartChatCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public string SearchText { get => _searchText; set => SetProperty(ref _searchText, value); }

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

        /// <summary>A chat with the picked contacts.</summary>
        public IMvxCommand StartChatCommand { get; }
    }

    /// <summary>Picks contacts from the user's contacts, loaded a page at a time.</summary>
    public abstract class BaseContactsPickerViewModel : BaseViewModel
    {
        string _filterBy;

        public ObservableCollection<Contact> Contacts { get; } = new ObservableCollection<Contact>();
        public bool AllContactsAreLoaded { get; protected set; }
        public string FilterBy { get => _filterBy; set => SetProperty(ref _filterBy, value); }

        /// <summary>Loads the next page of contacts that match the filter (from the start when reset); true when some came.</summary>
        public Task<bool> LoadFilteredLocalContacts(string filter, bool reset)
        {
            throw new NotImplementedException();
        }
    }

    public class ContactsPickerViewModel : BaseContactsPickerViewModel
    {
        public ContactsPickerViewModel()
        {
            SelectContactCommand = new MvxCommand<Contact>(contact => throw new NotImplementedException());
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
