/*
 * Lets the user edit away-message settings: whether the message repeats daily or covers a period,
 * its start and end date and time, and its headline and escalation switches. Each tappable field
 * opens a dialog through the activity's managed dialog mechanism (ShowDialog/OnCreateDialog) by a
 * numeric id. Each dialog callback writes the chosen value into the view model and then discards
 * that dialog. Leaving by Back or Up goes through SaveChanges, which decides between plain
 * navigation, an invalid-settings message, or saving.
 */
using System;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Chat.Core;
using Chat.Core.Resources;
using Chat.Droid.Helpers;

namespace Chat.Droid.Views
{
    public class AwayMessageView : BaseActivity
    {
        /// <summary>
        /// Dialog ids passed to ShowDialog and matched in OnCreateDialog and RemoveDialog; each
        /// must be distinct.
        /// </summary>
        private const int TIMEFRAME_DIALOG_ID = 0;
        private const int START_DATE_DIALOG_ID = 1;
        private const int START_TIME_DIALOG_ID = 2;
        private const int END_DATE_DIALOG_ID = 3;
        private const int END_TIME_DIALOG_ID = 4;

        protected AwayMessageViewModel ViewModelInstance
        {
            get
            {
                return TypedViewModel<AwayMessageViewModel>();
            }
        }
        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.ActionBar);

            SetContentView(Resource.Layout.AwayMessageView);

            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            FindViewById<Switch>(Resource.Id.popupOptionsCheck).Text = LocalizedResources.Away_Screen_Title;
            FindViewById<TextView>(Resource.Id.tvPopupOptionsTimeframeLabel).Text = LocalizedResources.Away_TimeFrame_Label;
            FindViewById<EditText>(Resource.Id.tvPopupOptionsHeadline).Hint = LocalizedResources.Away_Label_Placeholder;
            FindViewById<TextView>(Resource.Id.tvPopupOptionsEscalateToLabel).Text = LocalizedResources.Away_Label_EscalateTo;
            FindViewById<Switch>(Resource.Id.popupOptionsEscalate).Text = LocalizedResources.Away_Label_EscalateSwitch;

