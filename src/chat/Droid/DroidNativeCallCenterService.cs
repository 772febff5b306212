/*
 * Single shared listener that watches the device's own phone calls and reports state changes
 * through the messenger. Setting IsNativeCallMonitorEnabled starts or stops listening for call
 * state on the TelephonyManager fetched at construction. Only a real change of the flag reaches
 * the manager. Each reported change publishes NativeCallStateChangedMessage, which carries whether
 * a call is active at that moment.
 */
using System;
using Android.Telephony;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Chat.Core;
using Chat.Core.Interfaces;

namespace Chat.Droid
{
    public class DroidNativeCallCenterService : PhoneStateListener, INativeCallCenterService
    {
        private TelephonyManager _telephonyManager;

        private bool _isNativeCallMonitorEnabled;

        public static DroidNativeCallCenterService Instance
        {
            get
            {
                return _instance;
            }
        }

        private object _syncRoot = new Object();

        /// <summary>
        /// The constructor is private, so the static _instance is the only listener this class
        /// creates.
        /// </summary>
        private DroidNativeCallCenterService(): base()
        {
            this._telephonyManager = (TelephonyManager)global::Android.App.Application.Context.GetSystemService(Context.TelephonyService);
        }



        private void UpdateCallCenterStatus()
        {
            // The lock keeps concurrent flag changes from interleaving their Listen calls; Listen
            // with None stops this listener from receiving call state.
            lock (_syncRoot)
            {
                if (_isNativeCallMonitorEnabled)
                {
                    this._telephonyManager.Listen(this, PhoneStateListenerFlags.CallState);
                }
                else
                {
                    this._telephonyManager.Listen(this, PhoneStateListenerFlags.None);
                }
            }
        }

        public override void OnCallStateChanged(CallState state, string incomingNumber)
        {
            Mvx.TaggedTrace("[DNCCS]", string.Format("OnCallStateChanged to {0}. Incoming number is {1}", state, incomingNumber));
            // Activity is read from TelephonyManager.CallState, not from the state argument. Any
            // state other than Idle, ringing included, counts as active.
            Mvx.Resolve<IMvxMessenger>().Publish<NativeCallStateChangedMessage>(new NativeCallStateChangedMessage(this, this.IsNativeCallActive));
        }

        public bool IsNativeCallActive
        {
            get
            {
                return this._telephonyManager.CallState != CallState.Idle;
            }
        }

        public bool IsNativeCallMonitorEnabled
        {
            get
            {
                return _isNativeCallMonitorEnabled;
            }
            set
            {
                if (_isNativeCallMonitorEnabled == value)
                {
                    return;
                }

                _isNativeCallMonitorEnabled = value;
                UpdateCallCenterStatus();
            }
        }

        public static DroidNativeCallCenterService _instance = new DroidNativeCallCenterService();
    }
}
