/*
 * Adjusts the conversation list's scroll position after its layout bounds change. On each change a
 * background task first restores a saved scroll state if the activity holds one. Otherwise, in
 * portrait only, it scrolls to the end if the last item was fully visible, or scrolls by the
 * change in the bottom edge. UI work is posted back with RunOnUiThread, and PortraitOldBottom
 * carries a bottom value from a landscape restore into the next portrait adjustment.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using CalraRen.Chat.Logging;
using Log = CalraRen.Chat.Logging.Logger;
using Java.Lang;

namespace chat.Droid.App.Conversation.HelperClasses
{
    class ConversationsLayoutListener : Java.Lang.Object, View.IOnLayoutChangeListener
    {
        static readonly Log Log = new Log(typeof(ConversationsLayoutListener));
        private readonly RecyclerView recyclerView;
        private readonly Context context;
        private readonly Action action;
        /// <summary>
        /// The context must be a ConversationActivity; action runs after a saved state is restored.
        /// </summary>
        public ConversationsLayoutListener(Context context, RecyclerView recyclerView, Action action)
        {
            this.context = context;
            this.recyclerView = recyclerView;
            this.action = action;
        }

        public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
        {
            Task.Run(() =>
            {
                var cvsActivity = (ConversationActivity) context;
                var layoutMgr = (LinearLayoutManager) recyclerView.GetLayoutManager();
                var restorPos = cvsActivity.RestorePosition;
                IParcelable restoreState = cvsActivity.LayoutMgrSavedState;
                bool isLandscape = cvsActivity.IsLandscape;
                // Both restore values must be present. In landscape the old bottom is saved so the
                // next portrait pass measures against it. action is invoked on the background
                // task, not the UI thread, and may run before the posted restore does.
                if (restorPos != null && restoreState != null)
                {
                    cvsActivity.RunOnUiThread(() =>
                    {
                        layoutMgr.OnRestoreInstanceState(restoreState);
                        layoutMgr.ScrollToPosition(restorPos.Value);
                    });
                    if (isLandscape)
                        cvsActivity.PortraitOldBottom = oldBottom;
                    action.Invoke();
                    return;
                }

                Log.Debug($"first position:{layoutMgr.FindFirstCompletelyVisibleItemPosition()}, last position:{layoutMgr.FindLastCompletelyVisibleItemPosition()}");

                if (isLandscape)
                    return;

                var findLastCompletelyVisibleItemProsition = layoutMgr?.FindLastCompletelyVisibleItemPosition();
                // With zero items, ItemCount - 1 is -1, which matches the -1 returned when no item
                // is fully visible. The inner ItemCount check then keeps the list from scrolling
                // to -1.
                var isDone = findLastCompletelyVisibleItemProsition ==
                             recyclerView?.GetAdapter()?.ItemCount - 1;

                if (isDone)
                {
                    cvsActivity.RunOnUiThread(() =>
                    {
                        if (recyclerView.GetAdapter().ItemCount > 0)
                            recyclerView.SmoothScrollToPosition(recyclerView.GetAdapter().ItemCount - 1);
                    });
                    return;
                }

                // A stored landscape bottom takes precedence over oldBottom. Example: bottom
                // shrinks from 1800 to 1000, so the list scrolls by 800 and the same items stay in
                // view. The stored value is then cleared.
                int prevBottom = cvsActivity?.PortraitOldBottom ?? oldBottom;
                if (isLandscape || bottom == prevBottom)
                    return;

                cvsActivity.RunOnUiThread(() =>
                {
                    recyclerView.SmoothScrollBy(0, prevBottom - bottom);
                });
                cvsActivity.PortraitOldBottom = null;
            });
        }
    }
}
