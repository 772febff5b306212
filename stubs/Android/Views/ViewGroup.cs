// Part of the Android host stand-in: ViewGroup and layout parameters.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Keeps children in a plain list, sets each child's Parent on add and clears it on remove, and
    /// passes attach and layout dispatches down the tree once this view is attached to a window.
    /// </summary>
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The children in order (host view-tree walk).</summary>
        public IReadOnlyList<View> Children => children;

        public int ChildCount => children.Count;

        public bool ClipChildren { get; set; } = true;

        public bool ClipToPadding { get; set; } = true;

        public DescendantFocusability DescendantFocusability { get; set; }

        public Android.Animation.LayoutTransition LayoutTransition { get; set; }

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public int IndexOfChild(View child) => children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            // As on Android, parameters of another kind become this layout's own.
            child.LayoutParameters = @params == null || CheckLayoutParams(@params) ? @params : GenerateLayoutParams(@params);
            child.Parent = this;
            // An index beyond the child count is appended in this stub, where Android throws
            // IndexOutOfBoundsException.
            if (index < 0 || index > children.Count)
            {
                children.Add(child);
            }
            else
            {
                children.Insert(index, child);
            }
            OnViewAdded(child);
            if (IsAttachedToWindow)
            {
                child.DispatchAttached(true);
                child.DispatchLayout();
            }
        }

        public virtual void RemoveView(View view)
        {
            var index = children.IndexOf(view);
            if (index >= 0)
            {
                RemoveViewAt(index);
            }
        }

        public virtual void RemoveViewAt(int index)
        {
            var view = children[index];
            var attached = IsAttachedToWindow;
            children.RemoveAt(index);
            view.Parent = null;
            OnViewRemoved(view);
            if (attached)
            {
                view.DispatchAttached(false);
            }
        }

        public void RemoveViewInLayout(View view) => RemoveView(view);

        public virtual void RemoveAllViews()
        {
            while (children.Count > 0)
            {
                RemoveViewAt(children.Count - 1);
            }
        }

        public void RemoveAllViewsInLayout() => RemoveAllViews();

        public void BringChildToFront(View child)
        {
            if (children.Remove(child))
            {
                children.Add(child);
            }
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        /// <summary>
        /// Empty in this stub; Android records the focused child and passes the request up to its
        /// parent.
        /// </summary>
        public void RequestChildFocus(View child, View focused)
        {
        }

        /// <summary>
        /// Empty in this stub; Android keeps the flag and passes it up to its parent.
        /// </summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        IViewParent IViewParent.Parent => Parent;

        protected virtual bool CheckLayoutParams(LayoutParams p) => true;

        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>
        /// Gives MarginLayoutParams in this stub, where Android's ViewGroup gives plain
        /// LayoutParams.
        /// </summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(Context, attrs);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            var self = base.FindViewWithTagTraversal(tag);
            if (self != null)
            {
                return self;
            }
            foreach (var child in children)
            {
                var found = child.FindViewWithTagTraversal(tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal override void DispatchAttached(bool attached)
        {
            base.DispatchAttached(attached);
            foreach (var child in children.ToArray())
            {
                child.DispatchAttached(attached);
            }
        }

        internal override void DispatchLayout()
        {
            base.DispatchLayout();
            foreach (var child in children.ToArray())
            {
                child.DispatchLayout();
            }
        }

        internal override int WrapHeight
        {
            get
            {
                var sum = 0;
                foreach (var child in children)
                {
                    if (child.Visibility != ViewStates.Gone)
                    {
                        sum += child.Height;
                    }
                }
                return sum;
            }
        }

        /// <summary>The height of the tallest shown child, for layouts that stack their children.</summary>
        internal int MaxChildHeight
        {
            get
            {
                var max = 0;
                foreach (var child in children)
                {
                    if (child.Visibility != ViewStates.Gone)
                    {
                        max = Math.Max(max, child.Height);
                    }
                }
                return max;
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                Width = source.Width;
                Height = source.Height;
            }

            /// <summary>
            /// A missing layout_width or layout_height becomes WrapContent in this stub, where
            /// Android throws.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs)
            {
                Width = (attrs as XmlAttributeSet)?.GetDimensionAttribute("layout_width", WrapContent) ?? WrapContent;
                Height = (attrs as XmlAttributeSet)?.GetDimensionAttribute("layout_height", WrapContent) ?? WrapContent;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source)
                : base(source)
            {
                if (source is MarginLayoutParams m)
                {
                    LeftMargin = m.LeftMargin;
                    TopMargin = m.TopMargin;
                    RightMargin = m.RightMargin;
                    BottomMargin = m.BottomMargin;
                }
            }

            /// <summary>
            /// Reads no margin attributes in this stub, unlike Android, which reads the
            /// layout_margin ones.
            /// </summary>
            public MarginLayoutParams(Context c, IAttributeSet attrs)
                : base(c, attrs)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            /// <summary>
            /// Start and end are just left and right here; Android keeps them apart and resolves
            /// them by layout direction.
            /// </summary>
            public int MarginStart
            {
                get => LeftMargin;
                set => LeftMargin = value;
            }

            public int MarginEnd
            {
                get => RightMargin;
                set => RightMargin = value;
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public enum DescendantFocusability
    {
        BeforeDescendants = 131072,
        AfterDescendants = 262144,
        BlockDescendants = 393216,
    }
}
