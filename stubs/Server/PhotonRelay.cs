// Stand-in of the Photon relay: rooms, players and their properties, RPCs, friends' online state.
using System.Net;

namespace StandInServer
{
    public sealed class PhotonRelay
    {
        readonly Server server;

        public PhotonRelay(Server server)
        {
            this.server = server;
            server.Route("/photon/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            Server.Reply(ctx, 404, "not found");
        }
    }
}
