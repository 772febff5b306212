/*
 * One message found by a search, with the text that found it.
 */
namespace CalraRen.Chat.UI.Search
{
    public class MessageSearchResult
    {
        public string Id { get; set; }
        public string ConversationId { get; set; }
        public string Text { get; set; }
        public string SearchText { get; set; }
    }
}
