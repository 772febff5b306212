// The device program of the Android host stand-in: boots the app as a phone would and reads commands.
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;

namespace Device
{
    /// <summary>
    /// One command a line: screen, type ID TEXT, tap ID|TEXT, longtap ID|TEXT (the rest of the line; ID#N is the N-th of
    /// the views that share an id), hold ID MS (a finger held on the view for MS), link ID [TEXT], pull ID,
    /// item LIST INDEX [tap|longtap], menu ITEM, dialog BUTTON, back, home MS, kill (the system ends the app's process in the
    /// background, keeping its task; the device goes on in a new process), intent ACTIVITY|ACTION [type=MIME] [data=URI] [key=value ...] (a value with spaces in
    /// quotes; android.intent.extra.STREAM=FILE shares a file, repeated for SEND_MULTIPLE), pick FILE... (answers the
    /// pending pick or capture), vault login EMAIL PASSWORD (with --vault), notification INDEX (taps a kept notification),
    /// swipe LIST [back], finger ok|bad|enrol (touches the fingerprint sensor, or enrols another finger), phone ACTION
    /// (ring NUMBER, answer, hangup, near, far, bluetooth on|off, headset on|off), restrict KEY=VALUE... (the app's MDM
    /// restrictions), wait MS, quit.
    /// </summary>
    public static class Device
    {
        /// <summary>Set by kill: what the system keeps of the app for its next process.</summary>
        private static string killed;

        public static AndroidHost Boot(string dataDir, bool vault = false, bool fingerprint = false, bool oldVersion = false, string keptTask = null)
        {
            Directory.CreateDirectory(dataDir);
            // On a phone the app's personal folder is in its own data folder; .NET gives it as
            // HOME/Documents, and only when that folder exists.
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(dataDir));
            Directory.CreateDirectory(Path.Combine(dataDir, "Documents"));
            // --old-version: the other version of the program (its own [Application], launcher, resources and package).
            var host = oldVersion
                ? new AndroidHost(Path.GetFullPath(dataDir), typeof(Chat.Droid.Resource).Assembly, typeof(Chat.Droid.Resource),
                    Path.Combine(AppContext.BaseDirectory, "Taltazo", "Resources"), "com.fentalor.taltazo.android.v3")
                : new AndroidHost(Path.GetFullPath(dataDir), typeof(chat.Droid.Resource).Assembly, typeof(chat.Droid.Resource));
            if (vault)
            {
                host.Install(new Vault());
            }
            // The other version's calls meet in the rooms of its server, where the phones of other processes are too.
            if (oldVersion && Environment.GetEnvironmentVariable("TALTAZO_SERVER_URL") is string server && server != "")
            {
                Libraries.Calls.CallRooms.Relay = new Libraries.Calls.ServerRelay(server);
            }
            host.Fingerprint.Enrolled = fingerprint;
            // After kill the app's new process waits in the background for its next start.
            if (keptTask != null)
            {
                host.KeepTask(keptTask);
                return host;
            }
            host.Boot();
            // The start screen plays an intro of a few seconds before it takes input.
            host.WaitForIdle(30000, 3000);
            return host;
        }

        /// <summary>
        /// Carries out one command line and returns what to print; null for quit.
        /// </summary>
        public static string Run(AndroidHost host, string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return "";
            }

