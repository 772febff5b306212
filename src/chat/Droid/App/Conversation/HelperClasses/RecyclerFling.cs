/*
 * Hides the soft keyboard and clears focus from the message field when the list is flung fast
 * vertically while that field has focus.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CalraRen.Chat.Logging;
using Log = CalraRen.Chat.Logging.Logger;

namespace chat.Droid.App.Conversation.HelperClasses
{
    class RecyclerFling : RecyclerView.OnFlingListener
    {
        static readonly Log Log = new Log(typeof(RecyclerFling));
        private readonly InputMethodManager manager;
        private readonly View view;
        private readonly EditText etMsgText;

        public RecyclerFling(InputMethodManager manager, View view, EditText etMsgText)
        {
            this.manager = manager;
            this.view = view;
            this.etMsgText = etMsgText;
        }

        public override bool OnFling(int velocityX, int velocityY)
        {
            // A null field skips the focus check.
            if (etMsgText != null && !etMsgText.HasFocus)
                return false;
            Log.Debug($"{velocityX}" + " " + $"{velocityY}");
            // The threshold is in pixels per second in either direction. Returning false in every
            // case leaves the fling to the RecyclerView's normal handling.
            if (Math.Abs(velocityY) > 6000)
            {
                manager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
                etMsgText?.ClearFocus();
            }

            return false;
        }
    }
}
