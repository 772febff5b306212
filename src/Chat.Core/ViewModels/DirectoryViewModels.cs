using System;
using System.Threading.Tasks;
using Chat.Core.Model;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    /// <summary>The organisation's directory: its groups and contacts, paged and searched.</summary>
    public class DirectoryViewModel : BaseViewModel
    {
        string _searchText;

        public DirectoryViewModel()
        {
            NewSearchCommand = new MvxCommand<DirectoryNavigationData>(data => throw new NotImplementedException());
            ShowDirectoryContactProfileCommand = new MvxCommand<string>(contactId => throw new NotImplementedException());
            SelectionChangedCommand = new MvxCommand<int>(userId => throw new NotImplementedException());
        }

        public string SearchText { get => _searchText; set => SetProperty(ref _searchText, value); }

        /// <summary>Takes where to search (DirectoryNavigationData).</summary>
        public IMvxCommand NewSearchCommand { get; }

        /// <summary>Takes the directory contact's id.</summary>
        public IMvxCommand ShowDirectoryContactProfileCommand { get; }

        /// <summary>Takes the user id of the contact whose selection changes.</summary>
        public IMvxCommand SelectionChangedCommand { get; }
    }

    /// <summary>Picks contacts from the user's contacts, loaded a page at a time.</summary>
    public abstract class BaseContactsPickerViewModel : BaseViewModel
    {
        string _filterBy;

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
        public bool IsContactSelected(Contact contact)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>The list of screens the app's settings lead to.</summary>
    public class SettingsViewModel : BaseViewModel
    {
    }
}
