using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using Newtonsoft.Json.Linq;

namespace CalraRen.Chat.API
{
    /// <summary>
    /// Plain HTTP requests of the core.
    /// </summary>
    public interface IRestAPI
    {
    }

    public class HttpClientRestAPI : IRestAPI
    {
    }

    /// <summary>
    /// Upload and download of blobs (attachments, gallery items, pictures).
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Stores the bytes (ciphertext the client made) under the id.
        /// </summary>
        Task Upload(string blobId, byte[] data);

        /// <summary>
        /// The bytes stored under the id.
        /// </summary>
        Task<byte[]> Download(string blobId);

        /// <summary>
        /// Frees the user's blob of the id.
        /// </summary>
        Task Delete(string blobId);
    }

    /// <summary>
    /// Blob storage on the account server: PUT, GET and DELETE {server}/blob/{id} with the session's
    /// token. A server that can't be reached ends in HttpRequestException, a refusal in
    /// EvdavanException, as EvdavanApp.Command does.
    /// </summary>
    public class AwsNetStorageService : IStorageService
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        private readonly EvdavanApp evdavanApp;

        public AwsNetStorageService(EvdavanApp evdavanApp)
        {
            this.evdavanApp = evdavanApp;
        }

        public Task Upload(string blobId, byte[] data)
        {
            return Send(HttpMethod.Put, blobId, new ByteArrayContent(data));
        }

        public Task<byte[]> Download(string blobId)
        {
            return Send(HttpMethod.Get, blobId, null);
        }

        public Task Delete(string blobId)
        {
            return Send(HttpMethod.Delete, blobId, null);
        }

        private async Task<byte[]> Send(HttpMethod method, string blobId, HttpContent content)
        {
            var baseUrl = evdavanApp.ChatBaseUrl ?? throw new HttpRequestException("No server address is set.");
            using (var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + "/blob/" + Uri.EscapeDataString(blobId)) { Content = content })
            {
                request.Headers.TryAddWithoutValidation("Authorization", ChatApp.Instance.AccountManager.CurrentAccount?.Authorization);
                using (var response = await Http.SendAsync(request))
                {
                    var body = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        var text = Encoding.UTF8.GetString(body);
                        var error = text.StartsWith("{") ? JObject.Parse(text) : null;
                        if (error?["error"] != null)
                        {
                            throw new EvdavanException(error.Value<string>("error"), error.Value<string>("message"));
                        }
                        response.EnsureSuccessStatusCode();
                    }
                    return body;
                }
            }
        }
    }
}
