/*
 * Extracts the vault's public key from a result intent through the NewInstance factory; the
 * private constructor leaves no other way to build one.
 */
using Android.Content;

namespace chat.Droid.App.Vault.Data
{
    public class VaultPublicKeyResponseData
    {
        public static readonly byte[] NoPublicKey = new byte[0];
        public const string PublicKeyResult = "public_key_result";
        private readonly byte[] publicKey;

        private VaultPublicKeyResponseData(byte[] publicKey)
        {
            this.publicKey = publicKey;
        }

        public static VaultPublicKeyResponseData NewInstance(Intent intent)
        {
            // A null intent, or one without the PublicKeyResult extra, yields the shared
            // NoPublicKey array. ProcessVaultPublicKeyUseCase compares against that exact
            // instance, so reusing it here is what marks the key as missing.
            if (intent == null || !intent.HasExtra(PublicKeyResult))
            {
                return new VaultPublicKeyResponseData(NoPublicKey);
            }

            return new VaultPublicKeyResponseData(intent.GetByteArrayExtra(PublicKeyResult));
        }

        public byte[] GetPublicKeyResult()
        {
            return publicKey;
        }

        public override string ToString()
        {
            return $"{nameof(VaultPublicKeyResponseData)}{{" +
                   $"publicKey={publicKey}" +
                   '}';
        }
    }
}
