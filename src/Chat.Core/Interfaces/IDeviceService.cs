/*
 * Platform services that the shared core reaches through one abstraction: device and app facts,
 * network state and its change event, address book and phone calls, file upload and download,
 * sounds and vibration, error reports and metrics, RSA, SHA and AES helpers, and Auth0 sign-in.
 * Crypto providers and timing handles are typed as object, so the core holds them without knowing
 * the platform's types. Metrics come in three Track shapes: a number, one key-value pair, or a
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Auth0.SDK;
using Chat.Core.Model;

namespace Chat.Core.Interfaces
{
    /// <summary>
    /// What the platform offers the core: its facts, network, address book, transfers, sounds,
    /// error reports and metrics, crypto, and sign-in through an organisation's directory (Auth0).
    /// </summary>
    public interface IDeviceService
    {
        PlatformType GetPlatform();
        int CacheServiceMaxAsyncWorkers { get; }
        int DownloadServiceMaxAsyncWorkers { get; }
        int FetchServiceMaxAsyncWorkers { get; }
        bool IsBackgroundTransferSupported { get; }
        Version GetAppVersion();
        string GetAppVersionCode();
        string GetStackTrace();
        string GetDeviceName();
        string GetDeviceOsVersion();
        bool SupportsPhoneCall { get; }
        void WarnUserOfNonFatalState(string reason);
        void TerminateApp(string reason);
        bool InitializePlatform();
        bool InitializePushPlatform();
        bool IsSystemSortByFirstName();
        void LaunchUrl(string url);
        bool IdleTimerDisabled { get; set; }
        bool HasNetwork { get; }
        /// <summary>
        /// This event works with HasNetwork: the property gives the current state and the event
        /// reports each change.
        /// </summary>
        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        bool IsInBackground { get; }
        bool HasPendingBackgroundTasks { get; }
        void InitiateCall(string telephoneNumber, string extras);
        void OpenFile(string url);
        Task<List<ContactData>> GetFullAddressBookData();
        string ValidatePhoneNumber(string phone, bool throwIfInvalid = true);
        Task<bool> UploadFile(string filePath, string url, int threadId);
        Task<bool> DownloadFile(string destFilePath, string url, int threadId);
        void PlayReceivedSound(bool vibrate = false);
        void PlaySentSound(bool vibrate = false);
        void Vibrate();
        void ReportError(Exception ex, UploadLogReason uploadLogReason, params string[] tags);
        /// <summary>
        /// CTQ timings arrive through this overload as seconds. The core reaches it only after a
        /// TryResolve, so the service may be absent.
        /// </summary>
        void Track(string identifier, double value);
        void Track(string identifier, string key, string value);
        void Track(string identifier, IDictionary<string, string> data);
        /// <summary>
        /// The returned handle means nothing to the core; it is meant to be handed back to
        /// TrackTimeEnd.
        /// </summary>
        object TrackTimeStart(string key);
        void TrackTimeEnd(object handle);
        /// <summary>
        /// The returned provider is passed as the first argument to both RsaDecrypt overloads and
        /// to RsaEncrypt.
        /// </summary>
        object InitializeRsaCryptoServiceProvider(string myKey);
        string RsaDecrypt(object rsaCryptoServiceProvider, string sharedKey);
        byte[] RsaEncrypt(object rsaCryptoServiceProvider, byte[] buffer);
        byte[] RsaDecrypt(object rsaCryptoServiceProvider, byte[] buffer);
        /// <summary>
        /// The returned object is the cryptographer argument of Sha256Encrypt.
        /// </summary>
        object InitializeSha256CryptoServiceProvider();
        string Sha256Encrypt(object cryptographer, string text);
        string Sha1Encrypt(byte[] key, byte[] buffer);
        string AesEncryptAsString(string buffer, string key);
        byte[] AesEncryptAsByteArray(byte[] buffer, string key);
        string AesDecryptAsString(string cipherText, string key);
        byte[] AesDecryptAsByteArray(byte[] encryptedBuffer, string key);
        Task<Auth0User> LoginWithAuth0(string login, string password, string connection);

        /// <summary>The directories (Active Directory connections) the app's Auth0 tenant signs in through.</summary>
        Task<List<Connection>> GetAuth0ADList();
    }
}
