using Cirrious.MvvmCross.Plugins.Messenger;

namespace Chat.Core.Messages
{
    /// <summary>The passcode typed was wrong.</summary>
    public class MobilePasscodeWrongMessage : MvxMessage
    {
        public MobilePasscodeWrongMessage(object sender) : base(sender)
        {
        }
    }

    /// <summary>The other side of an Agora call turned its video off (muted) or on.</summary>
    public class CallAgoraMessage : MvxMessage
    {
        public CallAgoraMessage(object sender, bool muted) : base(sender)
        {
            Muted = muted;
        }

        public bool Muted { get; }
    }
}
