using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Com.Opentok.Android;
using DT.Xamarin.Agora;
using Server;
using Xunit;

namespace chat.Tests.OldVersion
{
    /// <summary>
    /// Ann's phone is the device; Bob is played through the server's routes, his media through the call SDKs' stand-ins,
    /// which meet Ann's in the server's rooms.
    /// </summary>
    [Collection("Device")]
    public class OldCallTests : OldVersionTest
    {
        private readonly ConcurrentQueue<string> bobHeard = new ConcurrentQueue<string>();
        private readonly JsonNode bob;
        private readonly int annId;

        public OldCallTests()
        {
            annId = Post("register", new {firstName = "Ann", lastName = "Lee", email = "ann@acme.example", password = "secret123"})
                .Content.ReadFromJsonAsync<JsonNode>().Result["user"]["id"].GetValue<int>();
            bob = Post("register", new {firstName = "Bob", lastName = "Ray", email = "bob@acme.example", password = "secret123"})
                .Content.ReadFromJsonAsync<JsonNode>().Result;
            LogIn("ann@acme.example", "secret123", "activity Chat.Droid.Views.ThreadsView");
        }

        [Fact]
        public void AVideoCallRingsIsAnsweredAndHungUpOnBothPhones()
        {
            var call = BobCalls("opentok", true);
            var session = new Session(Host.Application, call["apiKey"].GetValue<string>(), call["room"].GetValue<string>());
            session.Connected += (s, e) => session.Publish(new Publisher(Host.Application, "Bob"));
            session.StreamReceived += (s, e) => bobHeard.Enqueue("stream");
            session.ConnectionDestroyed += (s, e) => bobHeard.Enqueue("left");
            session.Connect(call["token"].GetValue<string>());

            WaitFor("playing: raw/sound_ringtone");
            Host.Tap("btnAnswer");
            WaitFor("\"Connected\"");
            Heard("stream");

            Host.Tap("btnCallEnd");
            WaitFor("\"Call ended\"");
            Heard("left");
            Assert.Equal("ended", Bob("endCall", new {id = call["id"].GetValue<int>()})["state"].GetValue<string>());
            session.Disconnect();
        }

        [Fact]
        public void APhoneCallHoldsTheCallAndMutesItForTheOtherSide()
        {
            var call = BobCalls("agora", false);
            var engine = RtcEngine.Create(Host.Application, "bob", new BobsEngine(bobHeard));
            engine.JoinChannel("key", call["room"].GetValue<string>(), null, bob["user"]["id"].GetValue<int>());
            WaitFor("Incoming audio call");
            Host.Tap("btnAnswer");
            WaitFor("\"Connected\"");

            global::Device.Device.Run(Host, "phone ring +15550001");
            WaitFor("\"On hold\"");
            Heard("muted True");
            global::Device.Device.Run(Host, "phone hangup");
            WaitFor("\"Connected\"");
            Heard("muted False");
            engine.LeaveChannel();
        }

        private JsonNode BobCalls(string provider, bool video) => Bob("call", new {userId = annId, video, provider});

        private JsonNode Bob(string name, object body)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bob["token"].GetValue<string>());
            var answer = http.PostAsJsonAsync(ServerProgram.Address(Server) + "/taltazo/" + name, body).Result;
            return answer.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonNode>().Result;
        }

        /// <summary>Waits until Bob's phone has heard the event.</summary>
        private void Heard(string what)
        {
            for (var i = 0; i < 150 && !bobHeard.Contains(what); i++)
            {
                Host.Wait(100);
            }
            Assert.Contains(what, bobHeard);
        }

        private sealed class BobsEngine : IRtcEngineEventHandler
        {
            private readonly ConcurrentQueue<string> heard;

            public BobsEngine(ConcurrentQueue<string> heard) => this.heard = heard;

            public override void OnUserMuteAudio(int uid, bool muted) => heard.Enqueue("muted " + muted);
        }
    }
}
