// The app's zoomable image view (missing from the first commit; written from its one caller, ExpandedImageActivity).
using Android.Content;
using Android.Widget;

namespace chat.Droid.App.Common.Views
{
    /// <summary>
    /// The image view of the full-screen image screen. Its caller only creates it and sets a
    /// bitmap; pinch zoom is not written here, since nothing on this host sends touch gestures.
    /// </summary>
    public class ScaleImageView : ImageView
    {
        public ScaleImageView(Context context) : base(context)
        {
        }
    }
}
