namespace CalraRen.Chat.Model
{
    /// <summary>
    /// An account's wrapped keys as kept in the common storage.
    /// </summary>
    public class AccountRecord
    {
        public AccountRecord(string email, string enterpriseDomain, string encryptedDataKey, string salt,
            int iterations, string encryptedPrivateKey)
        {
            Email = email;
            EnterpriseDomain = enterpriseDomain;
            EncryptedDataKey = encryptedDataKey;
            Salt = salt;
            Iterations = iterations;
            EncryptedPrivateKey = encryptedPrivateKey;
        }

        public string Email { get; }
        public string EnterpriseDomain { get; }
        public string EncryptedDataKey { get; }
        public string Salt { get; }
        public int Iterations { get; }
        public string EncryptedPrivateKey { get; }
    }

    /// <summary>
    /// An account known on this device, with the time (Unix seconds) it last signed in.
    /// </summary>
    public class AccountLoginInfo
    {
        public AccountLoginInfo(string email, string enterpriseDomain, long lastLoggedIn)
        {
            Email = email;
            EnterpriseDomain = enterpriseDomain;
            LastLoggedIn = lastLoggedIn;
        }

        public string Email { get; }
        public string EnterpriseDomain { get; }
        public long LastLoggedIn { get; }
    }
}
