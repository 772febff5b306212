/*
 * Plays calls between the device user and a second account driven through server routes and the
 * call SDKs in the test process. The constructor registers both accounts. Tests start calls with
 * Call, and the second side joins the media with an OpenTok Session or an Agora RtcEngine. The
 * tests then wait on bobHeard through Heard; that queue is filled by the SDK event handlers. Phone
 * events reach the device through Device.Run, and one test only checks the Agora channel key
 * builder against a fixed expected string.
 */
using System.Collections.Concurrent;
using System.Linq;
using Com.Opentok.Android;
using DT.Xamarin.Agora;
using Xunit;

namespace chat.Tests.OldVersion
{
    /// <summary>
    /// Ann's phone is the device; Bob is played through the server's routes, and his phone's media through the call
    /// SDKs' stand-ins, which meet Ann's in the server's rooms.
    /// </summary>
    [Collection("Device")]
    public class OldCallTests : OldVersionTest
    {
        /// <summary>
        /// The queue is filled by SDK event callbacks while Heard polls it.
        /// </summary>
        private readonly ConcurrentQueue<string> bobHeard = new ConcurrentQueue<string>();
        private readonly (string Token, int Id) bob;
        private readonly int ann;

        public OldCallTests()
        {
            bob = Register("bob@acme.example", "Bob");
            ann = Register("ann@acme.example", "Ann").Id;
        }

        [Fact]
        public void AVideoCallFromGroupInfoIsAnsweredHungUpAndRecordedInTheChat()
        {
            // The chat must exist before login so its thread is listed under the caller's name.
            Call(bob.Token, "chat", new {userIds = new[] {ann}});
            LogIn("ann@acme.example", "secret123", "ThreadTitle \"Bob Diaz\"");
            Host.SelectItem("threadViews_listView", 0);
            Host.Tap("chat_groupInfoButton");
            WaitFor("groupinfo_contactName \"Bob Diaz\"");
            Host.Tap("contact_video");
            WaitFor("playing: raw/call_dialing");

            // The first call of the server; Bob's answer gives him the call's room.
            var call = Call(bob.Token, "answerCall", new {id = 1});
            // Bob publishes only once connected, and a received stream means Ann's media reached
            // him.
            var session = new Session(Host.Application, (string)call["apiKey"], (string)call["room"]);
            session.Connected += (s, e) => session.Publish(new Publisher(Host.Application, "Bob"));
            session.StreamReceived += (s, e) => bobHeard.Enqueue("stream");
            session.Connect((string)call["token"]);
            WaitFor("\"Connected\"");
            Heard("stream");

            // Ending the call on the server before disconnecting makes the device show Call ended.
            Call(bob.Token, "endCall", new {id = 1});
            session.Disconnect();
            WaitFor("\"Call ended\"");
            Host.Tap("btnClose");
            Host.Back();
            // The chat records the call with its duration.
            WaitFor("\"Video call, 0:");
        }

        [Fact]
        public void AnAudioCallRingsIsHeldByAPhoneCallAndHungUpOnBothSides()
        {
            LogIn("ann@acme.example", "secret123", "activity Chat.Droid.Views.ThreadsView");
            // The provider agora puts the call on the RtcEngine path, which Bob joins with his
            // user id as uid.
            var call = Call(bob.Token, "call", new {userId = ann, video = false, provider = "agora"});
            var engine = RtcEngine.Create(Host.Application, "bob", new BobsEngine(bobHeard));
            engine.JoinChannel("key", (string)call["room"], null, bob.Id);
            WaitFor("playing: raw/sound_ringtone");
            Host.Tap("btnAnswer");
            WaitFor("\"Connected\"");

            // A ringing phone call puts the app call on hold, which mutes Ann's audio to Bob;
            // hanging up unmutes it.
            global::Device.Device.Run(Host, "phone ring +15550001");
            WaitFor("\"On hold\"");
            Heard("muted True");
            global::Device.Device.Run(Host, "phone hangup");
            WaitFor("\"Connected\"");
            Heard("muted False");

            Host.Tap("btnCallEnd");
            WaitFor("\"Call ended\"");
            // After Ann hung up, Bob's endCall reports the call as already ended.
            Assert.Equal("ended", (string)Call(bob.Token, "endCall", new {id = (int)call["id"]})["state"]);
            engine.LeaveChannel();
        }

        [Fact]
        public void AnAudioCallThatRingsWhileThePhoneIsAtTheEarDarkensTheScreen()
        {
            LogIn("ann@acme.example", "secret123", "activity Chat.Droid.Views.ThreadsView");
            // The proximity state is set before the call rings.
            global::Device.Device.Run(Host, "phone near");
            Call(bob.Token, "call", new {userId = ann, video = false, provider = "agora"});
            WaitFor("(screen dark)");
        }

        [Fact]
        public void TheAgoraChannelKeyIsTheDynamicKeyOfVersion4()
        {
            // Agora's sample inputs; the signature is HMAC-SHA1 over "ACS", the app id, time stamp, salt, channel, and
            // the uid and expiry as 10 digits, worked out apart from the app.
            var key = Chat.Core.Helpers.AgoraDynamicKey.ChannelKey("970ca35de60c44645bbae8a215061b33",
                "5cfd2fd1755d40ecb72977518be15d3b", "7d72365eb983485397e3e3f9d460bdda", 1446455472, 58964981, 2882341273, 1446455471);
            // The key is compared whole, so any change to field order, padding or encoding breaks
            // this test.
            Assert.Equal("004d0ec5ee3179c964fe7c0485c045541de6bff332b970ca35de60c44645bbae8a215061b3314464554720383bbf51446455471", key);
        }

        /// <summary>Waits until Bob's phone has heard the event.</summary>
        private void Heard(string what)
        {
            // Polls up to 150 times at 100 ms, about 15 seconds, before asserting.
            for (var i = 0; i < 150 && !bobHeard.Contains(what); i++)
            {
                Host.Wait(100);
            }
            Assert.Contains(what, bobHeard);
        }

        /// <summary>
        /// Records only the mute callback, as text the tests wait for.
        /// </summary>
        private sealed class BobsEngine : IRtcEngineEventHandler
        {
            private readonly ConcurrentQueue<string> heard;

            public BobsEngine(ConcurrentQueue<string> heard) => this.heard = heard;

            public override void OnUserMuteAudio(int uid, bool muted) => heard.Enqueue("muted " + muted);
        }
    }
}
