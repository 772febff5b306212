using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Android.App;
using CalraRen.Chat;
using CalraRen.Chat.UI.Login;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Server;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// The app's tests boot it one at a time: the host and the app's core are one per process.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// Boots the app on the stand-in host in a new data folder; with a server, the backend
    /// replacement runs in process on a free loopback port and the app is pointed at it.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        private readonly List<string> dirs = new List<string>();
        protected readonly WebApplication Server;
        protected AndroidHost Host;

        protected DeviceTest(bool withServer = false, params string[] serverArgs)
        {
            string url = null;
            if (withServer)
            {
                Server = ServerProgram.Build(new[] {"--urls", "http://127.0.0.1:0", "--data", NewDir()}.Concat(serverArgs).ToArray());
                Server.StartAsync().Wait();
                url = ServerProgram.Address(Server);
            }
            Environment.SetEnvironmentVariable("DRANENEX_SERVER_URL", url);
            Environment.SetEnvironmentVariable("PUSH_SERVICE_URL", url);
            Environment.SetEnvironmentVariable("TALTAZO_SERVER_URL", url);
            Host = global::Device.Device.Boot(DeviceDir = NewDir(), oldVersion: OldVersion);
        }

        /// <summary>
        /// The code the server last sent to the address.
        /// </summary>
        protected string LastCode(string address) =>
            Server.Services.GetRequiredService<Outbox>().Messages.Last(m => m.Address == address).Code;

        /// <summary>
        /// Whether the phone runs the other version of the program (MvvmCross) instead of DraneNex.
        /// </summary>
        protected virtual bool OldVersion => false;

        /// <summary>
        /// The data folder of the phone in use.
        /// </summary>
        protected string DeviceDir { get; private set; }

        /// <summary>
        /// Turns the phone off and starts another with a data folder of its own.
        /// </summary>
        protected void NewDevice()
        {
            Reboot(NewDir());
        }

        /// <summary>
        /// Turns the phone off and on again, or starts the phone of that data folder instead.
        /// </summary>
        protected void Reboot(string dir = null)
        {
            Host.Dispose();
            Host = global::Device.Device.Boot(DeviceDir = dir ?? DeviceDir, oldVersion: OldVersion);
        }

        /// <summary>
        /// Makes an account, with its phone checked and its security question set, as sign-up does.
        /// </summary>
        protected CalraRen.Chat.Model.Account CreateAccount(string email, string password, string phone = "+15550001111", string name = "Ann Lee")
        {
            var (account, _) = ChatApp.Instance.AccountManager.Register(email, password, name, phone).GetAwaiter().GetResult();
            ChatApp.Instance.EvdavanApp.Command("verifyPhone", new {authorization = account.Authorization, code = LastCode(phone)}).Wait();
            var question = new SecurityQuestionVM(account.Authorization, ChatApp.Instance.EvdavanApp, account.KeyChain.DataKey,
                Observer.Create<string>(e => throw new Exception(e)), Observer.Create<bool>(_ => { }), false)
            {
                SecurityQuestion = "First pet?",
                SecurityAnswer = "Rex",
                SecurityAnswerConfirm = "Rex"
            };
            var created = question.WhenBackupCreated.FirstAsync().ToTask();
            question.OnResetSecurityQuestion();
            Assert.True(created.Wait(10000));
            return account;
        }

        /// <summary>
        /// The first account invites the second, which accepts: they are contacts of each other.
        /// </summary>
        protected void MakeContacts(CalraRen.Chat.Model.Account inviter, CalraRen.Chat.Model.Account invitee)
        {
            var app = ChatApp.Instance.EvdavanApp;
            app.Command("invite", new {authorization = inviter.Authorization, email = invitee.Email}).Wait();
            var userId = app.Command("invites", new {authorization = invitee.Authorization}).Result["received"][0].Value<int>("userId");
            app.Command("respondInvite", new {authorization = invitee.Authorization, userId, response = "accepted"}).Wait();
        }

        /// <summary>
        /// Signs in from the sign-in screen, on a device that the account already uses, and waits for the screen that follows.
        /// </summary>
        protected void SignIn(string email, string password, string expected = "activity chat.Droid.App.Main.MainActivity")
        {
            var accounts = System.Text.RegularExpressions.Regex.Match(WaitFor("LoginActivity"), "Spinner #sAccounts .* of (\\d+)");
            if (accounts.Success)
            {
                Host.SelectItem("sAccounts", int.Parse(accounts.Groups[1].Value) - 1);
            }
            Step("Welcome Back", ("etEmail", email));
            Step(expected, ("etPassword", password));
        }

        /// <summary>
        /// Types into the fields, taps Next and waits until the screen shows the text.
        /// </summary>
        protected string Step(string expected, params (string Id, string Text)[] fields)
        {
            foreach (var (id, text) in fields)
            {
                Host.TypeText(id, text);
            }
            Host.Tap("tvNext");
            return WaitFor(expected);
        }

        /// <summary>
        /// The screen once it shows the text (the server's answers come in the background).
        /// </summary>
        protected string WaitFor(string expected)
        {
            var screen = "";
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 15000 && !screen.Contains(expected);)
            {
                Host.Wait(100);
                screen = Host.DescribeScreen();
            }
            Assert.Empty(Host.Crashes);
            Assert.True(screen.Contains(expected), screen);
            return screen;
        }

        private string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "chat-device-" + Guid.NewGuid().ToString("N"));
            dirs.Add(dir);
            return dir;
        }

        public void Dispose()
        {
            Host.Dispose();
            Server?.StopAsync().Wait();
            Server?.DisposeAsync().AsTask().Wait();
            foreach (var dir in dirs.Where(Directory.Exists))
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
