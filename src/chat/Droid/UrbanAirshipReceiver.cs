using System;
using Android.App;
using Android.Content;
using Android.Util;
using UrbanAirship;
using UrbanAirship.Push;
using Cirrious.CrossCore;
namespace Chat.Droid
{
    /// <summary>
    /// Not exported, so only broadcasts from inside the app reach it. The category placeholder is
    /// replaced with the package name at build time.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    [IntentFilter(new[] { "com.urbanairship.push.CHANNEL_UPDATED", "com.urbanairship.push.OPENED", "com.urbanairship.push.DISMISSED",
        "com.urbanairship.push.RECEIVED", Intent.ActionBootCompleted }, Categories = new [] { "@PACKAGE_NAME@" })]
    public class UrbanAirshipReceiver : AirshipReceiver
    {
        private const string TAG = "[UAR]";

        protected override void OnPushReceived(Context context, PushMessage pushMessage, bool p2)
        {
            Mvx.TaggedTrace(TAG, "Received Push");
        }

        protected override void OnChannelUpdated(Context p0, string p1)
        {
            Mvx.TaggedTrace(TAG, "OnChannelUpdated");
        }

        protected override void OnChannelCreated(Context p0, string p1)
        {
            Mvx.TaggedTrace(TAG, "OnChannelCreated");
        }

        protected override void OnChannelRegistrationFailed(Context context)
        {
            Mvx.TaggedError(TAG, "Channel Registration failed");
        }

        /**
         * Called when a notification is opened.
         *
         * @param context Context whereing the notification was opened.
         * @param notificationInfo The corresponding NotificationInfo
         * @return boolean Return true if the usa result receiver should be called.
         */
        protected override bool OnNotificationOpened(Context context, NotificationInfo notificationInfo)
        {
            var groupId = notificationInfo.Message.PushBundle.GetString("group");
            var type = notificationInfo.Message.PushBundle.GetString("type");

            Mvx.TaggedTrace(TAG, String.Format("Opened notifiaction for groupId: {0} and type: {1}", groupId, type));

            // Returning false tells Airship that the app did not handle the open itself.
            return false; 
        }

        /**
         * Called when a notification is dismissed.
         *
         * @param context Context where the notification was dismissed.
         * @param notificationInfo NotificationInfo for the notification that was dismissed.
         */
        protected override void OnNotificationDismissed(Context context, NotificationInfo notificationInfo)
        {
            var groupId = notificationInfo.Message.PushBundle.GetString("group");

            Mvx.TaggedTrace(TAG, String.Format("Notification dismissed for groupId: {0}", groupId));
        }

        // This override traces every action and passes Airship broadcasts on to base.OnReceive so
        // the Airship callbacks above are dispatched; boot actions are only traced.
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == Intent.ActionBootCompleted)
            {
                Mvx.TaggedTrace(TAG, "ActionBootCompleted");
                return;
            }

            if (intent.Action == Intent.ActionLockedBootCompleted)
            {
                Mvx.TaggedTrace(TAG, "ActionLockedBootCompleted");
                return;
            }

            if (intent.Action == "com.urbanairship.push.RECEIVED")
            {
                Mvx.TaggedTrace(TAG, "OnPushReceived");
                base.OnReceive(context, intent);
                return;
            }

            Mvx.TaggedTrace(TAG, String.Format("intent.Action is {0}", intent.Action));
            base.OnReceive(context, intent);
        }
    }
}
