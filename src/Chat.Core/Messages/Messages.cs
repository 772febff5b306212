using Cirrious.MvvmCross.Plugins.Messenger;
using Newtonsoft.Json.Linq;

namespace Chat.Core.Messages
{
    /// <summary>The passcode typed was wrong.</summary>
    public class MobilePasscodeWrongMessage : MvxMessage
    {
        public MobilePasscodeWrongMessage(object sender) : base(sender)
        {
        }
    }

    /// <summary>An event the server pushed over the live link: its type and the whole message.</summary>
    public class ServerEventMessage : MvxMessage
    {
        public ServerEventMessage(object sender, string type, JObject data) : base(sender)
        {
            Type = type;
            Data = data;
        }

        public string Type { get; }
        public JObject Data { get; }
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
