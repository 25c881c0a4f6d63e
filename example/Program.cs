// The start: does the Unity player's part for the game's scripts. Settings from arguments or
// environment, the stand-in server started in-process when none answers, then frames in real
// time with the commands read from standard input acting between them.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace Example
{
    /// <summary>
    /// Parses settings, makes sure a server answers, then drives frames and commands until
    /// Host.Stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Arguments are read as name and value pairs. A lone trailing name is skipped because
            // i + 1 must be inside the array, and an unknown name ends the program with exit code
            // 2.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--data": StandIn.Settings.DataFolder = v; break;
                    case "--device": StandIn.Settings.DeviceId = v; break;
                    case "--fb-id": StandIn.Settings.FacebookUserId = v; break;
                    case "--fb-name": StandIn.Settings.FacebookFirstName = v; break;
                    // A slash is added when missing, so paths such as "db/" can be appended
                    // directly.
                    case "--server": StandIn.Settings.ServerUrl = v.EndsWith("/") ? v : v + "/"; break;
                    case "--offer-wall": StandIn.Settings.OfferWallEarns = int.Parse(v); break;
                    default: Console.Error.WriteLine("unknown setting " + args[i]); return 2;
                }
            }
            // When nothing accepts a TCP connection at the server URL, a server is started inside
            // this process at that same URL.
            if (!ServerAnswers(StandIn.Settings.ServerUrl))
            {
                StandInServer.Server.Start(StandIn.Settings.ServerUrl);
                Console.WriteLine("started the stand-in server at " + StandIn.Settings.ServerUrl);
            }

            // Commands are read on a background thread so a blocking ReadLine never stalls frames.
            // At the end of input a quit is queued, so a piped script ends the game.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true }.Start();

            Host.Boot();
            var clock = Stopwatch.StartNew();
            double last = 0, resume = 0;
            while (!Host.Stopped)
            {
                double now = clock.Elapsed.TotalSeconds;
                // The real time since the last frame, capped at 0.1 s, so a long stall such as a
                // slow command counts as one 0.1 s step.
                Host.Frame((float)Math.Min(now - last, 0.1));
                last = now;
                string cmd;
                // Queued commands run between frames until one sets a wait. For example, "wait 2"
                // makes resume now + 2, and later commands stay queued while frames go on.
                while (now >= resume && lines.TryTake(out cmd))
                {
                    float wait;
                    string answer = Host.Execute(cmd, out wait);
                    if (answer.Length > 0) Console.WriteLine(answer);
                    resume = now + wait;
                    // After quit no further queued command is run.
                    if (Host.Stopped) break;
                }
                // Sleeps for what is left of the 1/30 s frame. For example, 10 ms of work leaves
                // about 23 ms; a negative remainder becomes 0.
                Thread.Sleep(Math.Max(0, (int)((last + Host.FrameTime - clock.Elapsed.TotalSeconds) * 1000)));
            }
            return 0;
        }

        static bool ServerAnswers(string url)
        {
            var uri = new Uri(url);
            try
            {
                // Waits at most 500 ms for the connection. A timeout gives false, and any
                // exception, such as an unresolvable host, is caught below as false.
                using (var c = new TcpClient()) return c.ConnectAsync(uri.Host, uri.Port).Wait(500) && c.Connected;
            }
            catch (Exception) { return false; }
        }
    }
}
