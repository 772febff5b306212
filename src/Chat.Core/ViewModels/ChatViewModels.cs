using System;
using System.Collections.ObjectModel;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    /// <summary>The user's conversations, and the way to the app's other screens.</summary>
    public class ThreadsViewModel : BaseViewModel
    {
        public ThreadsViewModel()
        {
            OpenThreadCommand = new MvxCommand<LastThread>(thread => throw new NotImplementedException());
            DeleteGroupCommand = new MvxCommand<LastThread[]>(threads => throw new NotImplementedException());
            NewChatCommand = new MvxCommand(() => ShowViewModel<ChatViewModel>());
            ShowDirectoryCommand = new MvxCommand(() => ShowViewModel<DirectoryViewModel>());
            ShowProfileCommand = new MvxCommand(() => ShowViewModel<ProfileViewModel>());
            ShowAwayMessageCommand = new MvxCommand(() => ShowViewModel<AwayMessageViewModel>());
            ShowPasscodeCommand = new MvxCommand(() => ShowViewModel<PasscodeViewModel>(new { mode = PasscodeMode.Setup }));
            ShowHelpCommand = new MvxCommand(() => ShowViewModel<HelpViewModel>());
        }

        public ObservableCollection<LastThread> Threads { get; } = new ObservableCollection<LastThread>();

        /// <summary>Takes the conversation to open.</summary>
        public IMvxCommand OpenThreadCommand { get; }

        /// <summary>Takes the conversations to delete.</summary>
        public IMvxCommand DeleteGroupCommand { get; }

        /// <summary>A chat whose recipients are still to pick.</summary>
        public IMvxCommand NewChatCommand { get; }

        public IMvxCommand ShowDirectoryCommand { get; }
        public IMvxCommand ShowProfileCommand { get; }
        public IMvxCommand ShowAwayMessageCommand { get; }
        public IMvxCommand ShowPasscodeCommand { get; }
        public IMvxCommand ShowHelpCommand { get; }
    }

    /// <summary>A conversation: its messages, the composer, and what a tap on a message does.</summary>
    public abstract class BaseChatViewModel : BaseViewModel
    {
        string _title;
        string _messageText;

        protected BaseChatViewModel()
        {
            ShowGroupInfoCommand = new MvxCommand(() => throw new NotImplementedException());
            AttachPictureCommand = new MvxCommand(() => throw new NotImplementedException());
            SendMessageCommand = new MvxCommand(() => throw new NotImplementedException());
            SendAudioCommand = new MvxCommand<string>(path => throw new NotImplementedException());
            RefreshMessageStatus = new MvxCommand<Message>(message => throw new NotImplementedException());
            ShowImage = new MvxCommand<Message>(message => throw new NotImplementedException());
            ShowVideo = new MvxCommand<Message>(message => ShowViewModel<VideoViewModel>(new { path = message.Url }));
            ShowUnsupportedMessage = new MvxCommand(() =>
                Mvx.Resolve<IDialogService>().Show("This message can't be shown in this version of the app.", "Message"));
            NavigateToEscalationChat = new MvxCommand<Message>(message => throw new NotImplementedException());
        }

        /// <summary>The group's or the contact's name.</summary>
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        /// <summary>True while the recipients are still to pick.</summary>
        public bool IsNewChat { get; protected set; }

        public ContactsPickerViewModel ContactsPicker { get; } = new ContactsPickerViewModel();
        public ObservableCollection<Message> Messages { get; } = new ObservableCollection<Message>();
        public string MessageText { get => _messageText; set => SetProperty(ref _messageText, value); }

        public IMvxCommand ShowGroupInfoCommand { get; }

        /// <summary>Sends a picture from the camera or the library.</summary>
        public IMvxCommand AttachPictureCommand { get; }

        public IMvxCommand SendMessageCommand { get; }

        /// <summary>Takes the file-store path of a recorded audio message.</summary>
        public IMvxCommand SendAudioCommand { get; }

        /// <summary>Takes the message whose receipts show.</summary>
        public IMvxCommand RefreshMessageStatus { get; }

        public IMvxCommand ShowImage { get; }
        public IMvxCommand ShowVideo { get; }
        public IMvxCommand ShowUnsupportedMessage { get; }

        /// <summary>Takes an away message; opens the chat with its escalation contact.</summary>
        public IMvxCommand NavigateToEscalationChat { get; }
    }

    public class ChatViewModel : BaseChatViewModel
    {
        public ChatViewModel()
        {
            IsNewChat = true;
        }
    }

    /// <summary>A group's notifications: confirmations, polls and conference calls.</summary>
    public class NotificationsViewModel : BaseViewModel
    {
        string _groupName;

        public NotificationsViewModel()
        {
            SendConfirmation = new MvxCommand<Message>(message => throw new NotImplementedException());
            SendPollingConfirmation = new MvxCommand<PollingConfirmation>(confirmation => throw new NotImplementedException());
            CallConference = new MvxCommand<Message>(message => throw new NotImplementedException());
            ShowImage = new MvxCommand<AttachmentData>(attachment => throw new NotImplementedException());
            ShowFile = new MvxCommand<AttachmentData>(attachment => throw new NotImplementedException());
            LoadPreviousMessagesCommand = new MvxCommand(() => throw new NotImplementedException());
        }

        public string GroupName { get => _groupName; set => SetProperty(ref _groupName, value); }
        public ObservableCollection<Message> Messages { get; } = new ObservableCollection<Message>();

        public IMvxCommand SendConfirmation { get; }
        public IMvxCommand SendPollingConfirmation { get; }
        public IMvxCommand CallConference { get; }
        public IMvxCommand ShowImage { get; }
        public IMvxCommand ShowFile { get; }
        public IMvxCommand LoadPreviousMessagesCommand { get; }
    }

    /// <summary>A group's members, name and picture.</summary>
    public class GroupInfoViewModel : BaseViewModel
    {
        string _groupName;
        string _groupImageUrl;

        public GroupInfoViewModel()
        {
            StartVideoCall = new MvxCommand<Contact>(async contact => await Call(() => Mvx.Resolve<CallService>().Start(contact, CallType.Video), "Call"));
            StartAudioCall = new MvxCommand<Contact>(async contact => await Call(() => Mvx.Resolve<CallService>().Start(contact, CallType.Audio), "Call"));
            SaveGroupInformation = new MvxCommand(() => throw new NotImplementedException());
            AddContactsCommand = new MvxCommand(() => throw new NotImplementedException());
            PickImage = new MvxCommand(() => throw new NotImplementedException());
            PickImageFromCamera = new MvxCommand(() => throw new NotImplementedException());
        }

        public string GroupName { get => _groupName; set => SetProperty(ref _groupName, value); }
        public string GroupImageUrl { get => _groupImageUrl; set => SetProperty(ref _groupImageUrl, value); }
        public ObservableCollection<Contact> Contacts { get; } = new ObservableCollection<Contact>();

        public IMvxCommand StartVideoCall { get; }
        public IMvxCommand StartAudioCall { get; }

        /// <summary>Saves the group's name.</summary>
        public IMvxCommand SaveGroupInformation { get; }

        public IMvxCommand AddContactsCommand { get; }
        public IMvxCommand PickImage { get; }
        public IMvxCommand PickImageFromCamera { get; }

        /// <summary>Loads the group again.</summary>
        public void NeedsRefresh()
        {
            throw new NotImplementedException();
        }
    }
}
