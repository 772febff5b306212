using Newtonsoft.Json;

namespace CalraRen.Chat.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// JSON text of the array; null stays null.
        /// </summary>
        public static string SerializeStringArray(string[] values)
        {
            return values == null ? null : JsonConvert.SerializeObject(values);
        }

        public static string[] DeserializeStringArray(string value)
        {
            return string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<string[]>(value);
        }
    }
}
