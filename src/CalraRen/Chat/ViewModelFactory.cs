/*
 * Builds the view models for each screen and passes them services read from ChatApp.Instance at
 * call time. Every call creates a new instance, so ChatApp.Instance and its managers must already
 * be set up.
 */
using System;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Gallery;
using CalraRen.Chat.UI.Search;
using chat.Shared.Models;
using chat.Shared.ViewModels;

namespace CalraRen.Chat
{
    /// <summary>
    /// Makes the view models of the screens, wired to the app's managers and storage.
    /// </summary>
    public static class ViewModelFactory
    {
        public static IChatContacts CreateContactsVM(ContactSource source)
        {
            return new ContactsVM(ChatApp.Instance.Sync, ChatApp.Instance.ContactsManager);
        }

        public static INativeContacts CreateNativeContactsVM(NativeContact[] contacts)
        {
            return new NativeContactsVM(contacts, ChatApp.Instance.ContactsManager);
        }

        public static IContactProfile CreateContactProfileVm(ChatContact contact)
        {
            return new ContactProfileVM(contact, ChatApp.Instance.Sync, ChatApp.Instance.ContactsManager);
        }

        /// <summary>
        /// Returns the concrete ConversationVM and not an interface, because CreateGroupDetailsVM
        /// takes that type.
        /// </summary>
        public static ConversationVM CreateConversationVM(string conversationId)
        {
            return new ConversationVM(conversationId, ChatApp.Instance.Sync, ChatApp.Instance.AccountManager);
        }

        /// <summary>
        /// The group details are built on an existing conversation view model rather than on an id,
        /// so both screens work from the same conversation object.
        /// </summary>
        public static IGroupDetails CreateGroupDetailsVM(ConversationVM conversationVm)
        {
            return new GroupDetailsVM(conversationVm);
        }

        public static IConversations CreateConversationsVM()
        {
            return new ConversationsVM(ChatApp.Instance.Sync);
        }

        public static IGallery CreateGalleryVM()
        {
            // The gallery is the only view model here that also receives the license manager.
            return new GalleryVM(ChatApp.Instance.Sync, ChatApp.Instance.LicenseManager);
        }

        public static IMedia CreateMediaVM()
        {
            return new MediaVM(ChatApp.Instance.Sync);
        }

        public static IMediaUpload CreateMediaUploadVm()
        {
            return new MediaUpload(ChatApp.Instance.Sync);
        }

        public static ISearch CreateSearchVM(SearchCategory category)
        {
            // The category chooses what the search view model looks in; Sync and the contacts
            // manager are what it searches through.
            return new SearchVM(category, ChatApp.Instance.Sync, ChatApp.Instance.ContactsManager);
        }
    }
}
