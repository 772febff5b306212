// Part of the Android host stand-in: Android.Support.V4.Content (ContextCompat, FileProvider, ContentResolverCompat) and Settings.Secure.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);

        public static Android.Graphics.Color GetColor(Context context, int id) => context.Resources.GetColor(id);

        public static ColorStateList GetColorStateList(Context context, int id) => context.Resources.GetColorStateList(id);

        /// <summary>
        /// Starts each intent on its own; Android launches the array together as one stack.
        /// </summary>
        public static bool StartActivities(Context context, Intent[] intents)
        {
            foreach (var i in intents)
            {
                context.StartActivity(i);
            }
            return true;
        }

        /// <summary>
        /// Gives only the primary folder; Android also lists secondary storage.
        /// </summary>
        public static Java.IO.File[] GetExternalFilesDirs(Context context, string type) => new[] { context.GetExternalFilesDir(type) };
    }

    /// <summary>Hands out content:// URIs for files in the data folder; the host's content resolver opens them.</summary>
    public class FileProvider : ContentProvider
    {
        private static readonly Dictionary<string, string> Paths = new Dictionary<string, string>();

        /// <summary>
        /// Takes any file; Android throws IllegalArgumentException for files outside the configured
        /// paths.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var id = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(file.AbsolutePath)).Replace('/', '_').Replace('+', '-').TrimEnd('=');
            lock (Paths)
            {
                Paths[id] = file.AbsolutePath;
            }
            return Android.Net.Uri.Parse("content://" + authority + "/files/" + id + "/" + Android.Net.Uri.Encode(file.Name));
        }

        internal static string PathFor(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            if (segments.Count < 2 || segments[0] != "files")
            {
                return null;
            }
            lock (Paths)
            {
                return Paths.TryGetValue(segments[1], out var path) ? path : null;
            }
        }
    }

    public static class ContentResolverCompat
    {
        /// <summary>
        /// Ignores the cancellation signal, which Android passes on to the query.
        /// </summary>
        public static Android.Database.ICursor Query(ContentResolver resolver, Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder, Android.Support.V4.OS.CancellationSignal cancellationSignal) => resolver.Query(uri, projection, selection, selectionArgs, sortOrder);
    }
}

namespace Android.Support.V4.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            IsCanceled = true;
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CancelEvent;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's Android ID: 16 hex digits made once per data folder.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                // Other names give null here; Android looks them up in secure settings.
                if (name != AndroidId)
                {
                    return null;
                }
                var path = System.IO.Path.Combine(AndroidHost.Current.DataDir, "android_id");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                }
                return File.ReadAllText(path).Trim();
            }
        }
    }
}
