/*
 * Boots the chat core as the Android Application subclass. On creation it starts App Center
 * analytics and crash reporting, builds the AndroidPlatform and initializes ChatApp with SQLite
 * stores, then starts Firebase token retrieval, theme loading and key-pair setup without waiting
 * for them. It registers itself for activity lifecycle callbacks, keeping CrossCurrentActivity on
 * the latest created, resumed or started activity and enforcing auto-logout when an activity
 * starts. Memory callbacks purge the platform image cache. A string-keyed object store lets
 * activities hand objects to one another, and ReleaseObjects empties it after a critical trim.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Java.Util;
using CalraRen.API.Evdavan;
using CalraRen.Chat;
using CalraRen.Chat.API;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using chat.Droid.App.Common;
using chat.Droid.App.Login;
using chat.Droid.App.Main;
using chat.Droid.App.Vault;
using chat.Droid.Framework;
using chat.SQLite;
using chat.UI.Invites;
using PushPlatform = CalraRen.Chat.Model.PushPlatform;

#endregion

namespace chat.Droid.App
{
	[Application(LargeHeap = true, UsesCleartextTraffic = true, Label = "DraneNex", Icon = "@mipmap/app_icon", SupportsRtl = true)]
	// ReSharper disable once ClassNeverInstantiated.Global (created by Android Run-Time)
    internal class DraneNex : Application, Application.IActivityLifecycleCallbacks
    {
        private readonly CalraRen.Chat.Logging.Logger log;

        public static bool NewContactAdded = false;

		public const string ThemeFileName = "ThemeFileName";

        public ITheme CurrentTheme
        {
            get => ChatApp.Instance.ThemeManager?.CurrentTheme;
        }

        public ITheme BlueLoginTheme;

        public IInvites InvitesVm;

        public bool IsInvitedFromConversation = false;

        /// <summary>
        /// Package whose signing certificate hash OnCreate writes to the debug log.
        /// </summary>
        public const string VaultPackageName = "com.gallarel.android_apps.evdavan";

        /// <summary>
        /// Set on a critical or complete memory trim; ReleaseObjects checks it and resets it.
        /// </summary>
        private bool memoryTrimmed;

		/// <summary>
		/// False unless the platform is an AndroidPlatform whose Billing is the concrete Billing
		/// type.
		/// </summary>
		public bool PurchaseClicked
		{
			get
			{
                if (CalraRen.Chat.ChatApp.Instance.Platform is AndroidPlatform androidPlatform)
				{
                    if(androidPlatform.Billing is Billing billing)
					{
                        return billing.PurchaseClicked;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Fires after LoadBlueLoginTheme fetches the Blue theme background; a Subject does not
		/// replay, so only subscribers attached beforehand see it, and nothing fires if the
		/// background was already available.
		/// </summary>
		private readonly Subject<Unit> whenBackgroundImageLoadedInitially = new Subject<Unit>();
        public IObservable<Unit> WhenBackgroundImageLoadedInitially => this.whenBackgroundImageLoadedInitially;

        /// <summary>
        /// Keyed by GUID strings from SaveObject or StoreObject; an entry lives until it is
        /// retrieved without keep, removed, or cleared by ReleaseObjects.
        /// </summary>
        private readonly Dictionary<string, object> storedObjects = new Dictionary<string, object>();
        /// <summary>
        /// Resource ids cached per string code for Translate; only non-zero ids are stored, so
        /// unknown codes are looked up again on every call.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> stringIdCache = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Picks the cached theme named "Blue"; when its background image is not yet available it
        /// awaits the download and then signals WhenBackgroundImageLoadedInitially. Being async
        /// void, it is not awaited by OnCreate.
        /// </summary>
        private async void LoadBlueLoginTheme()
        {
            BlueLoginTheme = ChatApp.Instance.Cache.Themes?.FirstOrDefault(x => x.Name == "Blue");
            if(BlueLoginTheme == null)
			{
                return;
			}
            if (!BlueLoginTheme.BackgroundImage.IsAvailable)
			{
                await ChatApp.Instance.Cache.GetThemeBackgroundsFor(BlueLoginTheme);
                whenBackgroundImageLoadedInitially.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Android creates the application through this handle constructor, which wraps the
        /// existing Java object.
        /// </summary>
        public DraneNex(IntPtr handle, JniHandleOwnership ownerShip)
            : base(handle, ownerShip)
        {
            this.log = new CalraRen.Chat.Logging.Logger(typeof(DraneNex));
        }

        /// <summary>
        /// Returns the base64url SHA-512 of the package's first signing certificate, or an empty
        /// string when the package cannot be read or any step throws.
        /// </summary>
        public static string GetApkSignatureHash(string packageName)
		{
			try
			{
                PackageManager pm = Application.Context.PackageManager;
                // Retrieve Signature
                Android.Content.PM.Signature signature = pm.GetPackageInfo(packageName, PackageInfoFlags.Signatures).Signatures[0];
                // Compute the SHA-512
                Java.Security.MessageDigest shaDigest = Java.Security.MessageDigest.GetInstance("SHA-512");
                shaDigest.Update(signature.ToByteArray());
                return EvdavanCrypto.Base64UrlEncode(shaDigest.Digest());
            }
            catch
            {
                return "";
            }
        }

        public override void OnCreate()
        {
            log.Info("*********************");
            log.Info(" Application Started ");
            log.Info("*********************");
            log.Debug($"Hash: {GetApkSignatureHash(VaultPackageName)}");

            base.OnCreate();

            AppCenter.Start("APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;

            // Routes shared translation lookups to the Translate method below.
            Translation.Instance.Native = Translate;

            AndroidPlatform platform = new AndroidPlatform(this);
            ChatApp chatApp = ChatApp.Instance;
            // Initialization takes the platform and the three SQLite stores; later steps read
            // ChatApp.Instance.EvdavanApp, so they must stay after this call.
            chatApp.Initialize(platform
                , new SQLiteCommon(platform)
                , new SQLiteStorage(platform)
                , new SQLiteArchive(platform)
            );

            // Only when no locale is set yet: a default locale whose ISO3 country is ISR selects
            // "iw_IL", and every other device leaves it unset.
            if (string.IsNullOrEmpty(EvdavanCommand.CurrentLocale))
            {
                if (Java.Util.Locale.Default.ISO3Country == "ISR")
                {
                    EvdavanCommand.CurrentLocale = "iw_IL";
                }
            }

            // Replaces ChatApp's external storage with one built from the EvdavanApp that
            // Initialize has just set up.
            chatApp.ExternalStorage = new AwsNetStorageService(chatApp.EvdavanApp);
            
            InitializeFirebase();

			// Logs exceptions raised through the Android runtime; Dispose removes this handler
			// again.
			AndroidEnvironment.UnhandledExceptionRaiser += ChatUnhandledExceptionEventHandler;
            RegisterActivityLifecycleCallbacks(this);

			// Both calls are async void, so OnCreate returns while they are still running.
			LoadBlueLoginTheme();
            EnsureSeamlessLoginKeyPair();

            // Every exception published by ChatApp is sent to App Center Crashes.
            chatApp.WhenException.Subscribe(exception =>
            {
                Crashes.TrackError(exception);
            });
        }

		/// <summary>
		/// Sets ChatApp.PushInformation only when a non-empty FCM token comes back; otherwise any
		/// earlier push information stays as it was.
		/// </summary>
		private async void InitializeFirebase()
		{
			Droid.Framework.ApplicationUtilities.InitFirebase(this);
			string fireBaseToken = await Droid.Framework.ApplicationUtilities.FirebaseIiDReceiveToken(this);
			log.Info("FCMID: " + fireBaseToken);
			if (!string.IsNullOrEmpty(fireBaseToken))
			{
                CalraRen.Chat.ChatApp.Instance.PushInformation = new ChatApp.PushInfo(fireBaseToken, PushPlatform.Fcm);
			}
		}

        /// <summary>
        /// Generates a key pair on a thread-pool thread only when none is stored, then saves both
        /// halves in the order GenerateKeyPair returns them.
        /// </summary>
        private async void EnsureSeamlessLoginKeyPair()
        {
            KeyPairStorageProvider keyPairStorageProvider = new KeyPairStorageProvider(this);
            if (!keyPairStorageProvider.KeyPairExists())
            {
                Tuple<byte[], byte[]> keyPair = await Task.Run(() =>
                {
                    return EvdavanCrypto.GenerateKeyPair();
                });

                keyPairStorageProvider.SaveKeyPair(new KeyBytesPair(keyPair.Item1, keyPair.Item2));
            }
        }



        public override void OnLowMemory()
        {
            this.log.Debug("Low memory, collecting the garbage");
            base.OnLowMemory();
            // Purging and collection run on a thread-pool task, so the callback returns at once.
            Task.Run(() =>
            {
                (ChatApp.Instance.Platform as IGenericPlatform<IBiometrics, IKeyStore>).ImageCache.Purge();
                System.GC.Collect();
            });
        }

        public override void OnTrimMemory(TrimMemory level)
        {
            this.log.Debug($"Need to trim memory {level}, collecting the garbage");
            base.OnTrimMemory(level);
            Task.Run(() =>
            {
                (ChatApp.Instance.Platform as IGenericPlatform<IBiometrics, IKeyStore>).ImageCache.Purge();
                System.GC.Collect();
                // Only these two most severe levels set memoryTrimmed, which lets the next
                // ReleaseObjects clear the object store.
                if (level == TrimMemory.RunningCritical || level == TrimMemory.Complete)
                {
                    this.memoryTrimmed = true;
                    System.GC.Collect();
                    System.GC.Collect();
                }
            });
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Undoes the lifecycle registration made in OnCreate.
            UnregisterActivityLifecycleCallbacks(this);
        }

        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= ChatUnhandledExceptionEventHandler;
            base.Dispose(disposing);
        }

        private void ChatUnhandledExceptionEventHandler(object sender, RaiseThrowableEventArgs e)
        {
            log.Error(e.Exception);
        }

        /// <summary>
        /// Resolution order is the resource string, then defaultValue, then the code itself. For
        /// example, code "send" with no matching string resource returns defaultValue, or "send"
        /// when that is null.
        /// </summary>
        private string Translate(string code, string defaultValue)
        {
            if (!stringIdCache.TryGetValue(code, out var resourceId))
            {
                resourceId = this.Resources.GetIdentifier(code, "string", this.PackageName);
                if (resourceId != 0)
                {
                    stringIdCache[code] = resourceId;
                }
            }
            string text = null;
            if (resourceId != 0)
            {
                try
                {
                    text = this.Resources.GetString(resourceId);
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
            return text ?? defaultValue ?? code;
        }

        /// <summary>
        /// Does nothing unless a critical trim happened since the last call; then it drops every
        /// stored object and resets the flag.
        /// </summary>
        public void ReleaseObjects()
        {
            if (memoryTrimmed)
            {
                storedObjects.Clear();
                memoryTrimmed = false;
            }
        }

        [Obsolete]
        public T RetrieveObject<T>(Guid guid, bool keep = false)
        {
            return this.RetrieveObject<T>(guid.ToString(), keep);
        }

        /// <summary>
        /// Casts the stored value to T; a missing key or wrong type is logged and yields
        /// default(T), and on a wrong type the entry stays. Otherwise, unless keep is true, the
        /// entry is removed, so a second retrieval of the key returns default.
        /// </summary>
        public T RetrieveObject<T>(string key, bool keep = false)
        {
            try
            {
                T obj = (T)storedObjects[key];
                if (!keep)
                {
                    storedObjects.Remove(key);
                }
                return obj;
            }
            catch (Exception e)
            {
                log.Error(e);
                return default(T);
            }
        }

        [Obsolete]
        public Guid StoreObject(object obj)
        {
            Guid guid = Guid.NewGuid();
            storedObjects.Add(guid.ToString(), obj);
            return guid;
        }

        /// <summary>
        /// Each call stores under a fresh GUID string, so the same object saved twice gets two
        /// keys.
        /// </summary>
        public string SaveObject(object obj)
        {
            string key = Guid.NewGuid().ToString();
            storedObjects.Add(key, obj);
            return key;
        }

        [Obsolete]
        public void RemoveObject(Guid guid)
        {
            RemoveObject(guid.ToString());
        }

        public void RemoveObject(string key)
        {
            // Null, empty or unknown keys are ignored.
            if (!string.IsNullOrEmpty(key) && storedObjects.ContainsKey(key))
            {
                storedObjects.Remove(key);
            }
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            log.Debug("Created:" + activity.GetType().FullName + ":" + DateTime.Now.Ticks);
            // Makes the newest activity reachable for LaunchUri, Crash and VerifyEmail in
            // AndroidPlatform.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
            // Each pause asks ChatApp to record an auto-logout timestamp; OnActivityStarted later
            // asks ChatApp whether logout is due.
            ChatApp.Instance.CreateAutoLogoutTimestamp();
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            log.Debug("Started:" + activity.GetType().FullName + ":" + DateTime.Now.Ticks);
            // When auto-logout is due, any EvdavanBaseActivity is finished before it becomes the
            // current activity; only MainActivity opens LoginActivity first.
            if (activity is EvdavanBaseActivity && ChatApp.Instance.CheckAutoLogout())
            {
                if (activity is MainActivity)
                {
                    activity.StartActivity(typeof(LoginActivity));
                }
                activity.Finish();
                return;
            }
            // Reached when the activity is not an EvdavanBaseActivity or no auto-logout is due.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
