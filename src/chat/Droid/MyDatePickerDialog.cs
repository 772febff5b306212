/*
 * Date picker dialog whose OnStop override is empty, so the base DatePickerDialog stop handling
 * never runs when the dialog stops.
 */
using Android.App;
using Android.Content;
using System;

namespace Chat.Droid
{
    public class MyDatePickerDialog : DatePickerDialog
    {
        public MyDatePickerDialog(Context context, EventHandler<DatePickerDialog.DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
            : base(context, callBack, year, monthOfYear, dayOfMonth)
        {

        }
        protected override void OnStop()
        {

        }
    }
}
