// Part of the Android host stand-in: content providers. The host creates the app's [ContentProvider] for an authority
// on first use; the content resolver hands it the queries, types and file opens of its content:// URIs.
using System.IO;
using Android.Database;
using Android.OS;

namespace Android.Content
{
    public abstract class ContentProvider : Java.Lang.Object
    {
        public Context Context => AndroidHost.Current?.Application;

        public virtual bool OnCreate() => true;

        public virtual ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;

        public virtual string GetType(Android.Net.Uri uri) => null;

        public virtual Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) => null;

        public virtual int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs) => 0;

        public virtual int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) => 0;

        public virtual ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode) => throw new Java.IO.FileNotFoundException("No files supported by provider at " + uri);
    }
}

namespace Android.OS
{
    [System.Flags]
    public enum ParcelFileMode
    {
        ReadOnly = 0x10000000,
        WriteOnly = 0x20000000,
        ReadWrite = 0x30000000,
    }

    /// <summary>An open file a provider hands out.</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        private ParcelFileDescriptor(string path, ParcelFileMode mode)
        {
            Path = path;
            Mode = mode;
        }

        internal string Path { get; }

        internal ParcelFileMode Mode { get; }

        public static ParcelFileDescriptor Open(Java.IO.File file, [Android.Runtime.GeneratedEnum] ParcelFileMode mode)
        {
            if (mode == ParcelFileMode.ReadOnly && !File.Exists(file.AbsolutePath))
            {
                throw new Java.IO.FileNotFoundException(file.AbsolutePath);
            }
            return new ParcelFileDescriptor(file.AbsolutePath, mode);
        }
    }
}
