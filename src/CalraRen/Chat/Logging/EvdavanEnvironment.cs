using System;

namespace CalraRen.Chat.Logging
{
    /// <summary>
    /// Settings of the environment the app runs in, read from environment variables.
    /// </summary>
    public static class EvdavanEnvironment
    {
        /// <summary>
        /// The signature hash (Base64Url of SHA-512) the vault app must be signed with; null when
        /// DRANENEX_VAULT_SIGNATURE is not set, so no vault app is trusted.
        /// </summary>
        public static string EvdavanSignature => Environment.GetEnvironmentVariable("DRANENEX_VAULT_SIGNATURE");
    }
}
