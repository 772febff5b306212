// Part of the Android host stand-in: FrameLayout, LinearLayout, RelativeLayout, ScrollView and their layout parameters.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
        StartOf = 16,
        EndOf = 17,
        AlignStart = 18,
        AlignEnd = 19,
        AlignParentStart = 20,
        AlignParentEnd = 21,
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Android.Graphics.Drawables.Drawable Foreground { get; set; }

        public bool MeasureAllChildren { get; set; }

        internal override int WrapHeight
        {
            get
            {
                return MaxChildHeight;
            }
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }

        public GravityFlags Gravity { get; set; }

        public float WeightSum { get; set; }

        public bool BaselineAligned { get; set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        /// <summary>
        /// This replaces the whole Gravity value, dropping any vertical bits, unlike Android, where
        /// SetHorizontalGravity changes only the horizontal bits.
        /// </summary>
        public void SetHorizontalGravity(GravityFlags gravity) => Gravity = gravity;

        /// <summary>
        /// This replaces the whole Gravity value, dropping any horizontal bits, unlike Android,
        /// where SetVerticalGravity changes only the vertical bits.
        /// </summary>
        public void SetVerticalGravity(GravityFlags gravity) => Gravity = gravity;

        internal override int WrapHeight
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                {
                    return base.WrapHeight;
                }
                return MaxChildHeight;
            }
        }

        /// <summary>
        /// Default parameters are wrap-content both ways whatever the orientation, unlike Android,
        /// which gives a vertical LinearLayout match-parent width.
        /// </summary>
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public const int True = -1;

        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public GravityFlags Gravity { get; set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();

            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }

            public void AddRule([GeneratedEnum] LayoutRules verb) => rules[verb] = True;

            public void AddRule([GeneratedEnum] LayoutRules verb, int subject) => rules[verb] = subject;

            public void RemoveRule([GeneratedEnum] LayoutRules verb) => rules.Remove(verb);

            public int[] GetRules()
            {
                var result = new int[22];
                foreach (var pair in rules)
                {
                    result[(int)pair.Key] = pair.Value;
                }
                return result;
            }

            public bool AlignWithParent { get; set; }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool FillViewport { get; set; }

        public bool SmoothScrollingEnabled { get; set; } = true;

        /// <summary>
        /// This jumps straight to the position, unlike Android, which animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

        /// <summary>
        /// In this stub FullScroll does not scroll and returns true for any direction, unlike
        /// Android, which scrolls to the top or bottom edge.
        /// </summary>
        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// This jumps straight to the position, unlike Android, which animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedRadioButtonId
        {
            get
            {
                foreach (var child in Children)
                {
                    if (child is RadioButton rb && rb.Checked)
                    {
                        return rb.Id;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// A RadioButton that is checked directly does not uncheck its siblings in this stub; only
        /// Check does. In Android the group clears the previously checked button either way.
        /// </summary>
        public void Check(int id)
        {
            foreach (var child in Children)
            {
                if (child is RadioButton rb)
                {
                    rb.Checked = rb.Id == id;
                }
            }
        }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ViewAnimator : FrameLayout
    {
        private int displayed;

        public ViewAnimator(Context context) : base(context) { }
        public ViewAnimator(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewAnimator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int DisplayedChild
        {
            get => displayed;
            set
            {
                if (ChildCount == 0)
                {
                    displayed = 0;
                    return;
                }
                // Out-of-range values wrap by modulo here: 5 with three children shows child 2.
                // Android shows child 0 for any value past the end and the last child for any
                // value below zero.
                displayed = ((value % ChildCount) + ChildCount) % ChildCount;
                for (var i = 0; i < ChildCount; i++)
                {
                    GetChildAt(i).Visibility = i == displayed ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        public View CurrentView => GetChildAt(displayed);

        public Android.Views.Animations.Animation InAnimation { get; set; }

        public Android.Views.Animations.Animation OutAnimation { get; set; }

        /// <summary>
        /// This and SetOutAnimation ignore their arguments, so no animation is loaded or played,
        /// unlike Android.
        /// </summary>
        public void SetInAnimation(Context context, int resourceID)
        {
        }

        public void SetOutAnimation(Context context, int resourceID)
        {
        }

        public void ShowNext() => DisplayedChild = displayed + 1;

        public void ShowPrevious() => DisplayedChild = displayed - 1;

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            child.Visibility = ChildCount - 1 == displayed ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    public class ViewFlipper : ViewAnimator
    {
        public ViewFlipper(Context context) : base(context) { }
        public ViewFlipper(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewFlipper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// In this stub, StartFlipping and StopFlipping do nothing and no timer advances the
        /// children, unlike Android.
        /// </summary>
        public void StartFlipping()
        {
        }

        public void StopFlipping()
        {
        }
    }
}
