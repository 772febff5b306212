/*
 * Wraps a .NET Action as an Android global-layout listener that runs the action on every global
 * layout pass.
 */
using System;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace chat.Droid.Framework
{
    public class GlobalViewLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private readonly Action action;

        public GlobalViewLayoutListener(Action action)
        {
            this.action = action;
        }

        public void OnGlobalLayout()
        {
            action();
        }
    }
}
