// The stand-in device's program: boots the phone and starts the app (Phone), then takes the
// user's commands, one a line, from standard input (so a run can be piped), and shows the screen
// after each. Commands:
//   tap TEXT              a button, toolbar item, list row, switch, tab or tappable label by its text
//   hold TEXT             a long press on a list row or view by its text (selects an inbox message)
//   type TARGET = TEXT    into an entry or editor by its placeholder or name (StyleId)
//   answer TEXT           the open alert's button with that text
//   back | sleep | resume | online | offline
//   tray TEXT             a tap on the tray notification whose title or text holds TEXT
//   draw X,Y X,Y ...      a finger stroke on the drawing surface on screen (dp from its top left)
//   wait SECONDS | screen | quit
//   push KIND ...         a push message from the union (see Push.cs)
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using Xamarin.Essentials;

namespace DALVINOR.MAP.StandInDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var mainThread = new MainThread();
            var screen = new Screen();
            mainThread.AfterEachWork = screen.Follow;

            Console.WriteLine($"(device folder {Android.App.DeviceRuntime.Folder()}, server {Android.App.DeviceRuntime.ServerUrl})");
            mainThread.Post(() => Phone.Start(mainThread));
            mainThread.RunUntilQuiet();
            screen.Print(true);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (true)
            {
                if (!lines.TryTake(out var line, 200))
                {
                    if (lines.IsCompleted)
                        return 0;
                    // Between commands: timers, alarms and late answers may change the screen.
                    mainThread.RunUntilQuiet();
                    screen.Print(false);
                    continue;
                }

                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    return 0;

                mainThread.Post(() => Run(line, screen));
                mainThread.RunUntilQuiet();
                screen.Print(true);
            }
        }

        static void Run(string line, Screen screen)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    Commands.Tap(rest);
                    break;
                case "hold":
                    Commands.Hold(rest);
                    break;
                case "type":
                    var equals = rest.IndexOf(" = ", StringComparison.Ordinal);
                    if (equals < 0)
                        Console.WriteLine("?? type TARGET = TEXT");
                    else
                        Commands.Type(rest.Substring(0, equals).Trim(), rest.Substring(equals + 3));
                    break;
                case "answer":
                    Commands.Answer(screen, rest);
                    break;
                case "back":
                    Phone.Back();
                    break;
                case "sleep":
                    Phone.Sleep();
                    break;
                case "resume":
                    Phone.Resume();
                    break;
                case "draw":
                    Commands.Draw(rest);
                    break;
                case "tray":
                    if (!Phone.TapNotification(rest))
                        Console.WriteLine($"?? no notification in the tray says \"{rest}\"");
                    break;
                case "online":
                case "offline":
                    Android.App.DeviceRuntime.Online = verb == "online";
                    Connectivity.SetNetworkAccess(verb == "online" ? NetworkAccess.Internet : NetworkAccess.None);
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "push":
                    Push.Run(rest);
                    break;
                case "screen":
                    break;
                default:
                    Console.WriteLine("?? unknown command: " + verb);
                    break;
            }
        }
    }
}
