/*
 * Wraps a markdown card and reads it without failing on null: the title is the first trimmed "# "
 * heading line, falling back to the first non-blank line, or "" when there is none.
 */
using System;
using System.Linq;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// A card in a conversation, written in markdown; its title is its first "# " line.
    /// </summary>
    public struct ChatInLineMessages
    {
        public ChatInLineMessages(string markdown)
        {
            Markdown = markdown;
        }

        public string Markdown { get; }
    }

    public static class ChatInLineMessagesExtensions
    {
        public static string InLineMessageMarkdown(this ChatInLineMessages inline)
        {
            return inline.Markdown ?? "";
        }

        public static string InlineMessageTitle(this ChatInLineMessages inline)
        {
            var lines = (inline.Markdown ?? "").Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            // For "intro\n# Card\nbody" this picks "# Card" and returns "Card"; "#Card" only
            // counts as the fallback first line, since the space is required.
            var title = lines.FirstOrDefault(x => x.StartsWith("# ")) ?? lines.FirstOrDefault() ?? "";
            return title.StartsWith("# ") ? title.Substring(2).Trim() : title;
        }
    }
}
