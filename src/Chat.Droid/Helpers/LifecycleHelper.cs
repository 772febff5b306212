using Android.App;
using Android.OS;
using Chat.Core.Helpers;

namespace Chat.Droid.Helpers
{
	/// <summary>
	/// Follows the app's activities for HipaaApplication: the app is active while one of them is
	/// started, so a push that arrives then is left to the app rather than shown by the system.
	/// </summary>
	public class LifecycleHelper : Java.Lang.Object, Application.IActivityLifecycleCallbacks
	{
		int _startedActivities;

		public void OnActivityStarted(Activity activity)
		{
			_startedActivities++;
			Settings.AppIsActive = true;
		}

		/// <summary>
		/// The next activity starts before the one it covers stops, so the count stays above zero
		/// while the user moves between screens.
		/// </summary>
		public void OnActivityStopped(Activity activity)
		{
			if (_startedActivities > 0)
				_startedActivities--;
			Settings.AppIsActive = _startedActivities > 0;
		}

		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
		}

		public void OnActivityDestroyed(Activity activity)
		{
		}

		public void OnActivityPaused(Activity activity)
		{
		}

		public void OnActivityResumed(Activity activity)
		{
		}

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{
		}
	}
}
