namespace chat.Shared.API.Models
{
    /// <summary>
    /// Where an audit event is sent; stored as a number.
    /// </summary>
    public enum EvdavanEventDestinations
    {
    }

    /// <summary>
    /// The inputs of an audit event, kept as JSON.
    /// </summary>
    public interface IEventInput
    {
    }

    /// <summary>
    /// An audit event waiting in the user's storage to be sent.
    /// </summary>
    public class EvdavanEvent
    {
        public int Id { get; set; }
        public string AuditEventType { get; set; }
        public EvdavanEventDestinations Destination { get; set; }
        public long EventTime { get; set; }
        public IEventInput Inputs { get; set; }
    }
}
