/*
 * Stores one key pair in a private Android shared-preferences file and rebuilds it as bytes on
 * read. Each key is kept as a Base64Url string under its own entry. KeyPairExists only checks that
 * both entries are present. GetKeyPair also rejects blank values and returns null, so a pair can
 * be reported as existing and still not come back. ClearSavedKeyPair wipes the whole file, not
 * just the two entries.
 */
using System;
using System.Linq;
using Android.Content;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;

namespace chat.Droid.App.Vault
{
    public class KeyPairStorageProvider : LoginFromVault.IKeyPairStorageProvider
    {
        private const string PublicKeyPref = "public_key_pref";
        private const string PrivateKeyPref = "private_key_pref";

        /// <summary>
        /// Every method opens this same file, so ClearSavedKeyPair's Clear removes any other entry
        /// written into it as well.
        /// </summary>
        private const string SharedPrefsName = "login_from_vault_key_pair";

        private static readonly Logger Log = new Logger(typeof(KeyPairStorageProvider));

        private readonly Context context;

        public KeyPairStorageProvider(Context context)
        {
            this.context = context;
        }

        public bool KeyPairExists()
        {
            var sharedPreferences = GetSharedPreferences();
            // True only when both entries are present; an entry that holds an empty string still
            // counts as present here.
            return sharedPreferences.Contains(PublicKeyPref) && sharedPreferences.Contains(PrivateKeyPref);
        }

        public KeyBytesPair GetKeyPair()
        {
            var sharedPreferences = GetSharedPreferences();

            // With the empty-string default, a missing entry falls into the blank checks below,
            // and the method returns null instead of decoding nothing.
            var publicKeyString = sharedPreferences.GetString(PublicKeyPref, "");
            var privateKeyString = sharedPreferences.GetString(PrivateKeyPref, "");

            if (publicKeyString == null || publicKeyString.IsEmpty())
            {
                Log.Error("GetKeyPair: public key is blank");
                return null;
            }

            if (privateKeyString == null || privateKeyString.IsEmpty())
            {
                Log.Error("GetKeyPair: private key is blank");
                return null;
            }

            var publicKeyBytes = EvdavanCrypto.Base64UrlDecode(publicKeyString);
            var privateKeyBytes = EvdavanCrypto.Base64UrlDecode(privateKeyString);

            return new KeyBytesPair(publicKeyBytes, privateKeyBytes);
        }

        public void ClearSavedKeyPair()
        {
            Log.Debug($"ClearSavedKeyPair: ");
            GetSharedPreferences().Edit().Clear().Apply();
        }

        public void SaveKeyPair(KeyBytesPair keyPair)
        {
            Log.Debug($"SaveKeyPair: ");
            // Shared preferences hold strings, so the keys are written as Base64Url text;
            // GetKeyPair reverses this with Base64UrlDecode.
            var publicKeyString = EvdavanCrypto.Base64UrlEncode(keyPair.PublicKey);
            var privateKeyString = EvdavanCrypto.Base64UrlEncode(keyPair.PrivateKey);

            var preferencesEditor = GetSharedPreferences().Edit();
            preferencesEditor.PutString(PublicKeyPref, publicKeyString).Apply();
            preferencesEditor.PutString(PrivateKeyPref, privateKeyString).Apply();
        }

        private ISharedPreferences GetSharedPreferences()
        {
            return context.GetSharedPreferences(SharedPrefsName, FileCreationMode.Private);
        }
    }
}
