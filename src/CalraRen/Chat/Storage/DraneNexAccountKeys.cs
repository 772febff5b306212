/*
 * Per-account row keyed by email, holding encrypted data and private keys together with their
 * salt, iteration count and the last login time.
 */
using SQLite;

namespace CalraRen.Chat.Storage
{
    class DraneNexAccountKeys
    {
        [PrimaryKey]
        public string Email { get; set; }
        public string EnterpriseDomain { get; set; }
        public long LastLoggedIn { get; set; }

        public string EncryptedDataKey { get; set; }
        public string Salt { get; set; }
        public int Iterations { get; set; }
        public string EncryptedPrivateKey { get; set; }
    }
}
