// Stand-in of the web addresses the code downloads from (IP echo, geolocation, cross-promotion, profile pictures); StandIn.Settings.Redirect sends them here as /web/{host}/{path}.
using System.Net;

namespace StandInServer
{
    public sealed class Web
    {
        readonly Server server;

        public Web(Server server)
        {
            this.server = server;
            server.Route("/web/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            Server.Reply(ctx, 404, "not found");
        }
    }
}
