/*
 * Keeps user names and passwords in a dictionary that AddUser fills, replacing an existing
 * password, and that ClearUser empties. Authenticate looks up the name and compares the passwords
 * ordinally.
 */
using System.Collections.Generic;

namespace PhonebookServer.HttpServer.Server
{
    /// <summary>
    /// Accepts the user names and passwords added to it, compared exactly.
    /// </summary>
    public class BasicAuthenticator : IAuthenticator
    {
        private Dictionary<string, string> users = new Dictionary<string, string>();

        public void AddUser(string username, string password)
        {
            users[username] = password;
        }

        public void ClearUser()
        {
            users.Clear();
        }

        public bool Authenticate(string username, string password)
        {
            string stored;
            // A null name is rejected before the lookup, because a Dictionary lookup throws on a
            // null key.
            return username != null && users.TryGetValue(username, out stored) && stored == password;
        }
    }
}
