namespace CalraRen.Chat.UI.Chat
{
    /// <summary>
    /// How a message is shown: stored with the conversation as its last message's state.
    /// </summary>
    public enum ProtectionState
    {
        Decrypted,
        DecryptedSelfDestruct,
        Encrypted,
        EncryptedSelfDestruct,
        Preview,
        Viewing,
        Protected
    }
}
