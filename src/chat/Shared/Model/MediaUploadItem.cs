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

        [JsonProperty("EncryptionKey")]
        private string EncryptionKeyText => EncryptionKey == null ? null : EvdavanCrypto.Base64UrlEncode(EncryptionKey);

        public string OriginalFileMd5Hash { get; set; }
        public string OriginalFileName { get; set; }

        [JsonIgnore]
        public SKBitmap Thumbnail => File.Exists(ThumbnailPath) ? SKBitmap.Decode(ThumbnailPath) : null;

        [JsonIgnore]
        public double PercentComplete { get; set; }

        [JsonIgnore]
        public IObservable<UploadState> WhenStateChanged => whenStateChanged;

        [JsonIgnore]
        private readonly Subject<UploadState> whenStateChanged = new Subject<UploadState>();

        public void Cancel()
        {
            throw new NotImplementedException();
        }

        public void Retry()
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
