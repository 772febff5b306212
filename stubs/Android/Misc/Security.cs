// Part of the Android host stand-in: Java.Security, Javax.Crypto and the Android key store, doing real crypto with .NET; keys stay in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Android.Runtime;

namespace Java.Security
{
    public interface IKey : IJavaObject, Java.IO.ISerializable
    {
        string Algorithm { get; }
        string Format { get; }
        byte[] GetEncoded();
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException() { }
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class KeyStoreException : GeneralSecurityException
    {
        public KeyStoreException(string message) : base(message) { }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }

    public class InvalidKeyException : GeneralSecurityException
    {
        public InvalidKeyException() { }
        public InvalidKeyException(string message) : base(message) { }
    }

    public class UnrecoverableKeyException : GeneralSecurityException
    {
        public UnrecoverableKeyException(string message) : base(message) { }
    }

    public class InvalidAlgorithmParameterException : GeneralSecurityException
    {
        public InvalidAlgorithmParameterException(string message) : base(message) { }
    }

    public class MessageDigest : Java.Lang.Object
    {
        private readonly IncrementalHash hash;

        private MessageDigest(string algorithm, IncrementalHash hash)
        {
            Algorithm = algorithm;
            this.hash = hash;
        }

        public string Algorithm { get; }

        public static MessageDigest GetInstance(string algorithm)
        {
            switch (algorithm.ToUpperInvariant().Replace("-", ""))
            {
                case "SHA1":
                    return new MessageDigest(algorithm, IncrementalHash.CreateHash(HashAlgorithmName.SHA1));
                case "SHA256":
                    return new MessageDigest(algorithm, IncrementalHash.CreateHash(HashAlgorithmName.SHA256));
                case "SHA384":
                    return new MessageDigest(algorithm, IncrementalHash.CreateHash(HashAlgorithmName.SHA384));
                case "SHA512":
                    return new MessageDigest(algorithm, IncrementalHash.CreateHash(HashAlgorithmName.SHA512));
                case "MD5":
                    return new MessageDigest(algorithm, IncrementalHash.CreateHash(HashAlgorithmName.MD5));
                default:
                    throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public void Update(byte[] input) => hash.AppendData(input);

        public void Update(byte[] input, int offset, int len) => hash.AppendData(input, offset, len);

        public void Update(byte input) => hash.AppendData(new[] { input });

        public byte[] Digest() => hash.GetHashAndReset();

        public byte[] Digest(byte[] input)
        {
            hash.AppendData(input);
            return hash.GetHashAndReset();
        }

        public void Reset() => hash.GetHashAndReset();
    }

    /// <summary>
    /// A key store. "AndroidKeyStore" (and "BouncyCastle") keep secret keys by alias in a JSON file under the
    /// data folder's keystore/ directory; Load(null) reads it.
    /// </summary>
    public class KeyStore : Java.Lang.Object
    {
        private static readonly object FileLock = new object();
        private Dictionary<string, StoredKey> entries;

        private KeyStore(string type)
        {
            Type = type;
        }

        public string Type { get; }

        internal sealed class StoredKey
        {
            public string Algorithm { get; set; }
            public string Key { get; set; }
            public bool UserAuthenticationRequired { get; set; }
            public string[] BlockModes { get; set; }
            public string[] Paddings { get; set; }
            public int Purposes { get; set; }
            /// <summary>A new fingerprint enrolment invalidated this key (it needed the user's authentication).</summary>
            public bool Invalidated { get; set; }
        }

        public static KeyStore GetInstance(string type)
        {
            // Only these three types are accepted, and any other, PKCS12 included, throws; Java
            // requires every platform to provide PKCS12.
            if (type != "AndroidKeyStore" && type != "BouncyCastle" && type != "BKS")
            {
                throw new KeyStoreException(type + " not found");
            }
            return new KeyStore(type);
        }

        private static string FileFor(string type) => Path.Combine(AndroidHost.Current.DataDir, "keystore", type + ".json");

        public void Load(KeyStore.ILoadStoreParameter param)
        {
            entries = ReadAll(Type);
        }

        /// <summary>
        /// The stream and password are ignored and the entries come from the data folder's file,
        /// whereas Java's KeyStore.load reads them from the given stream.
        /// </summary>
        public void Load(Stream stream, char[] password)
        {
            entries = ReadAll(Type);
        }

        /// <summary>Writes the entries to the stream (they are kept in the data folder as well).</summary>
        public void Store(Stream stream, char[] password)
        {
            // The password is ignored and the entries are written as JSON, not in the store type's
            // own password-protected format that Java's KeyStore.store writes.
            JsonSerializer.Serialize(stream, Entries);
        }

        internal static Dictionary<string, StoredKey> ReadAll(string type)
        {
            lock (FileLock)
            {
                var path = FileFor(type);
                return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, StoredKey>>(File.ReadAllText(path)) ?? new Dictionary<string, StoredKey>() : new Dictionary<string, StoredKey>();
            }
        }

        internal static void Put(string type, string alias, StoredKey key)
        {
            lock (FileLock)
            {
                var all = ReadAll(type);
                all[alias] = key;
                WriteAll(type, all);
            }
        }

        private static void WriteAll(string type, Dictionary<string, StoredKey> all)
        {
            var path = FileFor(type);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(all));
        }

        private Dictionary<string, StoredKey> Entries => entries ?? throw new KeyStoreException("Uninitialized keystore");

        public bool ContainsAlias(string alias)
        {
            // Reading the file first means this works without Load, as do Aliases and GetKey;
            // Java's KeyStore throws KeyStoreException when it has not been loaded.
            entries = ReadAll(Type);
            return Entries.ContainsKey(alias);
        }

        public IList<string> Aliases()
        {
            entries = ReadAll(Type);
            return Entries.Keys.ToList();
        }

        public IKey GetKey(string alias, char[] password)
        {
            entries = ReadAll(Type);
            // The key comes back as a SecretKeySpec holding its raw bytes; on Android a key from
            // the Android key store cannot be exported, and its getEncoded gives null.
            return Entries.TryGetValue(alias, out var k) ? new Javax.Crypto.Spec.SecretKeySpec(Convert.FromBase64String(k.Key), k.Algorithm) { UserAuthenticationRequired = k.UserAuthenticationRequired, Invalidated = k.Invalidated } : null;
        }

        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            var key = GetKey(alias, null);
            return key == null ? null : new SecretKeyEntry((Javax.Crypto.ISecretKey)key);
        }

