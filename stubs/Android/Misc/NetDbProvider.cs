// Part of the Android host stand-in: Android.Net.Uri, Android.Database cursors, Android.Provider constants, IBinder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.OS
{
    public interface IBinder : IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable, IComparable
    {
        public abstract string Scheme { get; }
        public abstract string Path { get; }
        public abstract string Host { get; }
        public abstract string Authority { get; }
        public abstract string EncodedAuthority { get; }
        public abstract string Query { get; }
        public abstract string Fragment { get; }
        public abstract string LastPathSegment { get; }
        public abstract IList<string> PathSegments { get; }
        public abstract int Port { get; }
        public abstract string GetQueryParameter(string key);

        public static readonly Uri Empty = Parse("");

        /// <summary>
        /// A null string throws ArgumentNullException here, where Android throws
        /// NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        /// <summary>
        /// The absolute path is concatenated without percent-encoding, unlike Android, which
        /// encodes the path, so a space or '#' in a file name reaches System.Uri raw.
        /// </summary>
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => Parse(baseUri.ToString().TrimEnd('/') + "/" + global::System.Uri.EscapeDataString(pathSegment));

        /// <summary>
        /// A null input gives "" here and from Decode, where Android's encode and decode return
        /// null.
        /// </summary>
        public static string Encode(string s) => global::System.Uri.EscapeDataString(s ?? "");

        public static string Decode(string s) => global::System.Uri.UnescapeDataString(s ?? "");

        public int CompareTo(object obj) => string.CompareOrdinal(ToString(), obj?.ToString());

        public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public Builder BuildUpon() => new Builder(ToString());

        public class Builder : Java.Lang.Object
        {
            private readonly global::System.Text.StringBuilder text;
            private bool hasQuery;

            public Builder()
            {
                text = new global::System.Text.StringBuilder();
            }

            internal Builder(string start)
            {
                text = new global::System.Text.StringBuilder(start);
                hasQuery = start.Contains('?');
            }

            public Builder Scheme(string scheme)
            {
                text.Insert(0, scheme + "://");
                return this;
            }

            public Builder Authority(string authority)
            {
                text.Append(authority);
                return this;
            }

            /// <summary>
            /// The segment is appended at the end of the text, so after BuildUpon on a URI with a
            /// query or fragment it lands after them, unlike Android, which keeps the path before
            /// the query.
            /// </summary>
            public Builder AppendPath(string segment)
            {
                text.Append('/').Append(Encode(segment));
                return this;
            }

            public Builder AppendQueryParameter(string key, string value)
            {
                text.Append(hasQuery ? '&' : '?').Append(Encode(key)).Append('=').Append(Encode(value));
                hasQuery = true;
                return this;
            }

            public Uri Build() => Parse(text.ToString());
        }

        private sealed class StringUri : Uri
        {
            private readonly string text;
            private readonly global::System.Uri uri;

            public StringUri(string text)
            {
                this.text = text;
                global::System.Uri.TryCreate(text, UriKind.Absolute, out uri);
            }

            public override string Scheme => uri?.Scheme ?? (text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null);

            /// <summary>
            /// When System.Uri rejects the text and it has no ':', the whole text, including any
            /// query or fragment, becomes the path, and Query, Fragment and GetQueryParameter give
            /// null, unlike Android, which splits them out.
            /// </summary>
            public override string Path => uri == null ? (Scheme == null ? text : null) : global::System.Uri.UnescapeDataString(uri.AbsolutePath);

            public override string Host => uri?.Host;

            public override string Authority => uri == null ? null : (uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port);

            public override string EncodedAuthority => Authority;

            public override string Query => uri == null || uri.Query.Length == 0 ? null : global::System.Uri.UnescapeDataString(uri.Query.Substring(1));

            /// <summary>
            /// The fragment stays percent-encoded here, unlike Android's getFragment, which decodes
            /// it.
            /// </summary>
            public override string Fragment => uri == null || uri.Fragment.Length == 0 ? null : uri.Fragment.Substring(1);

            public override string LastPathSegment => PathSegments.LastOrDefault();

            public override IList<string> PathSegments => (Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();

            public override int Port => uri == null || uri.IsDefaultPort ? -1 : uri.Port;

            public override string GetQueryParameter(string key)
            {
                if (uri == null || uri.Query.Length <= 1)
                {
                    return null;
                }
                foreach (var pair in uri.Query.Substring(1).Split('&'))
                {
                    var eq = pair.IndexOf('=');
                    var k = global::System.Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                    if (k == key)
                    {
                        return eq < 0 ? "" : global::System.Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                    }
                }
                return null;
            }

            public override string ToString() => text;
        }
    }

    public sealed class MailTo : Java.Lang.Object
    {
        private MailTo(string to, string subject)
        {
            To = to;
            Subject = subject;
        }

        public string To { get; }

        public string Subject { get; }

        public static bool IsMailTo(string url) => url != null && url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase);

        public static MailTo Parse(string url)
        {
            var u = Uri.Parse(url);
            // A string that does not start with "mailto:" is sliced anyway and is not rejected,
            // unlike Android, which throws ParseException.
            var body = url.Substring("mailto:".Length);
            var q = body.IndexOf('?');
            return new MailTo(global::System.Uri.UnescapeDataString(q < 0 ? body : body.Substring(0, q)), u.GetQueryParameter("subject"));
        }
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        public string Url { get; set; }
        public int PrimaryError { get; set; }
    }
}

