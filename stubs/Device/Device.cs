// The device program of the Android host stand-in: boots the app as a phone would and reads commands.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;

namespace Device
{
    /// <summary>
    /// One command a line: screen, type ID TEXT, tap ID, longtap ID, link ID [TEXT], pull ID, item LIST INDEX [tap|longtap],
    /// menu ITEM, dialog BUTTON, back, home MS, intent ACTIVITY [key=value ...], pick FILE... (answers the pending pick or
    /// capture), finger ok|bad|enrol (touches the fingerprint sensor, or enrols another finger), wait MS, quit.
    /// </summary>
    public static class Device
    {
        public static AndroidHost Boot(string dataDir, bool fingerprint = false)
        {
            Directory.CreateDirectory(dataDir);
            // On a phone the app's personal folder is in its own data folder; .NET gives it as
            // HOME/Documents, and only when that folder exists.
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(dataDir));
            Directory.CreateDirectory(Path.Combine(dataDir, "Documents"));
            var host = new AndroidHost(Path.GetFullPath(dataDir), typeof(chat.Droid.Resource).Assembly, typeof(chat.Droid.Resource));
            host.Fingerprint.Enrolled = fingerprint;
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
                    host.TypeText(parts[1], parts.Length > 2 ? parts[2] : "");
                    break;
                case "tap":
                    host.Tap(parts[1]);
                    break;
                case "longtap":
                    host.LongTap(parts[1]);
                    break;
                case "pull":
                    host.PullToRefresh(parts[1]);
                    break;
                case "link":
                    host.TapLink(parts[1], parts.Length > 2 ? parts[2] : null);
                    break;
                case "item":
                    var rest = parts[2].Split(' ');
                    host.SelectItem(parts[1], int.Parse(rest[0]), rest.Length > 1 && rest[1] == "longtap");
                    break;
                case "menu":
                    if (!host.SelectMenuItem(line.Trim().Substring(5)))
                    {
                        return "no menu item " + line.Trim().Substring(5);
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
                case "intent":
                    host.StartFromOutside(ExternalIntent(host, line.Trim().Split(' ').Skip(1).ToArray()));
                    break;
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
            var activity = host.AppAssembly.GetTypes().First(t => typeof(Activity).IsAssignableFrom(t) &&
                (t.Name == args[0] || t.FullName == args[0]));
            var intent = new Intent(host.Application, activity);
            foreach (var pair in args.Skip(1).Select(a => a.Split('=', 2)))
            {
                intent.PutExtra(pair[0], pair[1]);
            }

            return intent;
        }

        public static int Main(string[] args)
        {
            var dataIndex = Array.IndexOf(args, "--data");
            var dataDir = dataIndex >= 0 ? args[dataIndex + 1] : Path.Combine(Path.GetTempPath(), "dranenex-device");
            var host = Boot(dataDir, args.Contains("--fingerprint"));
            string line;
            while ((line = Console.ReadLine()) != null)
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
            }

            host.Dispose();
            return 0;
        }
    }
}
