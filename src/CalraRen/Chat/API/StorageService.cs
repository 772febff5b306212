using System;
using CalraRen.API.Evdavan;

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
    }

    /// <summary>
    /// Blob storage reached through the server's account client.
    /// </summary>
    public class AwsNetStorageService : IStorageService
    {
        private readonly EvdavanApp evdavanApp;

        public AwsNetStorageService(EvdavanApp evdavanApp)
        {
            this.evdavanApp = evdavanApp;
        }
    }
}
