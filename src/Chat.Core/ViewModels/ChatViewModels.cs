using System;
using System.Collections.ObjectModel;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    /// <summary>The user's conversations.</summary>
    public class ThreadsViewModel : BaseViewModel
    {
        public ThreadsViewModel()
        {
            DeleteGroupCommand = new MvxCommand<LastThread[]>(threads => throw new NotImplementedException());
        }

        /// <summary>Takes the conversations to delete.</summary>
        public IMvxCommand DeleteGroupCommand { get; }
    }

    /// <summary>A conversation's messages and what a tap on one of them does.</summary>
    public abstract class BaseChatViewModel : BaseViewModel
    {
        protected BaseChatViewModel()
        {
            RefreshMessageStatus = new MvxCommand<Message>(message => throw new NotImplementedException());
            ShowImage = new MvxCommand<Message>(message => throw new NotImplementedException());
            ShowVideo = new MvxCommand<Message>(message => ShowViewModel<VideoViewModel>(new { path = message.Url }));
            ShowUnsupportedMessage = new MvxCommand(() =>
                Mvx.Resolve<IDialogService>().Show("This message can't be shown in this version of the app.", "Message"));
            NavigateToEscalationChat = new MvxCommand<Message>(message => throw new NotImplementedException());
        }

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
    }

    /// <summary>A group's notifications: confirmations, polls and conference calls.</summary>
    public class NotificationsViewModel : BaseViewModel
    {
        public NotificationsViewModel()
        {
            SendConfirmation = new MvxCommand<Message>(message => throw new NotImplementedException());
            SendPollingConfirmation = new MvxCommand<PollingConfirmation>(confirmation => throw new NotImplementedException());
            CallConference = new MvxCommand<Message>(message => throw new NotImplementedException());
            ShowImage = new MvxCommand<AttachmentData>(attachment => throw new NotImplementedException());
            ShowFile = new MvxCommand<AttachmentData>(attachment => throw new NotImplementedException());
        }

        public string GroupName { get; private set; }

        public IMvxCommand SendConfirmation { get; }
        public IMvxCommand SendPollingConfirmation { get; }
        public IMvxCommand CallConference { get; }
        public IMvxCommand ShowImage { get; }
        public IMvxCommand ShowFile { get; }
    }

    /// <summary>A group's members, name and picture.</summary>
    public class GroupInfoViewModel : BaseViewModel
    {
        public GroupInfoViewModel()
        {
            StartVideoCall = new MvxCommand<Contact>(contact => throw new NotImplementedException());
            StartAudioCall = new MvxCommand<Contact>(contact => throw new NotImplementedException());
            SaveGroupInformation = new MvxCommand(() => throw new NotImplementedException());
            PickImage = new MvxCommand(() => throw new NotImplementedException());
            PickImageFromCamera = new MvxCommand(() => throw new NotImplementedException());
        }

        public ObservableCollection<Contact> Contacts { get; } = new ObservableCollection<Contact>();

        public IMvxCommand StartVideoCall { get; }
        public IMvxCommand StartAudioCall { get; }
        public IMvxCommand SaveGroupInformation { get; }
        public IMvxCommand PickImage { get; }
        public IMvxCommand PickImageFromCamera { get; }

        /// <summary>Loads the group again.</summary>
        public void NeedsRefresh()
        {
            throw new NotImplementedException();
        }
    }
}
