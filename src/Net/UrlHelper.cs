using System;

namespace Solrarel.Net
{
    /// <summary>
    /// Rewrites service URLs for the environment a profile names (LucioConfig
    /// Profiles.Active.Net.Environment).
    /// </summary>
    public static class UrlHelper
    {
        /// <summary>
        /// An empty environment leaves the URL as it is. Otherwise the environment is inserted after
        /// the first label of a DNS host name, so "https://api.service.example" in "staging" becomes
        /// "https://api.staging.service.example"; IP addresses and single-label hosts are kept.
        /// </summary>
        public static string AdjustUrlForEnvironment(string url, string apiEnvironment)
        {
            Uri uri;
            if (string.IsNullOrEmpty(apiEnvironment) || !Uri.TryCreate(url, UriKind.Absolute, out uri)
                || uri.HostNameType != UriHostNameType.Dns || uri.Host.IndexOf('.') < 0)
            {
                return url;
            }

            int hostIndex = url.IndexOf(uri.Host, StringComparison.OrdinalIgnoreCase);
            return url.Insert(hostIndex + uri.Host.IndexOf('.'), "." + apiEnvironment.ToLowerInvariant());
        }
    }
}
