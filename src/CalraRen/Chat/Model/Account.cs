using System;
using CalraRen.Chat.Crypto;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// The signed-in user. The master key and password are kept wrapped in memory with a key of this
    /// session and unwrapped only when asked for.
    /// </summary>
    public class Account
    {
        private readonly EvdavanKey sessionKey = EvdavanKey.NewKey("session", false);
        private readonly byte[] wrappedMasterKey;
        private byte[] wrappedMasterPassword;

        public Account(string email, byte[] masterKey, string masterPassword = null)
        {
            Email = email;
            wrappedMasterKey = sessionKey.EncryptBytes(masterKey);
            wrappedMasterPassword = masterPassword == null ? null : sessionKey.Encrypt(masterPassword);
        }

        public string Email { get; }
        public bool EmailVerified { get; set; }
        public string Phone { get; set; }
        public bool PhoneVerified { get; set; }
        public bool IsSsoUser { get; set; }

        /// <summary>
        /// The hash of the account's public key, which identifies the user in conversations.
        /// </summary>
        public string PublicKeyHash { get; set; }

        /// <summary>
        /// The token the server gave at sign-in.
        /// </summary>
        public string Authorization { get; set; }

        public AccountKeyChain KeyChain { get; set; }

        public byte[] DecryptMasterKey()
        {
            return sessionKey.DecryptToBytes(wrappedMasterKey);
        }

        /// <summary>
        /// The master password this session signed in with; null when it signed in without one.
        /// </summary>
        public string DecryptMasterPassword()
        {
            return wrappedMasterPassword == null ? null : sessionKey.Decrypt(wrappedMasterPassword);
        }

        /// <summary>
        /// Keeps the new master password once the server has taken it.
        /// </summary>
        internal void ChangeMasterPassword(string masterPassword)
        {
            wrappedMasterPassword = sessionKey.Encrypt(masterPassword);
        }

        /// <summary>
        /// The user as a contact, named as the profile says.
        /// </summary>
        public ChatContact AsChatContact(ChatProfile profile)
        {
            return new ChatContact
            {
                Id = PublicKeyHash ?? Email,
                Email = Email,
                FullName = profile?.Name,
                Status = ContactStatus.Registered
            };
        }

        /// <summary>
        /// Sends the app's recent debug log to support through the server.
        /// </summary>
        public async void SendLogMessages()
        {
            try
            {
                await ChatApp.Instance.EvdavanApp.Command("sendLog",
                    new {authorization = Authorization, log = string.Join("\n", Logging.Logger.RecentLines)});
            }
            catch (Exception e) when (e is System.Net.Http.HttpRequestException || e is CalraRen.API.Evdavan.EvdavanException)
            {
                // Support gets the log the next time the user sends it.
            }
        }
    }

    /// <summary>
    /// The account's keys once unwrapped, and its public key (SubjectPublicKeyInfo, base64url).
    /// </summary>
    public class AccountKeyChain
    {
        public AccountKeyChain(byte[] dataKey, byte[] privateKey = null, string publicKey = null)
        {
            DataKey = dataKey;
            PrivateKey = privateKey;
            PublicKey = publicKey;
        }

        public byte[] DataKey { get; }
        public byte[] PrivateKey { get; }
        public string PublicKey { get; }
    }
}
