/*
 * Supplies the Android side of the shared chat platform interfaces. It covers device identity,
 * biometrics and key store, image cache, storage, billing, REST access, dialogs, settings,
 * main-thread dispatch, analytics and device contacts. The constructor builds these services from
 * the Application, which must be a DraneNex because it is cast to that type, and sets the default
 * phone region from the SIM or network country. Settings are kept in the default shared
 * preferences. Contacts are read from the phone and email content providers, grouped by contact id
 * and merged into NativeContact records on a worker task while the caller blocks.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Widget;
using Java.Util;
using CalraRen.Chat;
using CalraRen.Chat.API;
using CalraRen.Chat.Model;
using Microsoft.AppCenter.Analytics;
using Plugin.CurrentActivity;
using chat.Droid.Framework;
using chat.Shared.API.Models;
using NativeContact = CalraRen.Chat.Model.NativeContact;
using Android.OS.Storage;

#endregion

namespace chat.Droid.App
{
    /// <summary>
    /// Implements the generic platform with the concrete Biometrics and KeyStoreHelper types; the
    /// explicit interface properties further down expose the same instances through the
    /// IBiometrics/IKeyStore view.
    /// </summary>
    public class AndroidPlatform : IGenericPlatform<Biometrics, KeyStoreHelper>, IPlatformContacts, IAppSettingsSupport, IAppSettings, IAnalytics
    {
        /// <summary>
        /// Shared by every instance; BeginInvokeOnMainThread creates it on first use and replaces
        /// it whenever it is not bound to the main looper.
        /// </summary>
        private static Handler handler;

        /// <summary>
        /// Preference key for the boolean read and written by ResetDataRequested.
        /// </summary>
        public const string ResetDataPrefName = "evdavan_reset_data";

        public Biometrics Biometrics { get; }
        public KeyStoreHelper KeyStore { get; }
		public BitmapImageUtils BitmapImageUtils;
        private readonly DraneNex chatApp;

        public AndroidPlatform(Application application)
        {
            // The cast throws if the application is not a DraneNex; this instance is then the
            // Context for preferences, resolution and contact queries.
            this.chatApp = (DraneNex)application;
            this.Dialogs = new Dialogs();
            // Popups is the same Dialogs object seen through IPopups; the as-cast leaves it null
            // if Dialogs does not implement that interface.
            this.Popups = this.Dialogs as IPopups;
            this.Biometrics = new Biometrics(application);
            this.KeyStore = new KeyStoreHelper();
            this.BitmapImageUtils = new BitmapImageUtils(application.ApplicationContext);

            var deviceId = Android.Provider.Settings.Secure.GetString(application.ApplicationContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            this.DeviceId = deviceId;

			// The display density, for example 2.0 on a screen with twice the baseline pixel
			// density, is handed to the bitmap utilities used by the image cache.
			var density = application.Resources.DisplayMetrics.Density;
            this.ImageCache = new ImageCache<SkiaSharp.SKBitmap>(new SKBitmapUtils(density));
            // Built from ChatApp.Instance.EvdavanApp as it stands when the platform is
            // constructed.
            this.ExternalStorage = new AwsNetStorageService(ChatApp.Instance.EvdavanApp);

            this.Billing = new Billing();
            this.RestAPI = new HttpClientRestAPI();

            // The SIM country is tried first and the network country only when that is empty; if
            // both are empty the default region is left unchanged. For example, a SIM reporting
            // "il" sets the default country code to "il".
            if (application.GetSystemService(Context.TelephonyService) is TelephonyManager telephonyManager)
            {
                var isoCode = telephonyManager.SimCountryIso;
                if (string.IsNullOrEmpty(isoCode))
                {
                    isoCode = telephonyManager.NetworkCountryIso;
                }
                if (!string.IsNullOrEmpty(isoCode))
                {
                    Region.SetDefaultCountryCode(isoCode);
                }
            }

            this.DeploymentStage = DeploymentStage.Prod;
            // The prefix "ca" is joined to the package VersionName, so version 3.2.1 gives
            // "ca3.2.1".
            this.ClientVersion = "ca" + application.PackageManager.GetPackageInfo(application.PackageName, 0).VersionName;
        }

        IBiometrics IGenericPlatform<IBiometrics, IKeyStore>.Biometrics => this.Biometrics;
        IKeyStore IGenericPlatform<IBiometrics, IKeyStore>.KeyStore => this.KeyStore;

        public IStorageService ExternalStorage { get; }

        public IRestAPI RestAPI { get; }

        /// <summary>
        /// Points to a DraneNex folder under the Personal special folder; nothing here creates it.
        /// </summary>
        public string BaseFolderPath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DraneNex");

        public DeploymentStage DeploymentStage { get; }

        public PlatformTypes PlatformType => PlatformTypes.Android;
        public bool IsBiometricLoginSupported => this.Biometrics.IsFingerprintAvailable;

        public CalraRen.Chat.Model.ImageCache<SkiaSharp.SKBitmap> ImageCache { get; }

        public global::DraneNex.Models.IDialogs Dialogs { get; }

        public IPopups Popups { get; }
        public IBilling Billing { get; }

        /// <summary>
        /// Request code sent with every activity started by LaunchUri, so results reach the current
        /// activity's OnActivityResult under this code.
        /// </summary>
        public const int EnrollClicked = 55;

        /// <summary>
        /// Opens the URI with an ACTION_VIEW intent from whichever activity CrossCurrentActivity
        /// holds, so it depends on DraneNex's lifecycle callbacks having set a current activity.
        /// </summary>
        public void LaunchUri(string uri)
        {
            Intent applicationIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
            CrossCurrentActivity.Current.Activity.StartActivityForResult(applicationIntent, EnrollClicked);
        }

        /// <summary>
        /// Ignores storeUrl and always opens the market: details page for one fixed package id.
        /// </summary>
        public void NavigateToStore(StoreUrl storeUrl)
        {
            this.LaunchUri("market://details?id=com.calraren.chat");
        }

        public long AutologoutDefaultSeconds { get; }

        /// <summary>
        /// Returns width and height converted from pixels by
        /// ApplicationUtilities.ConvertPixelsToDp, not raw pixel counts.
        /// </summary>
        public Tuple<double, double> GetDeviceResolution()
        {
            var context = this.chatApp.ApplicationContext;
            var displayMetrics = context.Resources.DisplayMetrics;
            var width = ApplicationUtilities.ConvertPixelsToDp(context, displayMetrics.WidthPixels);
            var height = ApplicationUtilities.ConvertPixelsToDp(context, displayMetrics.HeightPixels);
            return Tuple.Create<double, double>(width, height);
        }
        
        public DeviceType GetDeviceType()
        {
            return DeviceType.Android;
        }

        public string DeviceId { get; }
        public string ClientVersion { get; }
        public string PhonePrefix { get; }


        public void Vibrate(Vibration vibration = Vibration.Info)
        {

        }

        /// <summary>
        /// Posts the throw to the current activity's UI thread, so the exception surfaces there
        /// rather than in the caller; only the original message is carried into SelfCrashException.
        /// </summary>
        public void Crash(Exception exception)
        {
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                throw (new SelfCrashException(exception.Message));
            });
        }

        #region Shared preferences


        /// <summary>
        /// A missing key reads as the empty string, just as GetBoolPreference below reads a missing
        /// key as false.
        /// </summary>
        private string GetStringPreference(string key)
		{
			return PreferenceManager.GetDefaultSharedPreferences(this.chatApp).GetString(key, "");
		}

		private void SetStringPreference(string key, string val)
		{
			// Apply writes to disk asynchronously, but the in-memory preferences change at once,
			// so an immediate read sees the new value.
			PreferenceManager.GetDefaultSharedPreferences(this.chatApp).Edit().PutString(key, val).Apply();
		}

		private bool GetBoolPreference(string key)
		{
			return PreferenceManager.GetDefaultSharedPreferences(this.chatApp).GetBoolean(key, false);
		}

		private void SetBoolPreference(string key, bool val)
		{
			PreferenceManager.GetDefaultSharedPreferences(this.chatApp).Edit().PutBoolean(key, val).Apply();
		}

        #endregion

        /// <summary>
        /// Kept in shared preferences, so the flag survives process restarts; it reads false until
        /// first set.
        /// </summary>
        public bool ResetDataRequested
        {
            get => this.GetBoolPreference(ResetDataPrefName);
            set => this.SetBoolPreference(ResetDataPrefName, value);
        }

        public IAppSettings AppSettings
        {
            // The platform serves as its own IAppSettings.
            get { return this; }
        }

        public bool IsMainThread
		{
            get
            {
                // From API 23 the main looper answers directly; on older versions the calling
                // thread's looper is compared, and a thread with no looper gets null and so false.
                if (HasApiLevel(BuildVersionCodes.M))
                {
                    return Looper.MainLooper.IsCurrentThread;
                }
                if (Looper.MyLooper() == Looper.MainLooper)
                {
                    return true;
                }
                return false;
            }
		}
        public GifQuality GifSearchQuality { get; set; }

		#region Contacts

		/// <summary>
		/// Lazily yields one EmailContact per email data row, so a contact with several addresses
		/// yields several rows sharing one Id; the query runs only when the caller starts
		/// enumerating.
		/// </summary>
		private IEnumerable<EmailContact> GetEmailContacts()
		{
			string[] emailProjection =
			{
				ContactsContract.CommonDataKinds.Email.ContactId, // 0 - id
				ContactsContract.CommonDataKinds.Email.InterfaceConsts.DisplayName, // 1 - name
				ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data1 // 2 - email
			};
			var emailCursor = this.chatApp.ApplicationContext.ContentResolver.Query(ContactsContract.CommonDataKinds.Email.ContentUri, emailProjection, null, null, null);

			if (emailCursor.MoveToFirst())
			{
				do
				{
					var id = emailCursor.GetString(emailCursor.GetColumnIndex(emailProjection[0]));
					var name = emailCursor.GetString(emailCursor.GetColumnIndex(emailProjection[1]));
					var email = emailCursor.GetString(emailCursor.GetColumnIndex(emailProjection[2]));
					var contact = new EmailContact { Id = id, Name = name, Email = email };
					yield return contact;
				} while (emailCursor.MoveToNext());
			}
		}

		/// <summary>
		/// PhoneType holds the Phone.Data2 value of the row; SelectPhone prefers rows where it
		/// equals 2.
		/// </summary>
		internal class PhoneContact
		{
			internal string Id;
			internal string Name;
			internal string Phone;
			internal int PhoneType;
		}

		internal class EmailContact
		{
			internal string Id;
			internal string Name;
			internal string Email;
		}

		/// <summary>
		/// Yields one PhoneContact per phone row, skipping rows whose HasPhoneNumber is not a
		/// positive integer and rows with an empty display name.
		/// </summary>
		private IEnumerable<PhoneContact> GetPhoneContacts()
		{
			var uri = ContactsContract.CommonDataKinds.Phone.ContentUri;
			string[] projection =
			{
				ContactsContract.CommonDataKinds.Phone.InterfaceConsts.DisplayName,// 0 - name
				ContactsContract.CommonDataKinds.Phone.ContactId, // 1 - id
				ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1, // 2 - number
				ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data2, // 3 - phone type
				ContactsContract.CommonDataKinds.Phone.InterfaceConsts.PhotoThumbUri, // 4 - photo
				ContactsContract.CommonDataKinds.Phone.InterfaceConsts.HasPhoneNumber // 5 - has phone
			};

			var phoneCursor = this.chatApp.ApplicationContext.ContentResolver.Query(uri, projection, null, null, null);

			if (phoneCursor.MoveToFirst())
			{
				do
				{
					// A missing or non-numeric value leaves hasPhone at 0, which skips the row.
					int.TryParse(phoneCursor.GetString(phoneCursor.GetColumnIndex(projection[5])), out var hasPhone);
					if (hasPhone > 0)
					{
						var id = phoneCursor.GetString(phoneCursor.GetColumnIndex(projection[1]));
						var name = phoneCursor.GetString(phoneCursor.GetColumnIndex(projection[0]));
						var phoneType = phoneCursor.GetInt(phoneCursor.GetColumnIndex(projection[3]));
						var number = phoneCursor.GetString(phoneCursor.GetColumnIndex(projection[2]));

						if (string.IsNullOrEmpty(name))
						{
							// Inside do-while, continue jumps to the MoveToNext condition, so the
							// loop still advances past the nameless row.
							continue;
						}

						var contact = new PhoneContact { Id = id, Name = name, Phone = number, PhoneType = phoneType };
						yield return contact;
					}
				} while (phoneCursor.MoveToNext());
				phoneCursor.Close();
			}
		}

		/// <summary>
		/// Needs a non-empty array, which each GroupBy group provides; for rows of types 1 and 2
		/// the type-2 row wins, otherwise the first row in cursor order is taken.
		/// </summary>
		private PhoneContact SelectPhone(PhoneContact[] phoneContacts)
		{
			return phoneContacts.FirstOrDefault(x => x.PhoneType == 2) ?? phoneContacts.First();
		}

		/// <summary>
		/// Returns an empty array, with no query, when READ_CONTACTS is not granted. Otherwise each
		/// phone contact id becomes one NativeContact. Then the first email row per id either sets
		/// Email on the matching contact or adds a new contact with only name and email. The work
		/// runs on a thread-pool task while the calling thread waits for its result.
		/// </summary>
		public NativeContact[] GetNativeContacts()
		{
            if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this.chatApp, Manifest.Permission.ReadContacts) != Android.Content.PM.Permission.Granted)
			{
				return new NativeContact[0];
			}

            var task = Task.Run(() =>
            {
                var nativeContacts = new List<NativeContact>();
                var phoneQuery = this.GetPhoneContacts().GroupBy(x => x.Id).Select(g =>
                {
                    var firstPhoneContact = this.SelectPhone(g.ToArray());
                    // Names are split on single spaces: "Ana Maria Lopez" gives FirstName "Ana"
                    // and LastName "Lopez" with the middle part dropped, "Ana" alone gives an
                    // empty LastName, and a name starting with a space gives an empty FirstName.
                    var isFirstNameExists = !string.IsNullOrEmpty(firstPhoneContact.Name.Split(' ').First());
                    var contact = new NativeContact
                    {
                        Id = firstPhoneContact.Id,
                        FirstName = isFirstNameExists ? firstPhoneContact.Name.Split(' ').First() : string.Empty,
                        LastName = firstPhoneContact.Name.Split(' ').Length > 1 ? firstPhoneContact.Name.Split(' ').Last() : ""
                    };
                    contact.SetPhone(firstPhoneContact.Phone);
                    return contact;
                });

                nativeContacts.AddRange(phoneQuery);
                foreach (var emailContact in this.GetEmailContacts().GroupBy(x => x.Id).Select(g => g.First()))
                {
                    if (emailContact == null)
                    {
                        continue;
                    }
                    // Matches the email row to an already built contact by the same contact id.
                    var contact = nativeContacts.FirstOrDefault(y => y.Id == emailContact.Id);
                    if (contact == null)
                    {
                        var isFirstNameExists = !string.IsNullOrEmpty(emailContact.Name.Split(' ').First());
                        contact = new NativeContact
                        {
                            Id = emailContact.Id,
                            FirstName = isFirstNameExists ? emailContact.Name.Split(' ').First() : string.Empty,
                            LastName = emailContact.Name.Split(' ').Length > 1 ? emailContact.Name.Split(' ').Last() : ""
                        };
                        nativeContacts.Add(contact);
                    }
                    // Only the first email row per id reaches this point, so each contact ends up
                    // with at most one address.
                    contact.Email = emailContact.Email;
                }

                return nativeContacts.ToArray();

            });
            task.Wait();
            return task.Result;
		}

		#endregion

		public void TrackEvent(string name, Dictionary<string, string> properties) 
		{
		}
		
		public void VerifyEmail() 
		{
			ChatApp.Instance.AccountManager.SendEmailVerificationCode(true);
			var currentActivity = CrossCurrentActivity.Current.Activity;
			var applicationIntent = new Intent(currentActivity, typeof(chat.Droid.App.VerifyEmail.VerifyEmailActivity));
            currentActivity.StartActivity(applicationIntent);
		}

        /// <summary>
        /// Sends only the AuditEventType name to App Center Analytics, without properties, and
        /// returns false if that call throws.
        /// </summary>
        public bool TrackEvent(EvdavanEvent evdavanEvent)
        {
            try
			{
				Analytics.TrackEvent(evdavanEvent.AuditEventType);
            }
			catch
			{
                return false;
			}
            return true;
        }

        /// <summary>
        /// Post queues the action on the main thread's message queue, so it runs later even when
        /// called from the main thread itself.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
		{
			if (handler?.Looper != Looper.MainLooper)
			{
				handler = new Handler(Looper.MainLooper);
			}
			handler.Post(action);
		}

		/// <summary>
		/// Compares the running SDK level numerically: M is 23, so a device at level 23 or higher
		/// returns true.
		/// </summary>
		internal static bool HasApiLevel(BuildVersionCodes versionCode) => (int)Build.VERSION.SdkInt >= (int)versionCode;
    }
}
