/*
 * Non-exported content provider, registered with the package name as its authority, that lets
 * other apps open local files through granted URI permissions; only file opening and MIME type
 * lookup do real work.
 */
using System.IO;

using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Webkit;

using Java.IO;

namespace Chat.Droid
{
    [ContentProvider(new string[] { PACKAGE_NAME }, Exported = false, GrantUriPermissions = true)]
    public class CustomContentProvider : ContentProvider
    {
        const string PACKAGE_NAME = "com.fentalor.taltazo.android.v3";

        public override ParcelFileDescriptor OpenFile(Uri uri, string mode)
        {
            // The URI path is used directly as a file system path and the requested mode is not
            // consulted: the file always opens read-only.
            return ParcelFileDescriptor.Open(new Java.IO.File(uri.Path), ParcelFileMode.ReadOnly);
        }

        public override int Delete(Uri uri, string selection, string[] selectionArgs)
        {
            throw new System.NotImplementedException();
        }

        public override string GetType(Uri uri)
        {
            string mimeType = "*/*";
            string fileExtension = MimeTypeMap.GetFileExtensionFromUrl(uri.ToString());

            if (fileExtension != null)
            {
                mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileExtension);
            }

            return mimeType;
        }

        public override Uri Insert(Uri uri, ContentValues values)
        {
            throw new System.NotImplementedException();
        }

        public override bool OnCreate()
        {
            return true;
        }

        public override ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }

        public override int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            throw new System.NotImplementedException();
        }
    }
}
