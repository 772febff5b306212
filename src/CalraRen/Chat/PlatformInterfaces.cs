/*
 * Declares what the chat core asks of the device: a key store, biometrics, popups with their
 * button styling, in-app billing, analytics and app settings, gathered in IGenericPlatform, which
 * extends the storage layer's IPlatform and so also supplies the base folder. IPlatformContacts
 * adds the address book on top of IGenericPlatform, with the base biometrics and key-store
 * interfaces as its type arguments, so a platform that reads contacts has to implement all of it.
 * The enums at the end name the platform facts that those members return.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalraRen.Chat.API;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;
using chat.Shared.API.Models;
using chat.Shared.ViewModels;
using DraneNex.Models;
using SkiaSharp;

namespace CalraRen.Chat
{
    /// <summary>
    /// Keys kept in the device's protected key store.
    /// </summary>
    public interface IKeyStore
    {
        bool HasKey(string key);
        void StoreKey(string key, byte[] data);
        byte[] RetrieveKey(string key);
        void DeleteKey(string key);
    }

    public interface IBiometrics
    {
        bool IsSupported { get; }
        bool IsAvailable { get; }
        bool IsFingerprintSupported { get; }
        bool IsFingerprintAvailable { get; }
        IObservable<bool> Authenticate(string reason);
    }

    /// <summary>
    /// The popups the core shows through the platform.
    /// </summary>
    public interface IPopups
    {
        /// <summary>
        /// Settable, so the core can change how later popups' buttons look, or stop them being
        /// dismissed, without changing the ShowPopup call.
        /// </summary>
        PopupStyler PopupStyler { get; set; }

        /// <summary>
        /// Takes three button labels and a flag for a text field; the choice comes back through an
        /// observable DialogOptions rather than as a return value.
        /// </summary>
        IObservable<Utils.ObservableExtensions.DialogOptions> ShowPopup(string title, string message,
            string remindMeLaterText, string yesText, string noText, bool hasInput);

        IObservable<bool> EmailVerificationDialog(EmailVerificationVm emailVerificationVm);
    }

    /// <summary>
    /// How a popup's buttons look and whether it can be dismissed.
    /// </summary>
    public class PopupStyler
    {
        public bool AcceptAllCaps { get; set; }
        public bool CancelAllCaps { get; set; }
        public bool DismissAllCaps { get; set; }
        public bool CannotDismiss { get; set; }
        public ThemeColor CancelColor { get; set; }
        public ThemeColor DismissColor { get; set; }
    }

    /// <summary>
    /// In-app purchases of the platform's store.
    /// </summary>
    public interface IBilling : IDisposable
    {
        /// <summary>
        /// Both calls give a PurchaseInfo task; the interface is IDisposable, so whoever holds the
        /// billing object has to dispose it.
        /// </summary>
        Task<PurchaseInfo> Purchase(string sku);
        Task<PurchaseInfo> Restore();
    }

    public interface IAnalytics
    {
        void TrackEvent(string name, Dictionary<string, string> properties);
    }

    public interface IAppSettings
    {
        bool ResetDataRequested { get; set; }
    }

    public interface IAppSettingsSupport
    {
        IAppSettings AppSettings { get; }
    }

    /// <summary>
    /// The device's address book. A platform that reads it is a full platform as well.
    /// </summary>
    public interface IPlatformContacts : IGenericPlatform<IBiometrics, IKeyStore>
    {
        NativeContact[] GetNativeContacts();
    }

    /// <summary>
    /// Everything the core needs of the device it runs on.
    /// </summary>
    public interface IGenericPlatform<out TBiometrics, out TKeyStore> : IPlatform
        where TBiometrics : IBiometrics
        where TKeyStore : IKeyStore
    {
        TBiometrics Biometrics { get; }
        TKeyStore KeyStore { get; }
        IStorageService ExternalStorage { get; }
        IRestAPI RestAPI { get; }
        DeploymentStage DeploymentStage { get; }
        PlatformTypes PlatformType { get; }
        bool IsBiometricLoginSupported { get; }
        ImageCache<SKBitmap> ImageCache { get; }
        IDialogs Dialogs { get; }
        IPopups Popups { get; }
        IBilling Billing { get; }
        long AutologoutDefaultSeconds { get; }
        string DeviceId { get; }
        string ClientVersion { get; }
        string PhonePrefix { get; }
        /// <summary>
        /// Pairs with BeginInvokeOnMainThread for code that has to run on the main thread.
        /// </summary>
        bool IsMainThread { get; }
        GifQuality GifSearchQuality { get; set; }
        void LaunchUri(string uri);
        void NavigateToStore(StoreUrl storeUrl);
        Tuple<double, double> GetDeviceResolution();
        DeviceType GetDeviceType();
        void Vibrate(Vibration vibration = Vibration.Info);
        void Crash(Exception exception);
        void VerifyEmail();
        bool TrackEvent(EvdavanEvent evdavanEvent);
        void BeginInvokeOnMainThread(Action action);
    }

    /// <summary>
    /// Each of these enums declares one member, so that member is also its default value, 0.
    /// </summary>
    public enum DeploymentStage
    {
        Prod
    }

    public enum PlatformTypes
    {
        Android
    }

    public enum DeviceType
    {
        Android
    }

    public enum Vibration
    {
        Info
    }

    public enum StoreUrl
    {
        Support
    }
}
