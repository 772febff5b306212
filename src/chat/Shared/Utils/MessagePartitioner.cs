using System;
using System.Collections.Generic;
using System.Linq;

namespace chat.Shared.Utils
{
    /// <summary>
    /// A piece of a text, shown plain or in the accent colour.
    /// </summary>
    public class MessagePartition
    {
        public enum PartitionModifiers
        {
            None,
            Colored
        }

        public MessagePartition(string content, PartitionModifiers modifiers)
        {
            Content = content;
            Modifiers = modifiers;
        }

        public string Content { get; }
        public PartitionModifiers Modifiers { get; }
    }

    /// <summary>
    /// Splits a text where a search matches it, so the matches can be coloured.
    /// </summary>
    public static class MessagePartitioner
    {
        private const int LeadInLength = 10;
        private const string Ellipsis = "\u2026";

        /// <summary>
        /// The text as alternating plain and coloured pieces, starting with a plain lead-in (empty
        /// when the text starts with a match); matching ignores case. No search gives the whole
        /// text as one plain piece.
        /// </summary>
        public static MessagePartition[] SearchPartition(string text, string search)
        {
            text = text ?? "";
            if (string.IsNullOrEmpty(search))
            {
                return new[] {new MessagePartition(text, MessagePartition.PartitionModifiers.None)};
            }
            var partitions = new List<MessagePartition>();
            var position = 0;
            while (true)
            {
                var match = text.IndexOf(search, position, StringComparison.CurrentCultureIgnoreCase);
                if (match < 0)
                {
                    break;
                }
                if (match > position || partitions.Count == 0)
                {
                    partitions.Add(new MessagePartition(text.Substring(position, match - position), MessagePartition.PartitionModifiers.None));
                }
                partitions.Add(new MessagePartition(text.Substring(match, search.Length), MessagePartition.PartitionModifiers.Colored));
                position = match + search.Length;
            }
            if (position < text.Length || partitions.Count == 0)
            {
                partitions.Add(new MessagePartition(text.Substring(position), MessagePartition.PartitionModifiers.None));
            }
            return partitions.ToArray();
        }

        /// <summary>
        /// Shortens a long lead-in to an ellipsis and its last characters, so the first match
        /// shows in a one-line view.
        /// </summary>
        public static MessagePartition[] FormatPartition(MessagePartition[] partitions)
        {
            if (partitions == null || partitions.Length == 0)
            {
                return partitions;
            }
            var leadIn = partitions[0];
            if (leadIn.Modifiers != MessagePartition.PartitionModifiers.None || leadIn.Content.Length <= LeadInLength)
            {
                return partitions;
            }
            var shortened = Ellipsis + leadIn.Content.Substring(leadIn.Content.Length - LeadInLength);
            return new[] {new MessagePartition(shortened, MessagePartition.PartitionModifiers.None)}
                .Concat(partitions.Skip(1)).ToArray();
        }
    }
}
