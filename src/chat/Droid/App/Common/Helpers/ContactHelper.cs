/*
 * Adjusts a contact row by status text: with none, the status line is hidden and the name gets
 * equal top and bottom padding so it sits vertically centered.
 */
using Android.Views;
using Android.Widget;
using chat.Droid.Framework;

namespace chat.Droid.App.Common.Helpers
{
    public class ContactHelper
    {
        public virtual void VerticalCenterName(View itemView, string statusString)
        {
            var tvName = itemView.FindViewById<TextView>(Resource.Id.item_name);
            var tvStatus = itemView.FindViewById<TextView>(Resource.Id.status_message);
            if (string.IsNullOrEmpty(statusString))
            {
                tvStatus.Visibility = ViewStates.Gone;
                // 10 dp is converted to device pixels, so the spacing looks the same on every
                // screen density.
                var padding = ApplicationUtilities.ConvertDpToPixels(10);
                tvName.SetPadding(0, padding, 0, padding);
            }
            else
            {
                tvStatus.Visibility = ViewStates.Visible;
                // Clears the padding a recycled row may still carry from an earlier no-status
                // binding.
                tvName.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
