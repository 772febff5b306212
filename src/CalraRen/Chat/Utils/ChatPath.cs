using System.IO;
using CalraRen.Chat.Storage;

namespace CalraRen.Chat.Utils
{
    /// <summary>
    /// Where the databases live: the common one in the platform's base folder, each account's in a
    /// folder of its own beneath it.
    /// </summary>
    public static class ChatPath
    {
        public static string CommonPath(IPlatform platform)
        {
            return platform.BaseFolderPath;
        }

        public static string AccountFolderPath(IPlatform platform, string email)
        {
            return Path.Combine(CommonPath(platform), email);
        }
    }
}
