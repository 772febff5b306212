/*
 * Storage contract for one key pair: check whether it exists, read it, save it, or clear it.
 */
using CalraRen.Chat.Crypto;

namespace chat.Droid.App.Vault.LoginFromVault
{
    public interface IKeyPairStorageProvider
    {
        bool KeyPairExists();
        KeyBytesPair GetKeyPair();
        void SaveKeyPair(KeyBytesPair keyPair);
        void ClearSavedKeyPair();
    }
}
