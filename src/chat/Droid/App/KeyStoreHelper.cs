/*
 * Keeps small secrets per account name. Each value is AES-CBC encrypted with one shared key held
 * in the platform key store, then saved in the app's default shared preferences under the given
 * name. The encryption key is created on the first store and reused for every name afterwards.
 * Reads go back through the same key and return an empty array on any failure, which HasKey treats
 * as absent. On API levels below 23 the key store is BouncyCastle's in-memory store, which is
 * loaded from and saved to a private file.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Security.Keystore;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Java.Security;
using Java.Security.Spec;
using System.Collections.Generic;

namespace chat.Droid.App
{
    public class KeyStoreHelper : CalraRen.Chat.IKeyStore
    {
        const string AESMode = "AES/CBC/PKCS7Padding";
        const string EvdavanKeystoreKeyAlias = "com.calraren.chat.key";
        static CalraRen.Chat.Logging.Logger log = new CalraRen.Chat.Logging.Logger(typeof(KeyStoreHelper));
        /// <summary>
        /// The Android key store is used from API 23; earlier versions use BouncyCastle, whose key
        /// store lives in memory and is saved to a file of the app's own.
        /// </summary>
        static string KeystoreProvider = Build.VERSION.SdkInt >= BuildVersionCodes.M ? "AndroidKeyStore" : "BouncyCastle";
        const string BouncyCastleKeystoreFile = "keystore.bks";
        KeyStore keyStore;

        public KeyStoreHelper()
        {
            // With BouncyCastle, an existing file restores the saved key, and otherwise the store
            // starts empty; for AndroidKeyStore, Load(null) opens the system-backed store.
            keyStore = KeyStore.GetInstance(KeystoreProvider);
      
            if (KeystoreProvider == "BouncyCastle" && new Java.IO.File(Application.Context.FilesDir, BouncyCastleKeystoreFile).Exists())
            {
                using (var stream = Application.Context.OpenFileInput(BouncyCastleKeystoreFile))
                {
                    keyStore.Load(stream, null);
                }
            }
            else
            {
                keyStore.Load(null);
            }
        }

        private void StoreData(string email, byte[] data)
        {
            ISecretKey encryptionKey = null;
            KeyStore.SecretKeyEntry encryptionKeyEntry = null;
            try {
                // A failed lookup is logged and treated like a missing entry, which leads to a new
                // key being generated under the same alias.
                encryptionKeyEntry = keyStore.GetEntry(EvdavanKeystoreKeyAlias, null) as KeyStore.SecretKeyEntry;
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            if (encryptionKeyEntry != null)
            {
                encryptionKey = encryptionKeyEntry.SecretKey;
            }
            else
            {
                var keyMaterial = CryptoUtils.NewKey();
                encryptionKey = new SecretKeySpec(keyMaterial, "AES");
                encryptionKeyEntry = new KeyStore.SecretKeyEntry(encryptionKey);
                KeyStore.IProtectionParameter protectParam = null;
                if (KeystoreProvider == "AndroidKeyStore")
                {
                    // Randomized encryption is turned off because the code supplies its own IV on
                    // each encryption; the Android key store would otherwise reject a caller-given
                    // IV.
                    protectParam = new KeyProtection.Builder(KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                        .SetBlockModes(KeyProperties.BlockModeCbc)
                        .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                        .SetRandomizedEncryptionRequired(false)
                        .SetUserAuthenticationRequired(false)
                        .Build();
                }
                keyStore.SetEntry(EvdavanKeystoreKeyAlias, encryptionKeyEntry, protectParam);
                // The BouncyCastle store lives in memory, so the file is rewritten only when a new
                // key is added.
                if (KeystoreProvider == "BouncyCastle")
                {
                    using (var stream = Application.Context.OpenFileOutput(BouncyCastleKeystoreFile, FileCreationMode.Private))
                    {
                        keyStore.Store(stream, null);
                    }
                }
            }

            var cipher = Cipher.GetInstance(AESMode);
            var cipherIv = CryptoUtils.NewAes256Iv();
            cipher.Init(CipherMode.EncryptMode, encryptionKey, new IvParameterSpec(cipherIv));
            var encryptData = cipher.DoFinal(data);
            // The stored value is base64url of the IV followed by the ciphertext; RetrieveData
            // splits off the first 16 bytes as the IV.
            var encryptedData = CryptoUtils.Base64UrlEncode(cipherIv.Concat(encryptData).ToArray());
            var sharedPreferencesEditor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
            sharedPreferencesEditor.PutString(email, encryptedData);
            // Apply commits the edit in the background, so the call returns before the write
            // reaches disk.
            sharedPreferencesEditor.Apply();
        }

        private byte[] RetrieveData(string email)
        {
            try
            {
                string encryptedData = PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetString(email, "");
                if (!string.IsNullOrEmpty(encryptedData))
                {
                    byte[] data = CryptoUtils.Base64UrlDecode(encryptedData);
                    // Anything shorter than one 16-byte IV cannot hold ciphertext and falls
                    // through to the empty result.
                    if (data.Length >= 16)
                    {
                        var decryptionKey = keyStore.GetKey(EvdavanKeystoreKeyAlias, null);
                        if (decryptionKey != null)
                        {
                            var cipher = Cipher.GetInstance(AESMode);
                            cipher.Init(CipherMode.DecryptMode, decryptionKey, new IvParameterSpec(data, 0, 16));
                            return cipher.DoFinal(data, 16, data.Length - 16);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            return new byte[0];
        }

        public bool HasKey(string key)
        {
            var k = RetrieveKey(key);
            // Stored empty data decrypts to an empty array, so it reads the same as no key.
            return k != null && k.Length != 0;
        }

        public void StoreKey(string key, byte[] data)
        {
            StoreData(key, data);
        }

        public byte[] RetrieveKey(string key)
        {
            return RetrieveData(key);
        }

        public void DeleteKey(string key)
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
            // Only the preference entry is removed; the shared encryption key stays in the key
            // store for other names.
            editor.Remove(key);
            editor.Apply();
        }
    }
}
