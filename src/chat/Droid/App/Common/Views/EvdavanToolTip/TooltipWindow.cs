/*
 * Shows a tooltip layout in a non-focusable popup that spans the screen width, placed by screen
 * coordinates taken from an anchor view. The constructor inflates the tooltip layout through
 * SetContentView, and later SetContentView calls can replace it. The show methods measure the
 * current content, compute a vertical offset and place the popup that far above the anchor's top
 * edge. The context is cast to an Activity when showing, and nothing is shown while that activity
 * is finishing.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace chat.Droid.App.Common.Views.EvdavanToolTip
{
    public class TooltipWindow
    {
        private const int MinDefaultHeight = 640;
        private readonly PopupWindow popupWindow;
        private View container;
        private readonly Context context;

        public TooltipWindow(Context context, bool setTransparency)
        {
            this.context = context;
            this.popupWindow = new PopupWindow(context);
            LayoutInflater layoutInflater = LayoutInflater.From(context);
            // The content view must be set before the size flags below, because transparency is
            // applied to its child views.
            this.SetContentView(layoutInflater.Inflate(Resource.Layout.TooltipLayoutHint, null), setTransparency);
            // Height -2 and width -1 are the Android WrapContent and MatchParent layout values.
            this.popupWindow.Height = -2;
            this.popupWindow.Width = -1;
            this.popupWindow.OutsideTouchable = false;
            this.popupWindow.Touchable = true;
            this.popupWindow.Focusable = false;
            this.popupWindow.SetBackgroundDrawable(new BitmapDrawable());
        }

        public void SetContentView(View view, bool setTransparency)
        {
            this.container = view;
            this.popupWindow.ContentView = this.container;

            if (setTransparency)
            {
                this.SetTooltipTransparency();
            }
        }

        public View GetContentView()
        {
            return this.container;
        }

        public void ShowAtTopOf(View view, int height = 0)
        {
            if (this.popupWindow == null || this.IsShowing() || view == null)
            {
                return;
            }

            int[] location = new int[2];
            view.GetLocationOnScreen(location);

            // Measuring fills MeasuredHeight, which is used for the offset. For an ImageView
            // anchor the content height is added to the caller's height. Otherwise a zero height
            // becomes content height plus half the anchor height: content 120 and anchor 80 give
            // 160.
            if (this.container != null)
            {
                if (view is ImageView)
                {
                    this.container.Measure(-2, -2);
                    height += this.container.MeasuredHeight;
                }
                if (height == 0)
                {
                    this.container.Measure(-2, -2);
                    height = this.container.MeasuredHeight + view.Height / 2;
                }
            }

            // Width is reset to the full screen width on every show.
            this.popupWindow.Width = this.context.Resources.DisplayMetrics.WidthPixels;

            if (!((Android.App.Activity)this.context).IsFinishing)
            {
                this.popupWindow.ShowAtLocation(view, GravityFlags.NoGravity, location[0], location[1] - height);
            }
        }

        public void ShowAtBottomOf(View view)
        {
            if (this.popupWindow == null || this.IsShowing())
            {
                return;
            }

            int[] location = new int[2];
            view.GetLocationOnScreen(location);

            if (this.container != null)
            {
                this.container.Measure(-2, -2);
            }

            this.popupWindow.Width = this.context.Resources.DisplayMetrics.WidthPixels;
            // On screens taller than 640 pixels the offset is 1.2 times the anchor height, so 100
            // gives 120. Otherwise it is a tenth of the anchor height, so 100 gives 10.
            int height = this.context.Resources.DisplayMetrics.HeightPixels > MinDefaultHeight ? view.Height + view.Height / 5 : view.Height / 10;

            if (!((Android.App.Activity)this.context).IsFinishing)
            {
                // Subtracting the offset places the popup above the anchor's top edge, just as
                // ShowAtTopOf does.
                this.popupWindow.ShowAtLocation(view, GravityFlags.NoGravity, location[0], location[1] - height);
            }
        }

        public bool IsShowing()
        {
            return this.popupWindow != null && this.popupWindow.IsShowing;
        }

        public void Dismiss()
        {
            this.popupWindow?.Dismiss();
        }

        private void SetTooltipTransparency()
        {
            if (this.container == null)
            {
                return;
            }

            this.SetTooltipTransparency(this.container.FindViewById(Resource.Id.close));
            this.SetTooltipTransparency(this.container.FindViewById(Resource.Id.text));
            this.SetTooltipTransparency(this.container.FindViewById(Resource.Id.tooltip_container));
        }

        private void SetTooltipTransparency(View view)
        {
            if (view != null)
            {
                // An alpha of 225 out of 255 makes a found child's background slightly
                // translucent.
                view.Background?.SetAlpha(225);
            }
        }
    }
}
