/*
 * Sends ICE candidates and heartbeats to a real-time CDN, each with a token pair, and exposes the
 * stream's ID and URL.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public interface IRtCdnApiClient : IDisposable
    {
        Task<RtCdnTrickleResponseDetails> UpdateAsync(RtCdnIceCandidate[] iceCandidates, string accessToken, string credential);
        Task<RtCdnHeartbeatResponseDetails> PostHeartbeatAsync(string accessToken, string credential);

        string StreamID { get; }
        string StreamUrl { get; }
    }
}
