using System;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Contacts;
using CalraRen.Chat.UI.Gallery;
using CalraRen.Chat.UI.Search;
using chat.Shared.Models;

namespace CalraRen.Chat
{
    /// <summary>
    /// Makes the view models of the screens, wired to the app's managers and storage.
    /// </summary>
    public static class ViewModelFactory
    {
        public static IChatContacts CreateContactsVM(ContactSource source)
        {
            throw new NotImplementedException();
        }

        public static INativeContacts CreateNativeContactsVM(NativeContact[] contacts)
        {
            throw new NotImplementedException();
        }

        public static IContactProfile CreateContactProfileVm(ChatContact contact)
        {
            throw new NotImplementedException();
        }

        public static ConversationVM CreateConversationVM(string conversationId)
        {
            throw new NotImplementedException();
        }

        public static IConversations CreateConversationsVM()
        {
            throw new NotImplementedException();
        }

        public static IGallery CreateGalleryVM()
        {
            throw new NotImplementedException();
        }

        public static IMedia CreateMediaVM()
        {
            throw new NotImplementedException();
        }

        public static IMediaUpload CreateMediaUploadVm()
        {
            throw new NotImplementedException();
        }

        public static ISearch CreateSearchVM(SearchCategory category)
        {
            throw new NotImplementedException();
        }
    }
}
