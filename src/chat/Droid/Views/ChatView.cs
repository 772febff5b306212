using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Chat.Droid.Views
{
    /// <summary>
    /// Contact chat view
    /// </summary>
    public class ChatView : BaseChatView
    {
    }
}
