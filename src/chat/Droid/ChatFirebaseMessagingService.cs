/*
 * Handles incoming Firebase data messages by parsing the first data value as JSON and passing its
 * category and info to ChatApp.ProcessPushEvent, which returns the notification text or null. With
 * the app in the foreground and an account logged in, a non-null result only fires
 * WhenNotificationReceived; otherwise, unless the payload is marked silent, a system notification
 * is posted. All message notifications share one fixed id, with a running count kept in shared
 * preferences, while each invite gets the next id from a stored counter. ClearNotifications
 * cancels these ids and resets the invite counter; the message count is changed only by
 * ShowNotification or SaveMessageNotificationCount.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using chat.Droid.App.Login;
using chat.Droid.App.Main;
using Firebase.Messaging;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Storage;
using Newtonsoft.Json.Linq;
using System.Reactive;
using Android.Content.Res;
using CalraRen.Chat.Model;
using Android.Support.V4.Graphics.Drawable;
using System.Reactive.Subjects;

namespace chat.Droid
{
	[Service]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class ChatFirebaseMessagingService : FirebaseMessagingService
	{
		// Extra keys put on the launch intent by CreatePendingIntent.
		public const string LaunchedAppFromNotificationKey = "LaunchedAppFromNotification";
		public const string EventCategoryKey = "EventCategoryKey";
		public const string KeyId = "KeyId";

		// Private preferences file that holds both counters below.
		const string NotificationPrefs = "notifications";
		const string MessageNotificationCountPref = "message_notification_count";
		const string NextInviteNotificationIdPref = "next_invite_notification_id";

		// Messages reuse id 0, so each new message replaces the last one; invite ids start at 1
		// and so never collide with it.
		const int MessageNotificationId = 0;
		const int StartingInviteNotificationId = 1;
		// Which channel id is used depends on whether GetNotificationSound returns a sound, both
		// here and in ShowNotification.
		const string ChannelId = "dranenex_channel_id";
		const string ChannelNoSoundId = "dranenex_channel_no_sound_id";
		const string ChannelName = "dranenex_channel";
		const string ChannelDesc = "dranenex_desc";

		private static readonly Logger Log = new Logger (typeof (ChatFirebaseMessagingService));

		// Static, so it is shared by every service instance and its subscribers; it emits only for
		// foreground, logged-in pushes that produced a notification.
		static readonly Subject<Unit> whenNotificationReceived = new Subject<Unit>();
		public static IObservable<Unit> WhenNotificationReceived 
		{
			get { return whenNotificationReceived; }
		}

		// Cached per service instance; nChannel remembers the last channel created so it can be
		// deleted before being re-created.
		private NotificationChannel nChannel;
		private NotificationManager notificationManager;

		// Looks up this app's process by its package name and reports true only when that process
		// has foreground importance; a missing manager, a null process list or no match all give
		// false.
		private bool AppIsActive()
		{
			var activityManager = ApplicationContext.GetSystemService(ActivityService) as ActivityManager;
			if (activityManager == null)
			{
				return false;
			}
			var processes = activityManager.RunningAppProcesses;
			var runningAppProcessInfo = processes?.FirstOrDefault(x => x.ProcessName == "com.calraren.chat");

			return runningAppProcessInfo != null 
			       && runningAppProcessInfo.Importance == Importance.Foreground;
		}

		public override void OnMessageReceived(RemoteMessage message)
		{
			try
			{
				// Only the first data value is read; an empty data map, non-JSON text or a missing
				// "silent" field throws, ends in the catch, and shows nothing.
				var jObj = JObject.Parse(message.Data.Values.ToArray()[0]);
				var silent = (bool)jObj["silent"];
				var eventCategory = (string)jObj["event-category"];
				var eventInfo = (string)jObj["info"];
				var isLoggedIn = ChatApp.Instance.AccountManager.CurrentAccount != null;
				var appIsActive = AppIsActive();

				Log.Debug("Received log for " + eventCategory);
				// A null result means the event needs no notification, so neither branch below
				// runs.
				var notification = ChatApp.Instance.ProcessPushEvent(eventCategory, eventInfo, false, appIsActive);
				// In the foreground, subscribers are told instead of posting a system
				// notification; when logged out, even an active app falls through to posting one.
				if (appIsActive && isLoggedIn && notification != null)
				{
					whenNotificationReceived.OnNext(Unit.Default);
				} 
				else if (notification != null && !silent)
				{
					ShowNotification(
						GetNotificationType(eventCategory),
						CreatePendingIntent(isLoggedIn, eventCategory, eventInfo), notification);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		// Vibrates for 250 ms when the device has a vibrator; on API 26 and later, -1 selects the
		// default amplitude.
		public static void VibrateInApp()
		{
			var vibrator = (Vibrator)Android.App.Application.Context.GetSystemService(Context.VibratorService);
			if (!vibrator.HasVibrator)
			{
				return;
			}
			if ((int)Build.VERSION.SdkInt >= 26)
			{
				vibrator.Vibrate(VibrationEffect.CreateOneShot(250, -1));
			}
			else
			{
				vibrator.Vibrate(250);
			}
		}

		// Categories not listed here map to Unknown, which ShowNotification posts under id -1.
		private NotificationType GetNotificationType(string eventCategory)
		{
			if (eventCategory == "event" || eventCategory == "new shared key")
			{
				return NotificationType.Message;
			}
			if (eventCategory == "invitation" || eventCategory == "invitation accepted")
			{
				return NotificationType.Invite;
			}
			return NotificationType.Unknown;
		}

		private void ShowNotification(NotificationType notificationType, PendingIntent pendingIntent, String message)
		{
			if (notificationManager == null)
			{
				notificationManager = (Android.App.NotificationManager)GetSystemService(NotificationService);
			}

			if ((int)Build.VERSION.SdkInt >= 26)
			{
				CreateNotificationChannel();
			}
			
			// Stays -1 for Unknown, so every unknown-category notification replaces the previous
			// one.
			var notificationId = -1;
			// Before API 26 the channel id is ignored, and the defaults and SetSound below decide
			// the lights, vibration and sound.
			var builder = new NotificationCompat.Builder(this, GetNotificationSound != null ? ChannelId : ChannelNoSoundId)
				.SetSmallIcon(Resource.Drawable.logo_licensing)
				.SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Mipmap.ic_launcher))
				.SetContentTitle("DraneNex")
				.SetAutoCancel(true)
				.SetContentIntent(pendingIntent)
				.SetContentText(message)
				.SetDefaults((int)(NotificationDefaults.Lights | NotificationDefaults.Vibrate))
				.SetSound(GetNotificationSound)
				.SetVisibility((int)NotificationVisibility.Public)
				.SetPriority((int)NotificationPriority.High);

			switch (notificationType)
			{
				case NotificationType.Invite:
					// Read, then store the next id, so invites stack: the first gets 1 and leaves
					// 2 for the next one.
					notificationId = GetNextInviteNotificationId(this);
					SaveNextInviteNotificationId(this, notificationId + 1);
					break;
				case NotificationType.Message:
					notificationId = MessageNotificationId;
					// The stored count grows by one per message; a third message shows "Messages
					// received: 3" and badge number 3 on the same id 0.
					int messageCount = GetMessageNotificationCount(this);
					messageCount++;
					SaveMessageNotificationCount(this, messageCount);
					builder.SetSubText(string.Format("Messages received: {0}", messageCount));
					builder.SetNumber(messageCount);
					break;
			}

			notificationManager.Notify(notificationId, builder.Build());
		}
		
		// Runs for every notification on API 26 and later, deleting this instance's previous
		// channel and creating one with the current sound setting. On a fresh instance nChannel is
		// null, so nothing is deleted.
		void CreateNotificationChannel()
		{
			if (nChannel != null)
			{
				notificationManager.DeleteNotificationChannel(nChannel.Id);
			}

			nChannel = new NotificationChannel(GetNotificationSound != null ? ChannelId : ChannelNoSoundId, ChannelName, NotificationImportance.High)
			{
				Description = ChannelDesc
			};

			nChannel.EnableLights(true);
			nChannel.EnableVibration(true);
			nChannel.LightColor = (int)Color.Red;
			nChannel.SetShowBadge(true);
			nChannel.LockscreenVisibility = NotificationVisibility.Public;

			var audioAttributes = new AudioAttributes.Builder();
			audioAttributes.SetUsage(AudioUsageKind.NotificationCommunicationInstant);
			audioAttributes.SetContentType(AudioContentType.Sonification);
			// A null sound leaves the channel silent, matching the ChannelNoSoundId chosen above.
			nChannel.SetSound(GetNotificationSound, audioAttributes.Build());

			notificationManager.CreateNotificationChannel(nChannel);
		}
		
		// Opens MainActivity when logged in and LoginActivity otherwise, flagging the launch as
		// coming from a notification and carrying the category.
		private PendingIntent CreatePendingIntent(bool isLoggedIn, string eventCategory, string eventInfo)
		{
			var activityClass = isLoggedIn ? typeof(MainActivity) : typeof(LoginActivity);
			var intent = new Intent(this, activityClass);
			intent.PutExtra(LaunchedAppFromNotificationKey, true);
			intent.PutExtra(EventCategoryKey, eventCategory);
			// Only these two categories pass their info along as the KeyId extra.
			if (eventCategory == "event" || eventCategory == "invitation accepted")
			{
				intent.PutExtra(KeyId, eventInfo);
			}
			// ClearTop drops the activities above an existing instance of the target activity
			// instead of stacking another on top.
			intent.AddFlags(ActivityFlags.ClearTop);
			// A request code of the category and info each, so a later notification's intent does
			// not stand in for an earlier one's extras.
			return PendingIntent.GetActivity(this, (eventCategory + eventInfo).GetHashCode(), intent, PendingIntentFlags.OneShot);
		}

		Android.Net.Uri GetNotificationSound
		{
			get
			{
				// With nobody logged in, the sound is on (the setting of no account).
				if (!ChatApp.Instance.CommonStorage.IsSoundOn(ChatApp.Instance.AccountManager.CurrentAccount?.Email))
				{
					return null;
				}
				// Points at the raw sound resource packaged in this app.
				return Android.Net.Uri.Parse("android.resource://" + PackageName + "/" + Resource.Raw.bb1_chat_intro);
			}
		}

		private static int GetMessageNotificationCount(Context context)
		{
			return GetSharedPrefsInt(context, MessageNotificationCountPref);
		}

		public static void SaveMessageNotificationCount(Context context, int messageCount)
		{
			SaveSharedPrefsInt(context, MessageNotificationCountPref, messageCount);
		}

		// Defaults to 1 when nothing is stored yet, so the first invite id never clashes with the
		// message id 0.
		private static int GetNextInviteNotificationId(Context context)
		{
			return GetSharedPrefsInt(context, NextInviteNotificationIdPref, StartingInviteNotificationId);
		}

		private static void SaveNextInviteNotificationId(Context context, int nextId)
		{
			SaveSharedPrefsInt(context, NextInviteNotificationIdPref, nextId);
		}

		// All counters live in the one private "notifications" file; a missing key yields
		// defaultValue, which is 0 unless given.
		private static int GetSharedPrefsInt(Context context, string key, int defaultValue = 0)
		{
			var prefs = context.GetSharedPreferences(NotificationPrefs, FileCreationMode.Private);
			return prefs.GetInt(key, defaultValue);
		}

		private static void SaveSharedPrefsInt(Context context, string key, int value)
		{
			var editor = context.GetSharedPreferences(NotificationPrefs, FileCreationMode.Private).Edit();
			editor.PutInt(key, value);
			// Commit writes synchronously, so the next read in ShowNotification sees the new
			// value.
			editor.Commit();
		}

		// For invites, cancels every id from 1 up to the stored next id and resets it to 1; for
		// example, a stored value of 4 cancels 1, 2 and 3. For messages, only id 0 is cancelled
		// and the count is left as it is; Unknown does nothing.
		public static void ClearNotifications(Context context, NotificationType notificationType)
		{
			var notificationManager = (Android.App.NotificationManager)context.GetSystemService(NotificationService);
			switch(notificationType) 
			{
			case NotificationType.Invite:
				var nextId = GetNextInviteNotificationId (context);
				for (int i = StartingInviteNotificationId; i < nextId; ++i) 
				{
					notificationManager.Cancel(i);
				}
				SaveNextInviteNotificationId(context, StartingInviteNotificationId);
				break;
			case NotificationType.Message:
				notificationManager.Cancel (MessageNotificationId);
				break;
			}

		}

		public enum NotificationType
		{
			Invite,
			Message,
			Unknown
		}
	}
}
