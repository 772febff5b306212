using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Enums;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Messages;
using Chat.Core.Model;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Newtonsoft.Json.Linq;

namespace Chat.Core.Services
{
    /// <summary>A list that can take all its items at once, as one change.</summary>
    public class RowCollection<T> : ObservableCollection<T>
    {
        public void Reset(IEnumerable<T> rows)
        {
            Items.Clear();
            foreach (var row in rows)
                Items.Add(row);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>
    /// A conversation's messages as a screen shows them: the latest page from the server, older pages on request, and
    /// what the server's events bring (new messages, answers, read marks, and all anew when the live link opens again). The rows are a presence row ("-d") first
    /// while the other user of a one-to-one chat is away, then the messages oldest first with a date row ("--") before
    /// each day's first. Files come into the app's folder (chat/) as the messages come; while the screen is in
    /// front, what others sent is marked read.
    /// </summary>
    public class Conversation
    {
        readonly List<Message> _messages = new List<Message>();
        readonly RowCollection<Message> _rows;
        readonly MvxSubscriptionToken _events;
        string _away;
        int _readUpTo;
        int _markedUpTo;
        bool _active;

        public Conversation(int groupId, RowCollection<Message> rows)
        {
            GroupId = groupId;
            _rows = rows;
            _events = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<ServerEventMessage>(OnEvent);
        }

        public int GroupId { get; }

        /// <summary>A private group or an organisation's group, not a one-to-one chat (known once loaded).</summary>
        public bool IsGroup { get; private set; }

        /// <summary>True while older messages are left to load.</summary>
        public bool HasMore { get; private set; }

        /// <summary>The screen is in front: what others sent is read.</summary>
        public bool Active
        {
            get => _active;
            set
            {
                _active = value;
                MarkRead();
            }
        }

        /// <summary>The conversation's title, when it loads and when the group changes.</summary>
        public event Action<string> TitleChanged;

        /// <summary>Loads the latest messages, and the group's title and away message.</summary>
        public async Task Load()
        {
            var answer = await ApiClient.Post("messages", new { groupId = GroupId });
            _messages.Clear();
            _away = (string)answer["group"]["away"];
            IsGroup = (string)answer["group"]["type"] != "Direct";
            AddPage(answer);
            TitleChanged?.Invoke((string)answer["group"]["title"]);
        }

        public async Task LoadPrevious()
        {
            if (HasMore)
                AddPage(await ApiClient.Post("messages", new { groupId = GroupId, before = _messages.Min(Number) }));
        }

        /// <summary>Takes a message as the server sends it, new or changed.</summary>
        public void Add(JToken json)
        {
            var message = ToMessage(json);
            _messages.RemoveAll(m => m.Id == message.Id);
            _messages.Add(message);
            ShowRows();
            MarkRead();
        }

        /// <summary>The user's message shows Read once all the others have read up to it.</summary>
        public void RefreshStatus(Message message)
        {
            if (message.Sender == Settings.Me && message.Status != MessageStatus.Read && int.TryParse(message.Id, out var id) && id <= _readUpTo)
                message.Status = MessageStatus.Read;
        }

        void AddPage(JObject page)
        {
            HasMore = (bool)page["more"];
            var messages = page["messages"].Select(ToMessage).ToList();
            _messages.AddRange(messages.Where(m => _messages.All(o => o.Id != m.Id)));
            ShowRows();
            MarkRead();
        }

        void OnEvent(ServerEventMessage e)
        {
            if (e.Type == "message" && (int)e.Data["message"]["groupId"] == GroupId)
                Add(e.Data["message"]);
            else if (e.Type == "ready" || (e.Type == "group" && (int)e.Data["groupId"] == GroupId))
                Load().NoWarning();
            else if (e.Type == "status" && (int)e.Data["groupId"] == GroupId)
            {
                _readUpTo = Math.Max(_readUpTo, (int)e.Data["upTo"]);
                foreach (var message in _messages)
                    RefreshStatus(message);
            }
        }

        void ShowRows()
        {
            var rows = new List<Message>();
            if (_away != null)
                rows.Add(new Message { Id = "-d", Time = DateTime.Now, DisplayBody = "Away: " + _away });
            DateTime? day = null;
            foreach (var message in _messages.OrderBy(Number))
            {
                if (day != message.Time.Date)
                    rows.Add(new Message { Id = "--", Time = message.Time, DisplayBody = message.Time.ToString("D") });
                rows.Add(message);
                day = message.Time.Date;
            }
            _rows.Reset(rows);
        }

        void MarkRead()
        {
            var last = _messages.Where(m => m.Sender != Settings.Me).Select(Number).DefaultIfEmpty().Max();
            if (_active && last > _markedUpTo)
                ApiClient.Post("read", new { groupId = GroupId, upTo = _markedUpTo = last }).NoWarning();
        }

        static int Number(Message message) => int.Parse(message.Id);

        /// <summary>A message as the server sends it; its files are fetched (Url is set once they are here).</summary>
        static Message ToMessage(JToken json)
        {
            var kind = Enum.TryParse<ContentType>((string)json["kind"], out var k) ? k : ContentType.Unknown;
            var escalation = json["escalation"];
            var message = new Message
            {
                Id = (string)json["id"],
                Sender = (int)json["sender"],
                SenderName = (string)json["senderName"],
                ContentType = kind,
                DisplayBody = (string)json["text"],
                Time = (DateTime)json["time"],
                Status = Enum.TryParse<MessageStatus>((string)json["status"], out var status) ? status : MessageStatus.Delivered,
                EscalationContact = escalation?.HasValues == true ? new Contact { UserId = (int)escalation["userId"], Name = (string)escalation["name"], IsRegisteredUser = true } : null,
                IsNotification = kind == ContentType.Standard || kind == ContentType.Polling || kind == ContentType.Conference,
                NotificationRequiresConfirmation = (bool?)json["confirm"] ?? false,
                Answers = (string)json["answers"],
            };
            if (json["file"]?.Type == JTokenType.String)
                Fetch((string)json["file"], (string)json["fileName"]).ContinueWith(t => message.Url = t.Result);
            if (message.IsNotification)
            {
                message.Notification = new NotificationData { options = json["options"].ToObject<List<string>>(), confirmed_option = (string)json["answer"] };
                message.Attachments = json["attachments"].Select(a => Attachment((string)a["name"], (string)a["file"])).ToList();
            }
            return message;
        }

        static AttachmentData Attachment(string name, string key)
        {
            var type = Path.GetExtension(name).ToLowerInvariant();
            var attachment = new AttachmentData
            {
                Name = name,
                IsImage = new[] { ".jpg", ".jpeg", ".png", ".gif" }.Contains(type),
                IsAudio = new[] { ".aac", ".m4a", ".mp3", ".wav" }.Contains(type),
                IsPDF = type == ".pdf",
            };
            Fetch(key, name).ContinueWith(t => attachment.Url = t.Result);
            return attachment;
        }

        /// <summary>A conversation's row in the list, with its picture (a group's, or the other user's of a one-to-one chat) fetched.</summary>
        public static async Task<LastThread> ToThread(JToken json)
        {
            var time = (DateTime?)json["lastTime"];
            return new LastThread
            {
                GroupId = (int)json["id"],
                ThreadType = Enum.Parse<ThreadType>((string)json["type"]),
                IsNotification = (bool)json["notifications"],
                Title = (string)json["title"],
                AvatarUrl = json["picture"]?.Type == JTokenType.String ? await Fetch((string)json["picture"], ".jpg") : null,
                LastMessageText = (string)json["lastMessage"],
                LastMessageTime = time == null ? null : time.Value.ToString(time.Value.Date == DateTime.Today ? "HH:mm" : "d MMM"),
                UnreadCount = (int)json["unread"],
            };
        }

        /// <summary>The chat with these users (one-to-one for one), or with them added to the group given; answers its id.</summary>
        public static async Task<JObject> OpenChat(IEnumerable<int> userIds, int groupId = 0)
        {
            return await ApiClient.Post("chat", new { userIds, groupId = groupId == 0 ? (int?)null : groupId });
        }

        /// <summary>Puts a file of the app's folder on the server; answers the key that messages and groups name it by.</summary>
        public static async Task<string> Upload(string path)
        {
            var key = (string)(await ApiClient.Post("upload"))["key"];
            if (!await Transfer(path, ApiClient.Url("file/" + key), true))
                throw new ServerException("The file could not be sent. Try again.");
            return key;
        }

        /// <summary>The file's path in the app's folder, fetched unless it is there already; null when it can't be had.</summary>
        public static async Task<string> Fetch(string key, string name)
        {
            var path = "chat/" + key + Path.GetExtension(name ?? "");
            return Mvx.Resolve<IMvxFileStore>().Exists(path) || await Transfer(path, ApiClient.Url("file/" + key), false) ? path : null;
        }

        /// <summary>
        /// The one place where the chat's files go to the server (PUT to their address) and come from it (GET): the
        /// platform's transfer service.
        /// </summary>
        static Task<bool> Transfer(string path, string url, bool upload)
        {
            var device = Mvx.Resolve<IDeviceService>();
            if (upload)
                return device.UploadFile(path, url, 0);
            Mvx.Resolve<IMvxFileStore>().EnsureFolderExists("chat");
            return device.DownloadFile(path, url, 0);
        }

        /// <summary>Opens a file of the app's folder in an app that shows it.</summary>
        public static void OpenFile(string path)
        {
            if (path != null)
                Mvx.Resolve<IDeviceService>().OpenFile(Mvx.Resolve<IMvxFileStore>().NativePath(path));
        }
    }
}