        public void SetEntry(string alias, IEntry entry, IProtectionParameter protParam)
        {
            // Only secret keys can be stored here; Java's KeyStore also takes private key and
            // certificate entries for store types that support them.
            if (!(entry is SecretKeyEntry secret))
            {
                throw new KeyStoreException("Entry must be a SecretKeyEntry");
            }
            var protection = protParam as Android.Security.Keystore.KeyProtection;
            var stored = new StoredKey
            {
                Algorithm = secret.SecretKey.Algorithm,
                Key = Convert.ToBase64String(secret.SecretKey.GetEncoded()),
                UserAuthenticationRequired = protection?.UserAuthenticationRequired ?? false,
                BlockModes = protection?.BlockModes,
                Paddings = protection?.EncryptionPaddings,
                Purposes = (int)(protection?.Purposes ?? 0),
            };
            Put(Type, alias, stored);
            entries = ReadAll(Type);
        }

        public void DeleteEntry(string alias)
        {
            lock (FileLock)
            {
                var all = ReadAll(Type);
                all.Remove(alias);
                WriteAll(Type, all);
                entries = all;
            }
        }

        public interface IEntry : IJavaObject
        {
        }

        public interface IProtectionParameter : IJavaObject
        {
        }

        public interface ILoadStoreParameter : IJavaObject
        {
        }

        public sealed class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            public SecretKeyEntry(Javax.Crypto.ISecretKey secretKey)
            {
                SecretKey = secretKey ?? throw new ArgumentNullException(nameof(secretKey));
            }

            public Javax.Crypto.ISecretKey SecretKey { get; }
        }
    }

    public class SecureRandom : Java.Lang.Object
    {
        public void NextBytes(byte[] bytes) => RandomNumberGenerator.Fill(bytes);

        public int NextInt(int bound) => RandomNumberGenerator.GetInt32(bound);
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec : IJavaObject
    {
    }

    public interface IKeySpec : IJavaObject
    {
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : Java.Security.IKey
    {
    }

    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2,
        WrapMode = 3,
        UnwrapMode = 4,
    }

    public class BadPaddingException : Java.Security.GeneralSecurityException
    {
        public BadPaddingException(string message) : base(message) { }
    }

    public class IllegalBlockSizeException : Java.Security.GeneralSecurityException
    {
        public IllegalBlockSizeException(string message) : base(message) { }
    }

    public class NoSuchPaddingException : Java.Security.GeneralSecurityException
    {
        public NoSuchPaddingException(string message) : base(message) { }
    }

