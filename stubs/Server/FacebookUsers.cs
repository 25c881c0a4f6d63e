// Stand-in of Facebook's user graph: the users who logged in with Facebook are registered here,
// and every other registered user is their friend.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace StandInServer
{
    public sealed class FacebookUsers
    {
        /// <summary>Facebook id to first name.</summary>
        public readonly ConcurrentDictionary<string, string> Users = new ConcurrentDictionary<string, string>();

        public IEnumerable<KeyValuePair<string, string>> FriendsOf(string id)
        {
            return Users.Where(u => u.Key != id).OrderBy(u => u.Key);
        }

        public void Handle(HttpListenerContext ctx)
        {
            Server.Reply(ctx, 404, "not found");
        }
    }
}
