/*
 * Adds IsEmail, a loose shape check: one "@" and a dotted domain, with no spaces, after trimming.
 */
using System.Text.RegularExpressions;

namespace Chat.Core
{
    public static class StringExtensions
    {
        static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsEmail(this string text)
        {
            return text != null && Email.IsMatch(text.Trim());
        }
    }
}
