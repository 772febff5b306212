using System;

namespace CalraRen.Chat
{
    /// <summary>
    /// Where translated texts come from: the platform sets Native to its own lookup.
    /// </summary>
    public class Translation
    {
        public static Translation Instance { get; } = new Translation();

        /// <summary>
        /// Takes a text's code and its default and gives the text; null falls back to the default.
        /// </summary>
        public Func<string, string, string> Native { get; set; }

        public string Translate(string code, string defaultValue)
        {
            return Native?.Invoke(code, defaultValue) ?? defaultValue ?? code;
        }
    }

    /// <summary>
    /// Translated texts by code, callable by simple name through "using static"; the extension
    /// forms ("code".Tr()) are in TranslationStringExtensions.
    /// </summary>
    public static class TranslationExtensions
    {
        private const string Placeholder = "XXX";

        /// <summary>
        /// The text of the code: the platform's translation, else the default, else the code.
        /// </summary>
        public static string Tr(string code, string defaultValue = null)
        {
            return Translation.Instance.Translate(code, defaultValue);
        }

        /// <summary>
        /// The text of the code with each "XXX" in turn replaced by the next replacement.
        /// </summary>
        public static string TrXXX(string code, string defaultValue, params string[] replacements)
        {
            var text = Tr(code, defaultValue);
            foreach (var replacement in replacements ?? new string[0])
            {
                var at = text.IndexOf(Placeholder, StringComparison.Ordinal);
                if (at < 0)
                {
                    break;
                }
                text = text.Substring(0, at) + replacement + text.Substring(at + Placeholder.Length);
            }
            return text;
        }
    }

    public static class TranslationStringExtensions
    {
        public static string Tr(this string code, string defaultValue = null)
        {
            return TranslationExtensions.Tr(code, defaultValue);
        }

        public static string TrXXX(this string code, string defaultValue, params string[] replacements)
        {
            return TranslationExtensions.TrXXX(code, defaultValue, replacements);
        }
    }
}
