using System;
using System.Collections.Generic;
using Chat.Core.Enums;
using Chat.Core.Helpers;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.Model
{
    /// <summary>
    /// One row of a conversation: a message, a notification, or one of the list's own rows
    /// (Id "--" a date separator, "-d" and "gc" presence rows).
    /// </summary>
    public class Message : MvxNotifyPropertyChanged
    {
        string _url;
        MessageStatus _status;

        public string Id { get; set; }
        public int Sender { get; set; }
        public string SenderName { get; set; }
        public string SenderAvatarUrl { get; set; }
        public ContentType ContentType { get; set; }
        public string DisplayBody { get; set; }
        public DateTime Time { get; set; }

        /// <summary>Where the message's file is kept (a file-store path); null until it is downloaded.</summary>
        public string Url
        {
            get => _url;
            set
            {
                _url = value;
                RaisePropertyChanged(nameof(Url));
            }
        }

        public MessageStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(StatusText));
            }
        }

        /// <summary>
        /// The receipt line: the status and time of the user's own message ("Read 14:05"), the time of another's; then
        /// the answers to the user's notification.
        /// </summary>
        public string StatusText => (Sender == Settings.Me ? $"{Status} " : "") + $"{Time:HH:mm}" + (Answers == null ? "" : " · " + Answers);

        /// <summary>Who confirmed the user's notification or answered its poll, and how.</summary>
        public string Answers { get; set; }

        /// <summary>The contact an away message escalates to.</summary>
        public Contact EscalationContact { get; set; }

        public bool IsNotification { get; set; }
        public bool NotificationRequiresConfirmation { get; set; }
        public NotificationData Notification { get; set; }
        public List<AttachmentData> Attachments { get; set; }
    }

    /// <summary>A notification's own data as the server sends it.</summary>
    public class NotificationData
    {
        /// <summary>A poll's options.</summary>
        public List<string> options { get; set; }

        /// <summary>The option the user chose in a poll.</summary>
        public string confirmed_option { get; set; }
    }

    /// <summary>The answer to a poll: the notification and the chosen option.</summary>
    public class PollingConfirmation
    {
        public PollingConfirmation(Message message, string option)
        {
            Message = message;
            Option = option;
        }

        public Message Message { get; }
        public string Option { get; }
    }

    /// <summary>A file attached to a notification.</summary>
    public class AttachmentData : MvxNotifyPropertyChanged
    {
        string _url;

        public string Name { get; set; }
        public bool IsAudio { get; set; }
        public bool IsVoiceRecording { get; set; }
        public bool IsImage { get; set; }
        public bool IsPDF { get; set; }

        /// <summary>Set once the file turned out not to play.</summary>
        public bool IsInvalid { get; private set; }

        /// <summary>Where the file is kept (a file-store path); null until it is downloaded.</summary>
        public string Url
        {
            get => _url;
            set
            {
                _url = value;
                RaisePropertyChanged(nameof(Url));
            }
        }

        public void MarkAttachAsInvalid()
        {
            IsInvalid = true;
            RaisePropertyChanged(nameof(IsInvalid));
        }
    }

    /// <summary>A conversation in the list, with its last message.</summary>
    public class LastThread
    {
        public int GroupId { get; set; }
        public ThreadType ThreadType { get; set; }

        /// <summary>The organisation's group whose messages are notifications.</summary>
        public bool IsNotification { get; set; }

        public string Title { get; set; }
        public string AvatarUrl { get; set; }
        public string LastMessageText { get; set; }
        public string LastMessageTime { get; set; }
        public int UnreadCount { get; set; }
        public bool HasUnread => UnreadCount > 0;
    }
}
