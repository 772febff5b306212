/*
 * Wraps a 32-byte key, random or imported, and encrypts text or bytes with EvdavanCrypto's
 * AES-GCM, where each output starts with its own random nonce. Only the two factory methods create
 * instances.
 */
using System.Security.Cryptography;
using System.Text;

namespace CalraRen.Chat.Crypto
{
    /// <summary>
    /// A named 256-bit key that encrypts with EvdavanCrypto's verified (authenticated) cipher.
    /// </summary>
    public class EvdavanKey
    {
        private const int KeySize = 32;
        private readonly byte[] key;

        private EvdavanKey(byte[] key)
        {
            this.key = key;
        }

        /// <summary>
        /// Gives a copy on each call, so changes to the returned array leave the key as it was.
        /// </summary>
        public byte[] GetBytes => (byte[]) key.Clone();

        public static EvdavanKey NewKey(string title, bool extractable)
        {
            return new EvdavanKey(RandomNumberGenerator.GetBytes(KeySize));
        }

        /// <summary>
        /// Null when the bytes are not a key.
        /// </summary>
        public static EvdavanKey ImportKey(byte[] raw, string title)
        {
            // A wrong length, such as 16 bytes, gives null; the copy keeps later changes to raw
            // out of the key.
            return raw != null && raw.Length == KeySize ? new EvdavanKey((byte[]) raw.Clone()) : null;
        }

        public byte[] Encrypt(string text) => EncryptBytes(Encoding.UTF8.GetBytes(text));

        public string Decrypt(byte[] data) => Encoding.UTF8.GetString(DecryptToBytes(data));

        public byte[] EncryptBytes(byte[] data) => EvdavanCrypto.VerifiedEncrypt(key, data);

        public byte[] DecryptToBytes(byte[] data) => EvdavanCrypto.VerifiedDecrypt(key, data);
    }
}
