// Stand-in for TapTargetView (Com.Getkeepsafe.Taptargetview): the overlay is a plain view put over the activity's decor view, drawing nothing; a tap on it dismisses it.
using System;
using Android.App;
using Android.Graphics;
using Android.Views;

namespace Com.Getkeepsafe.Taptargetview
{
    /// <summary>What to highlight and how; each setter returns the target so calls chain.</summary>
    public class TapTarget : Java.Lang.Object
    {
        private TapTarget(View view, string title, string description)
        {
            View = view;
            Title = title;
            Description = description;
        }

        public View View { get; }
        public string Title { get; }
        public string Description { get; }
        public int DimColorRes { get; private set; } = -1;
        public int OuterCircleColorRes { get; private set; } = -1;
        public float OuterCircleAlphaValue { get; private set; } = 0.96f;
        public Typeface TitleTypefaceValue { get; private set; }
        public int DescriptionTextDimenRes { get; private set; } = -1;
        public bool IsTransparentTarget { get; private set; }

        public static TapTarget ForView(View view, string title, string description)
        {
            if (view == null)
            {
                throw new Java.Lang.IllegalArgumentException("Given null view to target");
            }
            if (title == null)
            {
                throw new Java.Lang.IllegalArgumentException("Cannot pass null title");
            }
            return new TapTarget(view, title, description);
        }

        public TapTarget DimColor(int dimColorRes)
        {
            DimColorRes = dimColorRes;
            return this;
        }

        public TapTarget OuterCircleColor(int outerCircleColorRes)
        {
            OuterCircleColorRes = outerCircleColorRes;
            return this;
        }

        public TapTarget OuterCircleAlpha(float alpha)
        {
            if (alpha < 0.0f || alpha > 1.0f)
            {
                throw new Java.Lang.IllegalArgumentException("Given an invalid alpha value: " + alpha);
            }
            OuterCircleAlphaValue = alpha;
            return this;
        }

        public TapTarget TitleTypeface(Typeface typeface)
        {
            TitleTypefaceValue = typeface ?? throw new Java.Lang.IllegalArgumentException("Cannot use a null typeface");
            return this;
        }

        public TapTarget DescriptionTextDimen(int dimenRes)
        {
            DescriptionTextDimenRes = dimenRes;
            return this;
        }

        public TapTarget TransparentTarget(bool transparent)
        {
            IsTransparentTarget = transparent;
            return this;
        }
    }

    public class TapTargetView : View
    {
        private readonly ViewGroup decor;

        private TapTargetView(Activity activity, ViewGroup decor, TapTarget target)
            : base(activity)
        {
            this.decor = decor;
            Target = target;
        }

        public TapTarget Target { get; }

        /// <summary>True from ShowFor until the overlay is dismissed.</summary>
        public bool IsVisible { get; private set; }

        /// <summary>Puts the overlay over the whole window, as the library does.</summary>
        public static TapTargetView ShowFor(Activity activity, TapTarget target)
        {
            if (activity == null)
            {
                throw new Java.Lang.IllegalArgumentException("Activity is null");
            }
            if (target == null)
            {
                throw new Java.Lang.IllegalArgumentException("Target is null");
            }
            var decor = (ViewGroup)activity.Window.DecorView;
            var view = new TapTargetView(activity, decor, target);
            decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            view.IsVisible = true;
            return view;
        }

        /// <summary>Takes the overlay off the window; the library's own listener does this on a target tap.</summary>
        public void Dismiss(bool tappedTarget)
        {
            if (!IsVisible)
            {
                return;
            }
            IsVisible = false;
            decor.RemoveView(this);
        }

        /// <summary>With no listener of the app's own, a tap dismisses the overlay as a tap on the target.</summary>
        public override bool PerformClick()
        {
            base.PerformClick();
            Dismiss(true);
            return true;
        }
    }
}
