// The stand-in of the game's servers, on loopback at the address from a setting: the Photon relay,
// the PlayFab back end, the legacy PHP database endpoints, the Facebook users and the web addresses
// the code downloads from. Each part handles the paths under its prefix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<KeyValuePair<string, Action<HttpListenerContext>>> routes = new List<KeyValuePair<string, Action<HttpListenerContext>>>();
        public readonly string Url;
        public readonly FacebookUsers Facebook = new FacebookUsers();
        public readonly PhotonRelay Photon;

        public Server(string url)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            listener.Prefixes.Add(Url);
            Route("/facebook/", Facebook.Handle);
            Photon = new PhotonRelay(this);
            new PlayFabBackend(this);
            new Database(this);
            new Web(this);
        }

        /// <summary>Requests whose path starts with the prefix go to the handler, which writes the response.</summary>
        public void Route(string prefix, Action<HttpListenerContext> handler)
        {
            routes.Add(new KeyValuePair<string, Action<HttpListenerContext>>(prefix, handler));
        }

        public static Server Start(string url)
        {
            var server = new Server(url);
            server.listener.Start();
            new Thread(server.Loop) { IsBackground = true, Name = "stand-in server" }.Start();
            return server;
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                foreach (var r in routes)
                    if (path.StartsWith(r.Key)) { r.Value(ctx); return; }
                Reply(ctx, 404, "not found");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("server: " + e);
                try { Reply(ctx, 500, e.Message); } catch (Exception) { }
            }
        }

        public static string Body(HttpListenerContext ctx)
        {
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) return r.ReadToEnd();
        }

        public static void Reply(HttpListenerContext ctx, int status, string text, string type = "text/plain")
        {
            Reply(ctx, status, Encoding.UTF8.GetBytes(text ?? ""), type);
        }

        public static void Reply(HttpListenerContext ctx, int status, byte[] data, string type)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        public void Dispose() { listener.Close(); }

        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:5080/";
            Start(url);
            Console.WriteLine("stand-in server at " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
