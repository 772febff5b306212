namespace Chat.Core.Enums
{
    /// <summary>How far a message got: the receipt line under it shows this.</summary>
    public enum MessageStatus
    {
        Sending,
        Sent,
        Delivered,
        Read,
        Failed,
    }
}
