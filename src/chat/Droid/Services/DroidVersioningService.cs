/*
 * Keeps Android-specific install state in the default shared preferences: the last recorded app
 * version and a flag that is set once the first launch is complete. Version updates go to the base
 * service first and are then stored, so GetPreviouslyInstalledVersion returns the new version on
 * later launches. Push notification acceptance is always reported as true.
 */
using System;
using Chat.Core.Interfaces;
using Android.App;
using Android.Preferences;
using Android.Content;
using Cirrious.MvvmCross.Plugins.Messenger;
using Chat.Core.Services;

namespace Chat.Droid.Services
{
	public class DroidVersioningService : DefaultVersioningService
	{
		const string VersionKey = "TaltaZo.Android.Version";
		const string HadLaunchesAfterInstall = "TaltaZo.Android.HadLaunchesAfterInstall";

		public DroidVersioningService(IDeviceService deviceService, IMvxMessenger messenger)
			: base(deviceService, messenger)
		{
		}

		public override Version GetPreviouslyInstalledVersion()
		{
			var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			Version prev = null;
			var previousVersionStr = prefs.GetString(VersionKey, null);
			Version previousVersion = null;
			// A missing key and an unparsable string both give null: TryParse failing skips the
			// assignment, so for example "abc" returns null, while "3.1.0" returns that version.
			if (previousVersionStr == null || Version.TryParse(previousVersionStr, out previousVersion))
			{
				prev = previousVersion;
			}

			return prev;
		}

		public override void OnApplicationUpdate(Version oldVersion, Version newVersion)
		{
			base.OnApplicationUpdate(oldVersion, newVersion);

			OnSuccessfulUpdate(newVersion);
		}

		public override void OnSuccessfulUpdate(Version newVersion)
		{
			base.OnSuccessfulUpdate(newVersion);

			var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			var prefsEditor = prefs.Edit();
			prefsEditor.PutString(VersionKey, newVersion.ToString());
			prefsEditor.Commit();
		}

		/// <summary>
		/// Stays true until CompleteFirstLaunch writes the flag, because an absent flag reads as
		/// false.
		/// </summary>
		public override bool IsFirstLaunch()
		{
			var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

			var hadLaunchesAfterInstall = prefs.GetBoolean(HadLaunchesAfterInstall, false);
			return !hadLaunchesAfterInstall;
		}

		public override void CompleteFirstLaunch()
		{
			base.CompleteFirstLaunch();

			var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			var prefsEditor = prefs.Edit();
			prefsEditor.PutBoolean(HadLaunchesAfterInstall, true);
			prefsEditor.Commit();
		}

		public override bool WerePushNotificationsAccepted()
		{
			return true;
		}

		public override void PushNotificationsWereAccepted()
		{
		}
	}
}
