/*
 * Keeps the installed version and the first-launch and push-accepted flags in fields only, so each
 * new instance starts as a first launch with no installed version and push not accepted. The
 * methods come in pairs: OnSuccessfulUpdate records the version that GetPreviouslyInstalledVersion
 * returns, and CompleteFirstLaunch and PushNotificationsWereAccepted set their flags with no way
 * to clear them. Every member is virtual so a platform can store these values, and the device
 * service and messenger are kept for such subclasses.
 */
using System;
using Chat.Core.Interfaces;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Chat.Core.Services
{
    /// <summary>
    /// Versioning that keeps its state for the run only; a platform keeps it between runs by
    /// overriding these.
    /// </summary>
    public class DefaultVersioningService : IVersioningService
    {
        protected readonly IDeviceService _deviceService;
        protected readonly IMvxMessenger _messenger;

        /// <summary>
        /// Null until OnSuccessfulUpdate runs.
        /// </summary>
        Version _installedVersion;
        bool _hadLaunches;
        bool _pushAccepted;

        public DefaultVersioningService(IDeviceService deviceService, IMvxMessenger messenger)
        {
            _deviceService = deviceService;
            _messenger = messenger;
        }

        public virtual Version GetPreviouslyInstalledVersion()
        {
            return _installedVersion;
        }

        public virtual void OnApplicationUpdate(Version oldVersion, Version newVersion)
        {
            // Only writes a trace; the new version is recorded by OnSuccessfulUpdate, not here.
            Mvx.TaggedTrace("[VS]", "Updated from {0} to {1}", oldVersion, newVersion);
        }

        public virtual void OnSuccessfulUpdate(Version newVersion)
        {
            _installedVersion = newVersion;
        }

        public virtual bool IsFirstLaunch()
        {
            return !_hadLaunches;
        }

        public virtual void CompleteFirstLaunch()
        {
            _hadLaunches = true;
        }

        public virtual bool WerePushNotificationsAccepted()
        {
            return _pushAccepted;
        }

        public virtual void PushNotificationsWereAccepted()
        {
            _pushAccepted = true;
        }
    }
}
