// Stands in for the eppz! Cloud plugin's base Cloud class (the iCloud key-value store): here a
// store kept in memory, empty at start, with a static API of the plugin's shape.
using System.Collections.Generic;

namespace EPPZ.Cloud.Plugin
{
    public class Cloud
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        /// <summary>
        /// The string stored under the key, or null if nothing is.
        /// </summary>
        public static string StringForKey(string key)
        {
            string value;
            return _strings.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// The store lives in memory only, so there is nothing to send; kept for the call's shape.
        /// </summary>
        public static void Synchronize()
        {
        }
    }
}
