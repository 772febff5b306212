// Stand-in for the HockeyApp SDK (HockeyApp.Android), crash reporting: once registered, a crash of the app (an exception
// the host's UI thread lets through) is written as a report under files/HockeyApp of the data folder, with the
// listener's description of that moment. At the next registration, reports that the listener uploads automatically are
// sent: they are kept in files/HockeyApp/sent, the stand-in for the crash service.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace HockeyApp.Android
{
    public abstract class CrashManagerListener : Java.Lang.Object
    {
        public virtual bool ShouldAutoUploadCrashes() => false;

        /// <summary>
        /// Whether the handler that was there before is skipped after the report is written; here the host
        /// keeps the crash either way, as it shows no crash dialog of its own.
        /// </summary>
        public virtual bool IgnoreDefaultHandler() => false;

        /// <summary>Kept with each report when the crash happens.</summary>
        public virtual string Description => null;
    }

    public static class CrashManager
    {
        private static EventHandler<RaiseThrowableEventArgs> handler;

        public static void Register(Context context, string appIdentifier, CrashManagerListener listener)
        {
            if (context == null || string.IsNullOrWhiteSpace(appIdentifier))
            {
                throw new Java.Lang.IllegalArgumentException("A context and an app identifier are needed.");
            }
            var folder = Directory.CreateDirectory(Path.Combine(context.FilesDir.AbsolutePath, "HockeyApp")).FullName;
            if (listener?.ShouldAutoUploadCrashes() == true)
            {
                Send(folder, appIdentifier);
            }
            AndroidEnvironment.UnhandledExceptionRaiser -= handler;
            handler = (sender, e) =>
            {
                var report = Path.Combine(folder, Guid.NewGuid().ToString());
                File.WriteAllText(report + ".stacktrace", "Package: " + context.PackageName + "\nDate: " + DateTime.UtcNow.ToString("O") + "\n\n" + e.Exception);
                if (listener?.Description is string description)
                {
                    File.WriteAllText(report + ".description", description);
                }
            };
            AndroidEnvironment.UnhandledExceptionRaiser += handler;
        }

        private static void Send(string folder, string appIdentifier)
        {
            var reports = Directory.GetFiles(folder, "*.stacktrace").OrderBy(File.GetLastWriteTimeUtc).ToArray();
            if (reports.Length == 0)
            {
                return;
            }
            var sent = Directory.CreateDirectory(Path.Combine(folder, "sent")).FullName;
            foreach (var report in reports)
            {
                var name = Path.GetFileNameWithoutExtension(report);
                var description = Path.ChangeExtension(report, ".description");
                File.WriteAllText(Path.Combine(sent, name + ".description"), "App: " + appIdentifier + "\n\n" + (File.Exists(description) ? File.ReadAllText(description) : ""));
                File.Delete(description);
                File.Move(report, Path.Combine(sent, name + ".stacktrace"), true);
            }
        }
    }
}
