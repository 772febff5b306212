/*
 * Audit event row with its type, destination, time and serialized inputs, keyed by an
 * auto-increment Id.
 */
using SQLite;
using chat.Shared.API.Models;

namespace CalraRen.Chat.Storage
{
    public class DraneNexEvent
    {
        public string AuditEventType { get; set; }
        public EvdavanEventDestinations Destination { get; set; }
        public long EventTime { get; set; }
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Inputs { get; set; }
    }
}
