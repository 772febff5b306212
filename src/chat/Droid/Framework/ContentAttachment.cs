/*
 * Presents a local content or file URI as a chat attachment, reading its size and MIME type up
 * front and producing image or thumbnail streams on demand. For images the EXIF orientation is
 * applied before re-encoding; for videos the thumbnail is a frame taken from the video and the
 * body is the raw stream. When asked to, the source is deleted once the attachment is disposed or
 * finalized.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Support.Media;
using Android.Support.V4.Content;
using Android.Support.V4.OS;
using Android.Webkit;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using SkiaSharp;

namespace chat.Droid.Framework
{
    public class ContentAttachment : IAttachment
    {
        static readonly Logger Log = new Logger(typeof(ContentAttachment));

        private readonly Android.Net.Uri uri;
        private readonly bool deleteAfterDone;
        private readonly bool isImage;
        private Context context;
        public ContentAttachment(Context context, Android.Net.Uri uri, SKBitmap thumbnail, bool deleteAfterDone, bool isImage)
        {
            // A missing thumbnail is replaced with the placeholder image, so Thumbnail is never
            // null.
            if (thumbnail == null)
            {
                thumbnail = ApplicationUtilities.BadImage();
            }
            this.context = context;
            this.uri = uri;
            this.deleteAfterDone = deleteAfterDone;
            this.Thumbnail = thumbnail;
            this.isImage = isImage;
            if (uri.Scheme == "content")
            {
                var cursor = ContentResolverCompat.Query(context.ContentResolver, uri,
                    null, null, null, null, null);
                // Only the first row is read; columns other than MIME type and size are ignored.
                if (cursor.MoveToNext())
                {
                    for (int i = 0; i < cursor.ColumnCount; i++)
                    {
                        var columnName = cursor.GetColumnName(i);
                        if (columnName == "mime_type")
                        {
                            this.MediaType = cursor.GetString(i);
                        }
                        else if (columnName == OpenableColumns.Size)
                        {
                            this.SizeInBytes = cursor.GetLong(i);
                        }
                    }
                }
                cursor.Close();
            }
            else if (uri.Scheme == "file")
            {
                using (var f = new Java.IO.File(uri.Path))
                {
                    SizeInBytes = f.Length();
                }
                var ext = MimeTypeMap.GetFileExtensionFromUrl(uri.ToString());
                // A URI without an extension leaves MediaType null.
                if(!string.IsNullOrEmpty(ext))
                {
                    this.MediaType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext);
                }
            }
        }

        #region IAttachment implementation
        public string FileName { get; }

        public SKBitmap Thumbnail { get; }

        public long SizeInBytes { get; }

        public string MediaType { get; }

        #endregion


        #region IAttachmentAsync implementation

        public Task<Stream> ThumbnailAsync()
        {
            // The stream is produced synchronously on the calling thread and then wrapped in a
            // completed task.
            return Task.FromResult(ImageAsync(true));
        }

        public Task<Stream> BodyAsync()
        {
            return Task.FromResult(ImageAsync(false));
        }

        #endregion

        private Stream ImageAsync(bool isThumbnail)
        {
            Stream stream = null;
            // URIs with any other scheme give a null stream.
            if (uri.Scheme == "content")
            {
                stream = RotationCorrectedStream(context.ContentResolver.OpenInputStream(uri), isThumbnail);
            }
            else if (uri.Scheme == "file")
            {
                stream = RotationCorrectedStream(File.Open(uri.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), isThumbnail);
            }
            return stream;
        }

        private Stream RotationCorrectedStream(Stream originalStream, bool isThumbnail)
        {
            var stream = originalStream;
            // The stream is rewound before decoding, so a non-seekable source is first copied into
            // memory and the original closed.
            if (!originalStream.CanSeek)
            {
                MemoryStream ms = new MemoryStream();
                originalStream.CopyTo(ms);
                ms.Flush();
                originalStream.Close();
                ms.Seek(0, SeekOrigin.Begin);
                stream = ms;
            }
            // Non-image attachments skip rotation: the body is returned unchanged, and the
            // thumbnail becomes an extracted video frame.
            if (!isImage)
            {
                if (!isThumbnail)
                {
                    return stream;
                }
                using (var frame = ApplicationUtilities.GetVideoFrame(context, uri))
                {
                    return frame.ToStream();
                }
            }

            // Orientation comes from the EXIF data of the attachment, and the decoded image is rotated
            // to match.
            ExifInterface exif;
            if (uri.Scheme == "content")
            {
                // EXIF is read from its own stream opened on the same URI, keeping the decode
                // stream separate.
                using (var exifStream = context.ContentResolver.OpenInputStream(uri))
                {
                    exif = new ExifInterface(exifStream);
                }
            }
            else
            {
                exif = new ExifInterface(uri.Path);
            }
            // Rewinds so decoding starts at the first byte whether or not the stream was copied.
            stream.Seek(0, SeekOrigin.Begin);
            using (SKBitmap img = SKBitmap.Decode(stream))
            using (SKBitmap rotated = SKBitmapUtils.RotateIfNeeded(img, ApplicationUtilities.OrientationFromFilePath(exif)))
            {
                if (!isThumbnail)
                {
                    return rotated.ToStream();
                }
                else
                {
                    var thumbnail = rotated.GetThumbnail();
                    var ms = thumbnail.ToStream();
                    // GetThumbnail may hand back the rotated bitmap itself; that one is disposed
                    // by the using block, so only a distinct thumbnail is disposed here.
                    if (thumbnail != rotated)
                    {
                        thumbnail.Dispose();
                    }
                    return ms;
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Deletion runs on both explicit disposal and finalization; a failure is logged
                // and never thrown.
                if (deleteAfterDone)
                {
                    try
                    {
                        if (uri.Scheme == "content")
                        {
                            context.ContentResolver.Delete(uri, null, null);
                        }
                        else if (uri.Scheme == "file")
                        {
                            File.Delete(uri.Path);
                        }
                    }
                    catch
                    {
                        Log.Error("Could not dispose of the file or context!");
                    }
                }

                if(disposing)
                {
                    context = null;
                }

                // The flag makes the source get deleted at most once, even if Dispose is called
                // again.
                disposedValue = true;
            }
        }

        /// <summary>
        /// The finalizer path still uses context for a content-URI delete, since context is cleared
        /// only on explicit disposal.
        /// </summary>
        ~ContentAttachment()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops the finalizer from repeating the cleanup already
            // done.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
