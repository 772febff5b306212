using System;
using CalraRen.API.Evdavan;
using CalraRen.Chat.Model;

namespace CalraRen.Chat.UI.Dna.TwoFactor
{
    /// <summary>
    /// A way of getting second-factor codes.
    /// </summary>
    public interface I2FaMethod
    {
        string Title { get; }
    }

    public interface ITextMessage2Fa : I2FaMethod
    {
        string PhoneNumber { get; set; }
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
        public string[] backup_codes { get; set; }
    }

    /// <summary>
    /// Turning two-factor sign-in on or off: first InitSave (the server sends a secret or a code,
    /// When2FAInitiated), then Save with the code.
    /// </summary>
    public interface ITwoFactor
    {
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
            throw new NotImplementedException();
        }
    }
}
