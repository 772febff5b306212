using System;
using System.Globalization;
using CalraRen.Chat.Model;
using Newtonsoft.Json;

namespace CalraRen.Chat.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// A sticker message is its key between two of these; an inline message (a card written in
        /// markdown) starts with InlineMarker.
        /// </summary>
        public const char StickerDelimiter = '\u2063';
        public const char InlineMarker = '\u2064';

        /// <summary>
        /// JSON text of the array; null stays null.
        /// </summary>
        /// <summary>
        /// True for one plain address such as "ann@example.com".
        /// </summary>
        public static bool IsEmail(this string text)
        {
            return !string.IsNullOrEmpty(text) && System.Net.Mail.MailAddress.TryCreate(text, out var address) &&
                   address.Address == text && address.Host.Contains(".");
        }

        public static string SerializeStringArray(string[] values)
        {
            return values == null ? null : JsonConvert.SerializeObject(values);
        }

        public static string[] DeserializeStringArray(string value)
        {
            return string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<string[]>(value);
        }

        public static string ToStickerMessage(string stickerKey)
        {
            return StickerDelimiter + stickerKey + StickerDelimiter;
        }

        public static bool IsSticker(this string message)
        {
            return message != null && message.Length > 2 && message[0] == StickerDelimiter
                   && message[message.Length - 1] == StickerDelimiter
                   && message.IndexOf(StickerDelimiter, 1) == message.Length - 1;
        }

        /// <summary>
        /// The key of a sticker message: the text without its first and last characters.
        /// </summary>
        public static string ParseStickerKey(this string message)
        {
            return message.Substring(1, message.Length - 2);
        }

        public static string ToInlineMessage(string markdown)
        {
            return InlineMarker + markdown;
        }

        /// <summary>
        /// True for an inline message, whose card is then put in inline.
        /// </summary>
        public static bool IsInlineMessage(string message, ref ChatInLineMessages inline)
        {
            if (string.IsNullOrEmpty(message) || message[0] != InlineMarker)
            {
                return false;
            }
            inline = new ChatInLineMessages(message.Substring(1));
            return true;
        }

        /// <summary>
        /// "HH:mm" for today, the day's name within the week, else the short date.
        /// </summary>
        public static string ToChatListDateTime(this DateTime time)
        {
            var local = time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
            var today = DateTime.Now.Date;
            if (local.Date == today)
            {
                return local.ToString("HH:mm", CultureInfo.CurrentCulture);
            }
            if (local.Date > today.AddDays(-7) && local.Date < today)
            {
                return local.ToString("dddd", CultureInfo.CurrentCulture);
            }
            return local.ToString("d", CultureInfo.CurrentCulture);
        }
    }
}
