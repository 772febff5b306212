/*
 * Holds a decrypted username and password as read-only strings set in the constructor. Empty is
 * one shared placeholder instance that callers can reuse.
 */
namespace chat.Droid.App.Vault.Data
{
    public class VaultDecryptedCredentials
    {
        public static readonly VaultDecryptedCredentials Empty = new VaultDecryptedCredentials("","");
        
        public string DecryptedUsername { get; }
        public string DecryptedPassword { get; }

        public VaultDecryptedCredentials(string decryptedUsername, string decryptedPassword)
        {
            DecryptedUsername = decryptedUsername;
            DecryptedPassword = decryptedPassword;
        } 
    }
}
