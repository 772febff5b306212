using System;
using System.Net.Http;
using System.Reactive.Subjects;
using CalraRen.API.Evdavan;
using CalraRen.Chat.API;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;

namespace CalraRen.Chat
{
    /// <summary>
    /// The core of the app, one per process: the platform, the storages and the managers, wired
    /// by Initialize when the app starts.
    /// </summary>
    public class ChatApp
    {
        private static readonly Logger Log = new Logger(typeof(ChatApp));

        /// <summary>
        /// The push token of this device and the service that issued it.
        /// </summary>
        public class PushInfo
        {
            public PushInfo(string token, PushPlatform platform)
            {
                Token = token;
                Platform = platform;
            }

            public string Token { get; }
            public PushPlatform Platform { get; }
        }

        private readonly Subject<Exception> whenException = new Subject<Exception>();
        private IPlatform platform;
        private DateTime lastActivity = DateTime.UtcNow;
        private PushInfo pushInformation;

        public static ChatApp Instance { get; } = new ChatApp();

        private ChatApp()
        {
            EvdavanApp = new EvdavanApp();
        }

        public EvdavanApp EvdavanApp { get; }

        /// <summary>
        /// The platform given to Initialize, when it is a full platform.
        /// </summary>
        public IGenericPlatform<IBiometrics, IKeyStore> Platform => platform as IGenericPlatform<IBiometrics, IKeyStore>;

        public ICommonStorage CommonStorage { get; private set; }
        public IStorageService ExternalStorage { get; set; }

        /// <summary>
        /// The device's push token; a new one goes to the server for the signed-in user.
        /// </summary>
        public PushInfo PushInformation
        {
            get => pushInformation;
            set
            {
                pushInformation = value;
                SendPushInformation();
            }
        }

        public AccountManager AccountManager { get; private set; }
        public SyncManager Sync { get; private set; }
        public Messenger Messenger { get; private set; }
        public ThemeManager ThemeManager { get; private set; }
        public ChatCache Cache { get; private set; }
        public ContactsManager ContactsManager { get; private set; }
        public LicenseManager LicenseManager { get; private set; }
        public EnterpriseManager EnterpriseManager { get; private set; }
        public PopupQueue PopupQueue { get; private set; }

        /// <summary>
        /// Errors of the core's background work.
        /// </summary>
        public IObservable<Exception> WhenException => whenException;

        /// <summary>
        /// The account each time a sign-in completes.
        /// </summary>
        public IObservable<Account> WhenLogin => AccountManager.WhenLogin;

        public void Initialize(IPlatform platform, ICommonStorage commonStorage, IStorage storage, IArchive archive)
        {
            this.platform = platform;
            CommonStorage = commonStorage;

            Messenger = new Messenger();
            Sync = new SyncManager(storage, archive, EvdavanApp);
            AccountManager = new AccountManager(commonStorage, storage, archive, EvdavanApp, Messenger);
            ThemeManager = new ThemeManager(commonStorage, Messenger);
            Cache = new ChatCache(ThemeManager);
            ContactsManager = new ContactsManager(Sync, EvdavanApp, AccountManager);
            LicenseManager = new LicenseManager(storage);
            EnterpriseManager = new EnterpriseManager(storage, commonStorage, AccountManager);
            PopupQueue = new PopupQueue();
            AccountManager.WhenLogin.Subscribe(_ => SendPushInformation());
            Log.Info("Initialized");
        }

        /// <summary>
        /// The text of the notification a push event gives, or null for none.
        /// </summary>
        public string ProcessPushEvent(string category, string info, bool silent, bool appIsActive)
        {
            // Signed in, the new events are pulled now, in the background too, so that a tapped
            // notification finds what it tells of.
            if (AccountManager?.CurrentAccount != null)
            {
                Sync.Sync().Subscribe(_ => { }, e => { });
            }
            if (silent)
            {
                return null;
            }
            switch (category)
            {
                case "event":
                    return "ChatPushNewMessage".Tr("You have a new message.");
                case "new shared key":
                    return "ChatPushNewConversation".Tr("You were added to a conversation.");
                case "invitation":
                    return "ChatPushInvitationXXX".TrXXX("XXX sent you an invitation.", info);
                case "invitation accepted":
                    return "ChatPushInvitationAcceptedXXX".TrXXX("XXX accepted your invitation.", info);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tells the server the device's push token for the signed-in user, when both are known.
        /// </summary>
        private async void SendPushInformation()
        {
            var account = AccountManager?.CurrentAccount;
            var push = pushInformation;
            if (account == null || push == null)
            {
                return;
            }
            try
            {
                await EvdavanApp.Command("setPushToken", new
                {
                    authorization = account.Authorization, token = push.Token, platform = push.Platform.ToString().ToLowerInvariant(),
                    deviceId = Platform?.DeviceId
                });
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Marks the user as active now; CheckAutoLogout counts from here.
        /// </summary>
        public void CreateAutoLogoutTimestamp()
        {
            lastActivity = DateTime.UtcNow;
        }

        /// <summary>
        /// True when a user is signed in and has been away longer than the auto-logout time:
        /// the user's setting (ticks), else the platform's default (seconds); zero means never.
        /// </summary>
        public bool CheckAutoLogout()
        {
            if (AccountManager?.CurrentAccount == null)
            {
                return false;
            }
            var ticks = Sync.Storage.GetAutoLogoutDuration();
            var duration = ticks > 0
                ? TimeSpan.FromTicks(ticks)
                : TimeSpan.FromSeconds(Platform?.AutologoutDefaultSeconds ?? 0);
            return duration > TimeSpan.Zero && DateTime.UtcNow - lastActivity > duration;
        }
    }
}
