using System.Threading.Tasks;
using Chat.Core.Client;
using Chat.Core.Interfaces;
using Chat.Core.Messages;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace Chat.Core.Services
{
    /// <summary>
    /// The user's calls. Starting one asks the server ("call"), which rings the other user over the live link (a "call"
    /// event with the call); either way the call screen (CallViewModel) runs the call until it ends. Video calls go
    /// through OpenTok, audio calls through Agora, whose engine tells of the join here.
    /// </summary>
    public class CallService : MvxNavigatingObject, ICallAgService
    {
        readonly MvxSubscriptionToken _events;

        public CallService()
        {
            // A call that rings while another goes on rings on at the caller's until either hangs up.
            _events = Mvx.Resolve<IMvxMessenger>().Subscribe<ServerEventMessage>(m =>
            {
                if (m.Type == "call" && Current == null)
                    Show((JObject)m.Data["call"]);
            });
        }

        /// <summary>The call ringing or going on ({id, video, provider, room, apiKey, token, outgoing, peer {id, name}}); null when none.</summary>
        public JObject Current { get; private set; }

        /// <summary>The screen that runs the current call.</summary>
        public CallViewModel Screen { get; set; }

        public async Task Start(Contact contact, CallType type)
        {
            var video = type == CallType.Video;
            Show(await ApiClient.Post("call", new { userId = contact.UserId, video, provider = video ? "opentok" : "agora" }));
        }

        void Show(JObject call)
        {
            Current = call;
            ShowViewModel<CallViewModel>();
        }

        public void Ended()
        {
            Current = null;
            Screen = null;
        }

        public void DidJoinChannel(string sessionId)
        {
            Screen?.Joined();
        }
    }
}
