// Stand-in for the phone: starts the app as Android would (its MainLauncher activity), shows the screen and applies
// the user's commands read from standard input, printing the screen again after each.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace MelnoBex.Host
{
    /// <summary>
    /// Loads the app assembly and starts it, then loops: a background thread queues input lines
    /// while the main loop drains UI work, runs one command per line and re-renders, until input
    /// ends or quit.
    /// </summary>
    public static class Program
    {
        static readonly Assembly App = Assembly.Load("MelnoBex");

        public static void Main()
        {
            Phone.Start(App);
            Console.Write(Screen.Render());
            // The user types on another thread; meanwhile the phone keeps running (timers, location updates).
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string read;
                while ((read = Console.ReadLine()) != null) lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!lines.IsCompleted)
            {
                UiThread.RunUntilIdle(50);
                if (!lines.TryTake(out var line, 50)) continue;
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    Run(words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                Console.Write(Screen.Render());
            }
        }

        static void Run(string[] w)
        {
            int N() => int.Parse(w[1]);
            string Rest() => w.Length > 2 ? w[2] : "";
            switch (w[0])
            {
                case "show": Screen.WaitIdle(); break;
                case "tap": Screen.Tap(N()); break;
                case "type": Screen.Type(N(), Rest()); break;
                case "pick": Screen.Pick(N(), int.Parse(Rest())); break;
                case "date": Screen.Date(N(), DateTime.Parse(Rest(), CultureInfo.InvariantCulture)); break;
                case "check": Screen.Check(N()); break;
                case "photo": Screen.Photo(string.Join(" ", w.Skip(1))); break;
                case "draw":
                    Screen.Draw(N(), Rest().Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(','))
                        .Select(p => new Point(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture))));
                    break;
                case "network": Screen.Network(w[1] == "on"); break;
                case "back": Screen.Back(); break;
                case "alarm": Alarm(string.Join(" ", w.Skip(1))); break;
                default: Console.WriteLine("commands: show, tap N, type N text, pick N index, date N yyyy-MM-dd, check N, photo PATH, draw N x,y x,y ..., network on|off, back, alarm TITLE | MESSAGE, quit"); break;
            }
        }

        // What the system does when an alarm set for the app's receiver goes off: the explicit broadcast, with its extras.
        static void Alarm(string text)
        {
            var intent = new Intent(Activity.Current, App.GetTypes().First(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null));
            var parts = text.Split('|', 2);
            if (text.Length > 0) intent.PutExtra("title", parts[0].Trim()).PutExtra("message", parts.Length > 1 ? parts[1].Trim() : "");
            Activity.Current.SendBroadcast(intent);
            Screen.WaitIdle();
        }

    }
}
