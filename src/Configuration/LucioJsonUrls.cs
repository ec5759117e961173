using System.Collections.Generic;
using System.Linq;

namespace Solrarel.Configuration
{
    /// <summary>
    /// Container for JSON urls
    /// </summary>
    public class LucioJsonUrls : List<KeyValuePair<string, string>>
    {
        #region Public Methods

        /// <summary>
        /// Determine if a url exists within the configuration, return it if it exists
        /// </summary>
        /// <param name="key">The key to look up</param>
        /// <param name="value">The JSON REST API path</param>
        /// <returns>True if the key was found</returns>
        public bool TryGetValue(string key, out string value)
        {
            // Duplicate keys are allowed because this is a list; comparison is ordinal and
            // case-sensitive, and a null key matches entries whose key is null.
            List<KeyValuePair<string, string>> match = (from x in this where (x.Key == key) select x).ToList<KeyValuePair<string, string>>();
            if (match.Count > 0)
            {
                // With duplicates, the first entry in list order wins, e.g. ("api","a") then
                // ("api","b") gives "a".
                value = (from x in match select x.Value).First<string>();
                return true;
            }
            // Out parameters must be assigned before returning, so a missed key yields null.
            value = null;
            return false;
        }

        #endregion
    }
}
