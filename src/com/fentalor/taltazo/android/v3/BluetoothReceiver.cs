/*
 * Receives Bluetooth profile state broadcasts and publishes a BluetoothStateChangedMessage through
 * the MvvmCross messenger, but only for connected or disconnected states.
 */
using Android.App;
using Android.Content;
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Chat.Core;

namespace com.fentalor.taltazo.android.v3
{
    public class BluetoothReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var audioState = intent.GetIntExtra("android.bluetooth.profile.extra.STATE", -1);

            // In Android's BluetoothProfile states, 2 is connected and 0 is disconnected.
            // Intermediate states and a missing extra (-1) are dropped.
            if (audioState != 2 && audioState != 0) { return; }

            try
            {
                var messenger = Mvx.Resolve<IMvxMessenger>();
                messenger?.Publish(new BluetoothStateChangedMessage(context, audioState == 2));
            }
            catch (Exception ex) { Android.Util.Log.Error("[BTR]", "{0}", ex); }
        }
    }
}
