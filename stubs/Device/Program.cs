// The stand-in device's program: boots the phone and starts the app (Phone), then takes the
// user's commands, one a line, from standard input (so a run can be piped), and shows the screen
// after each. A name is what the screen shows for a spot (a text, an image's file name, a font
// glyph's code as "glyph E7F4", a numbered name "Save #2"), or its StyleId, AutomationId or ClassId;
// an exact name is taken before a partial one. Commands:
//   tap NAME              a button, title-bar or toolbar item, tab, list row, switch, tappable view
//   hold NAME             a long press: its long-press command, or a list row's context actions
//                         (shown as "context actions:", then tapped by name)
//   type NAME = TEXT      into an entry, editor, picker (one of its items), date/time picker, stepper
//                         or slider (a number), by its placeholder, title, name or the label beside
//                         or above it; an empty TEXT empties an entry
//   pull | scroll         pull the list on screen down to refresh it | scroll it to its end
//   link TEXT             follow the link with that text in a page the web view on screen loaded
//   answer TEXT           the open alert's button with that text (while an alert is open, touches are refused)
//   back                  Android's back key (closes open context actions, else dismisses an open alert, first)
//   sleep | resume | online | offline
//   tray TEXT             a tap on the tray notification whose title or text holds TEXT
//   draw X,Y X,Y ...      a finger stroke on the drawing surface on screen (dp from its top left)
//   wait SECONDS          the phone runs on for that long (timers, delays, answers) before the next command
//   screen | quit
//   push KIND ...         a push message from the union (see Push.cs)
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;

namespace DALVINOR.MAP.StandInDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // Commands are taken while a request is on its way once it has taken a while: soon when typed, later when piped.
            var mainThread = new MainThread { WaitingTime = TimeSpan.FromSeconds(Console.IsInputRedirected ? 10 : 2) };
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
                    mainThread.RunPending();
                    if (mainThread.IsQuiet)
                        screen.Print(false);
                    continue;
                }

                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    return 0;

                if (line.StartsWith("wait ", StringComparison.Ordinal) && double.TryParse(line.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    mainThread.RunFor(TimeSpan.FromSeconds(seconds));
                else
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
            // An open alert is modal, as on a phone: no touch reaches the page under it, and back dismisses it.
            var alertOpen = screen.PageAlerts.Count > 0 || Screen.Dialogs.PendingAlert != null;
            if (alertOpen && new[] { "tap", "hold", "pull", "scroll", "link", "type", "draw" }.Contains(verb))
            {
                Console.WriteLine("?? an alert is open: answer it (or back)");
                return;
            }

            switch (verb)
            {
                case "tap":
                    Commands.Tap(rest);
                    break;
                case "hold":
                    Commands.Hold(rest);
                    break;
                case "pull":
                    Commands.Pull();
                    break;
                case "scroll":
                    Commands.Scroll();
                    break;
                case "link":
                    Commands.Link(rest);
                    break;
                case "type":
                    // The line comes trimmed: "type NAME =" types an empty text.
                    var equals = (rest + " ").IndexOf(" = ", StringComparison.Ordinal);
                    if (equals < 0)
                        Console.WriteLine("?? type TARGET = TEXT");
                    else
                        Commands.Type(rest.Substring(0, equals).Trim(), equals + 3 < rest.Length ? rest.Substring(equals + 3) : string.Empty);
                    break;
                case "answer":
                    Commands.Answer(screen, rest);
                    break;
                case "back":
                    if (Screen.ContextRow != null)
                        Screen.ContextRow = null;
                    else if (alertOpen)
                        Commands.Dismiss(screen);
                    else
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
                    Console.WriteLine("?? wait SECONDS");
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
