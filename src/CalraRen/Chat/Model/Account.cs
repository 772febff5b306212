using CalraRen.Chat.Crypto;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// The signed-in user. The master key is kept wrapped in memory with a key of this session and
    /// unwrapped only when asked for.
    /// </summary>
    public class Account
    {
        private readonly EvdavanKey sessionKey = EvdavanKey.NewKey("session", false);
        private readonly byte[] wrappedMasterKey;

        public Account(string email, byte[] masterKey)
        {
            Email = email;
            wrappedMasterKey = sessionKey.EncryptBytes(masterKey);
        }

        public string Email { get; }

        public byte[] DecryptMasterKey()
        {
            return sessionKey.DecryptToBytes(wrappedMasterKey);
        }
    }
}
