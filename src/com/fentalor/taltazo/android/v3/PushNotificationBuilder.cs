/*
 * Builds the system notification for an incoming Urban Airship push while the app is in the
 * background. CreateNotification reads the push bundle's type, group, unread and callstate values,
 * and cancels call notifications already answered elsewhere. It picks a sound and channel for each
 * kind of message, creates that channel on Android O and later, and attaches a launch intent
 * tagged with the type and group. GetNextId and the pending intent's request code both come from
 * the numeric group, so pushes for one group share a notification id.
 */
namespace com.fentalor.taltazo.android.v3
{
	using System.Linq;
	using Android.Media;
	using Android.OS;
	using Android.Support.V4.App;
	using Android.Util;
	using Cirrious.CrossCore;
	using Chat.Core.Helpers;
	using Chat.Droid;
	using Chat.Droid.Services;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.Media;
	using global::Android.Net;
	using global::Android.OS;
	using global::Android.Support.V4.App;
	using global::Android.Util;
	using UrbanAirship;
	using UrbanAirship.Push;
	using UrbanAirship.Push.Notifications;
	using System;

	public class PushNotificationBuilder : NotificationFactory
	{
		private const string TAG = "[PNB]";

		public PushNotificationBuilder(Context context) : base(context)
		{
		}

        //Defauly builder will use data stored in the push in order to make the noise and sound to play
        //But we have our own notification system, so configure it here
        public override Notification CreateNotification(PushMessage message, int notificationId)
        {
            Mvx.TaggedTrace(TAG, $"CreateNotification request received. ActivityContext = {ActivityContext.Current}");

            if (Settings.AppIsActive)
            {
                //have foreground notification handled elswhere
                return null;
            }

	        Bundle payload = message.PushBundle;

	        var title = global::Android.App.Application.Context.GetString(Resource.String.app_name);
	        var pushMessage = message.Alert;
	        // The unread count stays a string here and is later parsed with int.Parse, so it must
	        // hold a decimal integer. Without the key, the badge number is 1.
	        var messageCount = payload.ContainsKey("unread") ? payload.GetString("unread") : "1";
	        var category = payload.GetString("type");
	        var appGroup = payload.GetString("group");
	        var callstate = string.Empty;
            
	        if (category == "call_video" 
                || category == "call_audio"
                || category == "VideoCall" 
                || category == "AudioCall")
	        {
		        // Only call types get a callstate. A call push without the key gets the marker
		        // "<null>", which later selects the call channel, while other types keep an empty
		        // string.
		        callstate = payload.ContainsKey("callstate") ? payload.GetString("callstate") : "<null>";
	        }
	        if (callstate == "accept" || callstate == "decline")
	        {
		        // Dismiss the notification if the user has already answered from another device  
		        var notificationManager = (NotificationManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.NotificationService);
		        notificationManager.Cancel(notificationId);
		        return null;
	        }
            
            var launchIntent = global::Android.App.Application.Context
                .PackageManager
                .GetLaunchIntentForPackage("com.fentalor.taltazo.android.v3");
            // NewTask lets the activity start outside an existing task, and SingleTop reuses the
            // activity when it is already at the top.
            launchIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
            

            string channel;
            string channelDescription;
            global::Android.Net.Uri soundUri;
            // A ringing call, or one with no callstate, uses the incoming tone and call channel.
            // Type "notification" uses the history channel. Everything else, including a call type
            // whose callstate is any other value, falls to the chat beep and chat channel.
            if (callstate == "calling" || callstate == "<null>")
            {
                soundUri = SoundUri(Resource.Raw.incoming_tone);
                channel = Context.GetString(Resource.String.notification_call_channel);
                channelDescription = Context.GetString(Resource.String.notification_call_description);
            }
            else if (category == "notification")
            {
                soundUri = SoundUri(Resource.Raw.notificationsound);
                channel = Context.GetString(Resource.String.notification_history_channel);
                channelDescription = Context.GetString(Resource.String.notification_history_description);
            }
            else
            {
                soundUri = SoundUri(Resource.Raw.chatbeep);
                channel = Context.GetString(Resource.String.notification_chat_channel);
                channelDescription = Context.GetString(Resource.String.notification_chat_description);
            }
            
            // The channel is only created when missing, so its sound and High importance are fixed
            // at first creation. A later change to those resources does not reach an existing
            // channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var manager = (NotificationManager) UAirship.ApplicationContext
                    .GetSystemService(global::Android.Content.Context.NotificationService);
                var chan = manager.GetNotificationChannel(channel);
                if (chan == null)
                {
                    AudioAttributes audioAttributes = new AudioAttributes.Builder()
                        .SetContentType(AudioContentType.Sonification)
                        .SetUsage(AudioUsageKind.Notification)
                        .Build();

                    var channelObj = new NotificationChannel(channel, channelDescription, NotificationImportance.High);
                    channelObj.SetSound(soundUri, audioAttributes);
                    manager.CreateNotificationChannel(channelObj);
                }

            }
            else
            {
                // Channels do not exist before Android O, so the channel chosen above is replaced
                // with the push manager's id, and the sound is applied per notification instead.
                channel = UAirship.Shared().PushManager.ChannelId;
            }
            
            var notification = new NotificationCompat.Builder(global::Android.App.Application.Context);
	        notification.SetContentTitle(title);
	        notification.SetContentText(message.Alert);
            notification.SetSmallIcon(Build.VERSION.SdkInt >= BuildVersionCodes.N ? Resource.Drawable.ic_notification : Resource.Drawable.ic_stat_notification); // showing yellow notification icons
			notification.SetAutoCancel(true);
			notification.SetNumber(int.Parse(messageCount));
            notification.SetChannelId(channel);
            notification.SetSound(soundUri);
            notification.SetPriority(NotificationCompat.PriorityHigh);

            Mvx.TaggedTrace(TAG, $"CreateNotification {appGroup}, message alert = {message.Alert}, extra type: {category}");
	        launchIntent.PutExtra("group", appGroup);
	        launchIntent.PutExtra("type", category);

	        // this is requerid to have the pending intent not being confused by multiple notifications 
	        launchIntent.SetAction($"{category};{appGroup}");
			
            launchIntent.AddCategory(Intent.CategoryLauncher);
            // The request code is "group" parsed as an int; a missing or non-numeric group
            // gives 0, as in GetNextId.
            int requestCode;
            int.TryParse(appGroup, out requestCode);
            // UpdateCurrent replaces the extras of an existing pending intent with the same action
            // and request code, so a newer push for a group updates where the older notification
            // leads.
            var resultActivity = PendingIntent.GetActivity(
                global::Android.App.Application.Context,
                requestCode,
                launchIntent,
                PendingIntentFlags.UpdateCurrent
            );

            notification.SetContentIntent(resultActivity);
	        return notification.Build();
		}

        /// <summary>
        /// Builds an android.resource URI from the package name and raw resource id, which the
        /// channel and the builder use as the sound.
        /// </summary>
        global::Android.Net.Uri SoundUri(int soundId)
        {
            return global::Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{HipaaApplication.Instance.PackageName}/{soundId}");
        }


        public override int GetNextId(PushMessage message)
        {
            // int.TryParse sets ret to 0 on failure, so the -1 initial value is never returned. A
            // missing or non-numeric group gives id 0, and group "42" gives id 42, so later pushes
            // for a group replace that group's notification.
            int ret = -1;
            int.TryParse(message.PushBundle.GetString("group"), out ret);
            return ret;
        }
    }

}
