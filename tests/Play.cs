using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Plays the game from the start (the example program) with a script of commands, against one stand-in server in this process.</summary>
    public static class Play
    {
        public static readonly string Server = NewServer().Url;

        /// <summary>A stand-in server of its own on a free loopback port.</summary>
        public static StandInServer.Server NewServer()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return StandInServer.Server.Start("http://127.0.0.1:" + port + "/");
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

        /// <summary>Each expected answer appears in the output after the one before it ("*..." : a line holding it).</summary>
        public static void InOrder(string output, params string[] expected)
        {
            var lines = Lines(output);
            int at = -1;
            foreach (string e in expected)
            {
                int i = Array.FindIndex(lines, at + 1, l => l == e || e[0] == '*' && l.Contains(e.Substring(1)));
                Assert.True(i > at, "missing \"" + e + "\" after line " + at + " in:\n" + output);
                at = i;
            }
        }

        /// <summary>The device's profile row in the stand-in database, read as the game reads it (getUser, then getUserData).</summary>
        public static JObject Row(string device)
        {
            using (var http = new HttpClient())
            {
                string Post(string php, string field, string value) =>
                    http.PostAsync(Server + "db/" + php, new FormUrlEncodedContent(new[] { KeyValuePair.Create(field, value) })).Result.Content.ReadAsStringAsync().Result;
                return JObject.Parse(Post("getUserData.php", "id", Post("getUser.php", "device_id", device)));
            }
        }

        /// <summary>The player's cloud save (PlayFab user data), read from the stand-in back end as the device logs in.</summary>
        public static JObject Cloud(string device)
        {
            using (var http = new HttpClient())
            {
                JObject Post(string api, string body, string ticket)
                {
                    var m = new HttpRequestMessage(HttpMethod.Post, Server + "playfab/Client/" + api) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                    if (ticket != null) m.Headers.Add("X-Authorization", ticket);
                    return (JObject)JObject.Parse(http.SendAsync(m).Result.Content.ReadAsStringAsync().Result)["data"];
                }
                string t = (string)Post("LoginWithAndroidDeviceID", "{\"AndroidDeviceId\": \"" + device + "\"}", null)["SessionTicket"];
                return (JObject)Post("GetUserData", "{}", t)["Data"];
            }
        }
    }
}
