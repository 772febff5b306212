namespace chat.Shared.Models
{
    /// <summary>
    /// A file waiting to be uploaded to the user's gallery.
    /// </summary>
    public interface IMediaUploadItem
    {
        string AccountId { get; }
        string OriginalFileName { get; }
    }
}
