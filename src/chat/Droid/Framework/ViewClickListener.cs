/*
 * Runs one action for both tap and long press; returning true marks the long press handled, so no
 * tap follows it.
 */
using System;
using Android.Views;
using Java.Lang;

namespace chat.Droid.Framework
{
    public class ViewClickListener : Java.Lang.Object, View.IOnClickListener, View.IOnLongClickListener
    {
        private readonly System.Action action;
        public ViewClickListener(System.Action action)
        {
            this.action = action;
        }

        public void OnClick(View v)
        {
            action.Invoke();
        }

        public bool OnLongClick(View v)
        {
            action.Invoke();
            return true;
        }
    }
}
