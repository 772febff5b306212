// The app's grid spacing decoration for RecyclerView (missing from the first commit; written from its caller, UpgradeAccountActivity).
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace chat.Droid.App.Common.ItemDecorations
{
    /// <summary>
    /// Puts equal gaps between the cells of a grid with spanCount columns. With includeEdge the
    /// outer edges get the same gap; without it only the gaps between cells are set.
    /// </summary>
    public class GridSpacingItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int spanCount;
        private readonly int spacing;
        private readonly bool includeEdge;

        public GridSpacingItemDecoration(int spanCount, int spacing, bool includeEdge)
        {
            this.spanCount = spanCount;
            this.spacing = spacing;
            this.includeEdge = includeEdge;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var position = parent.GetChildAdapterPosition(view);
            var column = position % spanCount;

            if (includeEdge)
            {
                outRect.Left = spacing - column * spacing / spanCount;
                outRect.Right = (column + 1) * spacing / spanCount;
                if (position < spanCount)
                {
                    outRect.Top = spacing;
                }
                outRect.Bottom = spacing;
            }
            else
            {
                outRect.Left = column * spacing / spanCount;
                outRect.Right = spacing - (column + 1) * spacing / spanCount;
                if (position >= spanCount)
                {
                    outRect.Top = spacing;
                }
            }
        }
    }
}
