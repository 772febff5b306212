using com.fentalor.taltazo.android.v3;
using Chat.Core.Client;
using Chat.Core.Helpers;
using Cirrious.CrossCore;
using UrbanAirship;

namespace Chat.Droid.Services
{
	/// <summary>
	/// Registers the app with the push service (Urban Airship, which takes off on first use): a push
	/// that arrives while the app is in the background is then shown through PushNotificationBuilder.
	/// The server learns the phone's channel, which its pushes for the user go to.
	/// </summary>
	public class PushNotificationsService
	{
		private const string TAG = "[PNS]";

		public static PushNotificationsService Instance { get; } = new PushNotificationsService();

		public void RegisterForPushes()
		{
			var pushManager = UAirship.Shared().PushManager;
			pushManager.NotificationFactory = new PushNotificationBuilder(HipaaApplication.Instance);
			ApiClient.Post("pushChannel", new { channelId = pushManager.ChannelId }).NoWarning();
			Mvx.TaggedTrace(TAG, "Registered for pushes");
		}
	}
}
