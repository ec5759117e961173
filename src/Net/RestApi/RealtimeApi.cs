/*
 * Exposes the realtime stage service as static methods that forward to one IRealtimeApiClient kept
 * in a static field. Init stores that client and Close clears it, so Init must run before any
 * other call. In between, each public method passes its arguments unchanged to the client method
 * of the same name, except the WebSocket one, which calls GetSubscriptionToStageUpdatesV5. Every
 * forwarder goes through a CheckInst helper that throws InvalidOperationException when no client
 * is stored. The V4 calls set up and update whole stage details, and the V5 calls cover feeds,
 * broadcasts, titles, viewer streams, takedown, the GraphQL schema and the stage subscription.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public static class RealtimeApi
    {
        /// <summary>
        /// Shared by every caller in the process. It is null until Init and again after Close, and
        /// each forwarding lambda reads it afresh when it runs.
        /// </summary>
        private static IRealtimeApiClient client;

        /// <summary>
        /// Replaces any client stored before without closing or disposing it, and hands back the
        /// same instance. Passing null leaves the API in the uninitialized state.
        /// </summary>
        public static IRealtimeApiClient Init(IRealtimeApiClient client)
        {
            RealtimeApi.client = client;

            return client;
        }

        /// <summary>
        /// After this, every forwarder throws InvalidOperationException until Init is called again.
        /// The client is only dropped here, not disposed.
        /// </summary>
        public static void Close()
        {
            client = null;
        }

        /// <summary>
        /// Guard for the one synchronous forwarder. It checks the field first, then runs the
        /// delegate, whose own read of the field picks up the client.
        /// </summary>
        private static T CheckInst<T>(Func<T> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            return toExecute();
        }

        /// <summary>
        /// Because this is an async method, the InvalidOperationException is not thrown to the
        /// caller directly. It is stored in the returned task and raised when that task is awaited.
        /// </summary>
        private static async Task CheckInstAsync(Func<Task> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            await toExecute();
        }

        /// <summary>
        /// Generic form used by every async forwarder below. It awaits the client's task and passes
        /// its result or exception through.
        /// </summary>
        private static async Task<T> CheckInstAsync<T>(Func<Task<T>> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            return await toExecute();
        }

        /// <summary>
        /// Like each forwarder here, this passes its arguments through unchanged, and noRetries is
        /// interpreted by the client, not here.
        /// </summary>
        public static async Task<RealtimeV4StageDetails> SetupStageV4Async(
            string username, 
            string accessToken, 
            string credential,
            int noRetries)
        {
            return await CheckInstAsync(async () => await client.SetupStageV4Async(username, accessToken, credential, noRetries));
        }

        /// <summary>
        /// Sends a whole V4 stage details object, such as one edited in place with the
        /// RealtimeV4StageDetailsExtensions helpers.
        /// </summary>
        public static async Task<RealtimeV4StageDetails> UpdateStageV4Async(
            string username,
            RealtimeV4StageDetails details,
            string accessToken,
            string credential,
            int noRetries)
        {
            return await CheckInstAsync(async () => await client.UpdateStageV4Async(username, details, accessToken, credential, noRetries));
        }

        public static async Task<string> GetGraphQLSchemaAsync(
                string credential)
        {
            return await CheckInstAsync(async () => await client.GetGraphQLSchemaAsync(credential));
        }

        public static async Task<RealtimeV5AddFeedPayload> AddFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            RealtimeV5FeedInput input,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.AddFeedV5Async(clientId, clientType, input, accessToken, credential));
        }

        public static async Task<RealtimeV5StartBroadcastPayload> StartBroadcastV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            string title,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.StartBroadcastV5Async(clientId, clientType, title, accessToken, credential));
        }

        /// <summary>
        /// keepLiveHostingFeeds is nullable and is passed through as-is, which leaves the meaning
        /// of null to the client.
        /// </summary>
        public static async Task<RealtimeV5StopBroadcastPayload> StopBroadcastV5Async(
            string clientId,
            bool? keepLiveHostingFeeds,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.StopBroadcastV5Async(clientId, keepLiveHostingFeeds, accessToken, credential));
        }

        public static async Task<RealtimeV5SetLiveHostingFeedPayload> SetLiveHostingFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            RealtimeV5FeedInput input,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.SetLiveHostingFeedV5Async(clientId, clientType, input, accessToken, credential));
        }

        public static async Task<RealtimeV5RemoveFeedPayload> RemoveFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            string feedId,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.RemoveFeedV5Async(clientId, clientType, feedId, accessToken, credential));
        }

        public static async Task<RealtimeV5UpdateFeedPayload> UpdateFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            RealtimeV5FeedInput input,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.UpdateFeedV5Async(clientId, clientType, input, accessToken, credential));
        }

        public static async Task<RealtimeV5ChangeStageTitlePayload> ChangeStageTitleV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            string title,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.ChangeStageTitleV5Async(clientId, clientType, title, accessToken, credential));
        }

        public static async Task<RealtimeV5RequestViewerStreamPayload> RequestViewerStreamV5Async(
            string clientId,
            string feedId,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.RequestViewerStreamV5Async(clientId, feedId, accessToken, credential));
        }

        public static async Task<RealtimeV5TakedownStagePayload> TakedownStagePayloadV5Async(
            string username,
            string accessToken,
            string credential)
        {
            return await CheckInstAsync(async () => await client.TakedownStagePayloadV5Async(username, accessToken, credential));
        }

        /// <summary>
        /// The only synchronous forwarder. Both delegates are handed over uninvoked, so credentials
        /// and subscription variables are produced whenever the subscription calls them rather than
        /// at this point.
        /// </summary>
        public static IRealtimeV5WsStageSubscription GetWebSocketSubscriptionForStageV5(
            Func<string> fnGetCredentials,
            Func<RealtimeV5StageSubscriptionVariables> fnGetSubscriptionVariables,
            int timeoutMilliseconds)
        {
            return CheckInst(() => client.GetSubscriptionToStageUpdatesV5(
                    fnGetCredentials,
                    fnGetSubscriptionVariables,
                    timeoutMilliseconds
                ));
        }
    }
}