    /// <summary>AES in CBC (PKCS7/PKCS5 or no padding), ECB or GCM, done with .NET.</summary>
    public class Cipher : Java.Lang.Object
    {
        private readonly string mode;
        private readonly string padding;
        private CipherMode opMode;
        private byte[] key;
        private byte[] iv;
        private readonly MemoryStream buffer = new MemoryStream();

        private Cipher(string transformation, string mode, string padding)
        {
            Algorithm = transformation;
            this.mode = mode;
            this.padding = padding;
        }

        public string Algorithm { get; }

        public int BlockSize => 16;

        public byte[] GetIV() => iv == null ? null : (byte[])iv.Clone();

        public byte[] IV => GetIV();

        public static Cipher GetInstance(string transformation)
        {
            var parts = transformation.Split('/');
            if (!string.Equals(parts[0], "AES", StringComparison.OrdinalIgnoreCase))
            {
                throw new Java.Security.NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);
            }
            var mode = parts.Length > 1 ? parts[1].ToUpperInvariant() : "ECB";
            var padding = parts.Length > 2 ? parts[2].ToUpperInvariant() : "PKCS7PADDING";
            if (mode != "CBC" && mode != "ECB" && mode != "GCM")
            {
                throw new Java.Security.NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);
            }
            if (padding != "PKCS7PADDING" && padding != "PKCS5PADDING" && padding != "NOPADDING")
            {
                throw new NoSuchPaddingException("Unsupported padding " + padding);
            }
            return new Cipher(transformation, mode, padding);
        }

        /// <summary>
        /// The provider name is ignored; Java throws NoSuchProviderException for a provider that is
        /// not installed.
        /// </summary>
        public static Cipher GetInstance(string transformation, string provider) => GetInstance(transformation);

        public void Init(CipherMode opmode, Java.Security.IKey key) => Init(opmode, key, null);

        public void Init(CipherMode opmode, Java.Security.IKey key, Java.Security.Spec.IAlgorithmParameterSpec @params)
        {
            if (key == null)
            {
                throw new Java.Security.InvalidKeyException("No key given");
            }
            // Apart from the invalidated flag, nothing stored with the key is checked; Android's
            // key store refuses uses outside the key's purposes, block modes and paddings.
            if (key is Spec.SecretKeySpec spec && spec.Invalidated)
            {
                throw new Android.Security.Keystore.KeyPermanentlyInvalidatedException("Key permanently invalidated");
            }
            var raw = key.GetEncoded();
            if (raw == null || (raw.Length != 16 && raw.Length != 24 && raw.Length != 32))
            {
                throw new Java.Security.InvalidKeyException("Invalid AES key length: " + (raw?.Length ?? 0) + " bytes");
            }
            opMode = opmode;
            this.key = raw;
            buffer.SetLength(0);
            switch (@params)
            {
                case Spec.IvParameterSpec ivSpec:
                    iv = ivSpec.GetIV();
                    break;
                case Spec.GCMParameterSpec gcm:
                    iv = gcm.GetIV();
                    break;
                case null when mode == "CBC" && opmode == CipherMode.EncryptMode:
                    iv = RandomNumberGenerator.GetBytes(16);
                    break;
                case null when mode == "GCM" && opmode == CipherMode.EncryptMode:
                    iv = RandomNumberGenerator.GetBytes(12);
                    break;
                case null when mode != "ECB":
                    throw new Java.Security.InvalidAlgorithmParameterException("IV required when decrypting");
            }
        }

        /// <summary>
        /// All input is buffered and an empty array is returned, so every byte of output comes from
        /// DoFinal; Java's Cipher returns the output of complete blocks as they arrive.
        /// </summary>
        public byte[] Update(byte[] input)
        {
            buffer.Write(input, 0, input.Length);
            return new byte[0];
        }

        public byte[] DoFinal() => Run(buffer.ToArray());

        public byte[] DoFinal(byte[] input) => DoFinal(input, 0, input.Length);

        public byte[] DoFinal(byte[] input, int inputOffset, int inputLen)
        {
            if (key == null)
            {
                throw new Java.Lang.IllegalStateException("Cipher not initialized");
            }
            buffer.Write(input, inputOffset, inputLen);
            var data = buffer.ToArray();
            buffer.SetLength(0);
            return Run(data);
        }

