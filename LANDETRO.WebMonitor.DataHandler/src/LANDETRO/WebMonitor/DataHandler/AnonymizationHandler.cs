/*
 * Replaces user names and IP addresses with stable labels such as "User 0" or "Network IP 0",
 * numbered in the order each value is first seen, and maps labels back to the originals.
 * GetInstance hands out one process-wide instance that holds both maps, so a given value gets the
 * same label from every caller for the life of the process. Each map has its own lock, which also
 * guards that map's counter.
 */
using System;
using System.Collections.Generic;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class AnonymizationHandler
    {
        readonly Dictionary<string, string> _usersHash;
        readonly Dictionary<string, string> _ipsHash;

        int _userIdSeed;
        int _ipIdSeed;

        #region singleton implementation

        static AnonymizationHandler _singletonInstance;
        private AnonymizationHandler()
        {
            // User names match ignoring case, so "Alice" and "ALICE" share one label, and the
            // reverse lookup returns whichever spelling was added first. IPs must match exactly.
            _usersHash = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _ipsHash = new Dictionary<string, string>();
        }

        public static AnonymizationHandler GetInstance()
        {
            if (_singletonInstance == null)
            {
                _singletonInstance = new AnonymizationHandler();
            }
            return _singletonInstance;
        }
        #endregion

        /// <summary>
        /// gets the specific user anonymous hash
        /// </summary>
        /// <param name="clearUser">clear user</param>
        /// <returns>the anonymous representaion of the user</returns>
        public string GetUserHash(string clearUser)
        {
            lock (_usersHash)
            {
                if(!_usersHash.ContainsKey(clearUser))
                {
                    // Post-increment hands out the current seed, starting at 0, and only under the
                    // lock, so no two users get the same number.
                    _usersHash.Add(clearUser, string.Format("User {0}", _userIdSeed++));
                }
                return _usersHash[clearUser];
            }
        }

        /// <summary>
        /// get the specific IP anonymous hash
        /// </summary>
        /// <param name="clearIp">the clear IP</param>
        /// <returns>the anonymous representation of the IP</returns>
        public string GetIpHash(string clearIp)
        {
            lock (_ipsHash)
            {
                if (!_ipsHash.ContainsKey(clearIp))
                {
                    _ipsHash.Add(clearIp, string.Format("Network IP {0}", _ipIdSeed++));
                }
                return _ipsHash[clearIp];
            }
        }

        public string GetUserFromHash(string userHash)
        {
            lock (_usersHash)
            {
                // Scans every entry. The label must match exactly, including case, and an unknown
                // label returns an empty string.
                foreach (var userEntry in _usersHash)
                {
                    if (userEntry.Value.Equals(userHash))
                        return userEntry.Key;
                }
            }
            return string.Empty;
        }

        public string GetIpFromHash(string ipHash)
        {
            lock (_ipsHash)
            {
                foreach (var userEntry in _ipsHash)
                {
                    if (userEntry.Value.Equals(ipHash))
                        return userEntry.Key;
                }
            }
            return string.Empty;
        }
    }
}
