/*
 * Runs a minimal HTTP/1.1 server on a TcpListener. Start begins listening, and a background loop
 * accepts connections and serves each on its own task. Serve reads the request head, takes the
 * method and path from the request line, and asks the Router for content. It answers 404 when the
 * method is not GET or HEAD, no router is set or the router has nothing. Respond then writes the
 * head and the body, honouring one byte range when the content is seekable. Every response closes
 * its connection, and Abort stops the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalraRen.Chat.Logging;

namespace chat.Shared.Utils
{
    /// <summary>
    /// What a local HTTP server serves for a path.
    /// </summary>
    public interface IHttpRouter
    {
        /// <summary>
        /// The content and its media type for the path (without the leading '/'); false when
        /// there is nothing there.
        /// </summary>
        bool TryGetContent(string path, out Stream content, out string mediaType);
    }

    /// <summary>
    /// A small HTTP server on the loopback address: GET requests are answered from the Router,
    /// with byte ranges for seekable content (as video players ask for). Port 0 takes a free port.
    /// </summary>
    public class HttpListener : IDisposable
    {
        private static readonly Logger Log = new Logger(typeof(HttpListener));

        private readonly TcpListener listener;
        /// <summary>
        /// Signals the accept loop to stop. Abort also checks it so the listener is stopped once.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public HttpListener(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Read on each request, so it may be set or replaced after Start.
        /// </summary>
        public IHttpRouter Router { get; set; }

        /// <summary>
        /// The port it listens on, once started.
        /// </summary>
        public int Port => ((IPEndPoint) listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            // The loop runs on the thread pool and Start returns at once.
            Task.Run(AcceptLoop);
        }

        public void Abort()
        {
            // The guard lets Abort be called again, as Dispose does after an explicit Abort.
            if (!cancellation.IsCancellationRequested)
            {
                cancellation.Cancel();
                listener.Stop();
            }
        }

        public void Dispose()
        {
            Abort();
            cancellation.Dispose();
        }

        private async Task AcceptLoop()
        {
            while (!cancellation.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(cancellation.Token);
                }
                catch (Exception) when (cancellation.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    // Any other accept failure is logged and ends the loop, so no further
                    // connections are taken.
                    Log.Error(e);
                    return;
                }
                // Not awaited, so a slow client does not hold up the next accept; Serve catches
                // its own errors.
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            // Both the client and its stream are disposed after one response, which matches the
            // Connection: close header.
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = await ReadHead(stream);
                    if (request == null)
                    {
                        // Null means the connection closed before a complete head arrived.
                        return;
                    }
                    var parts = request[0].Split(' ');
                    // Leading slashes and the query are dropped, then escapes are decoded. For
                    // example, "GET /a%20b.mp4?x=1 HTTP/1.1" gives the path "a b.mp4".
                    var path = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].TrimStart('/').Split('?')[0]) : "";
                    // && binds tighter than ||, so this reads: (not GET and not HEAD) or no router
                    // or no content. The method test is case-sensitive.
                    if (parts[0] != "GET" && parts[0] != "HEAD" || Router == null
                        || !Router.TryGetContent(path, out var content, out var mediaType))
                    {
                        await WriteHead(stream, "404 Not Found", null, 0, null);
                        return;
                    }
                    using (content)
                    {
                        // A HEAD request gets the same head as GET but no body.
                        await Respond(stream, parts[0] == "HEAD", content, mediaType, RangeOf(request));
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        private static async Task Respond(Stream stream, bool headOnly, Stream content, string mediaType, string range)
        {
            // Content that cannot seek is sent whole with a 200 and no Content-Length, and any
            // Range header is ignored.
            if (!content.CanSeek)
            {
                await WriteHead(stream, "200 OK", mediaType, -1, null);
                if (!headOnly)
                {
                    await content.CopyToAsync(stream);
                }
                return;
            }
            var length = content.Length;
            long start = 0;
            var end = length - 1;
            var status = "200 OK";
            string contentRange = null;
            // A missing, malformed or unsatisfiable range falls back to the full 200 response.
            if (range != null && TryParseRange(range, length, out start, out end))
            {
                status = "206 Partial Content";
                contentRange = $"bytes {start}-{end}/{length}";
            }
            // For length 1000 and "bytes=100-199", start is 100, end is 199 and count is 100, with
            // Content-Range "bytes 100-199/1000". Empty content gives end -1 and count 0.
            var count = end - start + 1;
            await WriteHead(stream, status, mediaType, count, contentRange);
            if (headOnly)
            {
                return;
            }
            content.Seek(start, SeekOrigin.Begin);
            var buffer = new byte[81920];
            while (count > 0)
            {
                // Reads at most the buffer size or the bytes still owed; the cast cannot overflow
                // since the minimum is at most 81920.
                var read = await content.ReadAsync(buffer, 0, (int) Math.Min(buffer.Length, count));
                if (read <= 0)
                {
                    // If the content ends early, the loop stops and the client receives fewer
                    // bytes than the Content-Length it was told.
                    break;
                }
                await stream.WriteAsync(buffer, 0, read);
                count -= read;
            }
        }

        private static bool TryParseRange(string range, long length, out long start, out long end)
        {
            start = 0;
            end = length - 1;
            // Only the bytes unit is accepted, and zero-length content never yields a range.
            if (!range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) || length == 0)
            {
                return false;
            }
            // Only the first range of a list is used: "bytes=0-9,20-29" becomes the bounds "0" and
            // "9".
            var bounds = range.Substring(6).Split(',')[0].Split('-');
            if (bounds.Length != 2)
            {
                return false;
            }
            if (bounds[0].Length == 0)
            {
                // NumberStyles.None rejects signs, spaces and separators, so "-+5" or "- 5" fail.
                if (!long.TryParse(bounds[1], NumberStyles.None, CultureInfo.InvariantCulture, out var suffix) || suffix == 0)
                {
                    return false;
                }
                // A suffix range counts from the end. With "-500" and length 1000 the range is 500
                // to 999; a suffix longer than the content starts at 0.
                start = Math.Max(0, length - suffix);
                return true;
            }
            // A start at or past the end makes the range unsatisfiable, so the full content is
            // sent.
            if (!long.TryParse(bounds[0], NumberStyles.None, CultureInfo.InvariantCulture, out start) || start >= length)
            {
                return false;
            }
            // An open end, as in "bytes=100-", keeps end at the last byte. An end beyond the
            // content is clamped to it.
            if (bounds[1].Length > 0 && long.TryParse(bounds[1], NumberStyles.None, CultureInfo.InvariantCulture, out var last))
            {
                end = Math.Min(last, length - 1);
            }
            // A reversed range such as "bytes=50-10" is rejected.
            return end >= start;
        }

        private static string RangeOf(List<string> head)
        {
            foreach (var line in head)
            {
                if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                {
                    // The first matching line wins, and Substring(6) removes the "Range:" name.
                    // The request line starts with the method, so it never matches.
                    return line.Substring(6).Trim();
                }
            }
            return null;
        }

        private static async Task<List<string>> ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            var one = new byte[1];
            // One byte at a time, so nothing past the blank line is taken from the stream. A
            // request body is never read.
            while (await stream.ReadAsync(one, 0, 1) == 1)
            {
                if (one[0] == '\n')
                {
                    var text = line.ToString().TrimEnd('\r');
                    if (text.Length == 0)
                    {
                        // A blank line ends the head; a blank line before any other line gives
                        // null.
                        return lines.Count > 0 ? lines : null;
                    }
                    lines.Add(text);
                    line.Clear();
                }
                else
                {
                    line.Append((char) one[0]);
                }
            }
            // The stream ended before the blank line, so the head is incomplete.
            return null;
        }

        private static async Task WriteHead(Stream stream, string status, string mediaType, long length, string contentRange)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(status).Append("\r\n");
            // Always sent, so each connection carries exactly one request.
            head.Append("Connection: close\r\n");
            head.Append("Accept-Ranges: bytes\r\n");
            if (mediaType != null)
            {
                head.Append("Content-Type: ").Append(mediaType).Append("\r\n");
            }
            // A negative length, as for unseekable content, leaves out Content-Length.
            if (length >= 0)
            {
                head.Append("Content-Length: ").Append(length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            }
            if (contentRange != null)
            {
                head.Append("Content-Range: ").Append(contentRange).Append("\r\n");
            }
            head.Append("\r\n");
            // The head is encoded as ASCII, so its values must be ASCII to be sent intact.
            var bytes = Encoding.ASCII.GetBytes(head.ToString());
            await stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
