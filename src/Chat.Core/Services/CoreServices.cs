/*
 * Small services used through their interfaces: one uploads the debug log to the server, one keeps
 * the last crash report in a file, one deletes a cached file, one builds the app settings for the
 * current environment, and one tells whether a passcode is enforced. File access goes through the
 * MvvmCross file store, which is resolved again on each call. The only state any class keeps is
 * the device management service passed to MobilePasscodeProvider.
 */
using System;
using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;

namespace Chat.Core.Services
{
    public class ChatService : IChatService
    {
        public async Task<UploadLogResult> UploadLog(UploadLogReason reason)
        {
            // Posts the reason's enum name with the whole log text to "log", then maps the JSON
            // answer to UploadLogResult.
            return (await ApiClient.Post("log", new { reason = reason.ToString(), log = GetLog() })).ToObject<UploadLogResult>();
        }

        public string GetLog()
        {
            return BaseDebugTrace.ReadLog();
        }
    }

    /// <summary>Keeps the last crash's report in the app's folder.</summary>
    public class DataService : IDataService
    {
        const string LastCrashFile = "lastcrash.txt";

        public void SaveLastCrashData(string data)
        {
            // A null report is written as an empty file, so reading it back gives "" rather than
            // null.
            Mvx.Resolve<IMvxFileStore>().WriteFile(LastCrashFile, data ?? string.Empty);
        }

        public string GetLastCrashData()
        {
            string data;
            // Null when the file can't be read, such as before any crash has been saved.
            return Mvx.Resolve<IMvxFileStore>().TryReadTextFile(LastCrashFile, out data) ? data : null;
        }
    }

    /// <summary>Downloaded files live in the app's folder under the path they were fetched to.</summary>
    public class CacheService : ICacheService
    {
        public void DeleteCacheEntry(string path)
        {
            var files = Mvx.Resolve<IMvxFileStore>();
            // Null or empty paths and missing files are skipped, so deleting the same entry twice
            // does nothing.
            if (!string.IsNullOrEmpty(path) && files.Exists(path))
                files.DeleteFile(path);
        }
    }

    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// A new object on every read, so changes made to it are not kept.
        /// </summary>
        public AppSettings AppSettings => new AppSettings { EnvironmentId = Environments.Current.Id };
    }

    /// <summary>A passcode is enforced when the device management's configuration sets its timeout.</summary>
    public class MobilePasscodeProvider : IPasscodeProvider
    {
        readonly IAirWatchService _airWatch;

        public MobilePasscodeProvider(IAirWatchService airWatch)
        {
            _airWatch = airWatch;
        }

        /// <summary>
        /// Only the key's presence counts and its value is never read, so any timeout value makes
        /// this true.
        /// </summary>
        public bool PasscodeEnforced => _airWatch.ReadAppConfiguration().ContainsKey("passcode_timeout");
    }
}
