using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Model;
using CalraRen.Chat.Utils;

namespace CalraRen.Chat.UI.Chat
{
    /// <summary>
    /// Attachments kept on the device, encrypted, and fetched from the server when missing. Each
    /// file is encrypted with a random key of its own (with its thumbnail), which travels in the
    /// message; the server and the cache, in the signed-in account's "attachments" folder, hold
    /// only the ciphertext, one file per blob id.
    /// </summary>
    public class GalleryCache
    {
        private static string Folder =>
            Path.Combine(ChatPath.AccountFolderPath(ChatApp.Instance.Platform, ChatApp.Instance.AccountManager.CurrentAccount.Email), "attachments");

        public bool HasLocalAttachment(string attachmentId)
        {
            return File.Exists(CachedAttachmentFileName(attachmentId));
        }

        /// <summary>
        /// The path of the blob's encrypted file in the cache.
        /// </summary>
        public string CachedAttachmentFileName(string attachmentId)
        {
            return Path.Combine(Folder, attachmentId);
        }

        /// <summary>
        /// Starts fetching the attachment; null when it is already here.
        /// </summary>
        public Task DownloadAttachment(string attachmentId)
        {
            if (HasLocalAttachment(attachmentId))
            {
                return null;
            }

            return Task.Run(async () => Save(attachmentId, await ChatApp.Instance.ExternalStorage.Download(attachmentId)));
        }

        /// <summary>
        /// InProgress, then Completed or Failed when the transfer ends.
        /// </summary>
        public IObservable<TransferProgress> GetTransferProgress(Task transfer)
        {
            return transfer.ContinueWith(x => new TransferProgress(x.IsCompletedSuccessfully ? StorageTransferStatus.Completed : StorageTransferStatus.Failed, 1))
                .ToObservable().StartWith(new TransferProgress(StorageTransferStatus.InProgress, 0));
        }

        /// <summary>
        /// The decrypted content of a cached blob; fileName is its path, its id, or its id with an
        /// extension (ChatMessageAttachment.FileName()).
        /// </summary>
        public async Task<Stream> LoadAttachment(string fileName, byte[] key)
        {
            var data = await File.ReadAllBytesAsync(CachedAttachmentFileName(Path.GetFileNameWithoutExtension(fileName))).ConfigureAwait(false);
            return new MemoryStream(EvdavanCrypto.VerifiedDecrypt(key, data));
        }

        /// <summary>
        /// Encrypts the attachment's body and thumbnail with a new key, uploads them as new blobs
        /// (keeping them in the cache) and returns what the message carries.
        /// </summary>
        public async Task<ChatMessageAttachment> Upload(IAttachment attachment)
        {
            var key = CryptoUtils.NewKey();
            return new ChatMessageAttachment
            {
                Id = await Upload(key, await attachment.BodyAsync()),
                ThumbnailImageName = await Upload(key, await attachment.ThumbnailAsync()),
                MediaType = attachment.MediaType,
                Key = EvdavanCrypto.Base64UrlEncode(key),
            };
        }

        public Task<Stream> GetThumbnail(ChatMessageAttachment a)
        {
            return Open(a.ThumbnailImageName, a.KeyBytes());
        }

        public Task<Stream> GetImage(ChatMessageAttachment a)
        {
            return Open(a.Id, a.KeyBytes());
        }

        private async Task<Stream> Open(string id, byte[] key)
        {
            await (DownloadAttachment(id) ?? Task.CompletedTask);
            return await LoadAttachment(id, key);
        }

        /// <summary>
        /// The new blob's id (id, when given); null for no content.
        /// </summary>
        internal async Task<string> Upload(byte[] key, Stream content, string id = null)
        {
            if (content == null)
            {
                return null;
            }

            var plain = new MemoryStream();
            using (content)
            {
                await content.CopyToAsync(plain).ConfigureAwait(false);
            }

            id = id ?? EvdavanCrypto.Base64UrlEncode(CryptoUtils.NewKey());
            var data = EvdavanCrypto.VerifiedEncrypt(key, plain.ToArray());
            await ChatApp.Instance.ExternalStorage.Upload(id, data);
            Save(id, data);
            return id;
        }

        /// <summary>
        /// Writes the blob to the cache whole, so that a file there is always complete.
        /// </summary>
        private void Save(string id, byte[] data)
        {
            var temp = CachedAttachmentFileName(Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(temp, data);
            File.Move(temp, CachedAttachmentFileName(id), true);
        }
    }
}