namespace Android.Database
{
    public enum FieldType
    {
        Null = 0,
        Integer = 1,
        Float = 2,
        String = 3,
        Blob = 4,
    }

    public interface ICursor : IJavaObject
    {
        int Count { get; }
        int ColumnCount { get; }
        int Position { get; }
        bool IsClosed { get; }
        string[] GetColumnNames();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetColumnName(int columnIndex);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        double GetDouble(int columnIndex);
        byte[] GetBlob(int columnIndex);
        bool IsNull(int columnIndex);
        FieldType GetType(int columnIndex);
        bool MoveToFirst();
        bool MoveToNext();
        bool MoveToPosition(int position);
        bool MoveToLast();
        bool IsAfterLast { get; }
        void Close();
    }

    /// <summary>A cursor over rows held in memory.</summary>
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<object[]> rows;

        public MatrixCursor(string[] columnNames)
            : this(columnNames, new object[0][])
        {
        }

        internal MatrixCursor(string[] columnNames, object[][] rows)
        {
            columns = columnNames;
            this.rows = rows.ToList();
        }

        /// <summary>
        /// The row length is not checked against the columns, unlike Android, which throws
        /// IllegalArgumentException.
        /// </summary>
        public void AddRow(object[] columnValues) => rows.Add(columnValues);

        public int Count => rows.Count;
        public int ColumnCount => columns.Length;
        public int Position { get; private set; } = -1;
        public bool IsClosed { get; private set; }
        public bool IsAfterLast => Position >= rows.Count;
        public string[] GetColumnNames() => (string[])columns.Clone();
        /// <summary>
        /// This is an exact, case-sensitive match, unlike Android, which ignores case and a
        /// "table." prefix.
        /// </summary>
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public int GetColumnIndexOrThrow(string columnName) => GetColumnIndex(columnName) is int i && i >= 0 ? i : throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
        public string GetColumnName(int columnIndex) => columns[columnIndex];
        /// <summary>
        /// At position -1 or Count this throws ArgumentOutOfRangeException, where Android throws
        /// CursorIndexOutOfBoundsException.
        /// </summary>
        private object Value(int i) => rows[Position][i];
        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();
        public int GetInt(int columnIndex) => Convert.ToInt32(Value(columnIndex) ?? 0);
        public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex) ?? 0L);
        public double GetDouble(int columnIndex) => Convert.ToDouble(Value(columnIndex) ?? 0d);
        /// <summary>
        /// A value that is not a byte array gives null here, where Android's cast throws
        /// ClassCastException.
        /// </summary>
        public byte[] GetBlob(int columnIndex) => Value(columnIndex) as byte[];
        public bool IsNull(int columnIndex) => Value(columnIndex) == null;

        public FieldType GetType(int columnIndex)
        {
            switch (Value(columnIndex))
            {
                case null:
                    return FieldType.Null;
                case string _:
                    return FieldType.String;
                case byte[] _:
                    return FieldType.Blob;
                case double _:
                case float _:
                    return FieldType.Float;
                // Any other object, for example a bool, counts as Integer here, where Android
                // reports it as String.
                default:
                    return FieldType.Integer;
            }
        }

        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToNext() => MoveToPosition(Position + 1);
        public bool MoveToLast() => MoveToPosition(rows.Count - 1);

        public bool MoveToPosition(int position)
        {
            Position = Math.Max(-1, Math.Min(position, rows.Count));
            return Position >= 0 && Position < rows.Count;
        }

        public void Close() => IsClosed = true;
    }

    public class ContentObserver : Java.Lang.Object
    {
    }
}

