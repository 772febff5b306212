/*
 * Time picker dialog that passes every constructor argument to TimePickerDialog and overrides
 * OnStop with an empty body, skipping the base stop handling.
 */
using Android.App;
using Android.Content;
using System;

namespace Chat.Droid
{
    public class MyTimePickerDialog : TimePickerDialog
    {
        public MyTimePickerDialog(Context context, EventHandler<TimePickerDialog.TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context, callBack, hourOfDay, minute, is24HourView)
        {
        }
        protected override void OnStop()
        {

        }

    }
}
