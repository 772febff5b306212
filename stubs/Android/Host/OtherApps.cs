// Part of the Android host stand-in: other apps installed beside the app (their package, signing certificate and the actions their activities take).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// An app installed beside the app: the package manager knows its package and certificate, and an intent for its
    /// package or for an action it takes goes to it. Its activities are plain handlers that answer with a result.
    /// </summary>
    public class OtherApp
    {
        public OtherApp(string packageName, byte[] certificate)
        {
            PackageName = packageName;
            Certificate = certificate;
        }

        public string PackageName { get; }

        public byte[] Certificate { get; }

        public AndroidHost Host { get; internal set; }

        /// <summary>What the app shows on its own screen, kept with the toasts as "package: text".</summary>
        protected void Show(string text) => Host.AddMessage(PackageName, text);

        /// <summary>What its activities do with an intent of each action (Intent.ActionMain is its launcher); the answer is the result they finish with.</summary>
        public Dictionary<string, Func<Intent, (Result Result, Intent Data)>> Activities { get; } = new Dictionary<string, Func<Intent, (Result, Intent)>>();

        internal bool Takes(Intent intent)
        {
            var package = intent.Package ?? intent.Component?.PackageName;
            // Its launcher takes only an intent for its package.
            return intent.Action != null && Activities.ContainsKey(intent.Action) && (package == PackageName || package == null && intent.Action != Intent.ActionMain);
        }
    }

    public sealed partial class AndroidHost
    {
        private readonly List<OtherApp> otherApps = new List<OtherApp>();

        /// <summary>The other apps installed on the device.</summary>
        public IReadOnlyList<OtherApp> OtherApps => otherApps.ToArray();

        /// <summary>Installs another app on the device.</summary>
        public void Install(OtherApp app)
        {
            app.Host = this;
            otherApps.Add(app);
        }

        internal OtherApp InstalledApp(string packageName) => otherApps.FirstOrDefault(a => a.PackageName == packageName);

        internal OtherApp OtherAppFor(Intent intent) => otherApps.FirstOrDefault(a => a.Takes(intent));

        /// <summary>The other app's activity takes the intent; a caller that asked for a result gets it as it resumes.</summary>
        private void StartInOtherApp(OtherApp app, Activity caller, Intent intent, int requestCode)
        {
            Post(() =>
            {
                var (result, data) = app.Activities[intent.Action](intent);
                if (caller == null || requestCode < 0 || !stack.Contains(caller))
                {
                    return;
                }
                caller.PendingResults.Add((requestCode, result, data));
                if (caller.State == ActivityState.Resumed)
                {
                    caller.PerformPause();
                    caller.State = ActivityState.Paused;
                    ResumeActivity(caller);
                }
            });
        }

        /// <summary>
        /// Another app starts an activity of the app for a result, as startActivityForResult does: the activity sees the
        /// caller's package, and the result it finishes with goes to onResult.
        /// </summary>
        public void StartForResultFromApp(string callingPackage, Intent intent, Action<Result, Intent> onResult)
        {
            var copy = new Intent(intent);
            copy.AddFlags(ActivityFlags.NewTask);
            Post(() =>
            {
                CreateApplication();
                var type = ResolveActivityType(copy) ?? throw new ActivityNotFoundException("No Activity found to handle " + copy);
                Launch(null, copy, type, -1, (callingPackage, onResult));
            });
        }
    }
}