        private byte[] Run(byte[] data)
        {
            if (mode == "GCM")
            {
                // The tag is always 16 bytes because the TLen of a GCMParameterSpec is not used;
                // Java makes tags of that many bits.
                using (var gcm = new AesGcm(key, 16))
                {
                    if (opMode == CipherMode.EncryptMode)
                    {
                        var cipherText = new byte[data.Length];
                        var tag = new byte[16];
                        gcm.Encrypt(iv, data, cipherText, tag);
                        return cipherText.Concat(tag).ToArray();
                    }
                    if (data.Length < 16)
                    {
                        throw new BadPaddingException("mac check in GCM failed");
                    }
                    var plain = new byte[data.Length - 16];
                    try
                    {
                        gcm.Decrypt(iv, data.AsSpan(0, data.Length - 16), data.AsSpan(data.Length - 16), plain);
                    }
                    catch (CryptographicException)
                    {
                        throw new BadPaddingException("mac check in GCM failed");
                    }
                    return plain;
                }
            }
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var pad = padding == "NOPADDING" ? PaddingMode.None : PaddingMode.PKCS7;
                try
                {
                    if (mode == "ECB")
                    {
                        return opMode == CipherMode.EncryptMode ? aes.EncryptEcb(data, pad) : aes.DecryptEcb(data, pad);
                    }
                    return opMode == CipherMode.EncryptMode ? aes.EncryptCbc(data, iv, pad) : aes.DecryptCbc(data, iv, pad);
                }
                catch (CryptographicException e)
                {
                    if (pad == PaddingMode.None || data.Length % 16 != 0)
                    {
                        throw new IllegalBlockSizeException(e.Message);
                    }
                    throw new BadPaddingException(e.Message);
                }
            }
        }
    }

    /// <summary>Makes AES keys; with "AndroidKeyStore" the key is kept under the spec's alias.</summary>
    public class KeyGenerator : Java.Lang.Object
    {
        private readonly string algorithm;
        private readonly string provider;
        private int keySize = 256;
        private Android.Security.Keystore.KeyGenParameterSpec spec;

        private KeyGenerator(string algorithm, string provider)
        {
            this.algorithm = algorithm;
            this.provider = provider;
        }

        public static KeyGenerator GetInstance(string algorithm) => GetInstance(algorithm, null);

        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            if (!string.Equals(algorithm, "AES", StringComparison.OrdinalIgnoreCase))
            {
                throw new Java.Security.NoSuchAlgorithmException(algorithm + " KeyGenerator not available");
            }
            return new KeyGenerator(algorithm, provider);
        }

        /// <summary>
        /// Any size is accepted here; Java's AES generator throws InvalidParameterException for
        /// sizes other than 128, 192 and 256 bits.
        /// </summary>
        public void Init(int keysize) => keySize = keysize;

        public void Init(Java.Security.Spec.IAlgorithmParameterSpec @params)
        {
            spec = @params as Android.Security.Keystore.KeyGenParameterSpec;
            if (spec != null && spec.KeySize > 0)
            {
                keySize = spec.KeySize;
            }
        }

        public ISecretKey GenerateKey()
        {
            var bytes = RandomNumberGenerator.GetBytes(keySize / 8);
            if (provider == "AndroidKeyStore" && spec != null)
            {
                Java.Security.KeyStore.Put("AndroidKeyStore", spec.KeystoreAlias, new Java.Security.KeyStore.StoredKey
                {
                    Algorithm = algorithm,
                    Key = Convert.ToBase64String(bytes),
                    UserAuthenticationRequired = spec.UserAuthenticationRequired,
                    BlockModes = spec.BlockModes,
                    Paddings = spec.EncryptionPaddings,
                    Purposes = (int)spec.Purposes,
                });
            }
            return new Spec.SecretKeySpec(bytes, algorithm) { UserAuthenticationRequired = spec?.UserAuthenticationRequired ?? false };
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Lang.Object, ISecretKey, Java.Security.Spec.IKeySpec
    {
        private readonly byte[] key;

        public SecretKeySpec(byte[] key, string algorithm)
        {
            if (key == null || key.Length == 0)
            {
                throw new Java.Lang.IllegalArgumentException("Empty key");
            }
            this.key = (byte[])key.Clone();
            Algorithm = algorithm;
        }

        /// <summary>
        /// An offset and length running past the array's end give a shorter key here; Java's
        /// SecretKeySpec throws IllegalArgumentException for them.
        /// </summary>
        public SecretKeySpec(byte[] key, int offset, int len, string algorithm)
            : this(key.Skip(offset).Take(len).ToArray(), algorithm)
        {
        }

        public string Algorithm { get; }

        public string Format => "RAW";

        internal bool UserAuthenticationRequired { get; set; }

        internal bool Invalidated { get; set; }

        public byte[] GetEncoded() => (byte[])key.Clone();
    }

    public class IvParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        private readonly byte[] iv;

        public IvParameterSpec(byte[] iv)
            : this(iv, 0, iv.Length)
        {
        }

        public IvParameterSpec(byte[] iv, int offset, int len)
        {
            this.iv = iv.Skip(offset).Take(len).ToArray();
        }

        public byte[] GetIV() => (byte[])iv.Clone();
    }

    public class GCMParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        private readonly byte[] iv;

        public GCMParameterSpec(int tLen, byte[] src)
        {
            TLen = tLen;
            iv = (byte[])src.Clone();
        }

        public int TLen { get; }

        public byte[] GetIV() => (byte[])iv.Clone();
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2,
        Sign = 4,
        Verify = 8,
    }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string KeyAlgorithmRsa = "RSA";
        public const string KeyAlgorithmEc = "EC";
        public const string BlockModeCbc = "CBC";
        public const string BlockModeEcb = "ECB";
        public const string BlockModeGcm = "GCM";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
        public const string EncryptionPaddingNone = "NoPadding";
    }

    public class UserNotAuthenticatedException : Java.Security.InvalidKeyException
    {
        public UserNotAuthenticatedException(string message) : base(message) { }
    }

    public class KeyPermanentlyInvalidatedException : Java.Security.InvalidKeyException
    {
        public KeyPermanentlyInvalidatedException(string message) : base(message) { }
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        internal KeyGenParameterSpec()
        {
        }

        public string KeystoreAlias { get; internal set; }
        public KeyStorePurpose Purposes { get; internal set; }
        public string[] BlockModes { get; internal set; }
        public string[] EncryptionPaddings { get; internal set; }
        public bool UserAuthenticationRequired { get; internal set; }
        public bool RandomizedEncryptionRequired { get; internal set; } = true;
        public int KeySize { get; internal set; } = -1;

        public sealed class Builder : Java.Lang.Object
        {
            private readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();

            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                spec.KeystoreAlias = keystoreAlias;
                spec.Purposes = purposes;
            }

            public Builder SetBlockModes(params string[] blockModes)
            {
                spec.BlockModes = blockModes;
                return this;
            }

            public Builder SetEncryptionPaddings(params string[] paddings)
            {
                spec.EncryptionPaddings = paddings;
                return this;
            }

            public Builder SetUserAuthenticationRequired(bool required)
            {
                spec.UserAuthenticationRequired = required;
                return this;
            }

            public Builder SetRandomizedEncryptionRequired(bool required)
            {
                spec.RandomizedEncryptionRequired = required;
                return this;
            }

            public Builder SetKeySize(int keySize)
            {
                spec.KeySize = keySize;
                return this;
            }

            /// <summary>
            /// The argument is ignored; on Android a key that needs the user's authentication is
            /// invalidated by a new biometric enrolment unless this is set to false.
            /// </summary>
            public Builder SetInvalidatedByBiometricEnrollment(bool invalidate) => this;

            public KeyGenParameterSpec Build() => spec;
        }
    }

    public sealed class KeyProtection : Java.Lang.Object, Java.Security.KeyStore.IProtectionParameter
    {
        internal KeyProtection()
        {
        }

        public KeyStorePurpose Purposes { get; internal set; }
        public string[] BlockModes { get; internal set; }
        public string[] EncryptionPaddings { get; internal set; }
        public bool UserAuthenticationRequired { get; internal set; }
        public bool RandomizedEncryptionRequired { get; internal set; } = true;

        public sealed class Builder : Java.Lang.Object
        {
            private readonly KeyProtection protection = new KeyProtection();

            public Builder(KeyStorePurpose purposes)
            {
                protection.Purposes = purposes;
            }

            public Builder SetBlockModes(params string[] blockModes)
            {
                protection.BlockModes = blockModes;
                return this;
            }

            public Builder SetEncryptionPaddings(params string[] paddings)
            {
                protection.EncryptionPaddings = paddings;
                return this;
            }

            public Builder SetUserAuthenticationRequired(bool required)
            {
                protection.UserAuthenticationRequired = required;
                return this;
            }

            public Builder SetRandomizedEncryptionRequired(bool required)
            {
                protection.RandomizedEncryptionRequired = required;
                return this;
            }

            public KeyProtection Build() => protection;
        }
    }
}
