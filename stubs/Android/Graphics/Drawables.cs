// Part of the Android host stand-in: Android.Graphics.Drawables, plain data (nothing is drawn).
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Drawable()
        {
        }

        protected Drawable(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The resource name it came from, when loaded from Resources (host listings).</summary>
        public string SourceName { get; set; }

        public Rect Bounds { get; private set; } = new Rect();

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public int MinimumWidth => Math.Max(0, IntrinsicWidth);

        public int MinimumHeight => Math.Max(0, IntrinsicHeight);

        public virtual int Alpha { get; set; } = 255;

        public ColorFilter ColorFilter { get; private set; }

        public ColorStateList TintList { get; private set; }

        public bool IsVisible { get; private set; } = true;

        public int Level { get; set; }

        public int[] State { get; private set; } = new int[0];

        public ICallback Callback { get; set; }

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public void SetBounds(Rect bounds) => Bounds = new Rect(bounds);

        public virtual void SetAlpha(int alpha) => Alpha = alpha;

        public virtual void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        public void ClearColorFilter() => ColorFilter = null;

        public virtual void SetTint(Color tintColor) => TintList = ColorStateList.ValueOf(tintColor);

        public virtual void SetTintList(ColorStateList tint) => TintList = tint;

        public virtual void SetTintMode(PorterDuff.Mode tintMode)
        {
        }

        public bool SetVisible(bool visible, bool restart)
        {
            var changed = IsVisible != visible;
            IsVisible = visible;
            return changed;
        }

        /// <summary>
        /// Always returns true; Android returns true only when the state differs and the drawable's
        /// look changed with it, which the base class never reports.
        /// </summary>
        public bool SetState(int[] stateSet)
        {
            State = stateSet ?? new int[0];
            return true;
        }

        /// <summary>
        /// Always true; Android returns true only when the level differs and the drawable's look
        /// changed with it.
        /// </summary>
        public bool SetLevel(int level)
        {
            Level = level;
            return true;
        }

        public virtual Drawable Mutate() => this;

        /// <summary>
        /// Android's base Drawable returns null here; this stub gives every drawable a
        /// ConstantState that makes shallow copies.
        /// </summary>
        public virtual ConstantState GetConstantState() => new ConstantState(this);

        public virtual void Draw(Canvas canvas)
        {
        }

        /// <summary>
        /// Calls no Callback; Android asks the Callback to redraw this drawable.
        /// </summary>
        public void InvalidateSelf()
        {
        }

        /// <summary>A drawable from an image file; null when it does not decode.</summary>
        public static Drawable CreateFromPath(string pathName)
        {
            var bitmap = BitmapFactory.DecodeFile(pathName);
            return bitmap == null ? null : new BitmapDrawable(bitmap) { SourceName = pathName };
        }

        public static Drawable CreateFromStream(System.IO.Stream stream, string srcName)
        {
            var bitmap = BitmapFactory.DecodeStream(stream);
            return bitmap == null ? null : new BitmapDrawable(bitmap) { SourceName = srcName };
        }

        public interface ICallback : IJavaObject
        {
            void InvalidateDrawable(Drawable who);
        }

        /// <summary>Makes copies of a drawable (each NewDrawable is a shallow clone).</summary>
        public class ConstantState : Java.Lang.Object
        {
            private readonly Drawable source;

            internal ConstantState(Drawable source)
            {
                this.source = source;
            }

            public Drawable NewDrawable()
            {
                var copy = (Drawable)source.MemberwiseClone();
                copy.Bounds = new Rect(source.Bounds);
                return copy;
            }

            public Drawable NewDrawable(Resources res) => NewDrawable();
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable()
        {
        }

        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapDrawable(Resources res, string filepath)
        {
            Bitmap = BitmapFactory.DecodeFile(filepath);
        }

        public Bitmap Bitmap { get; private set; }

        public Paint Paint { get; } = new Paint();

        public override int IntrinsicWidth => Bitmap == null || Bitmap.IsRecycled ? -1 : Bitmap.Width;

        public override int IntrinsicHeight => Bitmap == null || Bitmap.IsRecycled ? -1 : Bitmap.Height;

        public void SetAntiAlias(bool aa) => Paint.AntiAlias = aa;

        public void SetTileModeXY(Shader.TileMode xmode, Shader.TileMode ymode)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override int Alpha
        {
            get => Color.A;
            set => Color = new Color(Color.R, Color.G, Color.B, value);
        }
    }

    public class GradientDrawable : Drawable
    {
        public const int Rectangle = 0;
        public const int Oval = 1;
        public const int Line = 2;
        public const int Ring = 3;

        public GradientDrawable()
        {
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            OrientationValue = orientation;
            Colors = colors;
        }

        public Orientation OrientationValue { get; private set; } = Orientation.TopBottom;

        public int[] Colors { get; private set; }

        public ColorStateList ColorList { get; private set; }

        public float CornerRadius { get; private set; }

        public float[] CornerRadii { get; private set; }

        public int StrokeWidth { get; private set; }

        public ColorStateList StrokeColor { get; private set; }

        public int Shape { get; private set; }

        public void SetColor(Color argb) => ColorList = ColorStateList.ValueOf(argb);

        public void SetColor(int argb) => ColorList = ColorStateList.ValueOf(new Color(argb));

        public void SetColor(ColorStateList colors) => ColorList = colors;

        public void SetColors(int[] colors) => Colors = colors;

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = ColorStateList.ValueOf(color);
        }

        public void SetStroke(int width, ColorStateList colorStateList)
        {
            StrokeWidth = width;
            StrokeColor = colorStateList;
        }

        public void SetStroke(int width, Color color, float dashWidth, float dashGap) => SetStroke(width, color);

        public void SetStroke(int width, int color) => SetStroke(width, new Color(color));

        public void SetShape(int shape) => Shape = shape;

        public void SetOrientation(Orientation orientation) => OrientationValue = orientation;

        public void SetGradientType(int gradient)
        {
        }

        /// <summary>
        /// Ignored, so IntrinsicWidth and IntrinsicHeight stay -1; Android makes them the given
        /// size.
        /// </summary>
        public void SetSize(int width, int height)
        {
        }

        public sealed class Orientation : Java.Lang.Object
        {
            private readonly string name;

            private Orientation(string name)
            {
                this.name = name;
            }

            public static readonly Orientation TopBottom = new Orientation("TOP_BOTTOM");
            public static readonly Orientation TrBl = new Orientation("TR_BL");
            public static readonly Orientation RightLeft = new Orientation("RIGHT_LEFT");
            public static readonly Orientation BrTl = new Orientation("BR_TL");
            public static readonly Orientation BottomTop = new Orientation("BOTTOM_TOP");
            public static readonly Orientation BlTr = new Orientation("BL_TR");
            public static readonly Orientation LeftRight = new Orientation("LEFT_RIGHT");
            public static readonly Orientation TlBr = new Orientation("TL_BR");

            public override string ToString() => name;
        }
    }

    public class LayerDrawable : Drawable
    {
        private readonly List<Drawable> layers;
        private readonly List<int[]> insets = new List<int[]>();

        public LayerDrawable(Drawable[] layers)
        {
            this.layers = new List<Drawable>(layers ?? new Drawable[0]);
            foreach (var l in this.layers)
            {
                insets.Add(new int[4]);
            }
        }

        public int NumberOfLayers => layers.Count;

        public Drawable GetDrawable(int index) => layers[index];

        /// <summary>
        /// Layers carry no ids in this stub, so this always returns false and replaces nothing.
        /// </summary>
        public bool SetDrawableByLayerId(int id, Drawable drawable) => false;

        public void SetDrawable(int index, Drawable drawable) => layers[index] = drawable;

        public int AddLayer(Drawable dr)
        {
            layers.Add(dr);
            insets.Add(new int[4]);
            return layers.Count - 1;
        }

        public void SetLayerInset(int index, int l, int t, int r, int b) => insets[index] = new[] { l, t, r, b };

        public void SetLayerInsetTop(int index, int t) => insets[index][1] = t;

        public void SetLayerInsetEnd(int index, int e) => insets[index][2] = e;

        public void SetLayerInsetStart(int index, int s) => insets[index][0] = s;

        public void SetLayerInsetBottom(int index, int b) => insets[index][3] = b;

        public void SetLayerSize(int index, int w, int h)
        {
        }

        public void SetLayerGravity(int index, Android.Views.GravityFlags gravity)
        {
        }

        /// <summary>
        /// The widest layer, with insets left out; Android adds each layer's insets to its width.
        /// </summary>
        public override int IntrinsicWidth
        {
            get
            {
                var w = -1;
                foreach (var l in layers)
                {
                    w = Math.Max(w, l.IntrinsicWidth);
                }
                return w;
            }
        }

        public override int IntrinsicHeight
        {
            get
            {
                var h = -1;
                foreach (var l in layers)
                {
                    h = Math.Max(h, l.IntrinsicHeight);
                }
                return h;
            }
        }
    }

    public class ShapeDrawable : Drawable
    {
        private int intrinsicWidth = -1;
        private int intrinsicHeight = -1;

        public ShapeDrawable()
        {
        }

        public ShapeDrawable(Shapes.Shape s)
        {
            Shape = s;
        }

        public Shapes.Shape Shape { get; set; }

        public Paint Paint { get; } = new Paint();

        public override int IntrinsicWidth => intrinsicWidth;

        public override int IntrinsicHeight => intrinsicHeight;

        public void SetIntrinsicWidth(int width) => intrinsicWidth = width;

        public void SetIntrinsicHeight(int height) => intrinsicHeight = height;

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }
    }

    public class AnimationDrawable : Drawable
    {
        private readonly List<(Drawable frame, int duration)> frames = new List<(Drawable, int)>();

        public int NumberOfFrames => frames.Count;

        public bool OneShot { get; set; }

        public bool IsRunning { get; private set; }

        public void AddFrame(Drawable frame, int duration) => frames.Add((frame, duration));

        public Drawable GetFrame(int index) => frames[index].frame;

        public int GetDuration(int i) => frames[i].duration;

        /// <summary>
        /// Only sets IsRunning; no frame ever advances, unlike Android, which steps through the
        /// frames.
        /// </summary>
        public void Start() => IsRunning = true;

        public void Stop() => IsRunning = false;

        public override int IntrinsicWidth => frames.Count == 0 ? -1 : frames[0].frame.IntrinsicWidth;

        public override int IntrinsicHeight => frames.Count == 0 ? -1 : frames[0].frame.IntrinsicHeight;
    }

    /// <summary>
    /// Keeps the states it is given but never picks a drawable for the current state, unlike
    /// Android, which shows the matching one.
    /// </summary>
    public class StateListDrawable : Drawable
    {
        private readonly List<(int[] state, Drawable drawable)> states = new List<(int[], Drawable)>();

        public void AddState(int[] stateSet, Drawable drawable) => states.Add((stateSet, drawable));

        public int StateCount => states.Count;
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }

    public class OvalShape : RectShape
    {
    }

    public class RoundRectShape : RectShape
    {
        public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii)
        {
            OuterRadii = outerRadii;
            Inset = inset;
            InnerRadii = innerRadii;
        }

        public float[] OuterRadii { get; }
        public RectF Inset { get; }
        public float[] InnerRadii { get; }
    }
}
