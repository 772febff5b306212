/*
 * Holds one upload in MediaUpload's queue: the file and thumbnail bytes, its progress, a state
 * stream and the queue that owns it. Cancel and Retry hand the item back to that queue. The queue
 * calls SetState while sending, which records progress and pushes the new state to subscribers.
 * Serializing writes the paths, the key as Base64 URL text, and the original file's hash and name.
 * The [JsonIgnore] members and the internal in-memory fields are left out.
 */
using System;
using System.IO;
using System.Reactive.Subjects;
using chat.Shared.Models;
using CalraRen.Chat.Crypto;
using Newtonsoft.Json;
using SkiaSharp;

namespace chat.Shared.Model
{
    public enum UploadType
    {
        Unknown
    }

    /// <summary>
    /// Items start Queued. Send moves them to Uploading and then to Done or Fail, and Retry sends a
    /// failed item through Uploading again.
    /// </summary>
    public enum UploadState
    {
        Queued,
        Uploading,
        Done,
        Fail
    }

    /// <summary>
    /// A pending upload; ToString gives the JSON that the storage keeps encrypted.
    /// </summary>
    public class MediaUploadItem : IMediaUploadItem
    {
        public MediaUploadItem(UploadType type, string filePath, string thumbnailPath)
        {
            Type = type;
            FilePath = filePath;
            ThumbnailPath = thumbnailPath;
        }

        [JsonIgnore]
        public UploadType Type { get; }

        public string FilePath { get; }
        public string ThumbnailPath { get; }

        [JsonIgnore]
        public int Id { get; set; }

        [JsonIgnore]
        public string AccountId { get; set; }

        [JsonIgnore]
        public byte[] EncryptionKey { get; set; }

        /// <summary>
        /// Private and read-only, yet written to the JSON because of its attribute. It is null when
        /// no key is set.
        /// </summary>
        [JsonProperty("EncryptionKey")]
        private string EncryptionKeyText => EncryptionKey == null ? null : EvdavanCrypto.Base64UrlEncode(EncryptionKey);

        public string OriginalFileMd5Hash { get; set; }
        public string OriginalFileName { get; set; }

        /// <summary>
        /// Uses the in-memory thumbnail bytes first, then the thumbnail file, else null. It decodes
        /// a new bitmap on every read.
        /// </summary>
        [JsonIgnore]
        public SKBitmap Thumbnail => ThumbnailData != null ? SKBitmap.Decode(ThumbnailData) : File.Exists(ThumbnailPath) ? SKBitmap.Decode(ThumbnailPath) : null;

        [JsonIgnore]
        public double PercentComplete { get; set; }

        [JsonIgnore]
        public IObservable<UploadState> WhenStateChanged => whenStateChanged;

        /// <summary>
        /// A new subscriber hears the current state at once, as a row bound again asks for it.
        /// </summary>
        [JsonIgnore]
        private readonly BehaviorSubject<UploadState> whenStateChanged = new BehaviorSubject<UploadState>(UploadState.Queued);

        /// <summary>
        /// The file and its thumbnail while they wait in the queue, in memory only.
        /// </summary>
        internal byte[] Body { get; set; }
        internal byte[] ThumbnailData { get; set; }
        internal MediaUpload Queue { get; set; }
        /// <summary>
        /// Send checks this after the body upload returns, so a cancelled item is not added to the
        /// gallery.
        /// </summary>
        internal bool Cancelled { get; private set; }

        public void Cancel()
        {
            Cancelled = true;
            // Queue must already be set; MediaUpload.Upload assigns it before the item is sent.
            Queue.Cancel(this);
        }

        public void Retry()
        {
            Queue.Send(this);
        }

        internal void SetState(UploadState state, double percentComplete)
        {
            // Progress is stored before OnNext, so subscribers read the new value when notified.
            PercentComplete = percentComplete;
            whenStateChanged.OnNext(state);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
