// Stand-in of the web addresses the code downloads from (IP echo, geolocation, cross-promotion, profile pictures); StandIn.Settings.Redirect sends them here as /web/{host}/{path}.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace StandInServer
{
    public sealed class Web
    {
        /// <summary>The cross-promotion link text served for any .txt path; GAME_PROMO_LINK, or set by a test.</summary>
        public static string PromoLink = Environment.GetEnvironmentVariable("GAME_PROMO_LINK") ?? "https://play.google.com/store/apps";

        readonly Server server;

        public Web(Server server)
        {
            this.server = server;
            server.Route("/web/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            string[] p = ctx.Request.Url.AbsolutePath.Substring("/web/".Length).Split(new[] { '/' }, 2);
            string host = p[0], path = p.Length > 1 ? p[1] : "", ext = Path.GetExtension(path).ToLowerInvariant();
            if (host == "icanhazip.com")
                Server.Reply(ctx, 200, ctx.Request.RemoteEndPoint.Address.ToString() + "\n");
            else if (host == "freegeoip.net" && path.StartsWith("json/") && Environment.GetEnvironmentVariable("GAME_COUNTRY") != "none")
            {
                string country = Environment.GetEnvironmentVariable("GAME_COUNTRY");
                // freegeoip.net also returned country name, region, city, coordinates and time
                // zone. This stub gives only the requested ip and a country_code taken from
                // GAME_COUNTRY, US when unset, with no lookup.
                Server.Reply(ctx, 200, JsonConvert.SerializeObject(new { ip = path.Substring(5), country_code = string.IsNullOrEmpty(country) ? "US" : country }), "application/json");
            }
            else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                Server.Reply(ctx, 200, BlankPng(312, 640), "image/png");
            else if (ext == ".txt")
                Server.Reply(ctx, 200, PromoLink);
            else
                Server.Reply(ctx, 404, "not found");
        }

        /// <summary>A white image of the given size, PNG-encoded.</summary>
        public static byte[] BlankPng(int width, int height)
        {
            var raw = new byte[(width * 4 + 1) * height];
            for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i % (width * 4 + 1) == 0 ? 0 : 255);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            Be(ihdr, 0, width);
            Be(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Be(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            Be(b, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            Be(b, b.Length - 4, (int)~crc);
            s.Write(b, 0, b.Length);
        }
    }
}
