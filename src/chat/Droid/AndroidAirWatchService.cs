/*
 * Reads the app's managed configuration from Android application restrictions into a string
 * dictionary holding at most username and passcode_timeout. Below API level 21 nothing is read and
 * the dictionary comes back empty; a key that is absent is logged and left out.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Chat.Core;
using Cirrious.CrossCore;

namespace Chat.Droid
{
    public class AndroidAirWatchService : IAirWatchService
    {
		public Dictionary<string, string> ReadAppConfiguration()
		{
			var configuration = new Dictionary<string, string>();
			Mvx.TaggedTrace("[AAWS]", "Reading android restrictions");
			if ((int)Build.VERSION.SdkInt >= 21) //Make sure android version is Lolippop or higher
			{
				// Getting the manager and its restrictions bundle happens outside the try, so an
				// exception here reaches the caller instead of being logged.
				var manager = (RestrictionsManager)Android.App.Application.Context.GetSystemService(Context.RestrictionsService);
                var appRestrictions = manager.ApplicationRestrictions;

				try 
				{
					
					if(appRestrictions.ContainsKey("username"))
					{
						var usernameVal = appRestrictions.GetString("username");
						configuration["username"] = usernameVal;
						Mvx.TaggedTrace("[AAWS]", "reading from ACE config username={0}", usernameVal);
					}
					else
					{
						Mvx.TaggedTrace("[AAWS]", "ACE config doesn't have username key");
					}

					if(appRestrictions.ContainsKey("passcode_timeout"))
					{
                        var passcodeTimeout = appRestrictions.GetInt("passcode_timeout");
						// Stored as decimal text, e.g. 300 becomes "300"; if this read throws, an
						// already stored username stays in the result.
						configuration["passcode_timeout"] = passcodeTimeout.ToString();
						Mvx.TaggedTrace("[AAWS]", "reading from ACE config passcode_timeout={0}", passcodeTimeout);
                    }
					else
                    {
                        Mvx.TaggedTrace("[AAWS]", "ACE config doesn't have passcode_timeout key");
                    }

				} 
				catch(Exception e) 
				{
					Mvx.TaggedError("[AAWS]", "Cannot read app configuration {0}", e);
				}
			}

			return configuration;
		}
    }
}
