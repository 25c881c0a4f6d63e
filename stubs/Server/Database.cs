// Stand-in of the game's legacy PHP database endpoints that DataBaseManager posts to.
using System.Net;

namespace StandInServer
{
    public sealed class Database
    {
        readonly Server server;

        public Database(Server server)
        {
            this.server = server;
            server.Route("/db/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            Server.Reply(ctx, 404, "not found");
        }
    }
}
