using System;
using Android.Content.Res;
using Android.Widget;
using CalraRen.Chat.UI.Settings;

namespace chat.Droid.App.Settings.Adapters
{
    public class SettingsSwitchViewHolder : SettingsViewHolder
    {
        public Switch SState;
        readonly Action<SwitchEventArgs> switched;

        public SettingsSwitchViewHolder(Android.Views.View itemView, Action<SwitchEventArgs> switched) : base(itemView)
        {
            SState = itemView.FindViewById<Switch>(Resource.Id.Switch);
            this.switched = switched;
        }

        /// <summary>
        /// Tints thumb and track with one list, then shows the stored state of the row.
        /// </summary>
        public void SetSelectionAndListeners(SwitchDisplayType switchType, ColorStateList swTintList)
        {
            SState.ThumbDrawable.SetTintList(swTintList);
            SState.TrackDrawable.SetTintList(swTintList);

            SState.CheckedChange -= OnCheckedChange;
            SState.Checked = switchType.State;
            // The handler is removed before Checked is set and added once afterwards, so a recycled
            // holder bound again raises the callback once per toggle, and that assignment does not
            // report a switch.
            SState.CheckedChange += OnCheckedChange;
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            switched(new SwitchEventArgs { Position = AdapterPosition, ViewHolder = this });
        }

        public class SwitchEventArgs : EventArgs
        {
            public int Position;
            public SettingsSwitchViewHolder ViewHolder;
        }
    }
}
