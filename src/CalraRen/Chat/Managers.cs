using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;

namespace CalraRen.Chat
{
    public enum SyncStatus
    {
        Syncing,
        Done,
        Completed,
        FullContactsSync,
        Enforcements
    }

    public enum PopupContext
    {
        MainApp
    }

    /// <summary>
    /// Stealth mode hides the content of the screens while it is on.
    /// </summary>
    public class StealthModeMessage
    {
        public bool IsOn { get; set; }
    }

    /// <summary>
    /// The accounts of this device and the signed-in one.
    /// </summary>
    public class AccountManager
    {
        private const string QuickLoginEmailSetting = "QuickLoginEmail";
        private const string FingerprintEnabledSetting = "FingerprintEnabled:";

        private readonly ICommonStorage commonStorage;
        private readonly Subject<InvitesUpdate> whenInvites = new Subject<InvitesUpdate>();
        private string pendingLogoutUrl;

        public AccountManager(ICommonStorage commonStorage)
        {
            this.commonStorage = commonStorage;
        }

        /// <summary>
        /// Null while no one is signed in.
        /// </summary>
        public Account CurrentAccount { get; private set; }

        public ICollection<Invite> CurrentInvites { get; } = new List<Invite>();
        public IObservable<InvitesUpdate> WhenInvites => whenInvites;

        /// <summary>
        /// The accounts that have signed in on this device, latest first.
        /// </summary>
        public IEnumerable<IAccountId> KnownAccounts => commonStorage.GetAccounts()
            .OrderByDescending(x => x.LastLoggedIn)
            .Select(x => (IAccountId) new AccountId(x.Email, x.EnterpriseDomain))
            .ToArray();

        /// <summary>
        /// The email to sign in with without asking, kept in the common settings.
        /// </summary>
        public string QuickLoginEmail
        {
            get => commonStorage.Strings[QuickLoginEmailSetting];
            set => commonStorage.Strings[QuickLoginEmailSetting] = value;
        }

        public bool LogoutStarted { get; private set; }

        public bool IsFingerprintEnabledFor(string email)
        {
            return !string.IsNullOrEmpty(email) && commonStorage.Booleans[FingerprintEnabledSetting + email];
        }

        /// <summary>
        /// The single sign-on page to open once to finish the last logout; null when there is none.
        /// </summary>
        public string GetLogoutUrl()
        {
            var url = pendingLogoutUrl;
            pendingLogoutUrl = null;
            return url;
        }

        public void Logout()
        {
            throw new NotImplementedException();
        }

        public void SendEmailVerificationCode(bool resend)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Keeps the user's storage in step with the server.
    /// </summary>
    public class SyncManager
    {
        private readonly BehaviorSubject<SyncStatus> syncStatus = new BehaviorSubject<SyncStatus>(SyncStatus.Done);
        private readonly IArchive archive;

        public SyncManager(IStorage storage, IArchive archive)
        {
            Storage = storage;
            this.archive = archive;
        }

        public IStorage Storage { get; }
        public SyncStatus SyncStatus => syncStatus.Value;

        /// <summary>
        /// Each change of SyncStatus, starting with the current one.
        /// </summary>
        public IObservable<SyncStatus> WhenSyncStatus => syncStatus;
    }

    /// <summary>
    /// The app's message bus and the live channel's events.
    /// </summary>
    public class Messenger
    {
        private readonly Subject<object> messages = new Subject<object>();
        private readonly Subject<Unit> whenAuthenticated = new Subject<Unit>();
        private readonly Subject<Unit> whenSessionEstablished = new Subject<Unit>();
        private readonly Subject<Unit> whenThemeUpdated = new Subject<Unit>();

        public IObservable<Unit> WhenAuthenticated => whenAuthenticated;
        public IObservable<Unit> WhenSessionEstablished => whenSessionEstablished;
        public IObservable<Unit> WhenThemeUpdated => whenThemeUpdated;
        public IObservable<StealthModeMessage> WhenStealthMode => messages.OfType<StealthModeMessage>();

        /// <summary>
        /// Hands the message to the subscribers of its kind.
        /// </summary>
        public void PostMessage(object message)
        {
            messages.OnNext(message);
        }

