using CalraRen.Chat.Storage;

namespace CalraRen.Chat
{
    public static class StorageExtensions
    {
        private const string SoundOffSetting = "SoundOff:";

        /// <summary>
        /// Whether notifications of the account play a sound; on unless turned off.
        /// </summary>
        public static bool IsSoundOn(this ICommonStorage commonStorage, string email)
        {
            return !commonStorage.Booleans[SoundOffSetting + email];
        }

        public static void SetSoundOn(this ICommonStorage commonStorage, string email, bool on)
        {
            commonStorage.Booleans[SoundOffSetting + email] = !on;
        }
    }
}
