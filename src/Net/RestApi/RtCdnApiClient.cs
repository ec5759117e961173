/*
 * Talks to a realtime CDN endpoint for one stream: UpdateAsync PUTs ICE candidates to the base URL
 * and PostHeartbeatAsync POSTs to its heartbeat path. Both pass the caller's access token and
 * credential, and each is limited by a five-second cancellation token on top of the HTTP client's
 * own five-second timeout.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public class RtCdnApiClient : ApiClientBase, IRtCdnApiClient
    {
        private const int CdnHttpTimeoutMilliseconds = 5000;
        private const string HeartbeatUrl = "/heartbeat";

        /// <summary>
        /// One shared placeholder object is sent as the body of every heartbeat.
        /// </summary>
        private static readonly object NullObject = new object();

        private readonly string streamID;

        public string StreamID => streamID;
        public string StreamUrl => BaseUrl;

        /// <summary>
        /// Every request times out after CdnHttpTimeoutMilliseconds; the stream ID doubles as the
        /// client name.
        /// </summary>
        public RtCdnApiClient(string streamID, string streamUrl) : base(streamID, streamUrl, null, (c) => {
            c.Timeout = System.TimeSpan.FromMilliseconds(CdnHttpTimeoutMilliseconds);
        })
        {
            this.streamID = streamID;
        }

        public async Task<RtCdnTrickleResponseDetails> UpdateAsync(
            RtCdnIceCandidate[] iceCandidates,
            string accessToken, string credential
        )
        {
            // The token source is disposed only after the awaited request completes, so its timer
            // lasts exactly as long as the call.
            using (var cts = new CancellationTokenSource(CdnHttpTimeoutMilliseconds))
            {
                // A null candidate list is sent as an empty array.
                return await PutJsonAsync<RtCdnTrickleRequestDetails, RtCdnTrickleResponseDetails>(
                    BaseUrl,
                    new RtCdnTrickleRequestDetails()
                    {
                        IceCandidates = iceCandidates ?? new RtCdnIceCandidate[0]
                    }, accessToken, credential, cts.Token);
            }
        }

        public async Task<RtCdnHeartbeatResponseDetails> PostHeartbeatAsync(string accessToken, string credential)
        {
            using (var cts = new CancellationTokenSource(CdnHttpTimeoutMilliseconds))
            {
                return await PostJsonAsync<object, RtCdnHeartbeatResponseDetails>(
                    $"{BaseUrl}{HeartbeatUrl}",
                    NullObject, accessToken, credential, cts.Token);
            }
        }
    }
}
