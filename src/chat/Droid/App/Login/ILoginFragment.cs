/*
 * Lets callers tell a login fragment to commit its edit through one method, CommitEdit.
 */
namespace chat.Droid.App.Login
{
    public interface ILoginFragment
    {
        void CommitEdit();
    }
}
