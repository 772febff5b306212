using System;
using System.Net.Http;
using System.Threading.Tasks;
using Chat.Core.Model;

namespace Chat.Core.Interfaces
{
    public interface IDialogService
    {
        Task Show(string message, string title = "Information");

        /// <summary>True for OK, false for Cancel.</summary>
        Task<bool> Confirm(string message, string title = "Question");
    }

    public interface IComposeSmsService
    {
        void ComposeSms(string body, string[] to);
    }

    /// <summary>Watches the phone's own calls.</summary>
    public interface INativeCallCenterService
    {
        bool IsNativeCallActive { get; }
        bool IsNativeCallMonitorEnabled { get; set; }
    }

    /// <summary>Hears from the Agora engine that this phone joined a call's channel.</summary>
    public interface ICallAgService
    {
        void DidJoinChannel(string sessionId);
    }

    /// <summary>Makes the handler the app's HTTP clients send through.</summary>
    public interface IHttpMessageHandlerHelper
    {
        HttpMessageHandler CreateHttpMessageHandler();
    }

    public interface ICacheService
    {
        /// <summary>Forgets a downloaded file, so that it is fetched again when next needed.</summary>
        void DeleteCacheEntry(string path);
    }

    public interface IChatService
    {
        /// <summary>Sends the log to the server; the answer names it.</summary>
        Task<UploadLogResult> UploadLog(UploadLogReason reason);

        string GetLog();
    }

    /// <summary>Data the app keeps between runs.</summary>
    public interface IDataService
    {
        void SaveLastCrashData(string data);
        string GetLastCrashData();
    }

    public interface IRexService
    {
        bool HasPendingTasks { get; }
    }

    public interface ISettingsService
    {
        AppSettings AppSettings { get; }
    }

    public interface IPasscodeProvider
    {
        /// <summary>True when the organisation demands a passcode.</summary>
        bool PasscodeEnforced { get; }
    }

    public interface IUpdate<T>
    {
        T Update(T newData);
    }

    /// <summary>What the app knows of its installed versions, first launch and push consent.</summary>
    public interface IVersioningService
    {
        Version GetPreviouslyInstalledVersion();
        void OnApplicationUpdate(Version oldVersion, Version newVersion);
        void OnSuccessfulUpdate(Version newVersion);
        bool IsFirstLaunch();
        void CompleteFirstLaunch();
        bool WerePushNotificationsAccepted();
        void PushNotificationsWereAccepted();
    }
}
