// Part of the Android host stand-in: the surfaces video is shown on. Nothing is drawn; a video view keeps what it plays.
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class SurfaceView : View
    {
        public SurfaceView(Context context)
            : base(context)
        {
        }

        public SurfaceView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}

namespace Android.Widget
{
    public class VideoView : Android.Views.SurfaceView
    {
        public VideoView(Context context)
            : base(context)
        {
        }

        public VideoView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public Android.Net.Uri VideoUri { get; private set; }

        public bool IsPlaying { get; private set; }

        public void SetVideoURI(Android.Net.Uri uri)
        {
            VideoUri = uri;
            IsPlaying = false;
        }

        public void Start() => IsPlaying = VideoUri != null;
    }
}
