/*
 * Wraps the realtime service's HTTP API in two styles: two v4 calls PUT a stage document to a path
 * built from the username, and the v5 calls POST GraphQL mutations to one shared endpoint, which
 * also backs a websocket subscription for stage updates. Every method except the subscription
 * builder sends its HTTP call through the base class's WithRetryAsync. Any
 * ApiRequestFailedException that escapes the retries is then rethrown as a v4 or v5 stage
 * exception, except in the schema fetch, which lets it through. The v5 methods all follow one
 * sequence: check credentials, pair a constant mutation text with a typed variables object, post
 * it, and hand the raw response bytes plus the mutation's root field name to RealtimeV5Helper for
 * parsing. The class itself holds only constants and one static empty object, so any per-instance
 * state lives in the base class.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Solrarel.Configuration;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Relies on ApiClientBase for BaseUrl, WithRetryAsync, CheckCredentials and the PutJsonAsync
    /// and PostJsonReceiveByteArrayAsync helpers. This class adds only the endpoint paths, the
    /// GraphQL texts, and the mapping from each call to its variables class, payload type and
    /// exception type.
    /// </summary>
    public class RealtimeApiClient : ApiClientBase, IRealtimeApiClient
    {
        #region Constants

        /// <summary>
        /// Composite format with one slot for the username. For username "user1" it yields
        /// "/v4/stage/user1", which both v4 methods append to BaseUrl, so setup and update address
        /// the same resource and differ only in the body they send.
        /// </summary>
        private const string V4StageUrlFormat = "/v4/stage/{0}";
        /// <summary>
        /// One GraphQL path serves three uses. The schema fetch prefixes it with BaseUrl, the v5
        /// mutations pass it as it is, and the subscription builder prefixes it and swaps the
        /// scheme. Editing it therefore moves all three together.
        /// </summary>
        private const string GraphQLUrl = "/public/graphql/query";

        /// <summary>
        /// Introspection query; TypeRef nests ofType seven levels deep, so wrapped types such as
        /// non-null lists of non-null items resolve fully.
        /// </summary>
        private const string GetSchemaQuery = @"query IntrospectionQuery { __schema { queryType { name } mutationType { name } subscriptionType { name } types { ...FullType } directives { name description locations args { ...InputValue } } } } fragment FullType on __Type { kind name description fields(includeDeprecated: true) { name description args { ...InputValue } type { ...TypeRef } isDeprecated deprecationReason } inputFields { ...InputValue } interfaces { ...TypeRef } enumValues(includeDeprecated: true) { name description isDeprecated deprecationReason } possibleTypes { ...TypeRef } } fragment InputValue on __InputValue { name description type { ...TypeRef } defaultValue } fragment TypeRef on __Type { kind name ofType { kind name ofType { kind name ofType { kind name ofType { kind name ofType { kind name ofType { kind name ofType { kind name } } } } } } } }";

        /// <summary>
        /// Every stage-returning mutation below requests the same stage selection; if a field is
        /// added to the stage model, update each query string or that field will stay empty for the
        /// mutations that omit it.
        /// </summary>
        private const string StartBroadcastQuery = @"
                    mutation StartBroadcast(
                        $clientId: ID!
                        $clientType: ClientType!
                        $title: String
                    ) {
                        startBroadcast(
                            clientId: $clientId
                            clientType: $clientType
                            title: $title
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                        }
                    }";

        /// <summary>
        /// Returns both the updated stage and the feed that was added, so the payload can expose
        /// the new feed without searching stage.feeds.
        /// </summary>
        private const string AddFeedQuery = @"mutation AddFeed(
                        $clientId: ID!
                        $clientType: ClientType!
                        $input: FeedInput!
                    ) {
                        addFeed(
                            clientId: $clientId
                            clientType: $clientType
                            input: $input
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                            feed {
                                id
                                clientId
                                clientType
                                gameId
                                sourceConnectionQuality
                                capabilities
                                role
                                restrictions
                                liveHost {
                                    __typename
                                    address
                                    ...on LiveHosting {
                                        volume
                                        ownerId
                                        ownerUsername
                                    }
                                }
                                stream {
                                    __typename
                                    id
                                    url
                                    ...on BroadcasterStream {
                                        sdpAnswer
                                    }
                                    ...on ViewerStream {
                                        sdpOffer
                                    }
                                }
                            }
                        }
                    }";

        /// <summary>
        /// keepLiveHostingFeeds is a nullable Boolean; sending null leaves the choice to the
        /// server.
        /// </summary>
        private const string StopBroadcastQuery = @"
                    mutation StopBroadcast(
                        $clientId: ID!
                        $keepLiveHostingFeeds: Boolean
                    ) {
                        stopBroadcast(
                            clientId: $clientId
                            keepLiveHostingFeeds: $keepLiveHostingFeeds
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                        }
                    }";

        /// <summary>
        /// Apart from the operation and root field names, this text matches AddFeedQuery and
        /// UpdateFeedQuery. All three take a client ID, a client type and a FeedInput, and all
        /// three select both the stage and a single feed, so their payloads can be read the same
        /// way.
        /// </summary>
        private const string SetLiveHostingFeedQuery = @"
                    mutation SetLiveHostingFeed(
                        $clientId: ID!
                        $clientType: ClientType!
                        $input: FeedInput!
                    ) {
                        setLiveHostingFeed(
                            clientId: $clientId
                            clientType: $clientType
                            input: $input
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                            feed {
                                id
                                clientId
                                clientType
                                gameId
                                sourceConnectionQuality
                                capabilities
                                role
                                restrictions
                                liveHost {
                                    __typename
                                    address
                                    ...on LiveHosting {
                                        volume
                                        ownerId
                                        ownerUsername
                                    }
                                }
                                stream {
                                    __typename
                                    id
                                    url
                                    ...on BroadcasterStream {
                                        sdpAnswer
                                    }
                                    ...on ViewerStream {
                                        sdpOffer
                                    }
                                }
                            }
                        }
                    }";

        /// <summary>
        /// Takes a bare feed ID in place of a FeedInput. Unlike the add, update and live-hosting
        /// mutations, it selects no feed object, so the payload can report the resulting stage but
        /// not the feed that was removed.
        /// </summary>
        private const string RemoveFeedQuery = @"
                    mutation RemoveFeed(
                        $clientId: ID!
                        $clientType: ClientType!
                        $feedId: ID!
                    ) {
                        removeFeed(
                            clientId: $clientId
                            clientType: $clientType
                            feedId: $feedId
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                        }
                    }";

        /// <summary>
        /// Declares no separate feed ID variable, so anything that picks out the target feed has to
        /// travel inside the FeedInput. The rest of the text matches AddFeedQuery except for the
        /// operation and root field names.
        /// </summary>
        private const string UpdateFeedQuery = @"mutation UpdateFeed(
                        $clientId: ID!
                        $clientType: ClientType!
                        $input: FeedInput!
                    ) {
                        updateFeed(
                            clientId: $clientId
                            clientType: $clientType
                            input: $input
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                            feed {
                                id
                                clientId
                                clientType
                                gameId
                                sourceConnectionQuality
                                capabilities
                                role
                                restrictions
                                liveHost {
                                    __typename
                                    address
                                    ...on LiveHosting {
                                        volume
                                        ownerId
                                        ownerUsername
                                    }
                                }
                                stream {
                                    __typename
                                    id
                                    url
                                    ...on BroadcasterStream {
                                        sdpAnswer
                                    }
                                    ...on ViewerStream {
                                        sdpOffer
                                    }
                                }
                            }
                        }
                    }";

        /// <summary>
        /// Declares the title as String!, while StartBroadcastQuery declares its title as a
        /// nullable String. Under GraphQL's non-null rule, a broadcast can start without a title,
        /// but a title change has to supply one.
        /// </summary>
        private const string ChangeStageTitleQuery = @"
                mutation ChangeStageTitle(
                        $clientId: ID!
                        $clientType: ClientType!
                        $title: String!
                    ) {
                        changeStageTitle(
                            clientId: $clientId
                            clientType: $clientType
                            title: $title
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                        }
                    }";

        /// <summary>
        /// Selects only feedId; the stream details are not part of this payload.
        /// </summary>
        private const string RequestViewerStreamQuery = @"
                    mutation RequestViewerStream(
                        $clientId: ID!
                        $feedId: ID!
                    ) {
                        requestViewerStream(
                            clientId: $clientId
                            feedId: $feedId
                        ) {
                            feedId
                        }
                    }";

        /// <summary>
        /// Identified by username rather than client ID and selects only a success flag.
        /// </summary>
        private const string TakeDownStageQuery = @"
                    mutation TakedownStage(
                        $username: String!
                    ) {
                        takedownStage(
                            username: $username
                        ) {
                            success
                        }
                    }
        ";

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// The service name and active network environment are fixed here, so only the base URL
        /// varies between instances.
        /// </summary>
        public RealtimeApiClient(string baseUrl) : base("realtime", baseUrl, LucioConfig.Profiles.Active.Net.Environment)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// PUTs the stage for the given username with an empty body and returns the stage details
        /// the server sends back. Request failures that survive the retries surface as
        /// RealtimeV4StageException wrapping the original ApiRequestFailedException.
        /// </summary>
        public async Task<RealtimeV4StageDetails> SetupStageV4Async(string username, string accessToken, string credential, int noRetries)
        {
            // The catch sits outside WithRetryAsync, so it sees only the exception that finally
            // escapes the retry helper, never each failed attempt. That exception is passed to the
            // RealtimeV4StageException constructor rather than discarded.
            try 
            {
                // The whole PUT is repeated on failure, so the server must tolerate the same stage
                // setup arriving more than once.
                return await WithRetryAsync(async () =>
                {
                    // NullObject serialises as an empty JSON object, so the PUT carries a body of
                    // "{}" rather than no body; the username goes straight into the path without
                    // escaping.
                    return await PutJsonAsync<object, RealtimeV4StageDetails>(BaseUrl + string.Format(V4StageUrlFormat, username), NullObject, accessToken, credential);
                }, noRetries);
            }
            catch (ApiRequestFailedException ex)
            {
                // Only ApiRequestFailedException is translated; any other exception from the retry
                // helper or the JSON layer propagates unchanged.
                throw new RealtimeV4StageException(ex);
            }
        }

        /// <summary>
        /// Sends the caller's stage object as the PUT body to the same path used for setup and
        /// returns the server's version of the stage.
        /// </summary>
        public async Task<RealtimeV4StageDetails> UpdateStageV4Async(string username, RealtimeV4StageDetails stage, string accessToken, string credential, int noRetries)
        {
            // Same try and retry layout as SetupStageV4Async. Neither v4 method calls
            // CheckCredentials, so no credential check runs before the request is sent; the access
            // token and credential go straight to PutJsonAsync.
            try 
            {
                // noRetries is passed on without any bounds check, so zero, negative or very large
                // values behave however WithRetryAsync treats them.
                return await WithRetryAsync(async () =>
                {
                    // Both type arguments are RealtimeV4StageDetails, so the body and the response
                    // share one model. The lambda captures the caller's stage reference, so every
                    // attempt is handed that same instance, including any changes the caller makes
                    // to it while the call is still running.
                    return await PutJsonAsync<RealtimeV4StageDetails, RealtimeV4StageDetails>(BaseUrl + string.Format(V4StageUrlFormat, username), stage, accessToken, credential);
                }, noRetries);
            }
            catch (ApiRequestFailedException ex)
            {
                // Setup and update raise the same exception type, so a caller that catches
                // RealtimeV4StageException handles failures from both in one place.
                throw new RealtimeV4StageException(ex);
            }
        }

        /// <summary>
        /// Fetches the GraphQL introspection schema; it skips CheckCredentials and does not
        /// translate request failures, so ApiRequestFailedException reaches the caller directly.
        /// </summary>
        public async Task<string> GetGraphQLSchemaAsync(string credential)
        {
            // The request has only a query member and no variables, since the introspection text
            // declares none. It serialises to a JSON object with the single property "query".
            var request = new { query = GetSchemaQuery };

            // The retry count is fixed at 3 here and in every v5 call, while the v4 stage calls
            // let the caller choose it through noRetries.
            var response = await WithRetryAsync(async () =>
            {
                // The schema request goes to BaseUrl plus the path and sends a null access token,
                // so only the credential authenticates it, while the v5 mutations below pass the
                // relative GraphQLUrl alone and rely on the base class to resolve it.
                return await PostJsonReceiveByteArrayAsync(BaseUrl + GraphQLUrl, request, null, credential);
            }, 3);

            // The raw response bytes are decoded as UTF-8 and returned unparsed, so callers
            // receive the full introspection JSON, including any GraphQL "errors" member.
            return Encoding.UTF8.GetString(response);
        }

        // v5
        public async Task<RealtimeV5StartBroadcastPayload> StartBroadcastV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            string title,
            string accessToken,
            string credential)
        {
            // Credentials are validated before any request is built, so a bad token fails
            // immediately without consuming retries.
            CheckCredentials(accessToken, credential);

            // The anonymous object serialises to the standard GraphQL POST shape of a query plus a
            // variables object; the variables class decides the JSON names sent for each
            // parameter.
            var requestGraph = new
            {
                query = StartBroadcastQuery,
                variables = new RealtimeV5StartBroadcastVariables
                {
                    ClientID = clientId,
                    ClientType = clientType,
                    Title = title
                }
            };

            // The try also encloses the parse call, but only ApiRequestFailedException is caught.
            // Any other exception type raised while parsing the response reaches the caller
            // unwrapped.
            try
            {
                // The mutation is resent on failure, so a retry after a request that actually
                // reached the server can start the broadcast a second time.
                var response = await WithRetryAsync(async () =>
                {
                    // Unlike every other GraphQL call in this class, this one passes an explicit
                    // CancellationToken.None and a trailing false to
                    // PostJsonReceiveByteArrayAsync, so it does not use the defaults the other
                    // mutations get; keep the two in step deliberately if the defaults change.
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential, CancellationToken.None, false);
                }, 3);

                // The field name passed must match the root field of the mutation text above; a
                // mismatch means the payload is read from the wrong part of the "data" object.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5StartBroadcastPayload>(response, "startBroadcast");
            }
            catch (ApiRequestFailedException ex)
            {
                // Converts transport failures that survive the retries into the v5 stage
                // exception; errors returned inside a successful response are left to the payload
                // parsing.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Follows the same check, build, post and parse sequence as StartBroadcastV5Async, with
        /// the feed description carried in a FeedInput. Because AddFeedQuery selects both stage and
        /// feed, the parsed payload can hold the updated stage and the new feed together.
        /// </summary>
        public async Task<RealtimeV5AddFeedPayload> AddFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            RealtimeV5FeedInput input,
            string accessToken,
            string credential)
        {
            // Runs before the request object exists and outside the try block. Whatever
            // CheckCredentials throws is therefore not converted into RealtimeV5StageException,
            // and no attempt is counted against the retries.
            CheckCredentials(accessToken, credential);

            // The lambda below reuses this single request object on every attempt, so all retries
            // send exactly the same query text and variables.
            var requestGraph = new
            {
                query = AddFeedQuery,
                variables = new RealtimeV5AddFeedVariables
                {
                    ClientID = clientId,
                    ClientType = clientType,
                    Input = input
                }
            };

            // Catching here rather than inside the lambda means the conversion happens once, after
            // the retry helper stops, and the same try also encloses the parse call.
            try
            {
                // Retrying an add can create a duplicate feed if an earlier attempt succeeded but
                // its response was lost.
                var response = await WithRetryAsync(async () =>
                {
                    // Receives raw bytes rather than a typed object because
                    // ParseV5ResponseDataPayload reads the GraphQL envelope itself and pulls out
                    // one named root field. The optional parameters take their defaults here.
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "addFeed" must match the root field in AddFeedQuery.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5AddFeedPayload>(response, "addFeed");
            }
            catch (ApiRequestFailedException ex)
            {
                // Every v5 mutation wraps failures in this same exception type, so the type alone
                // does not tell a caller which mutation failed.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Takes no client type, matching StopBroadcastQuery, which declares only clientId and
        /// keepLiveHostingFeeds. It is one of the v5 calls, along with RequestViewerStreamV5Async
        /// and TakedownStagePayloadV5Async, that omit it.
        /// </summary>
        public async Task<RealtimeV5StopBroadcastPayload> StopBroadcastV5Async(
            string clientId,
            bool? keepLiveHostingFeeds,
            string accessToken,
            string credential)
        {
            // As in the other v5 methods, the check runs before the try, so a credential failure
            // reaches the caller in whatever type CheckCredentials throws.
            CheckCredentials(accessToken, credential);

            // keepLiveHostingFeeds is copied through with no default applied, so a null from the
            // caller stays null in the variables object. Whether that null is written out or left
            // out of the JSON is decided by the variables class's serialisation settings.
            var requestGraph = new
            {
                query = StopBroadcastQuery,
                variables = new RealtimeV5StopBroadcastVariables
                {
                    ClientID = clientId,
                    KeepLiveHostingFeeds = keepLiveHostingFeeds
                }
            };

            // Retries resend the stop with identical variables, so when an earlier attempt did
            // reach the server, the next attempt asks it to stop a broadcast a second time.
            try
            {
                // The retry count is a literal 3 at each v5 call site, so changing retry behaviour
                // for all v5 calls means editing every one of them.
                var response = await WithRetryAsync(async () =>
                {
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "stopBroadcast" must match the root field in StopBroadcastQuery.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5StopBroadcastPayload>(response, "stopBroadcast");
            }
            catch (ApiRequestFailedException ex)
            {
                // The original ApiRequestFailedException is handed to the wrapper's constructor,
                // so its details remain available to whoever catches RealtimeV5StageException.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Shares AddFeedV5Async's parameters and flow. The two differ only in the mutation text,
        /// the variables class, the root field name and the payload type, so a change to the shared
        /// flow has to be made in both, and in UpdateFeedV5Async too.
        /// </summary>
        public async Task<RealtimeV5SetLiveHostingFeedPayload> SetLiveHostingFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            RealtimeV5FeedInput input,
            string accessToken,
            string credential)
        {
            // If this throws, no request object is built and nothing is sent.
            CheckCredentials(accessToken, credential);

            // Each mutation has its own variables class, even where the fields coincide with
            // RealtimeV5AddFeedVariables. The JSON names sent for this call therefore come from
            // RealtimeV5SetLiveHostingFeedVariables alone.
            var requestGraph = new
            {
                query = SetLiveHostingFeedQuery,
                variables = new RealtimeV5SetLiveHostingFeedVariables
                {
                    ClientID = clientId,
                    ClientType = clientType,
                    Input = input
                }
            };

            // The try spans both the retried post and the parse, with the same single catch as the
            // other mutations.
            try
            {
                var response = await WithRetryAsync(async () =>
                {
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "setLiveHostingFeed" must match the root field in SetLiveHostingFeedQuery.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5SetLiveHostingFeedPayload>(response, "setLiveHostingFeed");
            }
            catch (ApiRequestFailedException ex)
            {
                // Same conversion as in the other v5 methods; the live-hosting call gets no
                // exception type of its own.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Identifies the feed by a plain feedId string with no check here. RemoveFeedQuery
        /// declares feedId as ID!, so under GraphQL's non-null rule a null value is refused by the
        /// server, not by this method.
        /// </summary>
        public async Task<RealtimeV5RemoveFeedPayload> RemoveFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            string feedId,
            string accessToken,
            string credential)
        {
            // Credentials are checked before the feed ID is placed into the variables, so an
            // invalid token fails first even when the feed ID is also null.
            CheckCredentials(accessToken, credential);

            // Unlike the add and update calls, the variables carry FeedId directly rather than an
            // Input object, matching the variable list in RemoveFeedQuery.
            var requestGraph = new
            {
                query = RemoveFeedQuery,
                variables = new RealtimeV5RemoveFeedVariables
                {
                    ClientID = clientId,
                    ClientType = clientType,
                    FeedId = feedId
                }
            };

            try
            {
                // The retry count matches the other v5 calls.
                var response = await WithRetryAsync(async () =>
                {
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "removeFeed" must match the root field in RemoveFeedQuery; a retried remove may
                // hit a feed already removed by an earlier attempt.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5RemoveFeedPayload>(response, "removeFeed");
            }
            catch (ApiRequestFailedException ex)
            {
                // Because RemoveFeedQuery selects no feed, the payload that this conversion would
                // otherwise have led to carries only the stage and error parts.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Same shape as AddFeedV5Async and SetLiveHostingFeedV5Async: client ID, client type and
        /// FeedInput in, stage plus feed out. Only the mutation text, variables class, root field
        /// and payload type differ.
        /// </summary>
        public async Task<RealtimeV5UpdateFeedPayload> UpdateFeedV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            RealtimeV5FeedInput input,
            string accessToken,
            string credential)
        {
            // Checked before building the request, as in every v5 method; the v4 stage methods
            // skip this step.
            CheckCredentials(accessToken, credential);

            // RealtimeV5UpdateFeedVariables decides the JSON names for ClientID, ClientType and
            // Input. They need to match the $clientId, $clientType and $input names declared in
            // UpdateFeedQuery for the server to bind them.
            var requestGraph = new
            {
                query = UpdateFeedQuery,
                variables = new RealtimeV5UpdateFeedVariables
                {
                    ClientID = clientId,
                    ClientType = clientType,
                    Input = input
                }
            };

            try
            {
                // The whole update is resent on failure with the same input, so repeated attempts
                // ask for the same end state rather than adding anything new.
                var response = await WithRetryAsync(async () =>
                {
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "updateFeed" must match the root field in UpdateFeedQuery.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5UpdateFeedPayload>(response, "updateFeed");
            }
            catch (ApiRequestFailedException ex)
            {
                // Conversion is identical to the other mutations, and the parse step inside the
                // try is not covered by this catch unless it throws ApiRequestFailedException.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// The title parameter is passed through unchecked. The non-null declaration in
        /// ChangeStageTitleQuery is what makes a null title fail, and that failure is reported by
        /// the server.
        /// </summary>
        public async Task<RealtimeV5ChangeStageTitlePayload> ChangeStageTitleV5Async(
            string clientId,
            RealtimeV5ClientType clientType,
            string title,
            string accessToken,
            string credential)
        {
            // Validation happens before any request object is created, as in every other v5
            // method.
            CheckCredentials(accessToken, credential);

            // Uses its own variables class even though the fields match
            // RealtimeV5StartBroadcastVariables; only the query text declares the title as
            // non-null.
            var requestGraph = new
            {
                query = ChangeStageTitleQuery,
                variables = new RealtimeV5ChangeStageTitleVariables
                {
                    ClientID = clientId,
                    ClientType = clientType,
                    Title = title
                }
            };

            try
            {
                // Resending a title change with the same title each time leaves the stage with
                // that same title whichever attempt succeeds.
                var response = await WithRetryAsync(async () =>
                {
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "changeStageTitle" must match the root field in ChangeStageTitleQuery; the query
                // declares the title as String!, so a null title is rejected by the server.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5ChangeStageTitlePayload>(response, "changeStageTitle");
            }
            catch (ApiRequestFailedException ex)
            {
                // Same wrapping as the other mutations, so title failures and broadcast failures
                // share one exception type.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Needs no client type, matching RequestViewerStreamQuery. Its payload holds only the feed
        /// ID sent back by the server, so no stream fields are returned through this call.
        /// </summary>
        public async Task<RealtimeV5RequestViewerStreamPayload> RequestViewerStreamV5Async(
            string clientId,
            string feedId,
            string accessToken,
            string credential)
        {
            // Checked first, as in every v5 call, so a bad token never reaches the endpoint.
            CheckCredentials(accessToken, credential);

            // The variables carry only ClientID and FeedId, matching the two variables declared in
            // RequestViewerStreamQuery.
            var requestGraph = new
            {
                query = RequestViewerStreamQuery,
                variables = new RealtimeV5RequestViewerStreamVariables
                {
                    ClientID = clientId,
                    FeedId = feedId
                }
            };

            try
            {
                // A retried request can ask the server for a viewer stream more than once for the
                // same feed.
                var response = await WithRetryAsync(async () =>
                {
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "requestViewerStream" must match the root field in RequestViewerStreamQuery.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5RequestViewerStreamPayload>(response, "requestViewerStream");
            }
            catch (ApiRequestFailedException ex)
            {
                // Same conversion as the other mutations; errors the server reports inside the
                // response are not selected by this query and so are not part of its payload.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Names the stage by username rather than by client ID, yet still runs CheckCredentials
        /// with the same access token and credential pair. The payload holds only the success flag
        /// that TakeDownStageQuery selects.
        /// </summary>
        public async Task<RealtimeV5TakedownStagePayload> TakedownStagePayloadV5Async(
            string username,
            string accessToken,
            string credential)
        {
            // The credential check is the only validation; the username itself is not checked
            // here.
            CheckCredentials(accessToken, credential);

            // RealtimeV5TakedownStageVariables carries only Username, matching the single
            // $username variable the query declares as String!.
            var requestGraph = new
            {
                query = TakeDownStageQuery,
                variables = new RealtimeV5TakedownStageVariables
                {
                    Username = username
                }
            };

            try
            {
                // A retried takedown can reach a stage that an earlier attempt already took down;
                // what the success flag reports then is up to the server.
                var response = await WithRetryAsync(async () =>
                {
                    return await PostJsonReceiveByteArrayAsync(GraphQLUrl, requestGraph, accessToken, credential);
                }, 3);

                // "takedownStage" must match the root field in TakeDownStageQuery.
                return RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5TakedownStagePayload>(response, "takedownStage");
            }
            catch (ApiRequestFailedException ex)
            {
                // Same exception type as the stage and feed mutations, so callers handle takedown
                // failures through the same catch.
                throw new RealtimeV5StageException(ex);
            }
        }

        /// <summary>
        /// Builds a websocket subscription for stage updates on the GraphQL endpoint; the
        /// credential and variable delegates let the subscription fetch current values each time it
        /// needs them.
        /// </summary>
        public IRealtimeV5WsStageSubscription GetSubscriptionToStageUpdatesV5(
            Func<string> fnGetCredentials,
            Func<RealtimeV5StageSubscriptionVariables> fnGetSubscriptionVariables,
            int timeoutMilliseconds)
        {
            var url = (BaseUrl + GraphQLUrl).Replace("https://", "wss://");
            // The fourth argument is passed as null; credentials and subscription variables are
            // supplied through the delegates, so they are read when the subscription calls them
            // rather than captured here.
            return new RealtimeV5WsStageSubscription(
                url,
                fnGetCredentials,
                fnGetSubscriptionVariables,
                null,
                timeoutMilliseconds);
        }

        #endregion

        #region Fields

        /// <summary>
        /// A single shared instance used as the empty PUT body for stage setup; it has no members,
        /// so it serialises to "{}" and is never mutated.
        /// </summary>
        private static readonly Object NullObject = new Object();

        #endregion
    }
}
