// Stands in for the companion vault app (com.gallarel.android_apps.evdavan), installed with --vault: it answers the app's
// key exchange and signs in with the account it gets, and `vault login EMAIL PASSWORD` signs the app in from it.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using CalraRen.Chat.Crypto;

namespace Device
{
    /// <summary>
    /// The vault as another app on the device: its package, its signing certificate, and its two activities that take
    /// the app's requests. Its own key pair lives only while it runs.
    /// </summary>
    public class Vault : OtherApp
    {
        public const string VaultPackageName = "com.gallarel.android_apps.evdavan";

        private const string PublicKeyResult = "public_key_result";
        private const string EncryptedUsernameExtra = "encrypted_username_extra";
        private const string EncryptedPasswordExtra = "encrypted_password_extra";

        private readonly Tuple<byte[], byte[]> keyPair = EvdavanCrypto.GenerateKeyPair();

        /// <summary>Another package makes an app that is not the vault but acts as it.</summary>
        public Vault(string packageName = VaultPackageName)
            : base(packageName, SigningCertificate)
        {
            Activities[Intent.ActionMain] = _ =>
            {
                Show("opened");
                return (Result.Ok, null);
            };
            Activities["evdavan.chat.request_vault_public_key.action"] = _ => (Result.Ok, new Intent().PutExtra(PublicKeyResult, keyPair.Item1));
            Activities["evdavan.chat.login_to_vault.action"] = SignIn;
        }

        /// <summary>The stand-in's signing certificate.</summary>
        public static readonly byte[] SigningCertificate = Encoding.ASCII.GetBytes("DraneNex vault stand-in signing certificate");

        /// <summary>The hash of the certificate, as DRANENEX_VAULT_SIGNATURE names the vault the app trusts.</summary>
        public static string Signature => EvdavanCrypto.Base64UrlEncode(SHA512.HashData(SigningCertificate));

        /// <summary>The app's account comes encrypted with the vault's public key; the vault opens signed in with it.</summary>
        private (Result, Intent) SignIn(Intent intent)
        {
            try
            {
                var email = Encoding.UTF8.GetString(EvdavanCrypto.PrivateKeyDecrypt(keyPair.Item2, intent.GetByteArrayExtra(EncryptedUsernameExtra)));
                EvdavanCrypto.PrivateKeyDecrypt(keyPair.Item2, intent.GetByteArrayExtra(EncryptedPasswordExtra));
                Show("opened, signed in as " + email);
                return (Result.Ok, null);
            }
            catch (Exception e) when (e is CryptographicException || e is ArgumentNullException)
            {
                return (Result.Canceled, null);
            }
        }

        /// <summary>
        /// The vault's part of signing the app in: it asks the app for its public key, encrypts the account's email and
        /// password with it and sends them. What the app answers shows on the vault's screen.
        /// </summary>
        public void Login(string email, string password)
        {
            Host.StartForResultFromApp(PackageName, new Intent("evdavan.vault.request_chat_public_key.action"), (result, data) =>
            {
                var publicKey = data?.GetByteArrayExtra(PublicKeyResult);
                if (result != Result.Ok || publicKey == null)
                {
                    Show("the app refused the key request (" + result + ")");
                    return;
                }
                var login = new Intent("evdavan.vault.login_to_chat.action");
                login.PutExtra(EncryptedUsernameExtra, EvdavanCrypto.PublicKeyEncrypt(publicKey, Encoding.UTF8.GetBytes(email)));
                login.PutExtra(EncryptedPasswordExtra, EvdavanCrypto.PublicKeyEncrypt(publicKey, Encoding.UTF8.GetBytes(password)));
                Host.StartForResultFromApp(PackageName, login, (loginResult, _) => Show("login to the app: " + loginResult));
            });
        }
    }
}
