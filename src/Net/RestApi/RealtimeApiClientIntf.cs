/*
 * Contract and vocabulary for the realtime stage service in two generations. The v4 calls set up
 * and update a stage by username. The v5 GraphQL mutations act on feeds, broadcasts and stage
 * titles, keyed by clientId and client type. Payload interfaces support property-change
 * notification and cloning. v5 stage updates also arrive over a websocket subscription, whose
 * event handler delegates are declared here and used by IRealtimeV5WsStageSubscription's events.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    #region Realtime API v4

    /// <summary>
    /// Lowercase strings for v4. v5 uses the uppercase forms below, so the two sets are not
    /// interchangeable.
    /// </summary>
    public static class RealtimeV4Const
    {
        // Feed Role
        public const string FeedRolePrimary = "primary";
        public const string FeedRoleSecondary = "secondary";
        // Feed Content Type
        public const string FeedContentTypeGame = "game";
    }

    #endregion

    #region Realtime API v5 GraphQL

    /// <summary>
    /// These match the enum member names exactly: RealtimeV5Role.PRIMARY.ToString() yields
    /// "PRIMARY", equal to FeedRolePrimary.
    /// </summary>
    public static class RealtimeV5Const
    {
        // Feed Role
        public const string FeedRolePrimary = "PRIMARY";
        public const string FeedRoleSecondary = "SECONDARY";
        // Feed Content Type
        public const string FeedContentTypeGame = "GAME";
    }

    /// <summary>
    /// Each v5 enum sets Unknown to -1, so known members begin at 0. An unassigned field therefore
    /// reads as the first known member, AUDIO here, not as Unknown.
    /// </summary>
    public enum RealtimeV5Capability
    {
        Unknown = -1,
        AUDIO = 0,
        VIDEO = 1
    }

    public enum RealtimeV5ClientType
    {
        Unknown = -1,
        Web = 0,
        Mobile = 1,
        Capture = 2,
        LUCIO = 3
    }

    public enum RealtimeV5Restriction
    {
        Unknown = -1,
        UsOnly = 0
    }

    public enum RealtimeV5Role
    {
        Unknown = -1,
        PRIMARY = 0,
        SECONDARY = 1
    }

    public enum RealtimeV5SourceConnectionQuality
    {
        Unknown = -1,
        Good = 0,
        Poor = 1
    }

    /// <summary>
    /// Clone comes from ICloneable and returns object, so callers cast the copy back to the
    /// interface.
    /// </summary>
    public interface IRealtimeV5Error : System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {
        string Title { get; set; }
        string Message { get; set; }
    }

    public interface IRealtimeV5ErrorPayload : System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {
        IRealtimeV5Error Error { get; set; }
    }


    public interface IRealtimeV5StagePayload : System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {
        RealtimeV5Stage Stage { get; set; }
    }

    public interface IRealtimeV5Stream : System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {
        string ID { get; set; }
        string Url { get; set; }
    }

    public interface IRealtimeV5LiveHost : System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {
        string Address { get; set; }
    }

    public delegate void RealtimeV5WsStageSubscriptionEndedEventHandler(object sender, RealtimeV5WsStageSubscriptionEndedEventArgs e);

    public delegate void RealtimeV5WsStageSubscriptionMessageEventHandler(object sender, RealtimeV5WsStageSubscriptionMessageEventArgs e);

    public interface IRealtimeApiClient : IDisposable
    {
        #region Realtime API v4

        // Setup stage
        Task<RealtimeV4StageDetails> SetupStageV4Async(string username, string accessToken, string credential, int noRetries);

        // Update stage
        Task<RealtimeV4StageDetails> UpdateStageV4Async(string username, RealtimeV4StageDetails stage, string accessToken, string credential, int noRetries);

        #endregion

        #region Realtime API v5 GraphQL

        // Misc

        Task<String> GetGraphQLSchemaAsync(string credential);

        // Mutations

        Task<RealtimeV5AddFeedPayload> AddFeedV5Async(string clientId, RealtimeV5ClientType clientType, RealtimeV5FeedInput input, string accessToken, string credential);

        Task<RealtimeV5StartBroadcastPayload> StartBroadcastV5Async(string clientId, RealtimeV5ClientType clientType, string title, string accessToken, string credential);

        /// <summary>
        /// keepLiveHostingFeeds is nullable, so null is a third value distinct from true and false.
        /// </summary>
        Task<RealtimeV5StopBroadcastPayload> StopBroadcastV5Async(string clientId, Boolean? keepLiveHostingFeeds, string accessToken, string credential);

        Task<RealtimeV5SetLiveHostingFeedPayload> SetLiveHostingFeedV5Async(string clientId, RealtimeV5ClientType clientType, RealtimeV5FeedInput input, string accessToken, string credential);

        Task<RealtimeV5RemoveFeedPayload> RemoveFeedV5Async(string clientId, RealtimeV5ClientType clientType, string feedId, string accessToken, string credential);

        Task<RealtimeV5UpdateFeedPayload> UpdateFeedV5Async(string clientId, RealtimeV5ClientType clientType, RealtimeV5FeedInput input, string accessToken, string credential);

        Task<RealtimeV5ChangeStageTitlePayload> ChangeStageTitleV5Async(string clientId, RealtimeV5ClientType clientType, string title, string accessToken, string credential);

        /// <summary>
        /// Takes feedId but no client type, unlike the other feed calls.
        /// </summary>
        Task<RealtimeV5RequestViewerStreamPayload> RequestViewerStreamV5Async(String clientId, String feedId, String accessToken, String credential);

        /// <summary>
        /// Keyed by username rather than clientId.
        /// </summary>
        Task<RealtimeV5TakedownStagePayload> TakedownStagePayloadV5Async(string username, string accessToken, string credential);

        /// <summary>
        /// Takes functions instead of values, so credentials and subscription variables can be read
        /// when the subscription needs them rather than fixed at creation.
        /// </summary>
        IRealtimeV5WsStageSubscription GetSubscriptionToStageUpdatesV5(Func<string> fnGetCredentials, Func<RealtimeV5StageSubscriptionVariables> fnGetSubscriptionVariables, int timeoutMilliseconds);

        #endregion
    }

    #endregion
}