            // Each tap only requests a dialog id; the dialog itself is built later in
            // OnCreateDialog from the current view model values.
            FindViewById<RelativeLayout>(Resource.Id.rlPopupOptionsTimeframe).Click += delegate { ShowDialog(TIMEFRAME_DIALOG_ID); };
            FindViewById<TextView>(Resource.Id.tvPopupOptionsStartDate).Click += delegate { ShowDialog(START_DATE_DIALOG_ID); };
            FindViewById<TextView>(Resource.Id.tvPopupOptionsStartTime).Click += delegate { ShowDialog(START_TIME_DIALOG_ID); };
            FindViewById<TextView>(Resource.Id.tvPopupOptionsEndDate).Click += delegate { ShowDialog(END_DATE_DIALOG_ID); };
            FindViewById<TextView>(Resource.Id.tvPopupOptionsEndTime).Click += delegate { ShowDialog(END_TIME_DIALOG_ID); };
        }

        #pragma warning disable 618
        [Obsolete("deprecated")]
        protected override Dialog OnCreateDialog(int id)
        {
            // Pickers are seeded from the view model, so a dialog reflects the last saved choice
            // only if it is rebuilt, which the RemoveDialog calls in the callbacks ensure.
            var now = ViewModelInstance.StartDate;
            var then = ViewModelInstance.EndDate;

            switch (id)
            {
                case TIMEFRAME_DIALOG_ID:

                    var timeframeBuilder = new AlertDialog.Builder(this);
                    timeframeBuilder.SetTitle(LocalizedResources.Away_TimeFrame_Label);
                    // Daily is converted to an index (true becomes 1, false becomes 0) to
                    // preselect that entry of timeframeChoices.
                    timeframeBuilder.SetSingleChoiceItems(Resource.Array.timeframeChoices, Convert.ToInt32(ViewModelInstance.Daily), TimeframeCallback);
                    return timeframeBuilder.Create();
                case START_DATE_DIALOG_ID:
                    // Android date pickers count months from zero, so a March start (Month 3) is
                    // passed as 2.
                    return new MyDatePickerDialog(this, StartDatePickerCallback, now.Year, now.Month - 1, now.Day);
                case START_TIME_DIALOG_ID:
                    // The final false asks for a 12-hour clock rather than 24-hour.
                    return new MyTimePickerDialog(this, StartTimePickerCallback, now.Hour, now.Minute, false);
                case END_DATE_DIALOG_ID:
                    return new MyDatePickerDialog(this, EndDatePickerCallback, then.Year, then.Month - 1, then.Day);
                case END_TIME_DIALOG_ID:
                    return new MyTimePickerDialog(this, EndTimePickerCallback, then.Hour, then.Minute, false);
                default:
                    return null;
            }
        }
        #pragma warning restore 618

        private void TimeframeCallback(object sender, DialogClickEventArgs e)
        {
            // Only an entry whose text is exactly "Daily" selects daily mode; any other entry
            // selects a duration.
            if (Resources.GetStringArray(Resource.Array.timeframeChoices)[e.Which] == "Daily")
            {
                ViewModelInstance.InitDaily();
            }
            else
            {
                ViewModelInstance.InitDuration();
            }
            // Removing the cached dialog makes the next ShowDialog call OnCreateDialog again, so
            // the preselected item matches the new state.
            RemoveDialog(TIMEFRAME_DIALOG_ID);
        }

        private void StartDatePickerCallback(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Replaces only the date part and keeps the existing time, so a start at 14:30 stays
            // at 14:30 on the newly picked day.
            ViewModelInstance.StartDate = e.Date + ViewModelInstance.StartDate.TimeOfDay;
            RemoveDialog(START_DATE_DIALOG_ID);
        }

        private void StartTimePickerCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            
            // Seconds are forced to zero; picking 9:05 gives a start of 09:05:00 on the unchanged
            // date.
            var timeSpan = new TimeSpan(e.HourOfDay, e.Minute, 0);
            ViewModelInstance.StartDate = ViewModelInstance.StartDate.Date + timeSpan;
            RemoveDialog(START_TIME_DIALOG_ID);
        }

        private void EndDatePickerCallback(object sender, DatePickerDialog.DateSetEventArgs e)
        {
			ViewModelInstance.EndDate = e.Date + ViewModelInstance.EndDate.TimeOfDay;
            RemoveDialog(END_DATE_DIALOG_ID);
        }

        private void EndTimePickerCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            var timeSpan = new TimeSpan(e.HourOfDay, e.Minute, 0);
            ViewModelInstance.EndDate = ViewModelInstance.EndDate.Date + timeSpan;
            RemoveDialog(END_TIME_DIALOG_ID);
        }

        /// <summary>
        /// base.OnBackPressed is not called; leaving the screen happens only through the view
        /// model's NavigateBack inside SaveChanges.
        /// </summary>
        public override void OnBackPressed()
        {
            SaveChanges();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            BaseActivityHelper.HideSoftKeyboard(this);
            // Only the action bar Up button is handled here; every other item returns false so it
            // is left to other handling.
            if (item.ItemId == 16908332 /*android.R.id.home*/)
            {
                SaveChanges();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Unchanged settings just navigate back, invalid ones show a message and keep the user on
        /// the screen, and valid changes are saved before navigating back.
        /// </summary>
        private void SaveChanges()
        {
            if (!ViewModelInstance.HasBeenModified)
            {
                ViewModelInstance.NavigateBack.Execute(null);
                return;
            }

            if (ViewModelInstance.HasInvalidSettings)
            {
                ViewModelInstance.ShowInvalidPresenceSettingsCommand.Execute(null);
                return;
            }

            ViewModelInstance.SavePresenceSettingsCommand.Execute(true);
            ViewModelInstance.NavigateBack.Execute(null);
        }
    }
}
