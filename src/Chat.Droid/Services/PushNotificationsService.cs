using com.fentalor.taltazo.android.v3;
using Cirrious.CrossCore;
using UrbanAirship;

namespace Chat.Droid.Services
{
	/// <summary>
	/// Registers the app with the push service (Urban Airship). Once it has taken off, a push that
	/// arrives while the app is in the background is shown through PushNotificationBuilder.
	/// </summary>
	public class PushNotificationsService
	{
		private const string TAG = "[PNS]";

		public static PushNotificationsService Instance { get; } = new PushNotificationsService();

		public void RegisterForPushes()
		{
			var application = HipaaApplication.Instance;
			UAirship.TakeOff(application, airship =>
			{
				airship.PushManager.NotificationFactory = new PushNotificationBuilder(application);
				airship.PushManager.UserNotificationsEnabled = true;
				Mvx.TaggedTrace(TAG, "Registered for pushes");
			});
		}
	}
}
