/*
 * Messenger payloads that announce changes of device and call state: proximity, the phone's own
 * call, Bluetooth connection and a call's streaming state. Each carries its sender and a new state
 * that cannot change after construction. The exception is StateDetails, which stays settable.
 */
using Chat.Core.Model;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Chat.Core
{
    public class ProximityStateChangedMessage : MvxMessage
    {
        public ProximityStateChangedMessage(object sender, bool proximityState) : base(sender)
        {
            ProximityState = proximityState;
        }

        public bool ProximityState { get; }
    }

    public class NativeCallStateChangedMessage : MvxMessage
    {
        public NativeCallStateChangedMessage(object sender, bool isNativeCallActive) : base(sender)
        {
            IsNativeCallActive = isNativeCallActive;
        }

        public bool IsNativeCallActive { get; }
    }

    public class BluetoothStateChangedMessage : MvxMessage
    {
        public BluetoothStateChangedMessage(object sender, bool isConnected) : base(sender)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }

    public class CallStreamingStateChangedMessage : MvxMessage
    {
        public CallStreamingStateChangedMessage(object sender, StreamingState state) : base(sender)
        {
            State = state;
        }

        /// <summary>
        /// The constructor sets only State. StateDetails has to be assigned on the instance, so it
        /// stays null unless the sender fills it in.
        /// </summary>
        public StreamingState State { get; }

        /// <summary>The error's text, for StreamingState.Error.</summary>
        public string StateDetails { get; set; }
    }
}
