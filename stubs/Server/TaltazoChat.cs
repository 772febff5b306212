// Stand-in for the other version's server (stubs/Server): its conversations (one-to-one chats, the private groups users
// make, the organisation's groups that carry notifications), their messages and files, read marks, away replies and
// the answers to notifications, pushed to the members' phones over the live link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SQLite;

namespace Server
{
    /// <summary>
    /// A conversation: Direct (two users), PrivateGroup (users a member picked) or Group (an organisation's, made by the
    /// admin control, whose messages are notifications).
    /// </summary>
    internal sealed class TaltazoGroup
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        /// <summary>The key of the group's picture among the files; null when it has none.</summary>
        public string Picture { get; set; }
        public int CreatedBy { get; set; }
    }

    /// <summary>A user in a conversation: what the user has read, and whether the user deleted it from the list.</summary>
    internal sealed class TaltazoMember
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int GroupId { get; set; }
        [Indexed]
        public int UserId { get; set; }
        public int ReadUpTo { get; set; }
        public bool Hidden { get; set; }
    }

    /// <summary>A message; Kind is the app's content type (Text, Image, AudioMessage, Video, Escalation, Standard, ...).</summary>
    internal sealed class TaltazoMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int GroupId { get; set; }
        public int SenderId { get; set; }
        public string Kind { get; set; }
        public string Text { get; set; }
        public string File { get; set; }
        public string FileName { get; set; }
        public DateTime Time { get; set; }
        /// <summary>The colleague an away reply sends urgent matters to.</summary>
        public int EscalationUserId { get; set; }
        /// <summary>A notification that asks its readers to confirm it (or answer its poll).</summary>
        public bool Confirm { get; set; }
        /// <summary>A poll's options and a notification's attachments ([{name, file}]), JSON.</summary>
        public string Options { get; set; }
        public string Attachments { get; set; }
    }

    internal sealed class TaltazoAnswer
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int MessageId { get; set; }
        public int UserId { get; set; }
        public string Option { get; set; }
    }

    /// <summary>A file of a message or group (or a user's picture), under a key that only its members learn; empty until uploaded.</summary>
    internal sealed class TaltazoFile
    {
        [PrimaryKey]
        public string Key { get; set; }
        public int OwnerId { get; set; }
        public byte[] Data { get; set; }
    }

    internal sealed partial class TaltazoCommands
    {
        private const int Page = 20;
        private static readonly string[] NotificationKinds = { "Standard", "Polling", "Conference" };
        private static readonly Dictionary<string, string> FileLabels = new Dictionary<string, string>
        {
            ["Image"] = "Picture", ["AudioMessage"] = "Audio message", ["Video"] = "Video",
        };

        /// <summary>The events the requests under store.Gate made, sent once the request leaves it.</summary>
        private readonly List<(int User, JsonObject Event)> queued = new List<(int, JsonObject)>();

        private void AddChatCommands()
        {
            db.CreateTable<TaltazoGroup>();
            db.CreateTable<TaltazoMember>();
            db.CreateTable<TaltazoMessage>();
            db.CreateTable<TaltazoAnswer>();
            db.CreateTable<TaltazoFile>();
            commands["threads"] = (b, u, r) => Threads(Me(u));
            commands["chat"] = (b, u, r) => Chat(b, Me(u));
            commands["messages"] = (b, u, r) => Messages(b, Me(u));
            commands["upload"] = (b, u, r) => Upload(Me(u));
            commands["send"] = (b, u, r) => Send(b, Me(u));
            commands["read"] = (b, u, r) => Read(b, Me(u));
            commands["deleteGroup"] = (b, u, r) => DeleteGroup(b, Me(u));
            commands["group"] = (b, u, r) => GroupInfo(b, Me(u));
            commands["saveGroup"] = (b, u, r) => SaveGroup(b, Me(u));
            commands["confirm"] = (b, u, r) => Confirm(b, Me(u));
        }

        private static void MapChat(WebApplication app)
        {
            app.MapPut("/taltazo/file/{key}", (string key, HttpRequest request, TaltazoCommands t) => t.PutFile(key, request));
            app.MapGet("/taltazo/file/{key}", (string key, TaltazoCommands t) => t.GetFile(key));
            app.MapPost("/admin/taltazo-notification", (HttpRequest request, TaltazoCommands t) => t.Answer(null, request, (b, u, r) => t.Notify(b)));
        }

        private void SendQueued()
        {
            List<(int User, JsonObject Event)> now;
            lock (store.Gate)
            {
                now = queued.ToList();
                queued.Clear();
            }
            foreach (var (user, e) in now)
            {
                Push(user, e);
            }
        }

        /// <summary>
        /// The user's conversations, the latest first, each with its last message and how many are unread; a one-to-one
        /// chat's picture is the other user's.
        /// </summary>
        private JsonObject Threads(TaltazoUser me)
        {
            var threads = new List<JsonObject>();
            foreach (var member in db.Query<TaltazoMember>("SELECT * FROM TaltazoMember WHERE UserId = ? AND NOT Hidden", me.Id))
            {
                var thread = GroupJson(db.Find<TaltazoGroup>(member.GroupId), me.Id);
                if ((string)thread["type"] == "Direct")
                {
                    thread["picture"] = db.Find<TaltazoUser>(Members(member.GroupId).First(m => m.UserId != me.Id).UserId)?.PictureKey;
                }
                var last = db.Query<TaltazoMessage>("SELECT * FROM TaltazoMessage WHERE GroupId = ? ORDER BY Id DESC LIMIT 1", member.GroupId).FirstOrDefault();
                thread["lastMessage"] = last == null ? null : last.Text ?? (FileLabels.TryGetValue(last.Kind, out var label) ? label : last.Kind);
                thread["lastTime"] = last?.Time;
                thread["unread"] = db.ExecuteScalar<int>("SELECT COUNT(*) FROM TaltazoMessage WHERE GroupId = ? AND Id > ? AND SenderId <> ?", member.GroupId, member.ReadUpTo, me.Id);
                threads.Add(thread);
            }
            return new JsonObject { ["threads"] = new JsonArray(threads.OrderByDescending(t => t["lastTime"]?.GetValue<DateTime>()).ToArray<JsonNode>()) };
        }

        /// <summary>
        /// The chat with the users: one's one-to-one chat, or a new private group for several. A private group given as
        /// groupId takes them in; the members of another conversation given join them in a new one.
        /// </summary>
        private JsonObject Chat(JsonObject b, TaltazoUser me)
        {
            var others = (b["userIds"] as JsonArray ?? new JsonArray()).Select(n => n.GetValue<int>()).ToList();
            var group = b["groupId"] == null ? null : Group(b, me);
            if (group != null)
            {
                others.AddRange(Members(group.Id).Select(m => m.UserId));
            }
            others = others.Where(id => id != me.Id).Distinct().ToList();
            if (others.Count == 0 || others.Any(id => db.Find<TaltazoUser>(id) == null))
            {
                throw BadRequest("Pick who the chat is with.");
            }
            if (group?.Kind != "PrivateGroup")
            {
                group = others.Count > 1 ? null : db.Query<TaltazoGroup>("SELECT g.* FROM TaltazoGroup g JOIN TaltazoMember a ON a.GroupId = g.Id AND a.UserId = ? " +
                    "JOIN TaltazoMember o ON o.GroupId = g.Id AND o.UserId = ? WHERE g.Kind = 'Direct'", me.Id, others[0]).FirstOrDefault();
                if (group == null)
                {
                    group = new TaltazoGroup { Kind = others.Count > 1 ? "PrivateGroup" : "Direct", CreatedBy = me.Id };
                    db.Insert(group);
                }
            }
            foreach (var id in others.Append(me.Id).Where(id => Members(group.Id).All(m => m.UserId != id)))
            {
                db.Insert(new TaltazoMember { GroupId = group.Id, UserId = id });
            }
            db.Execute("UPDATE TaltazoMember SET Hidden = 0 WHERE GroupId = ? AND UserId = ?", group.Id, me.Id);
            Tell(group.Id, new JsonObject { ["type"] = "group", ["groupId"] = group.Id });
            return GroupJson(group, me.Id);
        }

        /// <summary>
        /// A page of the conversation's messages, oldest first: the latest, or those before the message "before"; with
        /// the group, and for a one-to-one chat the other's away message while it holds.
        /// </summary>
        private JsonObject Messages(JsonObject b, TaltazoUser me)
        {
            var group = Group(b, me);
            var before = b["before"]?.GetValue<int>() ?? int.MaxValue;
            var page = db.Query<TaltazoMessage>("SELECT * FROM TaltazoMessage WHERE GroupId = ? AND Id < ? ORDER BY Id DESC LIMIT ?", group.Id, before, Page + 1);
            var json = GroupJson(group, me.Id);
            var other = group.Kind == "Direct" ? db.Find<TaltazoUser>(Members(group.Id).First(m => m.UserId != me.Id).UserId) : null;
            json["away"] = other != null && IsAway(other) ? other.AwayText ?? "" : null;
            return new JsonObject
            {
                ["group"] = json,
                ["messages"] = new JsonArray(page.Take(Page).Reverse().Select(m => (JsonNode)MessageJson(m, me.Id)).ToArray()),
                ["more"] = page.Count > Page,
            };
        }

        /// <summary>A key to put a file under (PUT /taltazo/file/KEY), for a message or a group's picture.</summary>
        private JsonObject Upload(TaltazoUser me)
        {
            var file = new TaltazoFile { Key = Store.NewToken(), OwnerId = me.Id };
            db.Insert(file);
            return new JsonObject { ["key"] = file.Key };
        }

        /// <summary>
        /// A text, a file the user uploaded (a picture, an audio message, a video) or a kind the phones of other versions
        /// send (a call record, ...); to a one-to-one chat whose other user is away, the away message answers (once in a
        /// row), naming the colleague to escalate to.
        /// </summary>
        private JsonObject Send(JsonObject b, TaltazoUser me)
        {
            var group = Group(b, me);
            var kind = Str(b, "kind");
            if (kind == "Escalation" || NotificationKinds.Contains(kind) || !kind.All(char.IsAsciiLetter))
            {
                throw BadRequest($"A phone can't send a message of the kind {kind}.");
            }
            var message = new TaltazoMessage { GroupId = group.Id, SenderId = me.Id, Kind = kind, Time = DateTime.Now, Text = kind == "Text" ? Str(b, "text") : Opt(b, "text") };
            if (FileLabels.ContainsKey(kind) || Opt(b, "file") != null)
            {
                message.File = Uploaded(Str(b, "file"), me).Key;
                message.FileName = Opt(b, "fileName");
            }
            Post(message);
            db.Execute("UPDATE TaltazoMember SET ReadUpTo = ? WHERE GroupId = ? AND UserId = ?", message.Id, group.Id, me.Id);

            var other = group.Kind == "Direct" ? db.Find<TaltazoUser>(Members(group.Id).First(m => m.UserId != me.Id).UserId) : null;
            var previous = db.Query<TaltazoMessage>("SELECT * FROM TaltazoMessage WHERE GroupId = ? AND Id < ? ORDER BY Id DESC LIMIT 1", group.Id, message.Id).FirstOrDefault();
            if (other != null && IsAway(other) && !(previous?.Kind == "Escalation" && previous.SenderId == other.Id))
            {
                var colleague = other.Escalate ? db.Find<TaltazoUser>(other.EscalationUserId) : null;
                Post(new TaltazoMessage
                {
                    GroupId = group.Id, SenderId = other.Id, Kind = "Escalation", Time = DateTime.Now, EscalationUserId = colleague?.Id ?? 0,
                    Text = (string.IsNullOrWhiteSpace(other.AwayText) ? "I'm away." : other.AwayText) + (colleague == null ? "" : $" For urgent matters, contact {Name(colleague)}."),
                });
            }
            return MessageJson(message, me.Id);
        }

        /// <summary>Marks the messages up to upTo read; their senders hear up to which of theirs all others have read.</summary>
        private JsonObject Read(JsonObject b, TaltazoUser me)
        {
            var group = Group(b, me);
            db.Execute("UPDATE TaltazoMember SET ReadUpTo = MAX(ReadUpTo, ?) WHERE GroupId = ? AND UserId = ?", b["upTo"].GetValue<int>(), group.Id, me.Id);
            var members = Members(group.Id);
            foreach (var sender in members.Where(m => m.UserId != me.Id))
            {
                Later(sender.UserId, new JsonObject { ["type"] = "status", ["groupId"] = group.Id, ["upTo"] = members.Where(m => m != sender).Min(m => m.ReadUpTo) });
            }
            return new JsonObject();
        }

        /// <summary>Takes the conversation off the user's list, until its next message.</summary>
        private JsonObject DeleteGroup(JsonObject b, TaltazoUser me)
        {
            db.Execute("UPDATE TaltazoMember SET Hidden = 1 WHERE GroupId = ? AND UserId = ?", Group(b, me).Id, me.Id);
            return new JsonObject();
        }

        /// <summary>The conversation and its other members.</summary>
        private JsonObject GroupInfo(JsonObject b, TaltazoUser me)
        {
            var group = Group(b, me);
            var json = GroupJson(group, me.Id);
            json["members"] = new JsonArray(Members(group.Id).Where(m => m.UserId != me.Id).Select(m => db.Find<TaltazoUser>(m.UserId))
                .Select(u => (JsonNode)new JsonObject { ["userId"] = u.Id, ["name"] = Name(u) }).ToArray());
            return json;
        }

        /// <summary>A group's name (empty: the members' names) or picture (a file the user uploaded).</summary>
        private JsonObject SaveGroup(JsonObject b, TaltazoUser me)
        {
            var group = Group(b, me);
            if (group.Kind == "Direct")
            {
                throw BadRequest("A one-to-one chat has no name or picture of its own.");
            }
            if (b.ContainsKey("name"))
            {
                group.Name = string.IsNullOrWhiteSpace(Opt(b, "name")) ? null : Opt(b, "name").Trim();
            }
            if (Opt(b, "picture") is string key)
            {
                group.Picture = Uploaded(key, me).Key;
            }
            db.Update(group);
            Tell(group.Id, new JsonObject { ["type"] = "group", ["groupId"] = group.Id });
            return GroupJson(group, me.Id);
        }

        /// <summary>Confirms a notification, or answers its poll with one of its options, once; the sender hears of it.</summary>
        private JsonObject Confirm(JsonObject b, TaltazoUser me)
        {
            var message = db.Find<TaltazoMessage>(b["messageId"].GetValue<int>());
            if (message == null || !NotificationKinds.Contains(message.Kind) || message.SenderId == me.Id || Members(message.GroupId).All(m => m.UserId != me.Id))
            {
                throw new ApiException(404, "unknown_notification", "There is no such notification for you.");
            }
            var option = Opt(b, "option");
            if (message.Kind == "Polling" && !JsonNode.Parse(message.Options).AsArray().Any(o => o.GetValue<string>() == option))
            {
                throw BadRequest("Choose one of the poll's answers.");
            }
            if (db.Table<TaltazoAnswer>().Where(a => a.MessageId == message.Id && a.UserId == me.Id).Count() == 0)
            {
                db.Insert(new TaltazoAnswer { MessageId = message.Id, UserId = me.Id, Option = message.Kind == "Polling" ? option : null });
                Later(message.SenderId, new JsonObject { ["type"] = "message", ["message"] = MessageJson(message, message.SenderId) });
            }
            return MessageJson(message, me.Id);
        }

        /// <summary>
        /// The admin control: the organisation's notification from one user to others, in their group (by name) that
        /// the sender's notifications go to; a poll has options, and attachments come as {name, data (base64)}.
        /// </summary>
        private JsonObject Notify(JsonObject b)
        {
            TaltazoUser User(string email) => db.Table<TaltazoUser>().Where(u => u.Email == email).FirstOrDefault() ?? throw new ApiException(404, "unknown_user", $"No user has the email {email}.");
            var from = User(Email(b));
            var to = (b["to"] as JsonArray ?? throw BadRequest("to is missing.")).Select(n => User(n.GetValue<string>().Trim().ToLowerInvariant())).ToList();
            var kind = Str(b, "kind");
            var options = b["options"] as JsonArray ?? new JsonArray();
            if (!NotificationKinds.Contains(kind) || (kind == "Polling" && options.Count < 2))
            {
                throw BadRequest("A notification is Standard, Conference or Polling (with two options or more).");
            }
            var name = Opt(b, "group") ?? "Notifications";
            var group = db.Table<TaltazoGroup>().Where(g => g.Kind == "Group" && g.CreatedBy == from.Id && g.Name == name).FirstOrDefault();
            if (group == null)
            {
                group = new TaltazoGroup { Kind = "Group", Name = name, CreatedBy = from.Id };
                db.Insert(group);
            }
            foreach (var user in to.Append(from).Where(u => Members(group.Id).All(m => m.UserId != u.Id)))
            {
                db.Insert(new TaltazoMember { GroupId = group.Id, UserId = user.Id });
            }
            var attachments = new JsonArray();
            foreach (var a in b["attachments"] as JsonArray ?? new JsonArray())
            {
                var file = new TaltazoFile { Key = Store.NewToken(), OwnerId = from.Id, Data = Convert.FromBase64String(a["data"].GetValue<string>()) };
                db.Insert(file);
                attachments.Add(new JsonObject { ["name"] = a["name"].GetValue<string>(), ["file"] = file.Key });
            }
            var message = new TaltazoMessage
            {
                GroupId = group.Id, SenderId = from.Id, Kind = kind, Text = Str(b, "text"), Time = DateTime.Now,
                Confirm = b["confirm"]?.GetValue<bool>() ?? kind == "Polling", Options = options.ToJsonString(), Attachments = attachments.ToJsonString(),
            };
            Post(message);
            return new JsonObject { ["id"] = message.Id, ["groupId"] = group.Id };
        }

        private async Task<IResult> PutFile(string key, HttpRequest request)
        {
            var data = new MemoryStream();
            await request.Body.CopyToAsync(data);
            lock (store.Gate)
            {
                var file = db.Find<TaltazoFile>(key);
                if (file == null || file.Data != null)
                {
                    return Results.NotFound();
                }
                file.Data = data.ToArray();
                db.Update(file);
            }
            return Results.Text("{}", "application/json");
        }

        private IResult GetFile(string key)
        {
            lock (store.Gate)
            {
                var data = db.Find<TaltazoFile>(key)?.Data;
                return data == null ? Results.NotFound() : Results.Bytes(data, "application/octet-stream");
            }
        }

        /// <summary>Keeps the message, shows the conversation again on every member's list and sends it to them.</summary>
        private void Post(TaltazoMessage message)
        {
            db.Insert(message);
            db.Execute("UPDATE TaltazoMember SET Hidden = 0 WHERE GroupId = ?", message.GroupId);
            foreach (var member in Members(message.GroupId))
            {
                Later(member.UserId, new JsonObject { ["type"] = "message", ["message"] = MessageJson(message, member.UserId) });
                PushMessage(message, member.UserId);
            }
        }

        /// <summary>
        /// The message as the viewer sees it: the viewer's own with its status (Read once all others read it); a
        /// notification with its options and attachments, whether the viewer still has to confirm it and the viewer's
        /// answer, and for its sender the answers so far.
        /// </summary>
        private JsonObject MessageJson(TaltazoMessage m, int viewer)
        {
            var json = new JsonObject
            {
                ["id"] = m.Id, ["groupId"] = m.GroupId, ["sender"] = m.SenderId, ["senderName"] = Name(db.Find<TaltazoUser>(m.SenderId)),
                ["kind"] = m.Kind, ["text"] = m.Text, ["file"] = m.File, ["fileName"] = m.FileName, ["time"] = m.Time,
            };
            if (m.SenderId == viewer)
            {
                json["status"] = Members(m.GroupId).Where(x => x.UserId != viewer).All(x => x.ReadUpTo >= m.Id) ? "Read" : "Delivered";
            }
            if (db.Find<TaltazoUser>(m.EscalationUserId) is TaltazoUser colleague)
            {
                json["escalation"] = new JsonObject { ["userId"] = colleague.Id, ["name"] = Name(colleague) };
            }
            if (NotificationKinds.Contains(m.Kind))
            {
                var answers = db.Table<TaltazoAnswer>().Where(a => a.MessageId == m.Id).ToList();
                var mine = answers.FirstOrDefault(a => a.UserId == viewer);
                json["confirm"] = m.Confirm && m.SenderId != viewer && mine == null;
                json["answer"] = mine?.Option;
                json["options"] = JsonNode.Parse(m.Options);
                json["attachments"] = JsonNode.Parse(m.Attachments);
                if (m.SenderId == viewer && answers.Count > 0)
                {
                    json["answers"] = string.Join(", ", answers.Select(a => Name(db.Find<TaltazoUser>(a.UserId)) + (a.Option == null ? " confirmed" : ": " + a.Option)));
                }
            }
            return json;
        }

        /// <summary>The conversation for the viewer: a one-to-one chat is named for the other user, an unnamed group for its others.</summary>
        private JsonObject GroupJson(TaltazoGroup group, int viewer) => new JsonObject
        {
            ["id"] = group.Id,
            ["type"] = group.Kind,
            ["notifications"] = group.Kind == "Group",
            ["title"] = group.Name ?? string.Join(", ", Members(group.Id).Where(m => m.UserId != viewer).Select(m => Name(db.Find<TaltazoUser>(m.UserId)))),
            ["picture"] = group.Picture,
        };

        /// <summary>The conversation groupId of the body, which the user has to be in.</summary>
        private TaltazoGroup Group(JsonObject b, TaltazoUser me)
        {
            var id = b["groupId"]?.GetValue<int>() ?? throw BadRequest("groupId is missing.");
            return Members(id).Any(m => m.UserId == me.Id) ? db.Find<TaltazoGroup>(id) : throw new ApiException(404, "unknown_group", "There is no such conversation for you.");
        }

        private List<TaltazoMember> Members(int groupId) => db.Table<TaltazoMember>().Where(m => m.GroupId == groupId).ToList();

        private TaltazoFile Uploaded(string key, TaltazoUser me) =>
            db.Find<TaltazoFile>(key) is TaltazoFile file && file.OwnerId == me.Id && file.Data != null ? file : throw BadRequest("The file is not uploaded.");

        private void Tell(int groupId, JsonObject e)
        {
            foreach (var member in Members(groupId))
            {
                Later(member.UserId, e);
            }
        }

        private void Later(int userId, JsonObject e) => queued.Add((userId, (JsonObject)e.DeepClone()));

        /// <summary>Within the away message's time frame: its dates, or daily its hours (which may span midnight).</summary>
        private static bool IsAway(TaltazoUser user)
        {
            var now = DateTime.Now;
            if (!user.AwayEnabled)
            {
                return false;
            }
            if (!user.AwayDaily)
            {
                return now >= user.AwayStart && now < user.AwayEnd;
            }
            var (start, end, time) = (user.AwayStart.TimeOfDay, user.AwayEnd.TimeOfDay, now.TimeOfDay);
            return start < end ? time >= start && time < end : time >= start || time < end;
        }
    }
}
