// Part of the SDK stand-ins: where the sessions of the call SDKs' stand-ins (OpenTok, Agora) meet. A session or channel
// is a room; each phone's session is a member that hears who joins and leaves and what the others send. The relay that
// carries this is in this process by default; a host whose phones run in other processes sets one that goes through a server
// (ServerRelay: the media service's stand-in in stubs/Server, /rooms/{room}/{member}).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Libraries.Calls
{
    /// <summary>One phone's session in a room, as the relay sees it.</summary>
    public interface IRoomMember
    {
        string Id { get; }

        /// <summary>Another member is in the room: told once for each member already there on joining, then for each newcomer.</summary>
        void Joined(string member);

        void Left(string member);

        void Received(string from, string kind, string data);
    }

    public interface IRoomRelay
    {
        void Join(string room, IRoomMember member);

        void Leave(string room, IRoomMember member);

        /// <summary>Sends to one member, or to every other member of the room when <paramref name="to"/> is null.</summary>
        void Send(string room, string from, string to, string kind, string data);
    }

    public static class CallRooms
    {
        public static IRoomRelay Relay { get; set; } = new LocalRelay();

        /// <summary>The rooms of the sessions running in this process.</summary>
        private sealed class LocalRelay : IRoomRelay
        {
            private readonly Dictionary<string, List<IRoomMember>> rooms = new Dictionary<string, List<IRoomMember>>();

            public void Join(string room, IRoomMember member)
            {
                IRoomMember[] others;
                lock (rooms)
                {
                    if (!rooms.TryGetValue(room, out var members))
                    {
                        rooms[room] = members = new List<IRoomMember>();
                    }
                    others = members.ToArray();
                    members.Add(member);
                }
                foreach (var other in others)
                {
                    member.Joined(other.Id);
                    other.Joined(member.Id);
                }
            }

            public void Leave(string room, IRoomMember member)
            {
                IRoomMember[] others;
                lock (rooms)
                {
                    if (!rooms.TryGetValue(room, out var members) || !members.Remove(member))
                    {
                        return;
                    }
                    others = members.ToArray();
                    if (members.Count == 0)
                    {
                        rooms.Remove(room);
                    }
                }
                foreach (var other in others)
                {
                    other.Left(member.Id);
                }
            }

            public void Send(string room, string from, string to, string kind, string data)
            {
                IRoomMember[] targets;
                lock (rooms)
                {
                    targets = rooms.TryGetValue(room, out var members) ? members.Where(m => to == null ? m.Id != from : m.Id == to).ToArray() : new IRoomMember[0];
                }
                foreach (var target in targets)
                {
                    target.Received(from, kind, data);
                }
            }
        }
    }
    /// <summary>
    /// The rooms of the media service's stand-in on a server: each member of a room is a WebSocket to
    /// {server}/rooms/{room}/{member}, whose frames say who joined or left ({"joined"|"left": id}) and what the others sent
    /// ({"from", "kind", "data"}); a member sends {"to", "kind", "data"}.
    /// </summary>
    public sealed class ServerRelay : IRoomRelay
    {
        private readonly string url;
        private readonly Dictionary<(string, string), ClientWebSocket> sockets = new Dictionary<(string, string), ClientWebSocket>();

        /// <param name="server">The server's address, http://host:port.</param>
        public ServerRelay(string server)
        {
            url = "ws" + server.TrimEnd('/').Substring(4);
        }

        public void Join(string room, IRoomMember member)
        {
            var socket = new ClientWebSocket();
            socket.ConnectAsync(new Uri(url + "/rooms/" + Uri.EscapeDataString(room) + "/" + Uri.EscapeDataString(member.Id)), CancellationToken.None).Wait();
            lock (sockets)
            {
                sockets[(room, member.Id)] = socket;
            }
            Task.Run(() => Listen(socket, member));
        }

        public void Leave(string room, IRoomMember member)
        {
            ClientWebSocket socket;
            lock (sockets)
            {
                if (!sockets.Remove((room, member.Id), out socket))
                {
                    return;
                }
            }
            lock (socket)
            {
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
            }
        }

        public void Send(string room, string from, string to, string kind, string data)
        {
            ClientWebSocket socket;
            lock (sockets)
            {
                if (!sockets.TryGetValue((room, from), out socket))
                {
                    return;
                }
            }
            lock (socket)
            {
                socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(new { to, kind, data }), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
        }

        private static async Task Listen(ClientWebSocket socket, IRoomMember member)
        {
            var buffer = new byte[8192];
            var text = new System.IO.MemoryStream();
            try
            {
                while (true)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return;
                    }
                    text.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    var frame = JsonNode.Parse(text.ToArray());
                    text.SetLength(0);
                    if (frame["joined"] is JsonNode joined)
                    {
                        member.Joined(joined.GetValue<string>());
                    }
                    else if (frame["left"] is JsonNode left)
                    {
                        member.Left(left.GetValue<string>());
                    }
                    else
                    {
                        member.Received(frame["from"].GetValue<string>(), frame["kind"].GetValue<string>(), frame["data"].GetValue<string>());
                    }
                }
            }
            catch (WebSocketException)
            {
                // The server went away: the room is gone for this member.
            }
        }
    }
}
