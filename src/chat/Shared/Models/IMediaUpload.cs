using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using CalraRen.Chat;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Chat;
using CalraRen.Chat.UI.Gallery;
using chat.Shared.Model;
using SkiaSharp;

namespace chat.Shared.Models
{
    /// <summary>
    /// The queue of files being uploaded to the user's gallery.
    /// </summary>
    public interface IMediaUpload
    {
        ObservableCollection<IMediaUploadItem> Uploads { get; }
        IObservable<Unit> WhenUploadsChanged { get; }
        Task Upload(string fileName, Stream body, Stream thumbnail);
    }

    /// <summary>
    /// The uploads of this session, in the order they were started. Each file is encrypted on the
    /// device with a key of its own (GalleryCache) and only the ciphertext goes to the server; once
    /// there, it is kept as a gallery item and leaves the queue. A refused upload stays, failed,
    /// until it is retried or cancelled. Called on the UI thread, whose context the transfer
    /// returns to.
    /// </summary>
    public class MediaUpload : IMediaUpload
    {
        private static readonly Logger Log = new Logger(typeof(MediaUpload));
        private readonly System.Reactive.Subjects.Subject<Unit> whenUploadsChanged = new System.Reactive.Subjects.Subject<Unit>();
        private readonly SyncManager sync;

        public MediaUpload(SyncManager sync)
        {
            this.sync = sync;
        }

        public ObservableCollection<IMediaUploadItem> Uploads { get; } = new ObservableCollection<IMediaUploadItem>();
        public IObservable<Unit> WhenUploadsChanged => whenUploadsChanged;

        /// <summary>
        /// Queues the file and starts sending it; done once it is queued.
        /// </summary>
        public Task Upload(string fileName, Stream body, Stream thumbnail)
        {
            var item = new MediaUploadItem(UploadType.Unknown, null, null)
            {
                OriginalFileName = fileName, AccountId = ChatApp.Instance.AccountManager.CurrentAccount.Email, Queue = this,
                Body = ReadAll(body), ThumbnailData = ReadAll(thumbnail),
            };
            Uploads.Add(item);
            whenUploadsChanged.OnNext(Unit.Default);
            Send(item);
            return Task.CompletedTask;
        }

        internal async void Send(MediaUploadItem item)
        {
            item.SetState(UploadState.Uploading, 0);
            try
            {
                var key = CryptoUtils.NewKey();
                var id = await new GalleryCache().Upload(key, new MemoryStream(item.Body));
                if (item.Cancelled)
                {
                    return;
                }
                var mediaType = MediaTypeOf(item.Body);
                if (mediaType == "video/mp4" && item.ThumbnailData != null)
                {
                    await new GalleryCache().Upload(key, new MemoryStream(item.ThumbnailData), new GalleryItem {Id = id}.VideoFrameId);
                }
                GalleryVM.AddUpload(sync, id, EvdavanCrypto.Base64UrlEncode(key), mediaType);
                item.SetState(UploadState.Done, 1);
                Uploads.Remove(item);
                whenUploadsChanged.OnNext(Unit.Default);
                ChatApp.Instance.LicenseManager.RefreshEvdavanLicense();
            }
            catch (Exception e)
            {
                Log.Error(e);
                item.SetState(UploadState.Fail, item.PercentComplete);
            }
        }

        internal void Cancel(MediaUploadItem item)
        {
            Uploads.Remove(item);
            whenUploadsChanged.OnNext(Unit.Default);
        }

        /// <summary>
        /// The picture's encoded format (the main screen sends photos as JPEG whatever they were),
        /// else a video.
        /// </summary>
        private static string MediaTypeOf(byte[] body)
        {
            using (var codec = SKCodec.Create(new MemoryStream(body)))
            {
                return codec == null ? "video/mp4" : "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            using (stream)
            {
                var data = new MemoryStream();
                stream.CopyTo(data);
                return data.ToArray();
            }
        }
    }
}
