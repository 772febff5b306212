using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;

namespace chat.Shared.ViewModels
{
    /// <summary>
    /// One rendition of a GIF (its address).
    /// </summary>
    public class GifFormat
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// The renditions of a GIF a GIF search returns.
    /// </summary>
    public class GifMedia
    {
        public GifFormat TinyGif { get; set; }
    }

    public class GifInfo
    {
        public List<GifMedia> Media { get; set; } = new List<GifMedia>();
    }

    /// <summary>
    /// A GIF played frame by frame: Resume loads and plays it, Suspend stops it.
    /// </summary>
    public class GifViewModel
    {
        private readonly string url;
        private readonly int maxWidth;
        private readonly int frameMilliseconds;

        public GifViewModel(string url, int maxWidth, int frameMilliseconds)
        {
            this.url = url;
            this.maxWidth = maxWidth;
            this.frameMilliseconds = frameMilliseconds;
            GifInfo = new GifInfo {Media = {new GifMedia {TinyGif = new GifFormat {Url = url}}}};
        }

        public event Action<SKBitmap> OnFirstFrameLoaded;
        public event Action OnUpdateFrame;

        public GifInfo GifInfo { get; }

        /// <summary>
        /// The frames once loaded; null before.
        /// </summary>
        public SKBitmap[] Bitmaps { get; private set; }

        public int CurrentFrame { get; private set; }
        public bool IsSuspended { get; private set; } = true;
        public bool IsSuspending { get; private set; }

        /// <summary>
        /// Plays the GIF: its frames are fetched and decoded once (scaled down to maxWidth), then
        /// shown one after another until Suspend.
        /// </summary>
        public async void Resume()
        {
            if (!IsSuspended)
            {
                return;
            }
            IsSuspended = false;
            if (Bitmaps == null)
            {
                try
                {
                    Bitmaps = Decode(await Http.GetByteArrayAsync(url));
                }
                catch (Exception e) when (e is System.Net.Http.HttpRequestException || e is TaskCanceledException)
                {
                    IsSuspended = true;
                    return;
                }
                OnFirstFrameLoaded?.Invoke(Bitmaps[0]);
            }
            while (!IsSuspended && Bitmaps != null)
            {
                OnUpdateFrame?.Invoke();
                await Task.Delay(frameMilliseconds);
                CurrentFrame = (CurrentFrame + 1) % (Bitmaps?.Length ?? 1);
            }
        }

        private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

        private SKBitmap[] Decode(byte[] gif)
        {
            using (var codec = SKCodec.Create(new SKMemoryStream(gif)))
            {
                var scale = Math.Min(1f, (float) maxWidth / codec.Info.Width);
                var info = new SKImageInfo((int) (codec.Info.Width * scale), (int) (codec.Info.Height * scale));
                return Enumerable.Range(0, Math.Max(1, codec.FrameCount)).Select(i =>
                {
                    var frame = new SKBitmap(codec.Info);
                    codec.GetPixels(codec.Info, frame.GetPixels(), new SKCodecOptions(i));
                    var scaled = frame.Resize(info, SKFilterQuality.Medium) ?? frame;
                    if (scaled != frame)
                    {
                        frame.Dispose();
                    }
                    return scaled;
                }).ToArray();
            }
        }

        /// <summary>
        /// Stops the frames; release drops them too.
        /// </summary>
        public void Suspend(bool release = false)
        {
            IsSuspending = true;
            IsSuspended = true;
            if (release)
            {
                Bitmaps = null;
                CurrentFrame = 0;
            }
            IsSuspending = false;
        }
    }
}
