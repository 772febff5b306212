// Stand-in for the GIF service the app searches (stubs/Server): a small set of GIFs the server holds, found by name.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Server
{
    internal sealed partial class AccountCommands
    {
        private static readonly string[] GifNames = typeof(AccountCommands).Assembly.GetManifestResourceNames()
            .Where(x => x.StartsWith("gif.")).Select(x => x.Substring(4, x.Length - 8)).OrderBy(x => x).ToArray();

        /// <summary>
        /// The GIFs whose name holds the query (all for none), a page from offset: {gifs: [{name, url}]}.
        /// </summary>
        private JsonObject Gifs(JsonObject b, HttpRequest request)
        {
            var query = (Opt(b, "query") ?? "").Trim().ToLowerInvariant();
            var offset = b["offset"]?.GetValue<int>() ?? 0;
            var found = GifNames.Where(x => x.Contains(query.Replace(' ', '-'))).Skip(offset).Take(b["limit"]?.GetValue<int>() ?? 20);
            return new JsonObject
            {
                ["gifs"] = new JsonArray(found.Select(x => (JsonNode) new JsonObject
                {
                    ["name"] = x, ["url"] = $"{request.Scheme}://{request.Host}/gif/{x}.gif"
                }).ToArray())
            };
        }

        /// <summary>
        /// A GIF of the set by its file name.
        /// </summary>
        public static IResult Gif(string file)
        {
            var stream = typeof(AccountCommands).Assembly.GetManifestResourceStream("gif." + file);
            return stream == null ? Results.NotFound() : Results.Stream(stream, "image/gif");
        }
    }
}
