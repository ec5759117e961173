/*
 * Async reporting calls that send failure and quality events to a service. They cover realtime
 * connection loss, failure and auth failure per service name, take-offline failure, slow links,
 * CDN losses, failures and capacity limits, unsupported aspect ratios, camera preview failures,
 * and primary and secondary WebRTC statistics. Each call pairs its details with an accessToken and
 * a credential.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public interface IMegamanApiClient : IDisposable
    {
        Task SendRealtimeConnectionLostAsync(string serviceName, string accessToken, string credential);

        Task SendRealtimeConnectionFailedAsync(string serviceName, string accessToken, string credential);

        Task SendRealtimeAuthFailedAsync(string serviceName, string accessToken, string credential);

        Task SendTakeOfflineFailedAsync(string accessToken, string credential);

        Task SendJanusSlowLinkAsync(string accessToken, string credential);

        Task SendCdnConnectionLostAsync(string accessToken, string credential);

        Task SendCdnConnectionFailedAsync(string accessToken, string credential);

        Task SendCdnOutOfCapacityAsync(string accessToken, string credential);

        Task SendUnsupportedAspectRatioAsync(string gameName, string accessToken, string credential);

        Task SendCameraImagePreviewFailedAsync(string cameraName, string exception, string accessToken, string credential);

        Task SendWebRtcStatsAsync(WebRtcStatsDetails primary, WebRtcStatsDetails secondary, string accessToken, string credential);
    }
}
