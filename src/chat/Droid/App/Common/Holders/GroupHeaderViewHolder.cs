/*
 * Holds a group header's title and container views, setting the title text to white once when the
 * holder is created.
 */
using chat.Droid.Framework;
using Android.Views;
using Android.Widget;
using Color = Android.Graphics.Color;

namespace chat.Droid.App.Common.Holders
{
    class GroupHeaderViewHolder : ListItemHolder
    {
        internal readonly TextView Text1;
        internal readonly RelativeLayout RlContainer;

        public GroupHeaderViewHolder(View headerView) : base(headerView)
        {
            Text1 = headerView.FindViewById<TextView>(Resource.Id.textview_title);
            Text1.SetTextColor(Color.White);
            RlContainer = headerView.FindViewById<RelativeLayout>(Resource.Id.rl_container);
        }
    }
}
