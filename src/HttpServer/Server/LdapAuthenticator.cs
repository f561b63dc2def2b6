/*
 * Checks a username and password by binding to the directory at the base path with them, and
 * caches each pair that bound so a repeat login with the same password skips the bind. The whole
 * cache is dropped once it is older than its maximum age, one hour by default, which is checked at
 * the start of every login.
 */
using System;
using System.DirectoryServices;
using System.Collections.Specialized;

namespace PhonebookServer.HttpServer.Server
{
    /// <summary>
    /// Only basePath is serialized; the cache, the reset time and the cache age are marked
    /// NonSerialized, so a loaded instance starts with a new cache at its first login.
    /// </summary>
    [Serializable]
    public class LdapAuthenticator : IAuthenticator
    {
        private string basePath;
        [NonSerialized]
        private NameValueCollection cache = new NameValueCollection();
        [NonSerialized]
        private DateTime lastTimeout = DateTime.Now;
        [NonSerialized]
        private TimeSpan maxCacheAge = new TimeSpan(0, 1, 0, 0, 0);

        public LdapAuthenticator(string basePath)
        {
            this.basePath = basePath;
        }

        public string BasePath
        {
            get { return basePath; }
        }

        private TimeSpan MaxCacheAge
        {
            get { return maxCacheAge; }
            set { maxCacheAge = value; }
        }

        public void ResetCache()
        {
            cache = new NameValueCollection();
            lastTimeout = DateTime.Now;
        }

        public bool Authenticate(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return false;

            // If lastTimeout plus the maximum age has passed (reset at 10:00, login at 11:05), the
            // cache is cleared before the lookup.
            if (lastTimeout.Add(maxCacheAge) < DateTime.Now)
                ResetCache();

            string cachedPassword = cache[username];
            if (cachedPassword != null && string.Equals(cachedPassword, password, StringComparison.Ordinal))
                return true;

            try
            {
                using (DirectoryEntry entry = new DirectoryEntry(basePath, username, password))
                {
                    // Reading NativeObject forces the bind with these credentials, so a rejected
                    // login throws and the catch returns false.
                    object nativeObject = entry.NativeObject;
                }
                // Only credentials that bound successfully reach the cache.
                cache.Add(username, password);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
