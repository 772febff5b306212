using System;
using System.Collections.Generic;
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

        public void Resume()
        {
            throw new NotImplementedException();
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
