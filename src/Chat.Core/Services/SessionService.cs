using System;
using System.Threading.Tasks;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Messages;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chat.Core.Services
{
    /// <summary>
    /// The signed-in session: its token in the settings, and the live link to the server (a
    /// WebSocket to {server}/taltazo/socket whose first frame {"type":"auth","token":T} names the
    /// session). Each event the server pushes ({"type":...}) is published as a ServerEventMessage;
    /// "signedOut" ends the session. The link opens again 5 s after it closes while signed in.
    /// </summary>
    public class SessionService : MvxNavigatingObject
    {
        IWebSocketService _socket;

        /// <summary>Keeps the session of a sign-in's answer ({token, user}) and shows the home screen.</summary>
        public void SignIn(JObject answer)
        {
            Settings.SessionToken = (string)answer["token"];
            Settings.Me = (int)answer["user"]["id"];
            Connect();
            ShowHome();
        }

        /// <summary>The push the user tapped to start the app (its type and group): the home screen opens its conversation.</summary>
        public static (string Type, int GroupId) Pushed { get; set; }

        /// <summary>The conversations, and over them the passcode's set-up when the organisation demands one.</summary>
        public void ShowHome()
        {
            ShowViewModel<ThreadsViewModel>(new { clearBackStack = true });
            var (type, groupId) = Pushed;
            Pushed = default;
            if (type == "chat" || type == "notification")
                ShowViewModel(type == "chat" ? typeof(ChatViewModel) : typeof(NotificationsViewModel), new { groupId });
            if (Settings.Passcode == null && Mvx.Resolve<IPasscodeProvider>().PasscodeEnforced)
                ShowViewModel<PasscodeViewModel>(new { mode = PasscodeMode.Setup });
        }

        public void SignOut()
        {
            if (string.IsNullOrEmpty(Settings.SessionToken))
                return;
            Settings.SessionToken = null;
            Settings.Me = 0;
            _socket?.Deactivate();
            ShowViewModel<LoginViewModel>();
        }

        /// <summary>Opens the live link of a kept session.</summary>
        public void Connect()
        {
            var server = Environments.ServerUrl;
            if (server == null || string.IsNullOrEmpty(Settings.SessionToken) || IsLeftOver)
                return;

            if (_socket == null)
            {
                Mvx.Resolve<IDeviceService>().InitializePushPlatform();
                _socket = Mvx.Resolve<IWebSocketService>();
                _socket.Opened += (s, e) => _socket.SendCredentials(JsonConvert.SerializeObject(new { type = "auth", token = Settings.SessionToken }));
                _socket.MessageReceived += (s, e) => OnEvent(JObject.Parse(e.Message));
                _socket.Closed += (s, e) => Task.Delay(5000).ContinueWith(t => Connect());
            }
            else if (_socket.IsActive && _socket.WebSocketState != WebSocketState.Closed)
                return;
            _socket.StartConnection("ws" + server.TrimEnd('/').Substring(4) + "/taltazo/socket");
            Task.Run(() => _socket.Open());
        }

        /// <summary>An app set up anew (a new host) has a session service of its own; this one's link is left over.</summary>
        bool IsLeftOver => Mvx.Resolve<SessionService>() != this;

        void OnEvent(JObject message)
        {
            var type = (string)message["type"];
            if (IsLeftOver)
                return;
            Mvx.TaggedTrace("[Session]", "Event {0}", type);
            if (type == "signedOut")
                SignOut();
            else
                Mvx.Resolve<IMvxMessenger>().Publish(new ServerEventMessage(this, type, message));
        }
    }
}
