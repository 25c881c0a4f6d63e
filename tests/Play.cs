using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Plays the game from the start (the example program) with a script of commands, against one stand-in server in this process.</summary>
    public static class Play
    {
        public static readonly string Server = StartServer();

        static string StartServer()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            StandInServer.Server.Start(url);
            return url;
        }

        /// <summary>A new player's data folder.</summary>
        public static string NewPlayer()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs the start with the player's data folder and the commands, then quits; answers all it printed.</summary>
        public static Task<string> RunAsync(string data, string[] commands, params string[] settings)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            foreach (var a in new[] { "--data", data, "--device", Path.GetFileName(data), "--server", Server }.Concat(settings)) psi.ArgumentList.Add(a);
            var p = Process.Start(psi);
            var output = p.StandardOutput.ReadToEndAsync();
            var errors = p.StandardError.ReadToEndAsync();
            foreach (var c in commands) p.StandardInput.WriteLine(c);
            p.StandardInput.WriteLine("quit");
            return Task.Run(() =>
            {
                if (!p.WaitForExit(180000)) { p.Kill(); throw new TimeoutException(string.Join("; ", commands)); }
                return output.Result + errors.Result;
            });
        }

        public static string Run(string data, params string[] commands) { return RunAsync(data, commands).Result; }

        /// <summary>The lines of the output, trimmed.</summary>
        public static string[] Lines(string output) { return output.Split('\n').Select(l => l.Trim()).ToArray(); }
    }
}
