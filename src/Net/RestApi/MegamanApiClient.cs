/*
 * Reports client-side issues and WebRTC statistics to the megaman metrics service by posting JSON
 * events to one events endpoint. Each public issue method fixes an issue code and picks a private
 * helper. The helper builds the matching payload kind (plain, service, game or camera) from the
 * stored source version. Every helper ends in one sender. That sender wraps the payload in a
 * broadcaster-issue event carrying the stored source and environment, then posts it through
 * WithRetryAsync with 3. WebRTC stats use a separate event type but the same endpoint and retry
 * argument.
 */
using System;
using System.Threading.Tasks;
using Solrarel.Configuration;

namespace Solrarel.Net.RestApi {
    public class MegamanApiClient : ApiClientBase, IMegamanApiClient {
        #region URL

        /// <summary>
        /// The URL to send metrics to.
        /// </summary>
        private const string EventsUrl = "/v1/events";

        #endregion URL

        #region STATE

        /// <summary>
        /// Source, source version and environment are fixed at construction and stamped into every
        /// event body; none of them is validated here.
        /// </summary>
        private readonly string source;
        private readonly string sourceVersion;
        private readonly string environment;

        #endregion // STATE

        #region CONSTRUCTOR

        /// <summary>
        /// The environment argument is used only in event bodies; the base class gets the active
        /// profile's environment instead, so the two values can differ.
        /// </summary>
        public MegamanApiClient(string baseUrl, string source, string sourceVersion, string environment) : base("megaman", baseUrl, LucioConfig.Profiles.Active.Net.Environment) {
            this.source = source;
            this.sourceVersion = sourceVersion;
            this.environment = environment;
        }

        #endregion // CONSTRUCTOR

        #region Broadcaster Events

        /// <summary>
        /// Every broadcaster issue passes through here. The event object is built inside the
        /// lambda, so it is rebuilt on each retry attempt.
        /// </summary>
        private async Task SendBroadcasterEventAsync(MegamanBroadcasterEventPayload data, string accessToken, string credential) {
            await WithRetryAsync(async () => await PostJsonAsync(BaseUrl + EventsUrl, new MegamanBroadcasterIssueEvent(source, environment, data), accessToken, credential), 3);
        }

        /// <summary>
        /// The plain payload carries only the version and the issue code, with no service, game or
        /// camera context.
        /// </summary>
        private async Task SendBroadcasterEventAsync(string issue, string accessToken, string credential) {
            await SendBroadcasterEventAsync(MegamanBroadcasterEventPayload.Event(sourceVersion, issue), accessToken, credential);
        }

        private async Task SendBroadcasterServiceEventAsync(string issue, string serviceName, string accessToken, string credential) {
            await SendBroadcasterEventAsync(MegamanBroadcasterEventPayload.ServiceEvent(sourceVersion, issue, serviceName), accessToken, credential);
        }

        private async Task SendBroadcasterGameEventAsync(string issue, string gameName, string accessToken, string credential) {
            await SendBroadcasterEventAsync(MegamanBroadcasterEventPayload.GameEvent(sourceVersion, issue, gameName), accessToken, credential);
        }

        /// <summary>
        /// The exception is passed as a string and goes into the payload as text.
        /// </summary>
        private async Task SendBroadcasterCameraEventAsync(string issue, string cameraName, string exception, string accessToken, string credential) {
            await SendBroadcasterEventAsync(MegamanBroadcasterEventPayload.CameraEvent(sourceVersion, issue, cameraName, exception), accessToken, credential);
        }

        /// <summary>
        /// The three realtime methods differ only in their issue code; each tags the event with the
        /// given service name.
        /// </summary>
        public async Task SendRealtimeConnectionLostAsync(string serviceName, string accessToken, string credential) {
            await SendBroadcasterServiceEventAsync("realtime_connection_lost", serviceName, accessToken, credential);
        }

        public async Task SendRealtimeConnectionFailedAsync(string serviceName, string accessToken, string credential) {
            await SendBroadcasterServiceEventAsync("realtime_connection_failed", serviceName, accessToken, credential);
        }

        public async Task SendRealtimeAuthFailedAsync(string serviceName, string accessToken, string credential) {
            await SendBroadcasterServiceEventAsync("realtime_auth_failed", serviceName, accessToken, credential);
        }

        /// <summary>
        /// These five methods send a bare issue code with no extra context.
        /// </summary>
        public async Task SendTakeOfflineFailedAsync(string accessToken, string credential) {
            await SendBroadcasterEventAsync("take_offline_failed", accessToken, credential);
        }

        public async Task SendJanusSlowLinkAsync(string accessToken, string credential) {
            await SendBroadcasterEventAsync("janus_slow_link", accessToken, credential);
        }

        public async Task SendCdnConnectionLostAsync(string accessToken, string credential) {
            await SendBroadcasterEventAsync("cdn_connection_lost", accessToken, credential);
        }

        public async Task SendCdnConnectionFailedAsync(string accessToken, string credential) {
            await SendBroadcasterEventAsync("cdn_connection_failed", accessToken, credential);
        }

        public async Task SendCdnOutOfCapacityAsync(string accessToken, string credential) {
            await SendBroadcasterEventAsync("cdn_out_of_capacity", accessToken, credential);
        }

        public async Task SendUnsupportedAspectRatioAsync(string gameName, string accessToken, string credential) {
            await SendBroadcasterGameEventAsync("unsupported_aspect_ratio", gameName, accessToken, credential);
        }

        /// <summary>
        /// The issue code sent is "camera_image_preview", together with the camera name and the
        /// exception text.
        /// </summary>
        public async Task SendCameraImagePreviewFailedAsync(string cameraName, string exception, string accessToken, string credential) {
            await SendBroadcasterCameraEventAsync("camera_image_preview", cameraName, exception, accessToken, credential);
        }

        #endregion // Broadcaster Events

        #region WebRTC Stats

        /// <summary>
        /// Stats are sent with their own event and payload types rather than the broadcaster-issue
        /// wrapper. They share the events endpoint, the stored source, environment and version, and
        /// the retry argument of 3. Primary and secondary are placed in the payload as given.
        /// </summary>
        public async Task SendWebRtcStatsAsync(WebRtcStatsDetails primary, WebRtcStatsDetails secondary, string accessToken, string credential) {
            await WithRetryAsync(async () => await PostJsonAsync(BaseUrl + EventsUrl, new MegamanWebRtcStatsEvent(source, environment, new MegamanWebRtcStatsEventPayload {
                Version = sourceVersion,
                Primary = primary,
                Secondary = secondary
            }), accessToken, credential), 3);
        }

        #endregion // WebRTC Stats
    }
}
