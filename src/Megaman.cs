/*
 * Sends one-off diagnostic reports to MegamanApi, each tagged with the current user's access token
 * and credential. No method awaits its request. Each method passes a lambda that starts the send
 * to InvokeAsync.DiscardWithLog, and the caller continues without a result. Token and credential
 * are read when the lambda runs.
 */
using Solrarel.Net.RestApi;
using Solrarel.Runtime;
using Newtonsoft.Json;
using System.Linq;

namespace solrarel
{
    public static class Megaman
    {
        /// <summary>
        /// The camera name and exception text are forwarded as given, with no checks.
        /// </summary>
        public static void CameraPreviewImageCreationFailed(string cameraName, string exception)
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendCameraImagePreviewFailedAsync(cameraName, exception, SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void UnsupportedAspectRatio(string gameName)
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendUnsupportedAspectRatioAsync(gameName, SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void CdnConnectionFailed()
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendCdnConnectionFailedAsync(SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void CdnOutOfCapacity()
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendCdnOutOfCapacityAsync(SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void CdnConnectionLost()
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendCdnConnectionLostAsync(SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void JanusSlowLink()
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendJanusSlowLinkAsync(SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void TakeOfflineFailed()
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendTakeOfflineFailedAsync(SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        /// <summary>
        /// The service name identifies which realtime connection failed; the same pattern applies
        /// to the lost and auth reports below.
        /// </summary>
        public static void RealtimeConnectionFailed(string service)
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendRealtimeConnectionFailedAsync(service, SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void RealtimeConnectionLost(string service)
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendRealtimeConnectionLostAsync(service, SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        public static void RealtimeAuthFailed(string service)
        {
            InvokeAsync.DiscardWithLog(() => MegamanApi.SendRealtimeAuthFailedAsync(service, SolrarelUser.AccessToken, SolrarelUser.Credential));
        }

        /// <summary>
        /// Both arguments are JSON arrays. Only the first element of each is sent, or null if the
        /// array is empty.
        /// </summary>
        public static void WebRtcStats(string primaryStatsJson, string secondaryStatsJson)
        {
            InvokeAsync.DiscardWithLog(async () => {
                // Deserialization happens inside the discarded lambda, so malformed JSON fails
                // there rather than in the caller.
                var primary = JsonConvert.DeserializeObject<WebRtcStatsDetails[]>(primaryStatsJson).FirstOrDefault();
                var secondary = JsonConvert.DeserializeObject<WebRtcStatsDetails[]>(secondaryStatsJson).FirstOrDefault();
                await MegamanApi.SendWebRtcStatsAsync(primary, secondary, SolrarelUser.AccessToken, SolrarelUser.Credential);
            });
        }
    }
}
