/*
 * Calls a load-more action while the list is scrolled so that the item at three quarters of the
 * adapter's count is on screen.
 */
using Android.Support.V7.Widget;

namespace chat.Droid.App.Conversation.HelperClasses
{
    class GifScrollMoreListener : RecyclerView.OnScrollListener
    {
        private System.Action action;

        public GifScrollMoreListener(System.Action action)
        {
            this.action = action;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);
            // Example: with 40 items the threshold is 30.0, so action fires on every scroll
            // callback while position 30 lies between the first and last visible items. The layout
            // manager must be a LinearLayoutManager.
            double positionToLoadMore = recyclerView.GetAdapter().ItemCount * 0.75;
            int firstVisibleItemPosition = ((LinearLayoutManager)recyclerView.GetLayoutManager()).FindFirstVisibleItemPosition();
            int lastVisibleItemPosition = ((LinearLayoutManager)recyclerView.GetLayoutManager()).FindLastVisibleItemPosition();

            if (positionToLoadMore >= firstVisibleItemPosition && positionToLoadMore <= lastVisibleItemPosition)
            {
                action.Invoke();
            }
        }
    }
}