namespace Android.Provider
{
    public static class OpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }

    public enum ThumbnailKind
    {
        MiniKind = 1,
        FullScreenKind = 2,
        MicroKind = 3,
    }

    public enum VideoThumbnailKind
    {
        MiniKind = 1,
        FullScreenKind = 2,
        MicroKind = 3,
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";

        public static class MediaColumns
        {
            public const string Id = "_id";
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
            public const string MimeType = "mime_type";
            public const string DateAdded = "date_added";
            public const string DateModified = "date_modified";
            public const string Size = "_size";
        }

        public static class Images
        {
            public static class ImageColumns
            {
                public const string Data = "_data";
                public const string Orientation = "orientation";
            }

            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                public static Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url)
                {
                    using (var stream = cr.OpenInputStream(url))
                    {
                        return BitmapFactory.DecodeStream(stream);
                    }
                }
            }

            public static class Thumbnails
            {
                /// <summary>The photo of that media id, decoded (null when the media store has none).</summary>
                public static Bitmap GetThumbnail(ContentResolver cr, long origId, ThumbnailKind kind, BitmapFactory.Options options) => BitmapFactory.DecodeFile(cr.MediaPath(origId), options);
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }

            public static class Thumbnails
            {
                /// <summary>A frame of the video of that media id, at most 512x384 (null when the media store has none).</summary>
                public static Bitmap GetThumbnail(ContentResolver cr, long origId, VideoThumbnailKind kind, BitmapFactory.Options options)
                {
                    var retriever = new Android.Media.MediaMetadataRetriever();
                    try
                    {
                        retriever.SetDataSource(cr.MediaPath(origId));
                        return retriever.GetScaledFrameAtTime(0, Android.Media.Option.ClosestSync, 512, 384);
                    }
                    catch (Java.Lang.Exception)
                    {
                        return null;
                    }
                    finally
                    {
                        retriever.Release();
                    }
                }
            }
        }
    }

    public static class ContactsContract
    {
        public static class RawContacts
        {
            public const string ContentType = "vnd.android.cursor.dir/raw_contact";
        }

        public static class Intents
        {
            public static class Insert
            {
                public const string Action = "android.intent.action.INSERT";
                public const string Email = "email";
                public const string Phone = "phone";
                public const string Name = "name";
            }
        }

        public static class Data
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.contacts/data");

            public static class InterfaceConsts
            {
                public const string ContactId = "contact_id";
                public const string Mimetype = "mimetype";
            }
        }

        public static class CommonDataKinds
        {
            public static class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
                public const string DisplayName = "data1";
                public const string GivenName = "data2";
                public const string FamilyName = "data3";
            }

            public static class Email
            {
                public const string ContactId = "contact_id";
                public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.contacts/data/emails");

                public static class InterfaceConsts
                {
                    public const string ContactId = "contact_id";
                    public const string DisplayName = "display_name";
                    public const string Data = "data1";
                    public const string Data1 = "data1";
                }
            }

            public static class Phone
            {
                public const string ContactId = "contact_id";
                public const string Number = "data1";
                public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.contacts/data/phones");

                public static class InterfaceConsts
                {
                    public const string ContactId = "contact_id";
                    public const string DisplayName = "display_name";
                    public const string Data = "data1";
                    public const string Data1 = "data1";
                    public const string Data2 = "data2";
                    public const string HasPhoneNumber = "has_phone_number";
                    public const string PhotoThumbUri = "photo_thumb_uri";
                }
            }
        }
    }
}
