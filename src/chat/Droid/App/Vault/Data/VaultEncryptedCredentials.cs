/*
 * Holds the encrypted username and password as byte arrays set once in the constructor. The arrays
 * are stored as given, not copied.
 */
namespace chat.Droid.App.Vault.Data
{
    public class VaultEncryptedCredentials
    {
        public byte[] EncryptedUsername { get; }
        public byte[] EncryptedPassword { get; }
        
        public VaultEncryptedCredentials(byte[] encryptedUsername, byte[] encryptedPassword)
        {
            EncryptedUsername = encryptedUsername;
            EncryptedPassword = encryptedPassword;
        }
    }
}