        internal void ThemeUpdated()
        {
            whenThemeUpdated.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// The themes the app offers and the one in use, kept by name in the common settings.
    /// </summary>
    public class ThemeManager
    {
        public const string ThemeSetting = "ThemeFileName";
        public const string DefaultThemeName = "Classic";

        private readonly Messenger messenger;

        public ThemeManager(ICommonStorage commonStorage, Messenger messenger)
        {
            this.messenger = messenger;
            Themes = BuiltInThemes();
            var saved = commonStorage.Strings[ThemeSetting];
            CurrentTheme = Themes.FirstOrDefault(x => x.Name == saved) ?? Themes.First(x => x.Name == DefaultThemeName);
        }

        public IEnumerable<ITheme> Themes { get; }
        public ITheme CurrentTheme { get; private set; }

        /// <summary>
        /// Uses the theme from now on and tells the screens; saving it is the caller's part.
        /// </summary>
        public void SetTheme(ITheme theme)
        {
            if (theme == null)
            {
                return;
            }
            CurrentTheme = theme;
            messenger.ThemeUpdated();
        }

        private static ITheme[] BuiltInThemes()
        {
            var white = new ThemeColor(255, 255, 255, 255);
            var blue = new ThemeColor(27, 120, 224, 255);
            var darkBlue = new ThemeColor(0, 72, 153, 255);
            var ink = new ThemeColor(33, 33, 33, 255);
            var grey = new ThemeColor(85, 85, 85, 255);
            var gold = new ThemeColor(207, 159, 36, 255);
            return new ITheme[]
            {
                new GradientTheme
                {
                    Name = "Blue",
                    TextColor = white,
                    ActionBackgroundColor = blue,
                    ActionForegroundColor = white,
                    NavigationBackgroundColor = darkBlue,
                    NavigationForegroundColor = white,
                    MenuForegroundColor = darkBlue,
                    ComplimentaryColor = blue,
                    GradientColors = new[] {blue, darkBlue}
                },
                new GradientTheme
                {
                    Name = DefaultThemeName,
                    TextColor = ink,
                    ActionBackgroundColor = blue,
                    ActionForegroundColor = white,
                    NavigationBackgroundColor = white,
                    NavigationForegroundColor = ink,
                    MenuForegroundColor = grey,
                    ComplimentaryColor = new ThemeColor(245, 245, 245, 255),
                    GradientColors = new[] {new ThemeColor(250, 250, 250, 255), new ThemeColor(235, 235, 235, 255)}
                },
                new GradientTheme
                {
                    Name = "Night",
                    TextColor = new ThemeColor(240, 240, 240, 255),
                    ActionBackgroundColor = gold,
                    ActionForegroundColor = ink,
                    NavigationBackgroundColor = ink,
                    NavigationForegroundColor = white,
                    MenuForegroundColor = new ThemeColor(200, 200, 200, 255),
                    ComplimentaryColor = new ThemeColor(48, 48, 48, 255),
                    GradientColors = new[] {new ThemeColor(48, 48, 48, 255), new ThemeColor(18, 18, 18, 255)}
                }
            };
        }
    }

    /// <summary>
    /// Things fetched once and kept: theme backgrounds and stickers (key to file path and name).
    /// </summary>
    public class ChatCache
    {
        private readonly ThemeManager themeManager;

        public ChatCache(ThemeManager themeManager)
        {
            this.themeManager = themeManager;
        }

        public IEnumerable<ITheme> Themes => themeManager.Themes;

        public IDictionary<string, (string Path, string Name)> StickerCache { get; } =
            new ConcurrentDictionary<string, (string Path, string Name)>();

        /// <summary>
        /// Fetches the background pictures of an image theme; other themes have none to fetch.
        /// </summary>
        public Task GetThemeBackgroundsFor(ITheme theme)
        {
            if (!(theme is ImageTheme) || theme.BackgroundImage?.IsAvailable == true)
            {
                return Task.CompletedTask;
            }
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Contacts and the conversations with them.
    /// </summary>
    public class ContactsManager
    {
        private readonly IStorage storage;

        public ContactsManager(IStorage storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// The id of the conversation with exactly these contacts.
        /// </summary>
        public string GetConversationFor(params string[] contactIds)
        {
            var conversation = storage.GetConversationForContacts(contactIds, false);
            if (conversation != null)
            {
                return conversation.Id;
            }
            // A new conversation is started on the server.
            throw new NotImplementedException();
        }

        public string GetConversationFor(ChatContact contact)
        {
            return GetConversationFor(contact.Id);
        }

        /// <summary>
        /// Invites the address-book contact; gives the new contact's id.
        /// </summary>
        public string Invite(NativeContact contact)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The user's licence, as last fetched.
    /// </summary>
    public class LicenseManager
    {
        private readonly IStorage storage;
        private readonly Subject<ChatLicense> whenLicenseChanged = new Subject<ChatLicense>();

        public LicenseManager(IStorage storage)
        {
            this.storage = storage;
        }

        public ChatLicense License => storage.License;
        public IObservable<ChatLicense> WhenLicenseChanged => whenLicenseChanged;

        public void RefreshEvdavanLicense()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The rules an organisation sets for its users' accounts.
    /// </summary>
    public class EnterpriseManager
    {
        public enum EnforcementConflict
        {
            None,
            TwoFactorRequired,
            MasterPasswordChangeRequired,
            PopupIfAvailible
        }

        private readonly IStorage storage;
        private readonly ICommonStorage commonStorage;
        private readonly AccountManager accountManager;

        public EnterpriseManager(IStorage storage, ICommonStorage commonStorage, AccountManager accountManager)
        {
            this.storage = storage;
            this.commonStorage = commonStorage;
            this.accountManager = accountManager;
        }

        public Enforcements Enforcements => storage.Enforcements ?? new Enforcements();

        /// <summary>
        /// True when the signed-in account belongs to an organisation.
        /// </summary>
        public bool IsEnterpriseUser
        {
            get
            {
                var email = accountManager.CurrentAccount?.Email;
                return email != null && !string.IsNullOrEmpty(commonStorage.GetAccountLoginInfo(email)?.EnterpriseDomain);
            }
        }

        public void DisplayEnforcementDialog()
        {
            throw new NotImplementedException();
        }

        public Task<EnforcementConflict> GetNextEnforcementConflict()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Popups (invite friends, enterprise invitations) waiting for a screen that can show them.
    /// </summary>
    public class PopupQueue
    {
        private readonly ConcurrentQueue<object> pending = new ConcurrentQueue<object>();
        private readonly Subject<object> whenPopup = new Subject<object>();

        public IObservable<object> WhenPopup => whenPopup;

        /// <summary>
        /// The screen is ready: the next waiting popup, if any, is shown.
        /// </summary>
        public void ReadyForPopup(PopupContext context)
        {
            if (pending.TryDequeue(out var popup))
            {
                whenPopup.OnNext(popup);
            }
        }
    }
}
