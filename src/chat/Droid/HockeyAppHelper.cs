/*
 * Wires HockeyApp crash reporting and attaches the app's chat log to each crash report. On every
 * read of the listener's Description, the current chat log is saved through IDataService and the
 * last saved crash data is returned as the report text.
 */
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Cirrious.CrossCore;
using HockeyApp.Android;
using System;

namespace Chat.Droid
{
    public static class HockeyappHelper
    {
        private const string HockeyAppId = "YOUR_HOCKEYAPP_APP_ID";

        public static void SetupHockeyIntegrationIfNeeded(Android.Content.Context applicationContext)
        {
            // Registration is skipped when the id is empty or whitespace.
            if (string.IsNullOrWhiteSpace(HockeyAppId)) return;

            CrashManager.Register(applicationContext, HockeyAppId, new CustomHockeyCrashListener());
        }

        public static void SaveLog()
        {
            IDataService dataService = Mvx.Resolve<IDataService>();
            IChatService chatService = Mvx.Resolve<IChatService>();

            // Nothing is saved unless both services resolve to non-null instances.
            if (dataService != null && chatService != null)
            {
                dataService.SaveLastCrashData(chatService.GetLog());
            }
        }
    }
	public class CustomHockeyCrashListener : CrashManagerListener
    {
        #region overrides

        public override bool ShouldAutoUploadCrashes()
        {
            return true;
        }

        public override bool IgnoreDefaultHandler()
        {
            return true;
        }

		public override string Description
		{
			get
			{
                try 
                {
                    //this place is called 4 times so this is good place to append logs
                    HockeyappHelper.SaveLog();

                    //return the lastest log text
                    return Mvx.Resolve<IDataService>().GetLastCrashData();
                }
                catch(Exception e)
                {
                    // Any failure while saving or reading the log becomes a short message with the
                    // exception text instead of propagating.
                    return string.Format("Can't attach log {0}", StringHelper.Format(e));
                }
			}
		}

        #endregion
    }
}
