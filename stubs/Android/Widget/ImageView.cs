// Part of the Android host stand-in: ImageView, ImageButton, ProgressBar and SeekBar.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }

        /// <summary>The resource id last set with SetImageResource, 0 otherwise (host view-tree listing).</summary>
        public int ImageResourceId { get; private set; }

        public int ImageAlpha { get; set; } = 255;

        public ColorStateList ImageTintList { get; set; }

        public ColorFilter ColorFilter { get; private set; }

        public ScaleType ScaleTypeValue { get; private set; } = ScaleType.FitCenter;

        public bool AdjustViewBounds { get; set; }

        public bool CropToPadding { get; set; }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            ImageResourceId = 0;
            Drawable = bm == null ? null : new BitmapDrawable(bm);
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            ImageResourceId = 0;
            Drawable = drawable;
        }

        public virtual void SetImageResource(int resId)
        {
            Drawable = resId == 0 ? null : Context?.Resources?.GetDrawable(resId);
            ImageResourceId = resId;
        }

        public void SetImageURI(Android.Net.Uri uri)
        {
            ImageResourceId = 0;
            Drawable = uri == null ? null : Drawable.CreateFromPath(uri.Path);
        }

        public void SetImageAlpha(int alpha) => ImageAlpha = alpha;

        public void SetAlpha(int alpha) => ImageAlpha = alpha;

        public void SetColorFilter(Color color) => ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;

        public void ClearColorFilter() => ColorFilter = null;

        public void SetScaleType(ScaleType scaleType) => ScaleTypeValue = scaleType;

        /// <summary>
        /// This stub ignores the value, so no height cap is ever applied, unlike Android, where it
        /// limits the view's height when AdjustViewBounds is true.
        /// </summary>
        public void SetMaxHeight(int maxHeight)
        {
        }

        /// <summary>
        /// This stub ignores the value, unlike Android, where it limits the view's width when
        /// AdjustViewBounds is true.
        /// </summary>
        public void SetMaxWidth(int maxWidth)
        {
        }

        public void SetImageMatrix(Matrix matrix) => ImageMatrix = matrix;

        public Matrix ImageMatrix { get; set; }

        internal override int WrapHeight => Drawable?.IntrinsicHeight > 0 ? Drawable.IntrinsicHeight : 0;

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;

            private ScaleType(string name)
            {
                this.name = name;
            }

            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType FitEnd = new ScaleType("FIT_END");
            public static readonly ScaleType FitStart = new ScaleType("FIT_START");
            public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
            public static readonly ScaleType Matrix = new ScaleType("MATRIX");

            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ProgressBar : View
    {
        private int progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Changing Max or Min here leaves the stored progress as it was, unlike Android, which
        /// raises Max to at least Min and pulls progress back into range.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Min { get; set; }

        public virtual int Progress
        {
            get => progress;
            set => progress = Math.Max(Min, Math.Min(Max, value));
        }

        public int SecondaryProgress { get; set; }

        public bool Indeterminate { get; set; }

        // The theme's bar drawable unless one is set.
        public Drawable ProgressDrawable { get; set; } = new LayerDrawable(new Drawable[0]);

        public Drawable IndeterminateDrawable { get; set; }

        public ColorStateList ProgressTintList { get; set; }

        public ColorStateList ProgressBackgroundTintList { get; set; }

        public ColorStateList SecondaryProgressTintList { get; set; }

        public ColorStateList IndeterminateTintList { get; set; }

        /// <summary>
        /// The animate flag is ignored, so the value is set at once.
        /// </summary>
        public void SetProgress(int progress, bool animate) => Progress = progress;

        public void IncrementProgressBy(int diff) => Progress += diff;
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context) { }
        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Thumb { get; private set; }

        public void SetThumb(Drawable thumb) => Thumb = thumb;
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public override int Progress
        {
            get => base.Progress;
            set
            {
                var old = base.Progress;
                base.Progress = value;
                if (old != base.Progress)
                {
                    ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, base.Progress, false));
                }
            }
        }

        /// <summary>Moves the thumb as a user does (FromUser = true).</summary>
        public void SlideTo(int value)
        {
            // Unlike Android, which reports a user drag only when the clamped value changes, this
            // raises ProgressChanged even when the value stays the same.
            base.Progress = value;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, base.Progress, true));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }

            public int Progress { get; }

            public bool FromUser { get; }
        }
    }
}
