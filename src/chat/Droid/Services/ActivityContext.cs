/*
 * Holds one process-wide Activity reference that callers set, or clear with the default null,
 * through ResetContext; a null reference is read as the app not being in the foreground.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Hardware;
using Java.Lang;



namespace Chat.Droid.Services
{
	public class ActivityContext
	{
		static Activity _current;

		public static Activity Current
		{
			get
			{
				return _current;
			}
		}

		public static bool IsAppInForeground { get { return Current != null; } }

		public static void ResetContext(Activity context = null)
		{
			_current = context;
		}
	}
}
