using chat.Shared.Models;
using CalraRen.Chat.Crypto;
using Newtonsoft.Json;

namespace chat.Shared.Model
{
    public enum UploadType
    {
        Unknown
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

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
