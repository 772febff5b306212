/*
 * Adapts an Action to Android's editor action listener: the action runs for any IME action or key
 * event, and returning true marks it handled.
 */
using System;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Views;

namespace chat.Droid.App.Common.Listeners
{
    class OnEditorActionListener : Java.Lang.Object, TextView.IOnEditorActionListener
    {
        readonly Action action;
        public OnEditorActionListener(Action action)
        {
            this.action = action;
        }
        public bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            action();
            return true;
        }
    }
}
