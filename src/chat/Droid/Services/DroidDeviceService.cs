/*
 * Implements the app's device-service interface on Android, covering platform facts, network
 * state, intents for links, calls and files, sounds, the address book, error reporting, metrics,
 * crypto helpers and Auth0 sign-in. InitializePlatform has to run before ConnectionChanged can
 * fire, because it registers the connectivity receiver whose events re-read HasNetwork. Contacts
 * come from two id-keyed maps, phones normalized with the signed-in user's country code and emails
 * as stored, which one name query then merges into ContactData. RSA providers are built from the
 * PEM key in Settings and handed back as opaque objects, and AES output carries its IV in front,
 * where the matching decrypt methods expect it.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

using Android.Content;
using Android.Provider;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Telephony;
using Android.App;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Runtime;
using Android.Graphics.Drawables;

using Chat.Core.Interfaces;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Droid.Views;
using Chat.Core.Model;
using Android.Graphics;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using System.Security.Cryptography;
using Chat.Core.Helpers;
using Xamarin.Contacts;
using Auth0.SDK;
using Settings = Chat.Core.Helpers.Settings;

namespace Chat.Droid.Services
{
	public class DroidDeviceService : IDeviceService
	{
		public PlatformType GetPlatform()
		{
			return PlatformType.AndroidApp;
		}


		/// <summary>
		/// Created and registered by InitializePlatform; stays null until then, so
		/// ConnectionChanged cannot fire before that call.
		/// </summary>
		NetworkBroadcastReceiver _networkBroadcastReceiver;
		/// <summary>
		/// Created lazily by the first SendToCloudWatch call and reused by every later one.
		/// </summary>
		AmazonCloudWatchClient _cloudwatch;
		#region IDeviceService implementation
		public int CacheServiceMaxAsyncWorkers
		{
			get
			{
                return 2;
            }
        }
        public int DownloadServiceMaxAsyncWorkers
        {
            get
            {
                return 2;
            }
        }
		public int FetchServiceMaxAsyncWorkers
		{
			get
			{
				return 4;
			}
		}
        public bool IsBackgroundTransferSupported
        {
            get { return true; }
        }


		#endregion

		#region IDeviceService implementation

		public Version GetAppVersion ()
		{
			// VersionName is parsed into System.Version, so it must be dotted numbers such as
			// "2.3.1"; a name with a text suffix makes the Version constructor throw.
			return new Version(Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, PackageInfoFlags.MetaData).VersionName);
		}

		#endregion

		#region IDeviceService implementation

		public string GetAppVersionCode ()
		{
			// The integer version code from the package info, returned as text, e.g. 57 becomes
			// "57".
			return Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, PackageInfoFlags.MetaData).VersionCode.ToString();
		}

		#endregion

		#region IDeviceService implementation

		/// <summary>
		/// Returns the current call stack as text with the first line removed, so the frame of this
		/// method itself is not reported.
		/// </summary>
		public string GetStackTrace ()
		{
			
			try
			{
				// pass-up stack trace minus device service calls
				string[] stackTrace = new System.Diagnostics.StackTrace().ToString().Split(new string[]{"\n"}, StringSplitOptions.None);
				// With one line or none, nothing would remain after skipping, so control falls
				// through to the fallback message below.
				if (stackTrace.Count() > 1)
				{
					var reportStack = stackTrace.Skip(1).ToArray();
					return String.Join("\n", reportStack);
				}
			}
			catch(Exception ex)
			{
				// Any failure while capturing or splitting the trace is turned into a message
				// rather than thrown, so callers always get a string.
				return "No Stack Information was Available, error: " + ex.Message;
			}

			return "No Stack Information was Available";

		}
		#endregion

		#region IDeviceService implementation

		public string GetDeviceName ()
		{
			// Joins the hardware model and the build user with a dot, e.g. model "ModelX" and user
			// "builder" give "ModelX.builder".
			return StringHelper.FormatEx("{0}.{1}",Android.OS.Build.Model, Android.OS.Build.User);
		}

		#endregion

		#region IDeviceService implementation

		public string GetDeviceOsVersion ()
		{
			return Android.OS.Build.VERSION.Release;
		}

		#endregion

		#region IDeviceService implementation

		public bool SupportsPhoneCall
		{
			get
			{
				TelephonyManager manager = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext
					.GetSystemService(Context.TelephonyService) as TelephonyManager;
				
				// True only when a telephony manager exists and reports a phone type other than
				// None, so a device with no telephony radio answers false.
				if (manager != null && manager.PhoneType != PhoneType.None)
					return true;
				
				return false;
			}
		}
		public void WarnUserOfNonFatalState (string reason)
		{
			// Non-fatal states are only shown to the user as a dialog titled "Warning"; the app
			// keeps running.
			Mvx.Resolve<IDialogService>().Show(reason, "Warning");
		}
		public void TerminateApp (string reason)
		{
			Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[DevS]", "TerminateApp: [{0}]", new Object[]{ reason});
			
			// Exiter clears the app's screens before it ends the process, so none is re-created later.
			var context = Application.Context;
			context.StartActivity(new Intent(context, typeof(Views.Exiter)).AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask));
		}        
		#endregion

		#region IDeviceService implementation

		public bool InitializePlatform ()
		{
			// Each call creates a fresh receiver, subscribes the handler that raises
			// ConnectionChanged, and registers it on the application context for
			// connectivity-change broadcasts.
			_networkBroadcastReceiver = new NetworkBroadcastReceiver();
			_networkBroadcastReceiver.NetworkChanges +=DeviceNetworkInformation_NetworkAvailabilityChanged;
			
			IntentFilter filter = new IntentFilter();
			filter.AddAction("android.net.conn.CONNECTIVITY_CHANGE");
			Application.Context.RegisterReceiver (_networkBroadcastReceiver, filter);

            return true;
		}

        #endregion
     

		#region IDeviceService implementation

		public bool InitializePushPlatform ()
		{
			// Always returns true; the result of the registration itself is not inspected here.
			PushNotificationsService.Instance.RegisterForPushes ();
			return true;
		}

        #endregion

        public bool IsSystemSortByFirstName()
        {
            return true;
        }

        #region IDeviceService implementation

		public void LaunchUrl(string url)
		{
            // Without a foreground activity there is nothing to start the intent from, so the call
            // silently does nothing.
            if (ActivityContext.Current == null)
			    return;
            
			// create Intent to view data
			Android.Net.Uri webpage = Android.Net.Uri.Parse(url);
			
			// ActionView lets the system choose an app that handles the parsed URI, typically a
			// browser for http links.
			Intent intent = new Intent(Intent.ActionView, webpage);
			ActivityContext.Current.StartActivity(intent);
		}

		bool _idleTimerDisabled;
		public bool IdleTimerDisabled
		{
			get 
			{
				return _idleTimerDisabled;
			}
			
			set 
			{
				// The keep-screen-on flag lives on an activity window, so the setting only takes
				// effect while an activity is current.
				var activity = ActivityContext.Current;
				
				if(activity == null)
				{
					Mvx.TaggedTrace("DDS","Unable to disable screen sleep because current activity/window is null");
					// Returning here leaves _idleTimerDisabled unchanged, so the getter keeps
					// reporting the last value that was applied.
					return;
				}

				if(value)
					activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
				else
					activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
				
				_idleTimerDisabled = value;
			}
		}
		
		/// <summary>
		/// Reads the active network from the connectivity service on each access; no result is
		/// cached.
		/// </summary>
		public bool HasNetwork
		{
			get 
			{
				ConnectivityManager connectivityManager = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
				NetworkInfo activeConnection = null;
				
				if(connectivityManager != null)
					activeConnection = connectivityManager.ActiveNetworkInfo;
				
				Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[DevS]", "Request: network:{0}, cell:{1}", 
					activeConnection == null?false:activeConnection.IsConnected,
					activeConnection == null?false:activeConnection.IsRoaming);
				
				// A missing connectivity manager or no active network both count as offline.
				return activeConnection != null && activeConnection.IsConnected;
			}
		}

		public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
		/// <summary>
		/// Raised by the broadcast receiver; it pushes the freshly read HasNetwork value to
		/// ConnectionChanged subscribers.
		/// </summary>
		private void DeviceNetworkInformation_NetworkAvailabilityChanged(object sender, EventArgs e)
		{
			// Copying the delegate to a local first means a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			var handler = ConnectionChanged;
			if (handler != null)
				handler(this, new ConnectionChangedEventArgs(HasNetwork));
		}
		
		public bool IsInBackground
		{
			get { return false; }
		}
		public bool HasPendingBackgroundTasks
		{
			get { return Mvx.Resolve<IRexService>().HasPendingTasks; }
		}


        #endregion

		#region IDeviceService implementation

		public void InitiateCall(string telephoneNumber, string extras)
		{
			// Needs a current activity to start the dialer from; without one the call is dropped.
			if (ActivityContext.Current == null)
				return;
			
			// The extras go after a comma, which dialers treat as a pause, e.g. number "5550100"
			// and extras "22" give "tel:5550100,22".
			Android.Net.Uri telSchemeURI = Android.Net.Uri.Parse("tel:" + telephoneNumber + "," + extras);
			
			// ActionDial opens the dialer with the number filled in; the user still has to place
			// the call.
			Intent dialIntent = new Intent(Intent.ActionDial, telSchemeURI);
			
			ActivityContext.Current.StartActivity(dialIntent);
		}

        #endregion

        #region IDeviceService implementation

        public void OpenFile(string url)
        {
            // Open the file's content uri with an app that can view it.
            var packageName = Application.Context.PackageName;               
            var uri = Android.Net.Uri.Parse("content://" + packageName+url);
			Intent i = new Intent(Intent.ActionView, uri);
            // SetFlags replaces any flags, so read permission is set first and NoHistory is added
            // after; the viewer gets temporary read access to the content uri.
            i.SetFlags(ActivityFlags.GrantReadUriPermission);
            i.AddFlags(ActivityFlags.NoHistory);

            var infoQueryIntents = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.PackageManager.QueryIntentActivities(i, PackageInfoFlags.MatchDefaultOnly);
            // When no installed app can handle the uri, the user gets a dialog instead of an
            // exception from StartActivity.
            if(infoQueryIntents.Count == 0)
            {
                Mvx.Resolve<IDialogService>().Show("Your device cannot open this file format.", "Attachments");
                return;
            }

            ActivityContext.Current.StartActivity(i);
        }

        #endregion

		#region IDeviceService implementation

		/// <summary>
		/// Asks for contacts permission first; if it is refused, an empty list is returned rather
		/// than an error.
		/// </summary>
		public async Task<List<ContactData>> GetFullAddressBookDataAsyncInternal()
		{
			AddressBook ab = new AddressBook(Android.App.Application.Context);
			
			if (await ab.RequestPermission())
				return LoadContactsMergedOptimized();
			
			return new List<ContactData>();
		}

		Dictionary<string, List<string>> LoadContactsWithEmails()
		{
			return LoadContactsData(
				ContactsContract.CommonDataKinds.Email.ContentUri, 
				new []{ContactsContract.CommonDataKinds.Email.InterfaceConsts.ContactId, ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data },
				ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data,
				ContactsContract.CommonDataKinds.Email.InterfaceConsts.ContactId);
		}



		Dictionary<string, List<string>> LoadContactsData(Android.Net.Uri uri, string[] projection, string filterBy, string orderBy)
		{
			// Rows whose data column is empty are excluded in the query, and results are ordered
			// by contact id.
			var filter = "(" + filterBy + " NOT LIKE '')";
			var order = orderBy + " ASC";
			// Callers must put the contact id first and the data column second in the projection,
			// because the loop reads columns 0 and 1 by position.
			ICursor contactsCursor = Android.App.Application.Context.ContentResolver.Query(uri, projection, filter, null, order);

			var contactsData = new Dictionary<string, List<string>>();
			// Groups all data values by contact id, e.g. rows (7, "a@x") and (7, "b@x") become "7"
			// → ["a@x", "b@x"].
			if (contactsCursor.MoveToFirst())
			{
				do
				{
					var contactId = contactsCursor.GetString(0);
					var data = contactsCursor.GetString(1);
					if (!string.IsNullOrEmpty(data))
					{
						if (contactsData.ContainsKey(contactId))
							contactsData[contactId].Add(data);
						else
						{
							contactsData[contactId] = new List<string> { data };
						}
					}
				} while (contactsCursor.MoveToNext());
			}
            // The cursor is closed and disposed only after the whole result set has been copied
            // into the dictionary.
            contactsCursor.Close();
            contactsCursor.Dispose();
            return contactsData;
		}

		Dictionary<string, List<string>> LoadContactsWithPhones()
		{
			return LoadContactsData(
				ContactsContract.CommonDataKinds.Phone.ContentUri, 
				new []{ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId, ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data },
				ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data,
				ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId);
		}
		/// <summary>
		/// Phones are loaded and normalized before emails, so phone-only contacts whose numbers all
		/// fail formatting never reach the name lookup.
		/// </summary>
		List<ContactData> LoadContactsMergedOptimized()
		{
			var contactsWithPhones = LoadContactsWithPhones();			

			contactsWithPhones = FilterPhoneContacts(contactsWithPhones);

			var contactsWithEmails = LoadContactsWithEmails();

			var phoneIds = contactsWithPhones.Keys.ToList();
			var emailIds = contactsWithEmails.Keys.ToList();

			// The union of both id sets means a contact appears once even when it has both phones
			// and emails.
			var contactIds = new HashSet<string>(phoneIds.Union(emailIds));

			return LoadNamesForContacts(contactIds, contactsWithEmails, contactsWithPhones);
		}

		/// <summary>
		/// Returns a new map holding only contacts with at least one number that
		/// PhoneNumberUtil.Format accepts, stored in formatted form.
		/// </summary>
		Dictionary<string, List<string>> FilterPhoneContacts(Dictionary<string, List<string>> contactsWithPhones)
		{
			var validPhonesContacts = new Dictionary<string, List<string>>();

			foreach (var pc in contactsWithPhones)
			{
				var contactId = pc.Key;
				var phones = pc.Value;
				var validPhones = new List<string>();
				var loggedProfile = Settings.LoggedUser;
				foreach (var phone in phones)
				{
					// Formatting uses the signed-in user's country code, so local numbers are read
					// relative to that country; a null result marks the number as unusable and
					// drops it.
					var validPhone = PhoneNumberUtil.Format(phone, loggedProfile.CountryCode);
					if (validPhone != null)
						validPhones.Add(validPhone);
				}
				if (validPhones.Count > 0)
					validPhonesContacts[contactId] = validPhones;
			}
			return validPhonesContacts;
	}

		/// <summary>
		/// Builds ContactData from a single query of structured-name rows for the given ids, taking
		/// emails and phones from the maps passed in.
		/// </summary>
		List<ContactData> LoadNamesForContacts(HashSet<string> contactIds, Dictionary<string, List<string>> emails, Dictionary<string, List<string>> phones)
		{
			var names = new List<ContactData>();

			if (contactIds != null && contactIds.Count > 0)
			{
				var nameContentUri = ContactsContract.Data.ContentUri;
				string[] projection = { 
					ContactsContract.Data.InterfaceConsts.ContactId, 
					ContactsContract.CommonDataKinds.StructuredName.GivenName,
					ContactsContract.CommonDataKinds.StructuredName.FamilyName,
					ContactsContract.CommonDataKinds.StructuredName.DisplayName
				};
				// Only ids that parse as long are joined into the IN list, e.g. {"3", "9"} give
				// "3, 9".
				var ids = string.Join(", ", contactIds.Where(id => { long number; return long.TryParse(id, out number); }));
				var filter = string.Format("(({0} = '{1}')) AND {2} IN ({3})", 
					                ContactsContract.Data.InterfaceConsts.Mimetype,
					                ContactsContract.CommonDataKinds.StructuredName.ContentItemType,
					                ContactsContract.Data.InterfaceConsts.ContactId, 
					                ids);

				// Retrieve the list of contacts
				var namesCursor = Android.App.Application.Context.ContentResolver.Query(nameContentUri, projection, filter, null, null);

				// A contact can have more than one structured-name row; only the first row seen
				// for each id is used.
				var added = new HashSet<string>();

				// Iterate over the list
				if (namesCursor.MoveToFirst())
				{
					do
					{
						var contactId       = namesCursor.GetString(0);
						if (!added.Contains(contactId))
						{
							var firstName       = namesCursor.GetString(1);
							var lastName        = namesCursor.GetString(2);
							var nickName        = namesCursor.GetString(3);

							added.Add(contactId);

							var cd = new ContactData();
							bool invalid = true;
							// When both given and family names are blank, the display name is used
							// as the first name; if that is blank too, the first email, then the
							// first phone, stands in.
							if (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(lastName))
							{
								if (string.IsNullOrWhiteSpace(nickName))
								{
									if (emails.ContainsKey(contactId))
										nickName = emails[contactId].FirstOrDefault();
									else if (phones.ContainsKey(contactId))
										nickName = phones[contactId].FirstOrDefault();
									else
									{
										// A contact with no name, email or phone is not added to
										// the result.
										invalid = false;
										// invalid since name and email or phone do not exist!
									}
								}

								cd.first_name = nickName;
							}
							else
							{
								cd.first_name = firstName;
								cd.last_name = lastName;
							}

							// Emails and phones are attached whenever the maps hold them,
							// whichever field supplied the name.
							if (emails.ContainsKey(contactId))
							{
								var validemails = emails[contactId];
								if (validemails != null && validemails.Count > 0)
									cd.emails=validemails.ToArray();
							}
							if (phones.ContainsKey(contactId))
							{
								var validphones = phones[contactId];
								if (validphones != null && validphones.Count > 0)
									cd.phones = validphones.ToArray();
							}
							
							if (invalid)
								names.Add(cd);
						}
						
					} while(namesCursor.MoveToNext());
				}
				namesCursor.Close();
				namesCursor.Dispose();

				// Ids without a usable name row, or dropped above, make the counts differ; this is
				// only traced.
				if (contactIds.Count != names.Count)
				{
					Mvx.Trace("Requested names for {0} contacts, found only {1}", contactIds.Count, names.Count);
				}
			}
			
			return names;
		}

		public async Task<List<ContactData>> GetFullAddressBookData()
		{
			// Runs the permission request and the contact queries on a thread-pool thread.
			return await Task.Run(() => GetFullAddressBookDataAsyncInternal());
		}

		public string ValidatePhoneNumber(string phone, bool throwIfInvalid = true)
		{
			var loggedProfile = Settings.LoggedUser;
			// Returns the formatted number; with throwIfInvalid set to false, an invalid number
			// comes back as null instead of throwing.
			var validPhone = PhoneNumberUtil.Format(phone, loggedProfile.CountryCode);

			if (validPhone == null && throwIfInvalid)
				throw new Exception("Invalid Phone Number");
			
			return validPhone;
		}

		public System.Threading.Tasks.Task<bool> UploadFile(string filePath, string url, int threadId)
		{
			// Hands the transfer to the application's bound transfer service; the returned task
			// carries its success flag.
			return com.fentalor.taltazo.android.v3.HipaaApplication.Instance.Binder.GetTransferService().UploadFile(filePath, url, threadId);
		}

		public Task<bool> DownloadFile(string destFilePath, string url, int threadId)
		{
			return com.fentalor.taltazo.android.v3.HipaaApplication.Instance.Binder.GetTransferService().DownloadFile(destFilePath, url, threadId);
		}

		public void PlayReceivedSound(bool vibrate = false)
		{
			// The sound plays first, then the device vibrates if asked.
			DroidSoundService.Instance.PlaySound(SoundType.Received, false, false, false);
			if (vibrate)
				Vibrate();
		}
		public void PlaySentSound(bool vibrate = false)
		{
			DroidSoundService.Instance.PlaySound(SoundType.Sent, false, false, false);
			if (vibrate)
				Vibrate();
		}


		#endregion


		public void Vibrate()
		{
			// Get instance of Vibrator from current Context
			Vibrator v = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.GetSystemService(Context.VibratorService) as Vibrator;
			
			// Vibrate for the configured duration
			if(v != null)
				v.Vibrate((long)ChatConstants.VibrationDuration.Milliseconds);
		}

		#region IDeviceService implementation

		/// <summary>
		/// Every tag is stored in ex.Data with the tag as both key and value, so duplicate tags
		/// collapse into one entry.
		/// </summary>
		public void ReportError (System.Exception ex, UploadLogReason uploadLogReason, string[] tags = null)
		{
			if(tags != null)
			foreach (var t in tags)
			{
				ex.Data[t] = t;
			}

			Mvx.TaggedTrace ("[DS]","INTERNAL SYSTEM ERROR\ntags:{0}\n{1}", tags != null ? String.Join(",", tags) : string.Empty, StringHelper.Format(ex));

			// The log upload runs in the background without being awaited, so ReportError returns
			// before it ends; a missing result or one without a name is only traced.
			TaskEx.Run (async () => {
				var result = await Mvx.Resolve<IChatService>().UploadLog(uploadLogReason);
				if(result == null || String.IsNullOrEmpty(result.name))
				{
					Mvx.TaggedTrace("[DS]","ReportError failed to upload log");
				}
			}).NoWarning();
		}

		#endregion

		#region IDeviceService implementation

		/// <summary>
		/// Only this numeric overload reaches CloudWatch, with the value recorded in seconds.
		/// </summary>
		public void Track (string identifier, double value)
		{
			SendToCloudWatch (identifier, "seconds", value);
		}
 
		public void Track (string identifier, string key, string value)
		{
		}
 
		public void Track (string identifier, System.Collections.Generic.IDictionary<string, string> data)
		{
		}

		#endregion

		#region IDeviceService implementation

		public object TrackTimeStart(string key)
		{
			return new object ();
		}

		#endregion

		#region IDeviceService implementation

        public void TrackTimeEnd(object handle)
        {
          
        }

        #endregion

		#region Tracking

		/// <summary>
		/// Sends one metric datum per call under a fixed namespace, with a fixed prefix put before
		/// the given name.
		/// </summary>
		private void SendToCloudWatch(string name, string unit, double value)
		{
			try{
				if (_cloudwatch == null)
					_cloudwatch = new AmazonCloudWatchClient("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_ACCESS_KEY", Amazon.RegionEndpoint.USEast1);

				var request = new PutMetricDataRequest()
				{
					Namespace = "TaltaZo.prod",
					MetricData = new List<MetricDatum>{
						new MetricDatum()
						{
							MetricName = "5.0.21." + name,
							Unit = unit,
							Value = value
						}
					}
				};
				// The put request is started but not awaited, so the caller is never held up by
				// the network.
				_cloudwatch.PutMetricDataAsync(request).NoWarning();
			}
			catch(System.Exception){
			}
		}

		#endregion

		#region IDeviceService implementation

		public object InitializeRsaCryptoServiceProvider(string myKey)
		{
			// Builds the private key from Settings.MyKey: the first line is removed, everything
			// from the END marker on is cut off, and the remaining base64 body is decoded.
			var privateKeyProvider = new RSACryptoServiceProvider();
			string privateKeyBody = Settings.MyKey
				.Remove(0, Settings.MyKey.IndexOf('\n') + 1);
			string privateKeyRaw = privateKeyBody
				.Remove(privateKeyBody.IndexOf("-----END RSA PRIVATE KEY", StringComparison.Ordinal));
			// Convert.FromBase64String skips the line breaks that remain in the PEM body.
			var privateKeyParameters = DecodeRsaPrivateKey( Convert.FromBase64String( privateKeyRaw ) );
			privateKeyProvider.ImportParameters(privateKeyParameters);
			// Returned as an object so callers keep it as a handle and pass it back to RsaEncrypt
			// and RsaDecrypt.
			return privateKeyProvider;
		}

		public string RsaDecrypt(object rsaCryptoServiceProvider, string sharedKey)
		{
			// Takes a base64 ciphertext and returns the decrypted bytes as base64; the false
			// argument selects PKCS#1 v1.5 padding, not OAEP.
			return Convert.ToBase64String(((RSACryptoServiceProvider)rsaCryptoServiceProvider).Decrypt(Convert.FromBase64String(sharedKey), false));
		}

		public byte[] RsaEncrypt(object rsaCryptoServiceProvider, byte[] buffer)
		{
			// Uses the same PKCS#1 v1.5 padding as the decrypt methods, so their outputs can be
			// passed to each other.
			return ((RSACryptoServiceProvider)rsaCryptoServiceProvider).Encrypt(buffer, false);	
		}

		public byte[] RsaDecrypt(object rsaCryptoServiceProvider, byte[] buffer)
		{
			return ((RSACryptoServiceProvider)rsaCryptoServiceProvider).Decrypt(buffer, false);	
		}

		public object InitializeSha256CryptoServiceProvider()
		{
			return new SHA256Managed();
		}

		public string Sha256Encrypt(object cryptographer, string text)
		{
			String hashString = string.Empty;

			// Hashes the UTF-8 bytes and returns lowercase hex, two characters per byte, so 64
			// characters for SHA-256.
			return ((SHA256Managed)cryptographer).ComputeHash(Encoding.UTF8.GetBytes(text))
				.Aggregate(hashString, (current, bit) => current + bit.ToString("x2"));
		}

		public string Sha1Encrypt (byte[] key, byte[] buffer)
		{
			using (var crypto = new HMACSHA1(key))
			{

				// HMAC-SHA1 keyed with key, returned as 40 lowercase hex characters.
				string encoded = crypto.ComputeHash(buffer).Aggregate("", (s, e) => s + String.Format(
					"{0:x2}", e), s => s);
				return encoded;
			}
		}

		public string AesEncryptAsString(string buffer, string key)
		{
			using (var aes = new AesManaged())
			{
				// The key is base64; it has to decode to a valid AES key length, and a new random
				// IV is generated for each call.
				aes.Key = Convert.FromBase64String(key);

				var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
				byte[] encryptedBytes;

				using(var ms = new MemoryStream())
				{
					using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
					{
						// Disposing the writer also closes the crypto stream, which writes the
						// final padded block before the bytes are read from ms.
						using (var sw = new StreamWriter(cs))
						{
							sw.Write(buffer);
						}
						encryptedBytes = ms.ToArray();
					}
				}

				// Output is "base64(IV);base64(ciphertext)", the form AesDecryptAsString splits on
				// ';'.
				return StringHelper.FormatEx("{0};{1}", Convert.ToBase64String(aes.IV), Convert.ToBase64String(encryptedBytes));
			}
		}

		public byte[] AesEncryptAsByteArray(byte[] buffer, string key)
		{
			using (var aes = new AesManaged())
			{
				aes.Key = Convert.FromBase64String(key);

				ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
				using (var ms = new MemoryStream())
				{
					using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
					{
						cs.Write(buffer, 0, buffer.Length);
						// The final block has to be flushed before ms.ToArray, or the last padded
						// block would be missing; the 16-byte IV is put in front of the
						// ciphertext.
						cs.FlushFinalBlock();

						return aes.IV.Concat(ms.ToArray()).ToArray();
					}
				}
			}
		}

		public string AesDecryptAsString(string cipherText, string key)
		{
			using (var aes = new AesManaged())
			{
				// Expects the "IV;ciphertext" form written by AesEncryptAsString, both parts
				// base64.
				var array = cipherText.Split(';');
				aes.Key = Convert.FromBase64String(key);
				aes.IV = Convert.FromBase64String(array[0]);
				ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
				using (var ms = new MemoryStream(Convert.FromBase64String(array[1])))
				{
					using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
					{
						using (var reader = new StreamReader(cs))
						{
							string result = reader.ReadToEnd();
							return result;
						}
					}
				}
			}
		}

		public byte[] AesDecryptAsByteArray(byte[] encryptedBuffer, string key)
		{
			using (var aes = new AesManaged())
			{
				aes.Key = Convert.FromBase64String(key);
				// The first 16 bytes are the IV written by AesEncryptAsByteArray; the rest is
				// ciphertext.
				aes.IV = encryptedBuffer.Take(16).ToArray();
				ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
				using (var ms = new MemoryStream(encryptedBuffer.Skip(16).ToArray()))
				{
					using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
					{
						using (var memoryStream = new MemoryStream())
						{
							var buffer = new byte[512];
							int bytesRead;
							// Reads decrypted data in 512-byte chunks until the crypto stream is
							// drained, collecting them all into one array.
							while((bytesRead = cs.Read(buffer, 0, buffer.Length)) > 0)
							{
								memoryStream.Write(buffer, 0, bytesRead);
							}
                            return memoryStream.ToArray();
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses a DER-encoded RSA private key into RSAParameters, reading the header, the version
		/// and then eight integers in a fixed order.
		/// </summary>
		public static RSAParameters DecodeRsaPrivateKey(byte[] privateKey)
		{
			// --------- Set up stream to decode the asn.1 encoded RSA private key ------
			using (MemoryStream mem = new MemoryStream(privateKey))
			{
				using (BinaryReader binReader = new BinaryReader(mem)) //wrap Memory Stream with BinaryReader for easy reading
				{
					// The first two bytes, read as a little-endian ushort, pick the header form:
					// one form is followed by one length byte, the other by two. The length itself
					// is skipped, not checked.
					ushort twoBytes = binReader.ReadUInt16();
					switch (twoBytes)
					{
						case 0x8130:
							binReader.ReadByte(); //advance 1 byte
							break;

						case 0x8230:
							binReader.ReadInt16(); //advance 2 bytes
							break;

						default:
							throw new CryptographicException("Improper ASN.1 format");
					}

					twoBytes = binReader.ReadUInt16();
					// Only the expected version encoding followed by a zero version byte is
					// accepted; anything else throws.
					if (twoBytes != 0x0102) //version number
					{
						throw new CryptographicException("Improper ASN.1 format, unexpected version number");
					}

					if(binReader.ReadByte() != 0x00) //expect null byte next
					{
						throw new CryptographicException("Improper ASN.1 format");
					}

					var r = new RSAParameters();
					r.Modulus = binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader));

					// Field widths come from the modulus size in bits, e.g. a 256-byte modulus
					// gives 2048.
					var parameterTraits = new RSAParameterTraits(r.Modulus.Length * 8);

					// Each value is left-padded with zero bytes to its fixed width, because DER
					// integers drop leading zero bytes and can come out shorter.
					r.Modulus = Crypto.PadLeft(r.Modulus, parameterTraits.SizeMod, 0);
					r.Exponent = Crypto.PadLeft(binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader)), parameterTraits.SizeExp, 0);
					r.D = Crypto.PadLeft(binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader)), parameterTraits.SizeD, 0);
					r.P = Crypto.PadLeft(binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader)), parameterTraits.SizeP, 0);
					r.Q = Crypto.PadLeft(binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader)), parameterTraits.SizeQ, 0);
					r.DP = Crypto.PadLeft(binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader)), parameterTraits.SizeDP, 0);
					r.DQ = Crypto.PadLeft(binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader)), parameterTraits.SizeDQ, 0);
					r.InverseQ = Crypto.PadLeft(binReader.ReadBytes(Crypto.DecodeIntegerSize(binReader)), parameterTraits.SizeInvQ, 0);

					return r;
				}
			}
		}

		public async Task<Auth0User> LoginWithAuth0(string login, string password, string connection)
		{
			Auth0Client c = new Auth0Client("login.example", "YOUR_AUTH0_CLIENT_ID");
			// A new client is built for each call; the scope asks for the OpenID identity and
			// profile claims.
			return await c.LoginAsync(login, password, connection,false, "openid profile");
		}

		public async Task<List<Connection>> GetAuth0ADList()
		{
			Auth0Client c = new Auth0Client("login.example", "YOUR_AUTH0_CLIENT_ID");
			var result = await c.GetClientInfoAsync();
			if (result != null && result.strategies != null)
			{
				// Returns the connections of the strategy named "ad", or an empty list when the
				// info, its strategies or that strategy is missing, so the result is never null.
				var adStrategy = result.strategies.FirstOrDefault(a => a.name == "ad");
				return (adStrategy != null ? adStrategy.connections : null) ?? new List<Connection>();
			}

			return new List<Connection>();
		}
		#endregion
	}
}
