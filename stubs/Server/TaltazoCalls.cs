// Stand-in for the other version's server (stubs/Server), its calls and pushes: a call's signalling between two users
// (offer, answer, hold, hang-up) over the live link, the pushes it queues for each phone's Urban Airship channel (fetched
// with GET /push/{channel}), and the stand-in for the call SDKs' media service: the rooms where the OpenTok and Agora
// stand-ins of phones in other processes meet (a WebSocket /rooms/{room}/{member}, see stubs/Libraries/CallRooms.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SQLite;

namespace Server
{
    /// <summary>A call from one user to another: ringing, then answered, and at last declined, missed or ended.</summary>
    internal sealed class TaltazoCall
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Caller { get; set; }
        public int Callee { get; set; }
        public bool Video { get; set; }
        public string Provider { get; set; }
        public string Room { get; set; }
        public string State { get; set; }
        public DateTime Started { get; set; }
        public DateTime Answered { get; set; }
    }

    /// <summary>A phone's Urban Airship channel, which gets its user's pushes.</summary>
    internal sealed class TaltazoPushChannel
    {
        [PrimaryKey]
        public string ChannelId { get; set; }
        [Indexed]
        public int UserId { get; set; }
    }

    internal sealed partial class TaltazoCommands
    {
        /// <summary>The OpenTok project's key that the sessions' tokens belong to.</summary>
        private const string OpenTokApiKey = "taltazo";
        private readonly Dictionary<string, Dictionary<string, WebSocket>> rooms = new Dictionary<string, Dictionary<string, WebSocket>>();

        private void AddCalls()
        {
            db.CreateTable<TaltazoCall>();
            db.CreateTable<TaltazoPushChannel>();
            db.CreateTable<PushMessage>();
            commands["pushChannel"] = (b, u, r) =>
            {
                db.InsertOrReplace(new TaltazoPushChannel { ChannelId = Str(b, "channelId"), UserId = Me(u).Id });
                return new JsonObject();
            };
            commands["call"] = (b, u, r) => StartCall(b, Me(u));
            commands["answerCall"] = (b, u, r) => AnswerCall(FindCall(b, Me(u)), u);
            commands["endCall"] = (b, u, r) => EndCall(FindCall(b, Me(u)), u);
            commands["holdCall"] = (b, u, r) =>
            {
                var call = FindCall(b, Me(u));
                Later(Other(call, u), new JsonObject { ["type"] = "callHold", ["id"] = call.Id, ["hold"] = b["hold"]?.GetValue<bool>() ?? false });
                return new JsonObject();
            };
        }

        private static void MapCalls(WebApplication app)
        {
            app.Map("/rooms/{room}/{member}", (string room, string member, HttpContext context, TaltazoCommands t) => t.Room(room, member, context));
        }

        /// <summary>Rings the user: the call over the live link, and a push for the phones that are not connected.</summary>
        private JsonObject StartCall(JsonObject b, TaltazoUser me)
        {
            var callee = db.Find<TaltazoUser>(b["userId"]?.GetValue<int>() ?? 0);
            if (callee == null || callee.Id == me.Id)
            {
                throw new ApiException(404, "unknown_user", "There is no one to call.");
            }
            var video = b["video"]?.GetValue<bool>() ?? false;
            var call = new TaltazoCall { Caller = me.Id, Callee = callee.Id, Video = video, Provider = Str(b, "provider"), Room = Store.NewToken(), State = "ringing", Started = DateTime.UtcNow };
            db.Insert(call);
            Later(callee.Id, new JsonObject { ["type"] = "call", ["call"] = CallJson(call, callee) });
            Airship(call, "calling", $"{Name(me)} is calling you ({(video ? "video" : "audio")}).");
            return CallJson(call, me);
        }

        /// <summary>A phone that connects hears of the call ringing for its user (in the last minute), if one is.</summary>
        private void RingAgain(int userId)
        {
            JsonObject call;
            lock (store.Gate)
            {
                var since = DateTime.UtcNow.AddMinutes(-1);
                var ringing = db.Table<TaltazoCall>().Where(c => c.Callee == userId && c.State == "ringing" && c.Started > since).OrderByDescending(c => c.Id).FirstOrDefault();
                call = ringing == null ? null : CallJson(ringing, db.Find<TaltazoUser>(userId));
            }
            if (call != null)
            {
                Push(userId, new JsonObject { ["type"] = "call", ["call"] = call });
            }
        }

        private JsonObject AnswerCall(TaltazoCall call, TaltazoUser me)
        {
            if (call.Callee != me.Id || call.State != "ringing")
            {
                throw new ApiException(409, "call_over", "The call is over.");
            }
            call.State = "answered";
            call.Answered = DateTime.UtcNow;
            db.Update(call);
            Later(call.Caller, new JsonObject { ["type"] = "callAnswered", ["id"] = call.Id });
            Airship(call, "accept", null);
            return CallJson(call, me);
        }

        /// <summary>
        /// A ringing call hung up is missed (by the caller) or declined (by the callee); an answered one ends. Its record
        /// goes into the one-to-one chat of its users.
        /// </summary>
        private JsonObject EndCall(TaltazoCall call, TaltazoUser me)
        {
            if (call.State == "ringing" || call.State == "answered")
            {
                call.State = call.State == "answered" ? "ended" : me.Id == call.Caller ? "missed" : "declined";
                db.Update(call);
                Later(Other(call, me), new JsonObject { ["type"] = "callEnded", ["id"] = call.Id, ["state"] = call.State });
                if (call.State != "ended")
                {
                    Airship(call, "decline", null);
                }
                var kind = call.Video ? "Video" : "Audio";
                Post(new TaltazoMessage
                {
                    GroupId = Chat(new JsonObject { ["userIds"] = new JsonArray(call.Callee) }, db.Find<TaltazoUser>(call.Caller))["id"].GetValue<int>(),
                    SenderId = call.Caller,
                    Kind = (call.State == "ended" ? "" : "Missed") + (call.Video ? "VideoCall" : "AudioCall"),
                    Text = call.State == "ended" ? $"{kind} call, {DateTime.UtcNow - call.Answered:m\\:ss}" : $"{(call.State == "missed" ? "Missed" : "Declined")} {kind.ToLowerInvariant()} call",
                    Time = DateTime.Now,
                });
            }
            return CallJson(call, me);
        }

        /// <summary>Queues a push about the call for the callee's phones; "accept" and "decline" take the ringing one away.</summary>
        private void Airship(TaltazoCall call, string state, string alert) => ToPhones(call.Callee, new JsonObject
        {
            ["alert"] = alert,
            ["type"] = call.Video ? "call_video" : "call_audio",
            ["group"] = call.Id.ToString(),
            ["callstate"] = state,
        });

        /// <summary>Queues a push of a conversation's message for a member's phones, unless the member sent it.</summary>
        private void PushMessage(TaltazoMessage message, int userId)
        {
            if (userId == message.SenderId)
            {
                return;
            }
            var unread = db.ExecuteScalar<int>("SELECT COUNT(*) FROM TaltazoMessage m JOIN TaltazoMember u ON u.GroupId = m.GroupId AND u.UserId = ? " +
                "WHERE m.GroupId = ? AND m.Id > u.ReadUpTo AND m.SenderId <> ?", userId, message.GroupId, userId);
            ToPhones(userId, new JsonObject
            {
                ["alert"] = Name(db.Find<TaltazoUser>(message.SenderId)) + ": " + (message.Text ?? (FileLabels.TryGetValue(message.Kind, out var label) ? label : message.Kind)),
                ["type"] = NotificationKinds.Contains(message.Kind) ? "notification" : "chat",
                ["group"] = message.GroupId.ToString(),
                ["unread"] = unread.ToString(),
            });
        }

        /// <summary>Queues the push for each Urban Airship channel of the user's phones.</summary>
        private void ToPhones(int userId, JsonObject push)
        {
            foreach (var channel in db.Table<TaltazoPushChannel>().Where(c => c.UserId == userId).ToList())
            {
                db.Insert(new PushMessage { Token = channel.ChannelId, Data = push.ToJsonString() });
            }
        }

        private TaltazoCall FindCall(JsonObject b, TaltazoUser me)
        {
            var call = db.Find<TaltazoCall>(b["id"]?.GetValue<int>() ?? 0);
            return call != null && (call.Caller == me.Id || call.Callee == me.Id) ? call : throw new ApiException(404, "unknown_call", "There is no such call.");
        }

        private static int Other(TaltazoCall call, TaltazoUser me) => call.Caller == me.Id ? call.Callee : call.Caller;

        /// <summary>The call as one of its users sees it, with that user's token for the OpenTok session.</summary>
        private JsonObject CallJson(TaltazoCall call, TaltazoUser user)
        {
            var other = db.Find<TaltazoUser>(Other(call, user));
            return new JsonObject
            {
                ["id"] = call.Id,
                ["video"] = call.Video,
                ["provider"] = call.Provider,
                ["room"] = call.Room,
                ["apiKey"] = OpenTokApiKey,
                ["token"] = Store.NewToken(),
                ["outgoing"] = call.Caller == user.Id,
                ["state"] = call.State,
                ["peer"] = new JsonObject { ["id"] = other.Id, ["name"] = Name(other) },
            };
        }

        /// <summary>
        /// A member of a media room: hears of the members there and of each newcomer ({"joined": id}) and leaver
        /// ({"left": id}); a frame {"to": id or null, "kind", "data"} goes to that member, or to all the others, as
        /// {"from", "kind", "data"}.
        /// </summary>
        private async Task Room(string room, string member, HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            KeyValuePair<string, WebSocket>[] others;
            lock (rooms)
            {
                if (!rooms.TryGetValue(room, out var members))
                {
                    rooms[room] = members = new Dictionary<string, WebSocket>();
                }
                others = members.ToArray();
                members[member] = socket;
            }
            foreach (var other in others)
            {
                Send(socket, new JsonObject { ["joined"] = other.Key });
                Send(other.Value, new JsonObject { ["joined"] = member });
            }
            string text;
            while ((text = await Receive(socket, context.RequestAborted)) != null)
            {
                var frame = JsonNode.Parse(text);
                var to = frame["to"]?.GetValue<string>();
                foreach (var target in Members(room).Where(m => to == null ? m.Key != member : m.Key == to))
                {
                    Send(target.Value, new JsonObject { ["from"] = member, ["kind"] = frame["kind"]?.DeepClone(), ["data"] = frame["data"]?.DeepClone() });
                }
            }
            lock (rooms)
            {
                rooms[room].Remove(member);
                if (rooms[room].Count == 0)
                {
                    rooms.Remove(room);
                }
            }
            foreach (var other in Members(room))
            {
                Send(other.Value, new JsonObject { ["left"] = member });
            }
        }

        private KeyValuePair<string, WebSocket>[] Members(string room)
        {
            lock (rooms)
            {
                return rooms.TryGetValue(room, out var members) ? members.ToArray() : new KeyValuePair<string, WebSocket>[0];
            }
        }

        private static void Send(WebSocket socket, JsonObject frame)
        {
            lock (socket)
            {
                try
                {
                    socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (AggregateException)
                {
                    // The member went away; its own loop drops it.
                }
            }
        }
    }
}
