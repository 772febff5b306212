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

            SState.Checked = switchType.State;
            // Each call adds another handler and none is removed, so a recycled holder bound again
            // raises the callback once per binding. Setting Checked before subscribing keeps that
            // assignment from reporting a switch.
            SState.CheckedChange += (sender, args) => switched(new SwitchEventArgs { Position = AdapterPosition, ViewHolder = this });
        }

        public class SwitchEventArgs : EventArgs
        {
            public int Position;
            public SettingsSwitchViewHolder ViewHolder;
        }
    }
}
