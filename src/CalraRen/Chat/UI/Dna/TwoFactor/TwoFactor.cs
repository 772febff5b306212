/*
 * CreateTwoFactorVM fetches the account's two-factor settings with the "twoFactorSettings" command
 * and wraps them in TwoFactorSettings. TwoFactorSettings builds four method objects and preselects
 * the one the server names. Set-up needs calls in a fixed order. InitSave takes the first
 * expiration offered, stores it and sends "initTwoFactor"; the answer's secret, or an empty
 * string, arrives on When2FAInitiated. Save then sends the user's code with "saveTwoFactor", or
 * sends "twoFactorOff" when IsOn is false, and the result arrives on WhenSaved. Server calls run
 * on the thread pool through Run, while results and error dialogs are posted to the main thread.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.API.Evdavan;
using CalraRen.Chat.Model;
using Newtonsoft.Json.Linq;
using QRCoder;

namespace CalraRen.Chat.UI.Dna.TwoFactor
{
    /// <summary>
    /// A way of getting second-factor codes.
    /// </summary>
    public interface I2FaMethod
    {
        /// <summary>
        /// The label the user picks the method by.
        /// </summary>
        string Title { get; }
    }

    public interface ITextMessage2Fa : I2FaMethod
    {
        string PhoneNumber { get; set; }
        /// <summary>
        /// Write-only here; the region is read back only when the full number is built.
        /// </summary>
        PhoneRegion PhoneRegion { set; }
        PhoneRegion[] PhoneRegions { get; }
    }

    public interface IAuthenticator2Fa : I2FaMethod
    {
        /// <summary>
        /// The QR code (PNG) of the authenticator secret.
        /// </summary>
        IObservable<byte[]> GetQrCode(string secret);
    }

    public interface IDuo2Fa : I2FaMethod
    {
        /// <summary>
        /// Asks the server to deliver a Duo code or prompt in the given mode.
        /// </summary>
        void Send2FA(TwoFAMode mode);
    }

    public interface IRsa2Fa : I2FaMethod
    {
        string RSAUser { get; set; }
    }

    public interface IDna2Fa : I2FaMethod
    {
    }

    /// <summary>
    /// What the server answered when two-factor sign-in was turned on (named as it sends them).
    /// </summary>
    public class TwoFactorSaveResult
    {
        /// <summary>
        /// Null when the server's answer has no backupCodes and when two-factor is turned off.
        /// </summary>
        public string[] backup_codes { get; set; }
    }

    /// <summary>
    /// Turning two-factor sign-in on or off: first InitSave (the server sends a secret or a code,
    /// When2FAInitiated), then Save with the code.
    /// </summary>
    public interface ITwoFactor
    {
        /// <summary>
        /// Settable by the UI; Save reads it to choose between turning two-factor off and saving
        /// the code.
        /// </summary>
        bool IsOn { get; set; }
        I2FaMethod[] TwoFactorChoices { get; }
        I2FaMethod SelectedTwoFactorMethod { get; set; }
        Tuple<TwoFactorExpiration, string>[] ExpirationChoices { get; }
        TwoFactorExpiration SelectedExpiration { get; }
        IObservable<string> When2FAInitiated { get; }
        IObservable<TwoFactorSaveResult> WhenSaved { get; }
        void InitSave(IObservable<TwoFactorExpiration> expiration);
        void Save(string code);
        void ResendSMS();
    }

    public static class TwoFactorVM
    {
        /// <summary>
        /// Fetches the account's two-factor settings; done runs when the fetch ends either way.
        /// </summary>
        public static IObservable<ITwoFactor> CreateTwoFactorVM(AccountManager accountManager, EvdavanApp evdavanApp,
            IGenericPlatform<IBiometrics, IKeyStore> platform, EnterpriseManager enterpriseManager, Action done = null)
        {
            // FromAsync runs the fetch on each subscription, so every subscriber triggers its own
            // request.
            return Observable.FromAsync(async () =>
            {
                try
                {
                    // With no current account, reading Authorization throws and the observable
                    // ends in error.
                    var account = accountManager.CurrentAccount;
                    var settings = await evdavanApp.Command("twoFactorSettings", new {authorization = account.Authorization});
                    return (ITwoFactor) new TwoFactorSettings(account, evdavanApp, platform, settings);
                }
                finally
                {
                    // Runs after success and failure alike, and hands done to the main thread.
                    if (done != null)
                    {
                        platform.BeginInvokeOnMainThread(done);
                    }
                }
            });
        }
    }

    /// <summary>
    /// The account's second factor as the server holds it, and its set-up: InitSave asks the server to send a code
    /// (text message, RSA token) or make the authenticator's secret; Save sends back the code the user got.
    /// </summary>
    internal class TwoFactorSettings : ITwoFactor
    {
        private readonly Account account;
        private readonly EvdavanApp evdavanApp;
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly Subject<string> when2FAInitiated = new Subject<string>();
        private readonly Subject<TwoFactorSaveResult> whenSaved = new Subject<TwoFactorSaveResult>();

        public TwoFactorSettings(Account account, EvdavanApp evdavanApp, IGenericPlatform<IBiometrics, IKeyStore> platform, JObject settings)
        {
            this.account = account;
            this.evdavanApp = evdavanApp;
            this.platform = platform;
            // A null method means two-factor is off on the server.
            var method = settings.Value<string>("method");
            // TextMessage comes first because it is the fallback selection; the RSA user defaults
            // to the account email when the server has none.
            TwoFactorChoices = new I2FaMethod[]
            {
                new TextMessage {PhoneNumber = settings.Value<string>("phone")},
                new Authenticator(account.Email),
                new Rsa {RSAUser = settings.Value<string>("rsaUser") ?? account.Email},
                new Duo(this)
            };
            IsOn = method != null;
            // Matches through Name: for example, "totp" selects the Authenticator, while null or
            // an unknown name falls back to TextMessage.
            SelectedTwoFactorMethod = TwoFactorChoices.FirstOrDefault(x => Name(x) == method) ?? TwoFactorChoices[0];
        }

        public bool IsOn { get; set; }
        public I2FaMethod[] TwoFactorChoices { get; }
        public I2FaMethod SelectedTwoFactorMethod { get; set; }

        public Tuple<TwoFactorExpiration, string>[] ExpirationChoices { get; } =
        {
            Tuple.Create(TwoFactorExpiration.EveryLogin, "two_factor_every_login".Tr("Every sign-in")),
            Tuple.Create(TwoFactorExpiration.ThirtyDays, "two_factor_thirty_days".Tr("Every 30 days")),
            Tuple.Create(TwoFactorExpiration.Forever, "two_factor_forever".Tr("Once on each device"))
        };

        /// <summary>
        /// Stays EveryLogin until InitSave receives a value.
        /// </summary>
        public TwoFactorExpiration SelectedExpiration { get; private set; } = TwoFactorExpiration.EveryLogin;
        public IObservable<string> When2FAInitiated => when2FAInitiated;
        public IObservable<TwoFactorSaveResult> WhenSaved => whenSaved;

        public void InitSave(IObservable<TwoFactorExpiration> expiration)
        {
            // Only the first value counts; if the observable never emits, Init is never called and
            // no code is requested.
            expiration.Take(1).Subscribe(chosen =>
            {
                SelectedExpiration = chosen;
                Init();
            });
        }

        public void ResendSMS()
        {
            // Repeats the init request with the current method and expiration, which makes the
            // server send a new code.
            Init();
        }

        public void Save(string code)
        {
            Run(async () =>
            {
                // With IsOn false the code is ignored and two-factor is turned off.
                if (!IsOn)
                {
                    await evdavanApp.Command("twoFactorOff", new {authorization = account.Authorization});
                    OnMain(() => whenSaved.OnNext(new TwoFactorSaveResult()));
                    return;
                }
                // The code is trimmed before sending; a null code is sent as null.
                var answer = await evdavanApp.Command("saveTwoFactor", new {authorization = account.Authorization, code = code?.Trim()});
                // A missing backupCodes field gives a null array rather than an empty one.
                var result = new TwoFactorSaveResult {backup_codes = answer["backupCodes"]?.Values<string>().ToArray()};
                OnMain(() => whenSaved.OnNext(result));
                // The organisation's rules are checked again once the second factor is on.
                ChatApp.Instance.Sync.Sync().Subscribe(_ => { }, e => { });
            });
        }

        private void Init()
        {
            // The method is read before the task starts, so changing the selection during the
            // request does not change what is sent.
            var method = SelectedTwoFactorMethod;
            Run(async () =>
            {
                // phone is filled only for TextMessage and rsaUser only for Rsa; expiration goes
                // as the enum's name, e.g. "ThirtyDays".
                var answer = await evdavanApp.Command("initTwoFactor", new
                {
                    authorization = account.Authorization,
                    method = Name(method),
                    phone = (method as TextMessage)?.FullNumber,
                    rsaUser = (method as Rsa)?.RSAUser,
                    expiration = SelectedExpiration.ToString()
                });
                // Subscribers get an empty string when the answer has no secret.
                OnMain(() => when2FAInitiated.OnNext(answer.Value<string>("secret") ?? ""));
            });
        }

        /// <summary>
        /// The same names are used to match the server's method in the constructor; any type other
        /// than the four gives null.
        /// </summary>
        private static string Name(I2FaMethod method) =>
            method is TextMessage ? "sms" : method is Authenticator ? "totp" : method is Rsa ? "rsa" : method is Duo ? "duo" : null;

        private void Run(Func<Task> action)
        {
            // The continuation runs only when the task faults, and it shows the message of the
            // first inner exception; a successful run shows nothing.
            Task.Run(action).ContinueWith(t => OnMain(() =>
                    platform.Dialogs.MessageDialog("Error".Tr("Error"), t.Exception?.InnerException?.Message).Subscribe()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// All subject emissions pass through here, so subscribers receive them on the main thread.
        /// </summary>
        private void OnMain(Action action) => platform.BeginInvokeOnMainThread(action);

        private class TextMessage : ITextMessage2Fa
        {
            public string Title => "two_factor_sms".Tr("Text Message");
            public string PhoneNumber { get; set; }
            /// <summary>
            /// Write-only; FullNumber falls back to PhoneRegions[0] when no region is set, and a
            /// number typed with "+" keeps only its digits, e.g. "+1 (555) 010" gives "+1555010".
            /// </summary>
            public PhoneRegion PhoneRegion { private get; set; }
            public PhoneRegion[] PhoneRegions => PhoneRegion.All;

            /// <summary>
            /// A number typed with its "+" is taken as it is; otherwise the chosen region's code goes first.
            /// </summary>
            public string FullNumber => PhoneNumber?.Trim().StartsWith("+") == true
                ? "+" + new string(PhoneNumber.Where(char.IsDigit).ToArray())
                : (PhoneRegion ?? PhoneRegions[0]).FullNumber(PhoneNumber);
        }

        private class Authenticator : IAuthenticator2Fa
        {
            /// <summary>
            /// Used as the account label inside the otpauth URI.
            /// </summary>
            private readonly string email;

            public Authenticator(string email)
            {
                this.email = email;
            }

            public string Title => "two_factor_authenticator".Tr("Authenticator App");

            public IObservable<byte[]> GetQrCode(string secret)
            {
                // Follows the otpauth key-URI form: type, issuer-prefixed label, secret and
                // issuer.
                var uri = "otpauth://totp/Lockbox:" + email + "?secret=" + secret + "&issuer=Lockbox";
                // Observable.Start renders on a background scheduler, using error-correction level
                // M and 8 pixels per QR module.
                return Observable.Start(() => new PngByteQRCode(new QRCodeGenerator().CreateQrCode(uri, QRCodeGenerator.ECCLevel.M)).GetGraphic(8));
            }
        }

        private class Rsa : IRsa2Fa
        {
            public string Title => "two_factor_rsa".Tr("RSA SecurID");
            public string RSAUser { get; set; }
        }

        private class Duo : IDuo2Fa
        {
            /// <summary>
            /// The nested class uses the settings object's private Run, evdavanApp and account.
            /// </summary>
            private readonly TwoFactorSettings vm;

            public Duo(TwoFactorSettings vm)
            {
                this.vm = vm;
            }

            public string Title => "two_factor_duo".Tr("Duo");

            public void Send2FA(TwoFAMode mode)
            {
                // Push maps to "push" and Call to "call"; any other mode maps to "sms".
                var name = mode == TwoFAMode.Push ? "push" : mode == TwoFAMode.Call ? "call" : "sms";
                // Nothing is published on success; only a failure shows the error dialog.
                vm.Run(() => vm.evdavanApp.Command("sendTwoFactorCode", new {authorization = vm.account.Authorization, mode = name}));
            }
        }
    }
}
