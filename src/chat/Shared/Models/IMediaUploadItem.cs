using System;
using chat.Shared.Model;
using SkiaSharp;

namespace chat.Shared.Models
{
    /// <summary>
    /// A file waiting to be uploaded to the user's gallery.
    /// </summary>
    public interface IMediaUploadItem
    {
        string AccountId { get; }
        string OriginalFileName { get; }
        SKBitmap Thumbnail { get; }

        /// <summary>
        /// How much is sent, from 0 to 1.
        /// </summary>
        double PercentComplete { get; }

        IObservable<UploadState> WhenStateChanged { get; }
        void Cancel();
        void Retry();
    }
}
