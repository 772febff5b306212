/*
 * Decrypts a cached file with its key and hands back the plaintext, with a fixed media type, for
 * whatever path the local HTTP server asks.
 */
using System.IO;
using CalraRen.Chat.Crypto;
using chat.Shared.Utils;

namespace chat.Shared.Crypto
{
    /// <summary>
    /// Serves a cached attachment, decrypted, to the local HTTP server, whatever the path.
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
            contentMediaType = mediaType;
            // The whole file is read and decrypted on each request. A missing file gives null
            // content and false, which the server turns into a 404.
            content = File.Exists(localFile) ? new MemoryStream(EvdavanCrypto.VerifiedDecrypt(key, File.ReadAllBytes(localFile))) : null;
            return content != null;
        }
    }
}
