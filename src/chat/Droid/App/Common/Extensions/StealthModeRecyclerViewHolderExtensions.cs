/*
 * Wraps a list item view in a RelativeLayout with a blur overlay stacked on top of it, so the item
 * can be hidden behind a blur when the hosting activity's stealth mode is on. The constructor
 * detaches the item view from any parent. GetView builds the wrapper and overlay and must run
 * before SetStealthMode or IsBlurred, since both use the views it creates. SetStealthMode picks
 * which of the two layers is visible. Reading IsBlurred on a blurred item reveals it for three
 * seconds, then blurs it again if stealth mode is still on.
 */
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace chat.Droid.App.Common.Extensions
{
    class StealthModeRecyclerViewHolderExtensions
    {
        private EvdavanBlurView blurringView;
        private View container;
        private RelativeLayout rlWrapper;
        /// <summary>
        /// True only during the three-second reveal started by IsBlurred, so a SetStealthMode call
        /// in that window keeps the content visible instead of re-blurring it.
        /// </summary>
        private bool isBriefView;

        /// <summary>
        /// Assumes the container's context is an EvdavanBaseActivity; a missing activity state or
        /// missing stealth message counts as off.
        /// </summary>
        private bool IsOn => ((EvdavanBaseActivity) container?.Context)?.StealthModeMessage?.IsOn ?? false;

        public StealthModeRecyclerViewHolderExtensions(View container)
        {
            // A view can have only one parent, and GetView adds the container to the wrapper, so
            // it is first removed from wherever it currently sits.
            if (container.Parent is ViewGroup parent)
            {
                parent.RemoveView(container);
            }
            this.container = container;
        }
        /// <summary>
        /// Child order matters: the blur view is added after the container, so it draws on top of
        /// it.
        /// </summary>
        public View GetView()
        {
            blurringView = new EvdavanBlurView(container.Context, 11, 3, Color.Transparent)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent)
            };
            
            rlWrapper = new RelativeLayout(container.Context)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent)
            };
            rlWrapper.AddView(container);
            rlWrapper.AddView(blurringView);
            return rlWrapper;
        }
        
        public void SetStealthMode()
        {
            // Posted so it runs after layout, when the container has real dimensions; a zero width
            // or height is skipped rather than forcing the blur view to size zero.
            container.Post(() =>
            {
                if (container.Height != 0)
                    blurringView.SetMinimumHeight(container.Height);
                if (container.Width != 0)
                    blurringView.SetMinimumWidth(container.Width);

                blurringView.SetBlurredView(container);
                // Invisible rather than Gone keeps both layers in the layout, so the wrapper's
                // height stays the same when switching.
                if (!IsOn || isBriefView)
                {
                    container.Visibility = ViewStates.Visible;
                    blurringView.Visibility = ViewStates.Invisible;
                }
                else
                {
                    blurringView.Visibility = ViewStates.Visible;
                    container.Visibility = ViewStates.Invisible;
                }
            });
        }
        
        /// <summary>
        /// Reading this getter has side effects. If the overlay is showing, it starts the reveal
        /// and returns true. Otherwise it returns false and changes nothing, which lets a click
        /// handler call it first and act normally only when false is returned.
        /// </summary>
        public bool IsBlurred
        {
            get
            {
                if (blurringView.Visibility == ViewStates.Visible)
                {
                    isBriefView = true;
                    var animFadeIn = AnimationUtils.LoadAnimation(rlWrapper.Context, Android.Resource.Animation.FadeIn);
                    var animFadeOut = AnimationUtils.LoadAnimation(rlWrapper.Context, Android.Resource.Animation.FadeOut);
                    blurringView.Visibility = ViewStates.Invisible;
                    container.Visibility = ViewStates.Visible;
                    blurringView.Animation = animFadeOut;
                    container.Animation = animFadeIn;
                    // After 3000 ms the reveal ends; the blur returns only if stealth mode is
                    // still on at that moment, otherwise the content simply stays visible.
                    blurringView.PostDelayed(() =>
                    {
                        isBriefView = false;
                        if (!IsOn)
                        {
                            return;
                        }
                        animFadeIn = AnimationUtils.LoadAnimation(rlWrapper.Context, Android.Resource.Animation.FadeIn);
                        animFadeOut = AnimationUtils.LoadAnimation(rlWrapper.Context, Android.Resource.Animation.FadeOut);
                        blurringView.Visibility = ViewStates.Visible;
                        container.Visibility = ViewStates.Invisible;
                        container.Animation = animFadeOut;
                        blurringView.Animation = animFadeIn;
                    },3000);
                    return true;
                }
                return false;
            }
        }
    }
}
