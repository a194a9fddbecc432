// Stand-in for the phone, as a console: starts LorraZo, then reads one touch or device event per line from stdin
// and prints the screen once the app has settled.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DeviceStandIn
{
    static class Program
    {
        const string Help = @"commands:
  type <name> <text>          type into a field (x:Name or placeholder)
  tap <text>                  tap a button, toolbar item, text, cell, row, tab... (or a date on a schedule)
  swipe                       swipe the carousel to its next item
  pull                        pull the list down to refresh it
  answer <text>               answer the dialog on top (a button, or the text it asks for)
  back                        the back key
  push-token <token>          a new push token
  push <k=v> [k=v...]         a push arrives (push-open: the user also taps it)
  link <uri>                  a deep link opens the app
  night on|off                the system's dark theme
  net on|off                  the network
  sleep | resume              the app goes to the background / comes back
  photo <path>|cancel         the image the camera or gallery hands over next
  google <id> <email> <name>  the Google account picked next (google cancel: the user cancels)
  facebook <id> <email> <name>
  contact <name> <email> <phone>  a contact in the address book (name with spaces: use _ between words)
  show | help | quit";

        static int Main()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                Console.WriteLine(Settle(phone));
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    if (line == "quit")
                        break;
                    try
                    {
                        if (!Run(phone, line))
                        {
                            Console.WriteLine(Help);
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("(" + e.Message + ")");
                    }
                    // Unlike a phone, where the user can touch again while the app is still
                    // changing, the next line is read only once the screen has held still for 500
                    // ms or after 15 s at most, so a change that comes later is seen only at the
                    // next command.
                    Console.WriteLine(Settle(phone));
                }
            }
            return 0;
        }

        static bool Run(Phone phone, string line)
        {
            string command = line.Split(' ')[0];
            string rest = line.Substring(command.Length).Trim();
            string[] args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (command)
            {
                case "type":
                    phone.Type(args[0], rest.Substring(args[0].Length).Trim());
                    return true;
                case "tap":
                    phone.Tap(rest);
                    return true;
                case "swipe":
                    phone.Swipe();
                    return true;
                case "pull":
                    phone.Pull();
                    return true;
                case "answer":
                    phone.Answer(rest);
                    return true;
                case "back":
                    phone.Back();
                    return true;
                case "push-token":
                    phone.PushToken(rest);
                    return true;
                case "push":
                case "push-open":
                    var data = new Dictionary<string, object>();
                    foreach (var pair in args)
                    {
                        int eq = pair.IndexOf('=');
                        data[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? "" : pair.Substring(eq + 1);
                    }
                    phone.Push(data, command == "push-open");
                    return true;
                case "link":
                    phone.DeepLink(rest);
                    return true;
                case "night":
                    phone.NightMode(rest == "on");
                    return true;
                case "net":
                    phone.Network(rest == "on");
                    return true;
                case "sleep":
                    phone.Sleep();
                    return true;
                case "resume":
                    phone.Resume();
                    return true;
                case "photo":
                    phone.Photo(rest == "cancel" ? null : rest);
                    return true;
                case "google":
                    if (rest == "cancel")
                        phone.Google(null, null, null);
                    else
                        phone.Google(args[0], args[1], string.Join(" ", args, 2, args.Length - 2));
                    return true;
                case "facebook":
                    if (rest == "cancel")
                        phone.Facebook(null, null, null);
                    else
                        phone.Facebook(args[0], args[1], string.Join(" ", args, 2, args.Length - 2));
                    return true;
                case "contact":
                    phone.Contact(args[0].Replace('_', ' '), args.Length > 1 ? args[1] : "", args.Length > 2 ? args[2] : "");
                    return true;
                case "show":
                    return true;
                default:
                    return false;
            }
        }

        // The screen once it has stopped changing for half a second (at most 15 s).
        static string Settle(Phone phone)
        {
            var clock = Stopwatch.StartNew();
            string screen = phone.Screen();
            var still = Stopwatch.StartNew();
            while (still.ElapsedMilliseconds < 500 && clock.ElapsedMilliseconds < 15000)
            {
                Thread.Sleep(100);
                string now = phone.Screen();
                if (now != screen)
                {
                    screen = now;
                    still.Restart();
                }
            }
            return screen;
        }
    }
}
