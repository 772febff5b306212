using System.Security.Cryptography;

namespace CalraRen.Chat.Crypto
{
    /// <summary>
    /// Random key material for the platform's key store.
    /// </summary>
    public static class CryptoUtils
    {
        /// <summary>
        /// A random 256-bit AES key.
        /// </summary>
        public static byte[] NewKey() => RandomNumberGenerator.GetBytes(32);

        /// <summary>
        /// A random IV of one AES block (16 bytes).
        /// </summary>
        public static byte[] NewAes256Iv() => RandomNumberGenerator.GetBytes(16);

        public static string Base64UrlEncode(byte[] data) => EvdavanCrypto.Base64UrlEncode(data);

        public static byte[] Base64UrlDecode(string text) => EvdavanCrypto.Base64UrlDecode(text);
    }

    /// <summary>
    /// A public key and its private key, as bytes.
    /// </summary>
    public class KeyBytesPair
    {
        public KeyBytesPair(byte[] publicKey, byte[] privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }

        public byte[] PublicKey { get; }
        public byte[] PrivateKey { get; }
    }
}
