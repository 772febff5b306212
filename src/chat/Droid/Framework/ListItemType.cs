/*
 * Marks a list entry as a Header with value 0 or an Item with value 1.
 */
namespace chat.Droid.Framework
{
    public enum ListItemType
    {
        Header = 0,
        Item = 1
    }
}
