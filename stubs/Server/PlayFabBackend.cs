// Stand-in of the PlayFab back end: accounts, user data, statistics, leaderboards, title data, matchmaking, cloud script.
using System.Net;

namespace StandInServer
{
    public sealed class PlayFabBackend
    {
        readonly Server server;

        public PlayFabBackend(Server server)
        {
            this.server = server;
            server.Route("/playfab/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            Server.Reply(ctx, 404, "not found");
        }
    }
}
