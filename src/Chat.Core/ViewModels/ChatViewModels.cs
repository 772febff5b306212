/*
 * View models for the chat screens: the list of conversations, a chat (opened or still being
 * addressed), an organisation's notifications, and a group's details. Each talks to the server
 * through ApiClient.Post, and most do so inside Call, whose bool result decides whether follow-up
 * state changes are applied. The chat and notification screens build a Conversation over their own
 * Messages collection, and set its Active flag as the screen is activated and deactivated.
 * Navigation passes only simple values (groupId, addContacts, a JSON contacts list), which each
 * target's Init reads before Start loads data.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Messages;
using Chat.Core.Model;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chat.Core.ViewModels
{
    /// <summary>The user's conversations, and the way to the app's other screens.</summary>
    public class ThreadsViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept in a field because the MvvmCross messenger holds subscriptions weakly by default,
        /// so dropping the token would let the subscription be collected.
        /// </summary>
        readonly MvxSubscriptionToken _events;

        public ThreadsViewModel(IMvxMessenger messenger)
        {
            // Notification threads open the notifications screen and all others open a chat, both
            // keyed by the same groupId.
            OpenThreadCommand = new MvxCommand<LastThread>(thread =>
            {
                if (thread.IsNotification)
                    ShowViewModel<NotificationsViewModel>(new { groupId = thread.GroupId });
                else
                    ShowViewModel<ChatViewModel>(new { groupId = thread.GroupId });
            });
            // Groups are deleted one at a time, and each thread leaves the list only after its
            // post returns. A failing post ends the loop, so earlier threads stay deleted and
            // later ones are not tried.
            DeleteGroupCommand = new MvxCommand<LastThread[]>(async threads => await Call(async () =>
            {
                foreach (var thread in threads)
                {
                    await ApiClient.Post("deleteGroup", new { groupId = thread.GroupId });
                    Threads.Remove(thread);
                }
            }, "Conversations"));
            // No groupId is passed, so ChatViewModel.Init gets 0 and starts as a new chat.
            NewChatCommand = new MvxCommand(() => ShowViewModel<ChatViewModel>());
            ShowDirectoryCommand = new MvxCommand(() => ShowViewModel<DirectoryViewModel>());
            ShowProfileCommand = new MvxCommand(() => ShowViewModel<ProfileViewModel>());
            ShowAwayMessageCommand = new MvxCommand(() => ShowViewModel<AwayMessageViewModel>());
            ShowPasscodeCommand = new MvxCommand(() => ShowViewModel<PasscodeViewModel>(new { mode = PasscodeMode.Setup }));
            ShowHelpCommand = new MvxCommand(() => ShowViewModel<HelpViewModel>());
            // Only these event types reload the list. Delivery on the main thread keeps the
            // Threads changes made by Load on the UI thread.
            _events = messenger.SubscribeOnMainThread<ServerEventMessage>(e =>
            {
                if (e.Type == "message" || e.Type == "group" || e.Type == "ready")
                    Load();
            });
        }

        /// <summary>
        /// Replaced as a whole by Load rather than patched row by row.
        /// </summary>
        public RowCollection<LastThread> Threads { get; } = new RowCollection<LastThread>();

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

        public override void OnActivated()
        {
            base.OnActivated();
            // Reloads every time the screen comes back, on top of the event-driven reloads.
            Load();
        }

        async void Load()
        {
            JObject answer = null;
            // answer is filled inside the closure and read only when Call reports success, so a
            // failed fetch leaves the old list. Task.WhenAll keeps the server's order of threads.
            if (await Call(async () => answer = await ApiClient.Post("threads"), "Conversations"))
                Threads.Reset(await Task.WhenAll(answer["threads"].Select(Conversation.ToThread)));
        }
    }

    /// <summary>
    /// A conversation: its messages, the composer, and what a tap on a message does. Until its recipients are picked
    /// (a new chat), the first message sent starts the chat with them.
    /// </summary>
    public abstract class BaseChatViewModel : BaseViewModel
    {
        string _title;
        string _messageText;
        bool _isNewChat;

        protected BaseChatViewModel()
        {
            // A new chat has no Conversation yet, so the tap is ignored until the first message
            // creates it.
            ShowGroupInfoCommand = new MvxCommand(() =>
            {
                if (!IsNewChat)
                    ShowViewModel<GroupInfoViewModel>(new { groupId = Conversation.GroupId });
            });
            // The chooser caps the picture's larger side at MaxBitmapHeightAndWidth at JPEG
            // quality 80. Cancelling does nothing, and a chosen picture is sent at once as an
            // "Image" message.
            AttachPictureCommand = new MvxCommand<bool>(fromCamera =>
            {
                var chooser = Mvx.Resolve<IMvxPictureChooserTask>();
                Action<Stream> send = async picture => await Send("Image", picture: picture);
                if (fromCamera)
                    chooser.TakePicture(ChatConstants.MaxBitmapHeightAndWidth, 80, send, () => { });
                else
                    chooser.ChoosePictureFromLibrary(ChatConstants.MaxBitmapHeightAndWidth, 80, send, () => { });
            });
            SendMessageCommand = new MvxCommand(async () =>
            {
                // Blank drafts are never sent. The draft is cleared only when Send reports
                // success, so a failed send keeps the text.
                if (!string.IsNullOrWhiteSpace(MessageText) && await Send("Text", MessageText))
                    MessageText = null;
            });
            SendAudioCommand = new MvxCommand<string>(async path => await Send("AudioMessage", path: path));
            // Null-conditional because a new chat has no Conversation yet.
            RefreshMessageStatus = new MvxCommand<Message>(message => Conversation?.RefreshStatus(message));
            ShowImage = new MvxCommand<Message>(message => Conversation.OpenFile(message.Url));
            ShowVideo = new MvxCommand<Message>(message => ShowViewModel<VideoViewModel>(new { path = message.Url }));
            ShowUnsupportedMessage = new MvxCommand(() =>
                Mvx.Resolve<IDialogService>().Show("This message can't be shown in this version of the app.", "Message"));
            // The server's answer to OpenChat carries the chat's "id", and the chat screen is
            // opened with it as groupId.
            NavigateToEscalationChat = new MvxCommand<Message>(async message => await Call(async () =>
                ShowViewModel<ChatViewModel>(new { groupId = (int)(await Conversation.OpenChat(new[] { message.EscalationContact.UserId }))["id"] }), "Chat"));
            // The can-execute check turns a null Conversation into false with == true, so loading
            // earlier messages is disabled for a new chat.
            LoadPreviousMessagesCommand = new MvxCommand(async () => await Call(() => Conversation.LoadPrevious(), "Chat"), () => Conversation?.HasMore == true);
        }

        /// <summary>The group's or the contact's name.</summary>
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        /// <summary>The chat is a group's: its messages show their senders.</summary>
        public bool IsGroup => Conversation?.IsGroup == true;

        /// <summary>True while the recipients are still to pick.</summary>
        public bool IsNewChat { get => _isNewChat; protected set => SetProperty(ref _isNewChat, value); }

        /// <summary>
        /// Used only while IsNewChat: its SelectedContacts become the recipients of the first send.
        /// </summary>
        public ContactsPickerViewModel ContactsPicker { get; } = new ContactsPickerViewModel();
        /// <summary>
        /// Handed to the Conversation built in Open, so the collection the view binds to stays the
        /// same object.
        /// </summary>
        public RowCollection<Message> Messages { get; } = new RowCollection<Message>();
        public string MessageText { get => _messageText; set => SetProperty(ref _messageText, value); }

        public IMvxCommand ShowGroupInfoCommand { get; }

        /// <summary>Takes true for the camera, false for the library; sends the picture.</summary>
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

        /// <summary>Loads the messages before the oldest shown.</summary>
        public IMvxCommand LoadPreviousMessagesCommand { get; }

        /// <summary>The chat's messages; null while the recipients are still to pick.</summary>
        protected Conversation Conversation { get; set; }

        /// <summary>The group a new chat adds the recipients to (0: a chat of their own).</summary>
        protected int AddTo { get; set; }

        public override void OnActivated()
        {
            base.OnActivated();
            // A new chat has no Conversation until its first message is sent.
            if (Conversation != null)
                Conversation.Active = true;
        }

        public override void OnDeactivated()
        {
            if (Conversation != null)
                Conversation.Active = false;
            base.OnDeactivated();
        }

        /// <summary>
        /// Called both when an existing chat is opened and when a new chat's first send has created
        /// the group. TitleChanged is subscribed before Load, so a title raised during the load
        /// reaches Title.
        /// </summary>
        protected async Task Open(int groupId)
        {
            Conversation = new Conversation(groupId, Messages) { Active = true };
            Conversation.TitleChanged += title => Title = title;
            IsNewChat = false;
            await Conversation.Load();
        }

        /// <summary>Sends a text, a file of the app's folder or a picture; a new chat starts with the recipients picked.</summary>
        Task<bool> Send(string kind, string text = null, string path = null, Stream picture = null) => Call(async () =>
        {
            // In a new chat the group is created first, from the picked user ids and AddTo. After
            // Open, IsNewChat is false, so later sends go straight to the existing Conversation.
            if (IsNewChat)
            {
                var recipients = ContactsPicker.SelectedContacts.Select(c => c.UserId).ToList();
                // Thrown inside Call, so this text reaches Call's handling under the "Chat" title
                // and nothing is posted.
                if (recipients.Count == 0)
                    throw new ServerException("Pick who the message is for.");
                await Open((int)(await Conversation.OpenChat(recipients, AddTo))["id"]);
            }
            // A picture is saved as chat/ plus a 32-hex-digit Guid plus .jpg. It is then uploaded
            // from that path just like a recorded audio file.
            if (picture != null)
            {
                path = $"chat/{Guid.NewGuid():N}.jpg";
                Mvx.Resolve<IMvxFileStore>().EnsureFolderExists("chat");
                Mvx.Resolve<IMvxFileStore>().WriteFile(path, picture.CopyTo);
            }
            // Text messages send a null file and a null fileName, since Path.GetFileName(null)
            // returns null.
            var file = path == null ? null : await Conversation.Upload(path);
            // The server's answer for the sent message is added to the conversation.
            Conversation.Add(await ApiClient.Post("send", new { groupId = Conversation.GroupId, kind, text, file, fileName = Path.GetFileName(path) }));
        }, "Chat");
    }

    /// <summary>
    /// A chat: the conversation groupId, or a new chat (no groupId) whose recipients are to pick (contacts, JSON: picked
    /// already); addContacts picks people to add to the conversation groupId (a one-to-one chat then makes a group of them all).
    /// </summary>
    public class ChatViewModel : BaseChatViewModel
    {
        int _groupId;

        /// <summary>
        /// Cases: groupId 0 gives a new chat with AddTo 0. groupId 7 with addContacts gives a new
        /// chat with AddTo 7. groupId 7 alone opens the existing chat. A null contacts string
        /// counts as an empty list. Title stays null for an existing chat until the conversation
        /// reports one.
        /// </summary>
        public void Init(int groupId, bool addContacts, string contacts)
        {
            foreach (var contact in JsonConvert.DeserializeObject<Contact[]>(contacts ?? "[]"))
                ContactsPicker.SelectedContacts.Add(contact);
            _groupId = groupId;
            IsNewChat = groupId == 0 || addContacts;
            AddTo = addContacts ? groupId : 0;
            Title = IsNewChat ? "New chat" : null;
        }

        public override async void Start()
        {
            base.Start();
            // An existing chat just opens. A new chat instead gets its picker ready.
            if (!IsNewChat)
            {
                await Call(() => Open(_groupId), "Chat");
                return;
            }
            await Call(async () =>
            {
                // When adding to a group, its current members are pre-picked. The first send then
                // names them together with the new picks, alongside AddTo.
                if (AddTo != 0)
                    foreach (var member in (await ApiClient.Post("group", new { groupId = AddTo }))["members"])
                        ContactsPicker.SelectedContacts.Add(new Contact { UserId = (int)member["userId"], Name = (string)member["name"], IsRegisteredUser = true });
                // reset true clears any earlier page and loads the first page with no filter.
                await ContactsPicker.LoadFilteredLocalContacts(null, true);
            }, "Chat");
        }
    }

    /// <summary>An organisation's group of notifications: confirmations, polls and conference calls, with their files.</summary>
    public class NotificationsViewModel : BaseViewModel
    {
        string _groupName;
        Conversation _conversation;

        public NotificationsViewModel()
        {
            // A plain confirmation carries a null option; a poll answer carries the chosen option.
            SendConfirmation = new MvxCommand<Message>(async message => await Confirm(message, null));
            SendPollingConfirmation = new MvxCommand<PollingConfirmation>(async confirmation => await Confirm(confirmation.Message, confirmation.Option));
            // The conference is a call with the notification's sender.
            CallConference = new MvxCommand<Message>(async message => await Call(() =>
                Mvx.Resolve<CallService>().Start(new Contact { UserId = message.Sender, Name = message.SenderName }, CallType.Audio), "Call"));
            // Images and other files open the same way, by their attachment URL.
            ShowImage = new MvxCommand<AttachmentData>(attachment => Conversation.OpenFile(attachment.Url));
            ShowFile = new MvxCommand<AttachmentData>(attachment => Conversation.OpenFile(attachment.Url));
            // Dereferences _conversation, so it relies on Init having run.
            LoadPreviousMessagesCommand = new MvxCommand(async () => await Call(() => _conversation.LoadPrevious(), "Notifications"), () => _conversation.HasMore);
        }

        /// <summary>
        /// Must run before Start, OnActivated or OnDeactivated, all of which use _conversation
        /// without a null check.
        /// </summary>
        public void Init(int groupId)
        {
            _conversation = new Conversation(groupId, Messages);
            _conversation.TitleChanged += title => GroupName = title;
        }

        public override async void Start()
        {
            base.Start();
            await Call(() => _conversation.Load(), "Notifications");
        }

        public override void OnActivated()
        {
            base.OnActivated();
            _conversation.Active = true;
        }

        public override void OnDeactivated()
        {
            _conversation.Active = false;
            base.OnDeactivated();
        }

        public string GroupName { get => _groupName; set => SetProperty(ref _groupName, value); }
        public RowCollection<Message> Messages { get; } = new RowCollection<Message>();

        public IMvxCommand SendConfirmation { get; }
        public IMvxCommand SendPollingConfirmation { get; }
        public IMvxCommand CallConference { get; }
        public IMvxCommand ShowImage { get; }
        public IMvxCommand ShowFile { get; }
        public IMvxCommand LoadPreviousMessagesCommand { get; }

        /// <summary>Confirms the notification, or answers its poll with the option.</summary>
        Task<bool> Confirm(Message message, string option) => Call(async () =>
            _conversation.Add(await ApiClient.Post("confirm", new { messageId = int.Parse(message.Id), option })), "Notifications");
    }

    /// <summary>A conversation's members, and a group's name and picture.</summary>
    public class GroupInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// Largest side in pixels for a chosen group picture; quality 90 is passed alongside.
        /// </summary>
        const int PictureSize = 480;
        int _groupId;
        /// <summary>
        /// The name the server last confirmed. It stays null until NeedsRefresh loads the group,
        /// which blocks saving before that.
        /// </summary>
        string _savedName;
        string _groupName;
        string _groupImageUrl;

        public GroupInfoViewModel()
        {
            StartVideoCall = new MvxCommand<Contact>(async contact => await Call(() => Mvx.Resolve<CallService>().Start(contact, CallType.Video), "Call"));
            StartAudioCall = new MvxCommand<Contact>(async contact => await Call(() => Mvx.Resolve<CallService>().Start(contact, CallType.Audio), "Call"));
            SaveGroupInformation = new MvxCommand(async () =>
            {
                var name = GroupName;
                // Example: the group loaded as "Team" and the field now reads "Team A", so one
                // post is made. Running again with "Team A" posts nothing. _savedName moves only
                // on success, so a failed save is retried next time.
                if (_savedName != null && name != _savedName && await Call(() => ApiClient.Post("saveGroup", new { groupId = _groupId, name }), "Group"))
                    _savedName = name;
            });
            // Opens the chat screen in new-chat mode with AddTo set to this group.
            AddContactsCommand = new MvxCommand(() => ShowViewModel<ChatViewModel>(new { groupId = _groupId, addContacts = true }));
            PickImage = new MvxCommand(() => Mvx.Resolve<IMvxPictureChooserTask>().ChoosePictureFromLibrary(PictureSize, 90, SavePicture, () => { }));
            PickImageFromCamera = new MvxCommand(() => Mvx.Resolve<IMvxPictureChooserTask>().TakePicture(PictureSize, 90, SavePicture, () => { }));
        }

        public void Init(int groupId)
        {
            _groupId = groupId;
        }

        public string GroupName { get => _groupName; set => SetProperty(ref _groupName, value); }
        public string GroupImageUrl { get => _groupImageUrl; set => SetProperty(ref _groupImageUrl, value); }
        public ObservableCollection<Contact> Contacts { get; } = new ObservableCollection<Contact>();

        public IMvxCommand StartVideoCall { get; }
        public IMvxCommand StartAudioCall { get; }

        /// <summary>Saves the group's name when it changed.</summary>
        public IMvxCommand SaveGroupInformation { get; }

        public IMvxCommand AddContactsCommand { get; }
        public IMvxCommand PickImage { get; }
        public IMvxCommand PickImageFromCamera { get; }

        /// <summary>Loads the group again.</summary>
        public async void NeedsRefresh()
        {
            JObject group = null;
            // On failure the shown name, members and picture are left unchanged.
            if (!await Call(async () => group = await ApiClient.Post("group", new { groupId = _groupId }), "Group"))
                return;
            // Both are set together, so the freshly loaded name does not count as an unsaved
            // change.
            GroupName = _savedName = (string)group["title"];
            Contacts.Clear();
            foreach (var member in group["members"])
                Contacts.Add(new Contact { UserId = (int)member["userId"], Name = (string)member["name"], IsRegisteredUser = true });
            // The picture is fetched only when the server gives it as a string. Fetch stores it
            // with a .jpg extension and returns what GroupImageUrl shows.
            if (group["picture"].Type == JTokenType.String)
                GroupImageUrl = await Conversation.Fetch((string)group["picture"], ".jpg");
        }

        async void SavePicture(Stream picture)
        {
            // Written to a unique file first, because Conversation.Upload works from a file-store
            // path.
            var path = $"chat/{Guid.NewGuid():N}.jpg";
            Mvx.Resolve<IMvxFileStore>().EnsureFolderExists("chat");
            Mvx.Resolve<IMvxFileStore>().WriteFile(path, picture.CopyTo);
            // The local path is shown only after the upload and the save both succeed.
            if (await Call(async () => await ApiClient.Post("saveGroup", new { groupId = _groupId, picture = await Conversation.Upload(path) }), "Group"))
                GroupImageUrl = path;
        }
    }
}
