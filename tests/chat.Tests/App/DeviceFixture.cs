using System;
using System.IO;
using Android.App;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// The app's tests boot it one at a time: the host and the app's core are one per process.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// Boots the app on the stand-in host in a new data folder, with no server set.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "chat-device-" + Guid.NewGuid().ToString("N"));
        protected readonly AndroidHost Host;

        protected DeviceTest()
        {
            Environment.SetEnvironmentVariable("DRANENEX_SERVER_URL", null);
            Host = global::Device.Device.Boot(dataDir);
        }

        public void Dispose()
        {
            Host.Dispose();
            Directory.Delete(dataDir, true);
        }
    }
}