            switch (parts[0])
            {
                case "screen":
                    return host.DescribeScreen();
                case "type":
                    return host.TypeText(parts[1], parts.Length > 2 ? parts[2] : "") ?? "ok";
                case "tap":
                    return host.Tap(line.Trim().Substring(4).Trim()) ?? "ok";
                case "longtap":
                    return host.LongTap(line.Trim().Substring(8).Trim()) ?? "ok";
                case "hold":
                    return host.Hold(parts[1], int.Parse(parts[2])) ?? "ok";
                case "pull":
                    host.PullToRefresh(parts[1]);
                    break;
                case "link":
                    host.TapLink(parts[1], parts.Length > 2 ? parts[2] : null);
                    break;
                case "item":
                    var rest = parts[2].Split(' ');
                    return host.SelectItem(parts[1], int.Parse(rest[0]), rest.Length > 1 && rest[1] == "longtap") ?? "ok";
                case "menu":
                    if (!host.SelectMenuItem(line.Trim().Substring(5)))
                    {
                        return host.TopDialog != null ? $"\"{line.Trim().Substring(5)}\" is behind the dialog: nothing happens" : "no menu item " + line.Trim().Substring(5);
                    }
                    break;
                case "dialog":
                    host.PressDialogButton(line.Trim().Substring(7));
                    break;
                case "back":
                    host.Back();
                    break;
                case "home":
                    // Home, a pause of MS, then the app's icon.
                    host.Home();
                    host.Wait(int.Parse(parts[1]));
                    host.BringToFront();
                    break;
                case "kill":
                    killed = host.EndProcessKeepingTask();
                    break;
                case "intent":
                    // An action that a service's filter takes starts that service, as the system would.
                    if (!host.StartServiceFromOutside(new Intent(parts[1])))
                    {
                        host.StartFromOutside(ExternalIntent(host, Regex.Matches(line.Trim(), "(?:[^\\s\"]+|\"[^\"]*\")+").Skip(1).Select(m => m.Value.Replace("\"", "")).ToArray()));
                    }
                    break;
                case "notification":
                    if (!host.OpenNotificationAt(int.Parse(parts[1])))
                    {
                        return "no notification " + parts[1];
                    }
                    break;
                case "vault":
                    var words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                    (host.OtherApps.OfType<Vault>().FirstOrDefault() ?? throw new InvalidOperationException("The vault is not installed (--vault).")).Login(words[2], words[3]);
                    host.WaitForIdle();
                    break;
                case "swipe":
                    return host.Swipe(parts[1], parts.Length < 3 || parts[2] != "back") ?? "ok";
                case "pick":
                    host.Pick(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray());
                    break;
                case "finger":
                    if (parts[1] == "enrol")
                    {
                        host.Fingerprint.Enrol();
                    }
                    else if (!host.Fingerprint.Touch(parts[1] == "ok"))
                    {
                        return "nothing listens to the fingerprint sensor";
                    }
                    break;
                case "phone":
                    return host.Phone.Act(line.Trim().Substring(5)) ?? "ok";
                case "restrict":
                    host.Restrict(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1));
                    break;
                case "wait":
                    host.Wait(int.Parse(parts[1]));
                    break;
                case "quit":
                    return null;
                default:
                    return "unknown command " + parts[0];
            }

            return "ok";
        }

        private static Intent ExternalIntent(AndroidHost host, string[] args)
        {
            var activity = host.AppAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                (t.Name == args[0] || t.FullName == args[0]));
            var intent = activity != null ? new Intent(host.Application, activity) : new Intent(args[0]);
            var streams = new List<Android.OS.IParcelable>();
            foreach (var pair in args.Skip(1).Select(a => a.Split('=', 2)))
            {
                if (pair[0] == "type")
                {
                    intent.SetType(pair[1]);
                }
                else if (pair[0] == "data")
                {
                    intent.SetData(Android.Net.Uri.Parse(pair[1]));
                }
                else if (pair[0] == Intent.ExtraStream)
                {
                    // The sending app hands out a content URI of its file.
                    streams.Add(Android.Support.V4.Content.FileProvider.GetUriForFile(host.Application, "com.android.providers.media.documents", new Java.IO.File(Path.GetFullPath(pair[1]))));
                }
                else
                {
                    intent.PutExtra(pair[0], pair[1]);
                }
            }
            if (intent.Action == Intent.ActionSendMultiple)
            {
                intent.PutParcelableArrayListExtra(Intent.ExtraStream, streams);
            }
            else if (streams.Count > 0)
            {
                intent.PutExtra(Intent.ExtraStream, streams[0]);
            }

            return intent;
        }

        public static int Main(string[] args)
        {
            var dataIndex = Array.IndexOf(args, "--data");
            var dataDir = dataIndex >= 0 ? args[dataIndex + 1] : Path.Combine(Path.GetTempPath(), "dranenex-device");
            // The push service's stand-in is the server's, unless PUSH_SERVICE_URL names another.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PUSH_SERVICE_URL")))
            {
                Environment.SetEnvironmentVariable("PUSH_SERVICE_URL", Environment.GetEnvironmentVariable(args.Contains("--old-version") ? "TALTAZO_SERVER_URL" : "DRANENEX_SERVER_URL"));
            }
            // --task FILE: this process follows one that kill ended; the file holds what the system kept of the app.
            var taskIndex = Array.IndexOf(args, "--task");
            var keptTask = taskIndex >= 0 ? File.ReadAllText(args[taskIndex + 1]) : null;
            if (taskIndex >= 0)
            {
                File.Delete(args[taskIndex + 1]);
                args = args.Take(taskIndex).Concat(args.Skip(taskIndex + 2)).ToArray();
            }
            var host = Boot(dataDir, args.Contains("--vault"), args.Contains("--fingerprint"), args.Contains("--old-version"), keptTask);
            if (args.Contains("--outlook"))
            {
                // Outlook, another app on the phone: it takes the mails written in it.
                host.Install(new OtherApp("com.microsoft.office.outlook", new byte[0]) { Activities = { [Intent.ActionSendto] = _ => (Result.Ok, null) } });
            }
            string line;
            while ((line = ReadLine()) != null)
            {
                string output;
                try
                {
                    output = Run(host, line);
                }
                catch (Exception e)
                {
                    output = "error: " + e.Message;
                }

                if (output == null)
                {
                    break;
                }

                Console.WriteLine(output);
                foreach (var crash in host.Crashes)
                {
                    Console.WriteLine("crash: " + crash);
                }

                host.Crashes.Clear();
                if (killed != null)
                {
                    // The app's process ended: the device goes on in a new process (this one's threads and statics end with it),
                    // on the same standard input and output.
                    var file = Path.GetTempFileName();
                    File.WriteAllText(file, killed);
                    var self = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? new[] { Environment.ProcessPath, typeof(Device).Assembly.Location } : new[] { Environment.ProcessPath };
                    var environment = Environment.GetEnvironmentVariables().Cast<System.Collections.DictionaryEntry>().Select(e => e.Key + "=" + e.Value);
                    execve(Environment.ProcessPath, self.Concat(args).Concat(new[] { "--task", file, null }).ToArray(), environment.Append(null).ToArray());
                    throw new InvalidOperationException("The device could not start its new process: error " + Marshal.GetLastPInvokeError());
                }
            }

            host.Dispose();
            return 0;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int execve(string path, string[] argv, string[] envp);

        private static readonly Stream Input = Console.OpenStandardInput();

        /// <summary>A line of standard input, read a byte at a time so that none of the next lines is taken from the new process of kill.</summary>
        private static string ReadLine()
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (Input.Read(one, 0, 1) == 1)
            {
                if (one[0] == '\n')
                {
                    return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                }
                bytes.Add(one[0]);
            }
            return bytes.Count > 0 ? Encoding.UTF8.GetString(bytes.ToArray()) : null;
        }
    }
}
