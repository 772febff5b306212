using System;
using System.IO;
using chat.Shared.Utils;

namespace chat.Shared.Crypto
{
    /// <summary>
    /// Serves a cached attachment decrypted, as it is read, to the local HTTP server.
    /// </summary>
    public class CryptoFileProcessor : IHttpRouter
    {
        private readonly string localFile;
        private readonly string mediaType;
        private readonly byte[] key;

        public CryptoFileProcessor(string localFile, string mediaType, byte[] key)
        {
            this.localFile = localFile;
            this.mediaType = mediaType;
            this.key = key;
        }

        public bool TryGetContent(string path, out Stream content, out string contentMediaType)
        {
            // The attachments' encryption belongs to the upload and download of attachments.
            throw new NotImplementedException();
        }
    }
}
