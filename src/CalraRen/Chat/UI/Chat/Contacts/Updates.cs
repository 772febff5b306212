namespace CalraRen.Chat.UI.Chat.Contacts
{
    public enum UpdateType
    {
        Add,
        Update,
        Delete
    }

    /// <summary>
    /// A change to one item of a list a screen shows.
    /// </summary>
    public class ItemUpdate
    {
        public ItemUpdate(UpdateType type, string id)
        {
            Type = type;
            Id = id;
        }

        public UpdateType Type { get; }
        public string Id { get; }
    }
}
