/*
 * Builds RtCdn API clients through one shared delegate installed by Configure, and Create hands
 * that delegate the stream ID and URL.
 */
using System;

namespace Solrarel.Net.RestApi
{
    public static class RtCdnApiClientFactory
    {
        static Func<string, string, IRtCdnApiClient> fnCreateRtCdnClient = null;

        public static void Configure(Func<string, string, IRtCdnApiClient> fnCreateRtCdnClient) => RtCdnApiClientFactory.fnCreateRtCdnClient = fnCreateRtCdnClient;

        /// <summary>
        /// Create throws NullReferenceException until Configure has set a non-null delegate.
        /// </summary>
        public static IRtCdnApiClient Create(string streamID, string streamUrl) => fnCreateRtCdnClient(streamID, streamUrl);
    }
}
