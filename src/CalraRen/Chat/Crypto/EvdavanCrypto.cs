using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace CalraRen.Chat.Crypto
{
    public static class EvdavanCrypto
    {
        private const int GcmNonceSize = 12;
        private const int GcmTagBits = 128;
        private const int RsaKeyBits = 2048;

        /// <summary>
        /// PBKDF2 rounds for a new master password or security answer.
        /// </summary>
        public const int DefaultIterations = 100000;

        public static string Base64UrlEncode(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] Base64UrlDecode(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        /// <summary>
        /// AES-CBC with PKCS7 padding; the IV is written before the ciphertext. randomIv false uses
        /// an all-zero IV, so the same input gives the same output.
        /// </summary>
        public static byte[] AesEncrypt(byte[] key, byte[] data, bool randomIv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = randomIv ? RandomNumberGenerator.GetBytes(16) : new byte[16];
                var cipher = aes.EncryptCbc(data, iv);
                var ret = new byte[iv.Length + cipher.Length];
                iv.CopyTo(ret, 0);
                cipher.CopyTo(ret, iv.Length);
                return ret;
            }
        }

        public static byte[] AesDecrypt(byte[] key, byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            }
        }

        /// <summary>
        /// AES-GCM with a random nonce written before the ciphertext and tag. A wrong key or altered
        /// data makes VerifiedDecrypt throw InvalidCipherTextException.
        /// </summary>
        public static byte[] VerifiedEncrypt(byte[] key, byte[] data)
        {
            var nonce = RandomNumberGenerator.GetBytes(GcmNonceSize);
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(true, new AeadParameters(new KeyParameter(key), GcmTagBits, nonce));
            var ret = new byte[GcmNonceSize + gcm.GetOutputSize(data.Length)];
            nonce.CopyTo(ret, 0);
            var len = gcm.ProcessBytes(data, 0, data.Length, ret, GcmNonceSize);
            gcm.DoFinal(ret, GcmNonceSize + len);
            return ret;
        }

        public static byte[] VerifiedDecrypt(byte[] key, byte[] data)
        {
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(false, new AeadParameters(new KeyParameter(key), GcmTagBits, data[..GcmNonceSize]));
            var plain = new byte[gcm.GetOutputSize(data.Length - GcmNonceSize)];
            var len = gcm.ProcessBytes(data, GcmNonceSize, data.Length - GcmNonceSize, plain, 0);
            gcm.DoFinal(plain, len);
            return plain;
        }

        /// <summary>
        /// A new 2048-bit RSA key pair: Item1 the public key (SubjectPublicKeyInfo, DER), Item2 the
        /// private key (PKCS#8, DER).
        /// </summary>
        public static Tuple<byte[], byte[]> GenerateKeyPair()
        {
            using (var rsa = RSA.Create(RsaKeyBits))
            {
                return Tuple.Create(rsa.ExportSubjectPublicKeyInfo(), rsa.ExportPkcs8PrivateKey());
            }
        }

        /// <summary>
        /// True for an RSA public key (SubjectPublicKeyInfo, DER) of at least 2048 bits.
        /// </summary>
        public static bool IsValidPublicKey(byte[] publicKey)
        {
            if (publicKey == null || publicKey.Length == 0)
            {
                return false;
            }
            try
            {
                using (var rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(publicKey, out var read);
                    return read == publicKey.Length && rsa.KeySize >= RsaKeyBits;
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// RSA-OAEP with SHA-256.
        /// </summary>
        public static byte[] PublicKeyEncrypt(byte[] publicKey, byte[] plain)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(publicKey, out _);
                return rsa.Encrypt(plain, RSAEncryptionPadding.OaepSHA256);
            }
        }

        public static byte[] PrivateKeyDecrypt(byte[] privateKey, byte[] cipher)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportPkcs8PrivateKey(privateKey, out _);
                return rsa.Decrypt(cipher, RSAEncryptionPadding.OaepSHA256);
            }
        }

        /// <summary>
        /// Stretches a secret (a master password or a security answer) with PBKDF2-SHA256: the first
        /// 32 bytes are the key that wraps the account's data key, and the last 32, as base64url, are
        /// the verifier the server checks. The secret itself and the wrapping key never leave the
        /// device.
        /// </summary>
        public static (byte[] WrapKey, string Verifier) DeriveKeys(string secret, byte[] salt, int iterations)
        {
            var bytes = Rfc2898DeriveBytes.Pbkdf2(secret ?? "", salt, iterations, HashAlgorithmName.SHA256, 64);
            return (bytes[..32], Base64UrlEncode(bytes[32..]));
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text, as base64url when urlSafe, else as lower-case hex.
        /// </summary>
        public static string HashSha256(string text, bool urlSafe = false)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            return urlSafe ? Base64UrlEncode(hash) : Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
