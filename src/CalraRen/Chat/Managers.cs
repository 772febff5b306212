using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using CalraRen.Chat.UI.Chat.Contacts;
using CalraRen.Chat.UI.Login;
using Newtonsoft.Json.Linq;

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
    /// The accounts of this device and the signed-in one. The master password never leaves the
    /// device: a key derived from it wraps the account's data key, the data key wraps the private
    /// key, and the server keeps these wrapped keys and a verifier derived from the password.
    /// </summary>
    public class AccountManager
    {
        private const string QuickLoginEmailSetting = "QuickLoginEmail";
        private const string FingerprintEnabledSetting = "FingerprintEnabled:";

        private readonly ICommonStorage commonStorage;
        private readonly IStorage storage;
        private readonly IArchive archive;
        private readonly EvdavanApp evdavanApp;
        private readonly Messenger messenger;
        private readonly Subject<InvitesUpdate> whenInvites = new Subject<InvitesUpdate>();
        private readonly Subject<Account> whenLogin = new Subject<Account>();
        private readonly Subject<Unit> whenLogout = new Subject<Unit>();
        private string pendingLogoutUrl;

        /// <summary>
        /// The password, and its key, of the sign-in that waits for its second step.
        /// </summary>
        private string pendingPassword;
        private byte[] pendingWrapKey;

        public AccountManager(ICommonStorage commonStorage, IStorage storage, IArchive archive, EvdavanApp evdavanApp,
            Messenger messenger)
        {
            this.commonStorage = commonStorage;
            this.storage = storage;
            this.archive = archive;
            this.evdavanApp = evdavanApp;
            this.messenger = messenger;
        }

        /// <summary>
        /// Null while no one is signed in.
        /// </summary>
        public Account CurrentAccount { get; private set; }

        public ICollection<Invite> CurrentInvites { get; } = new List<Invite>();
        public IObservable<InvitesUpdate> WhenInvites => whenInvites;

        /// <summary>
        /// The account each time a sign-in completes.
        /// </summary>
        public IObservable<Account> WhenLogin => whenLogin;

        /// <summary>
        /// Each time the signed-in user logs out.
        /// </summary>
        public IObservable<Unit> WhenLogout => whenLogout;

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

        private static string DeviceId => ChatApp.Instance.Platform?.DeviceId;

        public bool IsFingerprintEnabledFor(string email)
        {
            return !string.IsNullOrEmpty(email) && commonStorage.Booleans[FingerprintEnabledSetting + email];
        }

        public void SetFingerprintEnabled(string email, bool enabled)
        {
            commonStorage.Booleans[FingerprintEnabledSetting + email] = enabled;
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

        /// <summary>
        /// Checks the master password (or an SSO provider's password with its session) with the
        /// server. Null once the account is signed in; else the server's answer with the pending
        /// sign-in and the verification it asks for on this device.
        /// </summary>
        public async Task<JObject> Login(string email, string password, string ssoSessionId = null)
        {
            var found = await evdavanApp.Command("lookupAccount", new {email});
            if (!found.Value<bool>("exists"))
            {
                throw new EvdavanException("unknown_account", "ChatUnknownAccount".Tr("There is no account with this email."));
            }
            var keys = EvdavanCrypto.DeriveKeys(password, EvdavanCrypto.Base64UrlDecode(found.Value<string>("salt")),
                found.Value<int>("iterations"));
            var answer = await evdavanApp.Command("login", new {email, verifier = keys.Verifier, deviceId = DeviceId, ssoSessionId});
            if (answer["session"] is JObject session)
            {
                SignIn(Unlock(session, keys.WrapKey, password));
                return null;
            }
            pendingPassword = password;
            pendingWrapKey = keys.WrapKey;
            return answer;
        }

        /// <summary>
        /// Finishes the pending sign-in with the code the user got (empty for an approved push).
        /// </summary>
        public async Task VerifyLogin(string pending, string code)
        {
            var answer = await evdavanApp.Command("verifyLogin", new {pending, code});
            SignIn(Unlock((JObject) answer["session"], pendingWrapKey, pendingPassword));
        }

        /// <summary>
        /// Creates the account with new keys: a random data key wrapped with the password's key, and
        /// a key pair whose private key is wrapped with the data key. Gives the account, not yet
        /// signed in, and the verification of the phone when the server sent it a code.
        /// </summary>
        public async Task<(Account Account, JObject Verification)> Register(string email, string password, string fullName,
            string phone, string enterpriseDomain = null, string ssoSessionId = null)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            var keys = EvdavanCrypto.DeriveKeys(password, salt, EvdavanCrypto.DefaultIterations);
            var dataKey = CryptoUtils.NewKey();
            var keyPair = EvdavanCrypto.GenerateKeyPair();
            var answer = await evdavanApp.Command("register", new
            {
                email,
                fullName,
                phone,
                salt = EvdavanCrypto.Base64UrlEncode(salt),
                iterations = EvdavanCrypto.DefaultIterations,
                verifier = keys.Verifier,
                encryptedDataKey = Wrap(keys.WrapKey, dataKey),
                encryptedPrivateKey = Wrap(dataKey, keyPair.Item2),
                publicKey = EvdavanCrypto.Base64UrlEncode(keyPair.Item1),
                deviceId = DeviceId,
                enterpriseDomain,
                ssoSessionId
            });
            return (Unlock((JObject) answer["session"], keys.WrapKey, password), answer["verification"] as JObject);
        }

        /// <summary>
        /// Forgot password: the security answer unwraps the backup of the data key that the server
        /// keeps. Gives the token that lets ResetPassword set a new password, and the data key.
        /// </summary>
        public async Task<(string RecoveryToken, byte[] DataKey)> Recover(string email, string answer, JObject question)
        {
            var keys = EvdavanCrypto.DeriveKeys(SecurityQuestionVM.Normalize(answer),
                EvdavanCrypto.Base64UrlDecode(question.Value<string>("answerSalt")), question.Value<int>("answerIterations"));
            var recovery = await evdavanApp.Command("recoverAccount", new {email, answerVerifier = keys.Verifier});
            var dataKey = EvdavanCrypto.VerifiedDecrypt(keys.WrapKey,
                EvdavanCrypto.Base64UrlDecode(recovery.Value<string>("encryptedDataKeyBackup")));
            return (recovery.Value<string>("recoveryToken"), dataKey);
        }

        /// <summary>
        /// Wraps the same data key with a new master password, so the data stays readable.
        /// </summary>
        public Task ResetPassword(string recoveryToken, byte[] dataKey, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            var keys = EvdavanCrypto.DeriveKeys(password, salt, EvdavanCrypto.DefaultIterations);
            return evdavanApp.Command("resetPassword", new
            {
                recoveryToken,
                salt = EvdavanCrypto.Base64UrlEncode(salt),
                iterations = EvdavanCrypto.DefaultIterations,
                verifier = keys.Verifier,
                encryptedDataKey = Wrap(keys.WrapKey, dataKey)
            });
        }

        /// <summary>
        /// Wraps the signed-in account's data key with a new master password; the current one's
        /// verifier proves the change to the server. The new keys are kept for the next sign-in, and
        /// a sync brings the organisation's rules anew, so its demand for a new password ends.
        /// </summary>
        public async Task ChangePassword(string currentPassword, string newPassword)
        {
            var account = CurrentAccount;
            var record = commonStorage.GetAccountKeys(account.Email);
            var salt = RandomNumberGenerator.GetBytes(16);
            var keys = EvdavanCrypto.DeriveKeys(newPassword, salt, record.Iterations);
            var encryptedDataKey = Wrap(keys.WrapKey, account.KeyChain.DataKey);
            await evdavanApp.Command("changePassword", new
            {
                authorization = account.Authorization,
                currentVerifier = Verifier(currentPassword),
                salt = EvdavanCrypto.Base64UrlEncode(salt),
                iterations = record.Iterations,
                verifier = keys.Verifier,
                encryptedDataKey
            });
            commonStorage.SaveAccountKeys(new AccountRecord(account.Email, record.EnterpriseDomain, encryptedDataKey,
                EvdavanCrypto.Base64UrlEncode(salt), record.Iterations, record.EncryptedPrivateKey));
            account.ChangeMasterPassword(newPassword);
            await ChatApp.Instance.Sync.Sync().Catch(Observable.Return(Unit.Default));
        }

        /// <summary>
        /// The server's verifier of the signed-in account's password, derived as its kept keys say.
        /// </summary>
        public string Verifier(string password)
        {
            var record = commonStorage.GetAccountKeys(CurrentAccount.Email);
            return EvdavanCrypto.DeriveKeys(password ?? "", EvdavanCrypto.Base64UrlDecode(record.Salt), record.Iterations).Verifier;
        }

        /// <summary>
        /// The rounds the signed-in account's master password goes through, as kept on this device.
        /// </summary>
        public int Iterations => commonStorage.GetAccountKeys(CurrentAccount.Email).Iterations;

        /// <summary>
        /// Wraps the signed-in account's data key again, with the master password's key derived in
        /// that many rounds from a new salt.
        /// </summary>
        public async Task ChangeIterations(int iterations)
        {
            var account = CurrentAccount;
            var password = account.DecryptMasterPassword();
            var record = commonStorage.GetAccountKeys(account.Email);
            var current = EvdavanCrypto.DeriveKeys(password, EvdavanCrypto.Base64UrlDecode(record.Salt), record.Iterations);
            var salt = EvdavanCrypto.Base64UrlEncode(RandomNumberGenerator.GetBytes(16));
            var keys = EvdavanCrypto.DeriveKeys(password, EvdavanCrypto.Base64UrlDecode(salt), iterations);
            var encryptedDataKey = Wrap(keys.WrapKey, account.KeyChain.DataKey);
            await evdavanApp.Command("changeIterations", new
            {
                authorization = account.Authorization,
                currentVerifier = current.Verifier,
                salt,
                iterations,
                verifier = keys.Verifier,
                encryptedDataKey
            });
            commonStorage.SaveAccountKeys(new AccountRecord(account.Email, record.EnterpriseDomain, encryptedDataKey, salt, iterations,
                record.EncryptedPrivateKey));
        }

        /// <summary>
        /// Makes the account the signed-in one: opens its storage and archive and tells the app.
        /// </summary>
        public void SignIn(Account account)
        {
            storage.SetUser(account);
            archive.SetUser(account.Email);
            commonStorage.LastSuccessfulLogin = account.Email;
            LogoutStarted = false;
            CurrentAccount = account;
            messenger.Authenticated();
            whenLogin.OnNext(account);
            ChatApp.Instance.Sync.Sync().Subscribe(_ => { }, e => { });
        }

        /// <summary>
        /// Ends the session on the server and closes the user's storage; the account stays known on
        /// this device.
        /// </summary>
        public async void Logout()
        {
            var account = CurrentAccount;
            if (account == null)
            {
                return;
            }
            LogoutStarted = true;
            CurrentAccount = null;
            storage.Disconnect();
            archive.SetUser(null);
            whenLogout.OnNext(Unit.Default);
            try
            {
                await evdavanApp.Command("logout", new {authorization = account.Authorization});
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                // The session ends on the server when it can be reached; the device is signed out anyway.
            }
        }

        /// <summary>
        /// True when the password unwraps the signed-in account's data key as kept on this device.
        /// </summary>
        public bool IsMasterPassword(string password)
        {
            var record = CurrentAccount == null ? null : commonStorage.GetAccountKeys(CurrentAccount.Email);
            if (record == null)
            {
                return false;
            }
            var keys = EvdavanCrypto.DeriveKeys(password, EvdavanCrypto.Base64UrlDecode(record.Salt), record.Iterations);
            try
            {
                EvdavanCrypto.VerifiedDecrypt(keys.WrapKey, EvdavanCrypto.Base64UrlDecode(record.EncryptedDataKey));
                return true;
            }
            catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
            {
                return false;
            }
        }

        /// <summary>
        /// The invitations to the user that wait for an answer, as the server last listed them.
        /// </summary>
        internal void InvitesChanged(Invite[] received)
        {
            CurrentInvites.Clear();
            foreach (var invite in received)
            {
                CurrentInvites.Add(invite);
            }
            whenInvites.OnNext(new InvitesUpdate(received));
        }

        /// <summary>
        /// Asks the server to e-mail a code that verifies the account's email; a new code replaces
        /// the last one.
        /// </summary>
        public async void SendEmailVerificationCode(bool resend)
        {
            var account = CurrentAccount;
            if (account == null)
            {
                return;
            }
            try
            {
                await evdavanApp.Command("sendEmailCode", new {authorization = account.Authorization});
            }
            catch (Exception e) when (e is HttpRequestException || e is EvdavanException)
            {
                ChatApp.Instance.Platform.Dialogs.MessageDialog("recovery_email_verification".Tr("Verify Your Email"), e.Message).Subscribe();
            }
        }

        /// <summary>
        /// Sends the e-mailed code; the account's email is verified when the server takes it.
        /// </summary>
        public async Task VerifyEmail(string code)
        {
            var account = CurrentAccount;
            await evdavanApp.Command("verifyEmail", new {authorization = account.Authorization, code = code ?? ""});
            account.EmailVerified = true;
        }

        /// <summary>
        /// The account of a session the server opened, its data key unwrapped with the password's
        /// key; its wrapped keys are kept on this device for the next sign-in.
        /// </summary>
        private Account Unlock(JObject session, byte[] wrapKey, string password)
        {
            var email = session.Value<string>("email");
            var domain = session.Value<string>("enterpriseDomain");
            var encryptedDataKey = session.Value<string>("encryptedDataKey");
            var dataKey = EvdavanCrypto.VerifiedDecrypt(wrapKey, EvdavanCrypto.Base64UrlDecode(encryptedDataKey));
            commonStorage.SaveAccountKeys(new AccountRecord(email, domain, encryptedDataKey, session.Value<string>("salt"),
                session.Value<int>("iterations"), session.Value<string>("encryptedPrivateKey")));
            return new Account(email, dataKey, password)
            {
                Authorization = session.Value<string>("authorization"),
                EmailVerified = session.Value<bool>("emailVerified"),
                Phone = session.Value<string>("phone"),
                PhoneVerified = session.Value<bool>("phoneVerified"),
                IsSsoUser = !string.IsNullOrEmpty(domain),
                PublicKeyHash = EvdavanCrypto.HashSha256(session.Value<string>("publicKey"), true),
                KeyChain = new AccountKeyChain(dataKey, EvdavanCrypto.VerifiedDecrypt(dataKey,
                    EvdavanCrypto.Base64UrlDecode(session.Value<string>("encryptedPrivateKey"))), session.Value<string>("publicKey"))
            };
        }

        private static string Wrap(byte[] key, byte[] data)
        {
            return EvdavanCrypto.Base64UrlEncode(EvdavanCrypto.VerifiedEncrypt(key, data));
        }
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

        internal void Authenticated()
        {
            whenAuthenticated.OnNext(Unit.Default);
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

        private IDictionary<string, (string Path, string Name)> stickerCache;

        /// <summary>
        /// The app's stickers by key, their pictures written once from the app's resources into the
        /// device's folder.
        /// </summary>
        public IDictionary<string, (string Path, string Name)> StickerCache
        {
            get
            {
                if (stickerCache == null)
                {
                    var folder = Path.Combine(ChatApp.Instance.Platform.BaseFolderPath, "stickers");
                    Directory.CreateDirectory(folder);
                    var assembly = typeof(ChatCache).Assembly;
                    stickerCache = new ConcurrentDictionary<string, (string Path, string Name)>(assembly.GetManifestResourceNames()
                        .Where(x => x.StartsWith("sticker.")).ToDictionary(x => x.Split('.')[1], x =>
                        {
                            var file = Path.Combine(folder, x);
                            using (var stream = assembly.GetManifestResourceStream(x))
                            using (var output = File.Create(file))
                            {
                                stream.CopyTo(output);
                            }
                            return (file, ("sticker_" + x.Split('.')[1]).Tr(x.Split('.')[1].Replace('_', ' ')));
                        }));
                }
                return stickerCache;
            }
        }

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
    /// Contacts and the conversations with them. Inviting, editing and deleting go through the
    /// server, whose Contact events bring the result into the storage at the sync that follows. A
    /// new conversation gets a key of its own (its id is the conversation's), shared with each
    /// participant wrapped with their public key.
    /// </summary>
    public class ContactsManager
    {
        private static readonly Logger Log = new Logger(typeof(ContactsManager));
        private readonly SyncManager sync;
        private readonly EvdavanApp evdavanApp;
        private readonly AccountManager accountManager;

        public ContactsManager(SyncManager sync, EvdavanApp evdavanApp, AccountManager accountManager)
        {
            this.sync = sync;
            this.evdavanApp = evdavanApp;
            this.accountManager = accountManager;
        }

        /// <summary>
        /// The id of the conversation with exactly these contacts, started when there is none yet;
        /// null when a contact has not accepted yet, so nothing can be shared with them.
        /// </summary>
        public string GetConversationFor(params string[] contactIds)
        {
            var storage = sync.Storage;
            var conversation = storage.GetConversationForContacts(contactIds, false);
            if (conversation != null)
            {
                return conversation.Id;
            }
            var contacts = contactIds.Select(storage.GetContact).ToArray();
            if (contacts.Any(x => string.IsNullOrEmpty(x?.PublicKey)))
            {
                return null;
            }
            var id = Guid.NewGuid().ToString("N");
            Share(id, DateTime.UtcNow, contacts.Select(ToParticipant).ToArray(), true);
            return id;
        }

        /// <summary>
        /// Adds the contacts to the conversation: they get its key, and every participant the new list.
        /// </summary>
        public void ShareConversation(string conversationId, ChatContact[] added)
        {
            var conversation = sync.Storage.GetConversation(conversationId);
            Share(conversationId, conversation.InvitedOn, conversation.ActiveParticipants.Concat(added.Select(ToParticipant)).ToArray(), false,
                added.Select(x => (x.Email, x.PublicKey)));
        }

        /// <summary>
        /// The user leaves the conversation: the others get the list without the user, and it is
        /// deleted here.
        /// </summary>
        public void LeaveConversation(string conversationId)
        {
            var conversation = sync.Storage.GetConversation(conversationId);
            if (conversation == null)
            {
                return;
            }
            var others = conversation.ActiveParticipants;
            sync.Send(sync.NewRecord(EntityType.Conversation, conversationId, conversationId,
                ConversationData(conversationId, conversation.InvitedOn, others, false).ToString(), others.Select(x => x.Email), conversationId));
            sync.Storage.DeleteConversation(conversationId);
        }

        /// <summary>
        /// Takes the participant out of the conversation: the ones staying get the list without
        /// them, and so do they, which deletes it on their side.
        /// </summary>
        public void RemoveFromConversation(string conversationId, ConversationParticipant removed)
        {
            var conversation = sync.Storage.GetConversation(conversationId);
            if (conversation == null)
            {
                return;
            }
            var account = accountManager.CurrentAccount;
            var data = ConversationData(conversationId, conversation.InvitedOn,
                conversation.ActiveParticipants.Where(x => x.PublicKeyHash != removed.PublicKeyHash), true);
            sync.ApplyConversation(account, data);
            sync.Send(sync.NewRecord(EntityType.Conversation, conversationId, conversationId, data.ToString(),
                conversation.ActiveParticipants.Select(x => x.Email).Append(account.Email), conversationId));
        }

        private static ConversationParticipant ToParticipant(ChatContact contact) => new ConversationParticipant
        {
            ContactId = contact.Id, PublicKeyHash = EvdavanCrypto.HashSha256(contact.PublicKey, true), DisplayName = contact.DisplayName,
            Email = contact.Email
        };

        /// <summary>
        /// Keeps the conversation with these participants and the user, and sends it to them all with
        /// the key: a new one for everyone, or the one it has for the users given.
        /// </summary>
        private void Share(string id, DateTime created, ConversationParticipant[] participants, bool newKey,
            IEnumerable<(string Email, string PublicKey)> newMembers = null)
        {
            var account = accountManager.CurrentAccount;
            var me = (account.Email, account.KeyChain.PublicKey);
            var keyRecords = newKey
                ? sync.NewKey(account, id, participants.Select(x => (x.Email, sync.Storage.GetContactByPubKeyHash(x.PublicKeyHash).PublicKey)).Append(me))
                : sync.ShareKey(account, id, newMembers);
            var data = ConversationData(id, created, participants, true);
            sync.ApplyConversation(account, data);
            sync.Send(keyRecords.Append(sync.NewRecord(EntityType.Conversation, id, id, data.ToString(),
                participants.Select(x => x.Email).Append(account.Email), id)).ToArray());
        }

        private JObject ConversationData(string id, DateTime created, IEnumerable<ConversationParticipant> participants, bool withMe)
        {
            var account = accountManager.CurrentAccount;
            var members = participants.Select(x => new JObject {["email"] = x.Email, ["publicKeyHash"] = x.PublicKeyHash, ["name"] = x.DisplayName});
            if (withMe)
            {
                members = members.Append(new JObject
                {
                    ["email"] = account.Email, ["publicKeyHash"] = account.PublicKeyHash, ["name"] = sync.Storage.Profile?.Name
                });
            }
            return new JObject {["id"] = id, ["created"] = created, ["participants"] = new JArray(members)};
        }

        public string GetConversationFor(ChatContact contact)
        {
            return GetConversationFor(contact.Id);
        }

        /// <summary>
        /// Invites the address-book contact; gives the id of the contact of that email, new, or the
        /// one the user has (a contact or one invited), for whom nothing new is sent.
        /// </summary>
        public string Invite(NativeContact contact)
        {
            var id = contact.Email == null ? null : sync.Storage.GetContactIdByEmailHash(EvdavanCrypto.HashSha256(contact.Email.ToLowerInvariant()));
            if (id != null)
            {
                return id;
            }
            id = Guid.NewGuid().ToString("N");
            Invite(contact.Email, contact.FullName, contact.Phone, id).ContinueWith(x => Log.Error(x.Exception), TaskContinuationOptions.OnlyOnFaulted);
            return id;
        }

        /// <summary>
        /// Saves the contact and sends the invitation (again, for a contact the user has).
        /// </summary>
        public Task Invite(string email, string name, string phone, string contactId = null)
        {
            return Command("invite", new {email, name, phone, contactId});
        }

        public Task SaveContact(string contactId, string name, string phone)
        {
            return Command("saveContact", new {contactId, name, phone});
        }

        public Task DeleteContact(string contactId)
        {
            return Command("deleteContact", new {contactId});
        }

        /// <summary>
        /// Runs a command of the signed-in user, then syncs to bring its result in.
        /// </summary>
        private async Task Command(string name, object input)
        {
            var body = JObject.FromObject(input);
            body["authorization"] = accountManager.CurrentAccount.Authorization;
            await evdavanApp.Command(name, body);
            await sync.Sync();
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

        /// <summary>
        /// Keeps the licence the server sent and tells the screens.
        /// </summary>
        internal void Update(ChatLicense license)
        {
            storage.License = license;
            whenLicenseChanged.OnNext(license);
        }

        /// <summary>
        /// Syncs, which brings the licence the server holds.
        /// </summary>
        public void RefreshEvdavanLicense()
        {
            ChatApp.Instance.Sync.Sync().Subscribe(_ => { }, e => { });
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

        /// <summary>
        /// Tells the user that the organisation asks for what the screen below sets up.
        /// </summary>
        public void DisplayEnforcementDialog()
        {
            var enforcements = Enforcements;
            var message = enforcements.RequireTwoFactor
                ? "enforcement_two_factor".Tr("Your organization requires two-factor authentication. Please set it up to continue.")
                : "enforcement_master_password".Tr("Your organization requires a new master password. Please change it to continue.");
            ChatApp.Instance.Platform.Dialogs.MessageDialog("enforcement_title".Tr("Required by Your Organization"), message).Subscribe();
        }

        /// <summary>
        /// The first of the organisation's rules that the account breaks, as the last sync brought
        /// them; PopupIfAvailible when it breaks none, so waiting popups may show.
        /// </summary>
        public Task<EnforcementConflict> GetNextEnforcementConflict()
        {
            var enforcements = Enforcements;
            return Task.FromResult(enforcements.RequireTwoFactor ? EnforcementConflict.TwoFactorRequired
                : enforcements.RequirePasswordChange ? EnforcementConflict.MasterPasswordChangeRequired
                : EnforcementConflict.PopupIfAvailible);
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
        /// <summary>
        /// Keeps the popup until a screen is ready for it.
        /// </summary>
        public void Enqueue(object popup)
        {
            pending.Enqueue(popup);
        }

        public void ReadyForPopup(PopupContext context)
        {
            if (pending.TryDequeue(out var popup))
            {
                whenPopup.OnNext(popup);
            }
        }
    }
}
