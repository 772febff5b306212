using com.fentalor.taltazo.android.v3;
using Cirrious.CrossCore;
using UrbanAirship;

namespace Chat.Droid.Services
{
	/// <summary>
	/// Registers the app with the push service (Urban Airship, which takes off on first use): a push
	/// that arrives while the app is in the background is then shown through PushNotificationBuilder.
	/// </summary>
	public class PushNotificationsService
	{
		private const string TAG = "[PNS]";

		public static PushNotificationsService Instance { get; } = new PushNotificationsService();

		public void RegisterForPushes()
		{
			UAirship.Shared().PushManager.NotificationFactory = new PushNotificationBuilder(HipaaApplication.Instance);
			Mvx.TaggedTrace(TAG, "Registered for pushes");
		}
	}
}
