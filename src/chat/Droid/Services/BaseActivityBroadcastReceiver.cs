/*
 * Traces each received intent, ignores the echo action, and finishes the Activity passed to the
 * constructor when the clear-backstack action arrives; any other action is only traced.
 */
using System;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;

namespace Chat.Droid.Services
{
	public class BaseActivityBroadcastReceiver
		: BroadcastReceiver
	{
		public const string ACTION_CLEARBACKSTACK = "com.fentalor.taltazo.android.v3.ACTION_CLEARBACKSTACK";
		public const string ACTION_ACTIVITYECHO = "com.fentalor.taltazo.android.v3.ACTION_ACTIVITYECHO";

		private Activity _registeredFor;

		public BaseActivityBroadcastReceiver(Activity registeredFor)
		{
			_registeredFor = registeredFor;
		}

		public override void OnReceive(Context context, Intent intent)
		{
			Mvx.Trace("!!! =>> {0} received {1} intent...", context, intent);

			// The echo action returns before the clear-backstack check, so it never finishes the
			// Activity.
			if (intent.Action == ACTION_ACTIVITYECHO)
			{
				return;
			}

			if (intent.Action == ACTION_CLEARBACKSTACK)
			{
				_registeredFor.Finish();
				return;
			}
		}
	}
}
