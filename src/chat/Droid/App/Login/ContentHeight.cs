/*
 * Three content-height sizes, Small, Medium and Large, used in the Login namespace.
 */
namespace chat.Droid.App.Login
{
    public enum ContentHeight
    {
        Small,
        Medium,
        Large
    }
}
