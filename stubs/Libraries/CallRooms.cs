// Part of the SDK stand-ins: where the sessions of the call SDKs' stand-ins (OpenTok, Agora) meet. A session or channel
// is a room; each phone's session is a member that hears who joins and leaves and what the others send. The relay that
// carries this is in this process by default; a host whose phones run in other processes sets one that goes through a server.
using System;
using System.Collections.Generic;
using System.Linq;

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
}
