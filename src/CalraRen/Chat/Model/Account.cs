using System;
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
        public bool EmailVerified { get; set; }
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

        public string DecryptMasterPassword()
        {
            throw new NotImplementedException();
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
        /// Sends the app's log to support.
        /// </summary>
        public void SendLogMessages()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The account's keys once unwrapped.
    /// </summary>
    public class AccountKeyChain
    {
        public AccountKeyChain(byte[] dataKey)
        {
            DataKey = dataKey;
        }

        public byte[] DataKey { get; }
    }
}
