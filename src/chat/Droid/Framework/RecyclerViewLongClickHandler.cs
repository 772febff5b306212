/*
 * Shows a long-press options dialog for a recycler view item at the touch point and passes the
 * chosen label back with the item position.
 */
using System;
using Android.Content;
using Android.Views;

namespace chat.Droid.Framework
{
    public class RecyclerViewLongClickHandler : RecyclerClickListener.IOnViewItemLongClickListener
    {
        private readonly Func<int, string[]> dlgItems;
        private readonly Context context;
        private readonly Action<int, string> onLongPosition;
        private readonly Func<int, bool> shouldMakeLongAction;

        public RecyclerViewLongClickHandler(Func<int, string[]> dlgItems, 
            Context context, 
            Action<int, string> onLongPosition,
            Func<int, bool> shouldMakeLongAction = null)
        {
            this.dlgItems = dlgItems;
            this.context = context;
            this.onLongPosition = onLongPosition;
            this.shouldMakeLongAction = shouldMakeLongAction;
        }

        public void OnLongItemClick(View view, int position, MotionEvent e)
        {
            // Nothing happens without a view or with a negative position.
            if (view == null || position < 0)
            {
                return;
            }

            // The optional predicate lets callers turn off the dialog for some positions.
            if (shouldMakeLongAction != null && !shouldMakeLongAction(position))
            {
                return;
            }
            Android.App.AlertDialog.Builder b = new Android.App.AlertDialog.Builder(context);
            var items = dlgItems(position);
            // The items array is captured so the callback receives the label shown in this dialog.
            b.SetItems(items, (sender, args) => onLongPosition(position, items[args.Which]));
            var dlg = DialogHelper.OptionsDialog(context, b, (int)e.GetX(), (int)e.GetY());
            dlg.Show();
            // The layout is set after Show so the dialog wraps its content.
            dlg.Window
               .SetLayout(ViewGroup.LayoutParams.WrapContent,
                          ViewGroup.LayoutParams.WrapContent);
        }
    }
}
