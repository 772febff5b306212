using System;
using System.IO;
using CalraRen.Chat.Storage;

namespace chat.Tests.Storage
{
    /// <summary>
    /// A platform whose base folder is a new temporary folder, deleted on Dispose.
    /// </summary>
    public sealed class TestPlatform : IPlatform, IDisposable
    {
        public string BaseFolderPath { get; } =
            Path.Combine(Path.GetTempPath(), "chat-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(BaseFolderPath))
            {
                Directory.Delete(BaseFolderPath, true);
            }
        }
    }
}
