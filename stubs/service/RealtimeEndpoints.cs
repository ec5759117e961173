// Stand-in for the online service: the realtime host. PUT /v4/stage/{username} (REST stage of
// StageV4), POST /public/graphql/query (the v5 mutations of StageV5) and, on the same path, the
// graphql-ws stage subscription of RealtimeV5WsStageSubscription.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Channels;

namespace ServiceStandIn;

public static class RealtimeEndpoints
{
    private const string GraphQLPath = "/public/graphql/query";

    public static void Map(WebApplication app, ServiceState state)
    {
        app.MapPut("/v4/stage/{username}", (HttpRequest request, string username) => PutStageV4(request, username, state));
        app.MapPost(GraphQLPath, (HttpRequest request) => GraphQL(request, state));
        app.MapGet(GraphQLPath, (HttpContext context) => Subscribe(context, state));
    }

    private static IResult JsonReply(JsonNode body, int status = 200)
        => Results.Content(body.ToJsonString(), "application/json", Encoding.UTF8, status);

    private static bool Authorized(HttpRequest request, ServiceState state)
        => state.IsAccessToken(ServiceState.BearerOf(request)) && state.IsCredential(request.Headers["X-Credential"].ToString());

    private static async Task<JsonObject> ReadObject(HttpRequest request)
    {
        try { return await JsonNode.ParseAsync(request.Body) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    #region v4

    private static JsonObject V4Error(string type, string reason)
        => new JsonObject { ["uuid"] = Guid.NewGuid().ToString(), ["type"] = type, ["reason"] = reason };

    private static async Task<IResult> PutStageV4(HttpRequest request, string username, ServiceState state)
    {
        if (!Authorized(request, state)) return JsonReply(V4Error("Unauthorized", "unknown access token or credential"), 401);
        var body = await ReadObject(request);
        if (body == null) return JsonReply(V4Error("BadRequest", "the body is not a JSON object"), 400);
        lock (state.Sync)
        {
            var stage = state.StageOf(username);
            if (stage == null) return JsonReply(V4Error("NotFound", "no such stage"), 404);
            var client = body["client"] as JsonObject;
            if (client != null)
            {
                string clientId = (string)client["id"], clientType = (string)client["type"] ?? "LUCIO";
                if (!state.Claim(stage, clientId, clientType))
                {
                    return JsonReply(V4Error("ClientContention", "another client has taken over this stage"), 409);
                }
                if (body["payload"] is JsonObject payload) MergeV4(state, stage, payload, clientId, clientType);
            }
            var reply = ToV4(stage, client);
            return JsonReply(reply);
        }
    }

    /// <summary>The client's payload becomes the stage: title, live flag and exactly the feeds it holds.</summary>
    private static void MergeV4(ServiceState state, Stage stage, JsonObject payload, string clientId, string clientType)
    {
        stage.Title = (string)payload["title"] ?? stage.Title;
        var feeds = payload["feeds"] as JsonObject ?? new JsonObject();
        foreach (var gone in stage.Feeds.Where(f => !feeds.ContainsKey(f.Id)).ToList()) state.RemoveFeed(stage, gone);
        foreach (var (feedId, node) in feeds)
        {
            var f = node as JsonObject;
            if (f == null) continue;
            var feed = state.FeedOf(stage, feedId, clientId, clientType);
            feed.Role = ((string)f["role"] ?? "secondary").ToUpperInvariant();
            feed.GameId = (string)f["content"]?["id"];
            feed.Audio = (bool?)f["capabilities"]?["audio"] ?? false;
            feed.Video = (bool?)f["capabilities"]?["video"] ?? false;
            state.OfferStream(feed, (string)f["stream"]?["sdp_offer"]);
        }
        bool live = (bool?)payload["live"] ?? false;
        // A client that was handed the broadcast id at setup carries on with that broadcast.
        string broadcastId = (string)payload["broadcast_id"];
        if (live && stage.BroadcastId == null && !string.IsNullOrEmpty(broadcastId)) stage.BroadcastId = broadcastId;
        if ((bool?)payload["upsert_broadcast"] == true && stage.BroadcastId == null) stage.BroadcastId = state.NewBroadcastId();
        if (stage.Live && !live)
        {
            state.EndBroadcast(stage);
            stage.ControllingClientId = null;
        }
        stage.Live = live;
        state.StageChanged(stage);
    }

    private static JsonObject ToV4(Stage stage, JsonObject client)
    {
        var feeds = new JsonObject();
        foreach (var f in stage.Feeds)
        {
            feeds[f.Id] = new JsonObject
            {
                ["id"] = f.Id,
                ["client_id"] = f.ClientId,
                ["client_type"] = f.ClientType,
                ["role"] = f.Role.ToLowerInvariant(),
                ["content"] = f.GameId == null ? null : new JsonObject { ["id"] = f.GameId, ["type"] = "game" },
                ["capabilities"] = new JsonObject { ["audio"] = f.Audio, ["video"] = f.Video },
                ["stream"] = f.Stream == null ? new JsonObject() : new JsonObject
                {
                    ["id"] = f.Stream.Id,
                    ["source_id"] = f.Stream.Id,
                    ["url"] = f.Stream.Url,
                    ["sdp_offer"] = f.Stream.SdpOffer,
                    ["sdp_answer"] = f.Stream.SdpAnswer,
                },
            };
        }
        return new JsonObject
        {
            ["cursor"] = stage.Cursor.ToString(),
            ["retry_in"] = 5000,
            ["update_succeeded"] = client != null,
            ["terminate"] = false,
            ["client"] = client?.DeepClone() ?? (stage.ControllingClientId == null ? null
                : new JsonObject { ["id"] = stage.ControllingClientId, ["type"] = stage.ControllingClientType }),
            ["payload"] = new JsonObject
            {
                ["id"] = stage.Id,
                ["username"] = stage.Username,
                ["title"] = stage.Title,
                ["live"] = stage.Live,
                ["broadcast_id"] = stage.BroadcastId,
                ["upsert_broadcast"] = false,
                ["feeds"] = feeds,
            },
        };
    }

    #endregion

    #region v5

    private static JsonObject V5Stage(Stage stage)
    {
        var feeds = new JsonArray();
        foreach (var f in stage.Feeds)
        {
            var caps = new JsonArray();
            if (f.Audio) caps.Add("AUDIO");
            if (f.Video) caps.Add("VIDEO");
            var feed = new JsonObject
            {
                ["id"] = f.Id,
                ["clientId"] = f.ClientId,
                ["clientType"] = f.ClientType,
                ["gameId"] = f.GameId,
                ["sourceConnectionQuality"] = f.Quality,
                ["capabilities"] = caps,
                ["role"] = f.Role,
                ["restrictions"] = new JsonArray(),
            };
            if (f.Stream != null)
            {
                feed["stream"] = new JsonObject
                {
                    ["__typename"] = "BroadcasterStream",
                    ["id"] = f.Stream.Id,
                    ["url"] = f.Stream.Url,
                    ["sdpAnswer"] = f.Stream.SdpAnswer,
                };
            }
            feeds.Add(feed);
        }
        return new JsonObject
        {
            ["id"] = stage.Id,
            ["username"] = stage.Username,
            ["title"] = stage.Title,
            ["live"] = stage.Live,
            ["broadcastId"] = stage.BroadcastId,
            ["controllingClient"] = stage.ControllingClientId == null ? null
                : new JsonObject { ["clientId"] = stage.ControllingClientId, ["clientType"] = stage.ControllingClientType },
            ["feeds"] = feeds,
        };
    }

    private static JsonObject GraphQLErrors(string message)
        => new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["message"] = message }) };

    private static async Task<IResult> GraphQL(HttpRequest request, ServiceState state)
    {
        if (!Authorized(request, state)) return JsonReply(GraphQLErrors("unauthorized"), 401);
        var body = await ReadObject(request);
        var match = Regex.Match((string)body?["query"] ?? "", @"^\s*(mutation|query)\s+(\w+)");
        var vars = body?["variables"] as JsonObject ?? new JsonObject();
        if (!match.Success) return JsonReply(GraphQLErrors("no operation in the query"), 400);
        string operation = match.Groups[2].Value;
        string root = char.ToLowerInvariant(operation[0]) + operation.Substring(1);
        string clientId = (string)vars["clientId"], clientType = (string)vars["clientType"] ?? "LUCIO";
        var input = vars["input"] as JsonObject;
        lock (state.Sync)
        {
            var stage = state.StageOf(state.Username);
            var result = new JsonObject { ["error"] = null };
            if (operation is not ("AddFeed" or "UpdateFeed" or "StartBroadcast" or "ChangeStageTitle" or "StopBroadcast"))
            {
                return JsonReply(GraphQLErrors($"unknown operation {operation}"));
            }
            if (operation != "StopBroadcast" && !state.Claim(stage, clientId, clientType)
                || operation == "StopBroadcast" && stage.ControllingClientId != clientId)
            {
                result["error"] = new JsonObject
                {
                    ["__typename"] = "ClientContentionError",
                    ["title"] = "Stage taken over",
                    ["message"] = "another client controls this stage",
                };
            }
            else if (operation is "AddFeed" or "UpdateFeed")
            {
                var feedId = (string)input?["id"];
                var feed = stage.Feeds.FirstOrDefault(f => f.Id == feedId);
                if (feedId == null || operation == "UpdateFeed" && feed == null)
                {
                    return JsonReply(GraphQLErrors($"no feed {feedId} on the stage"));
                }
                feed = state.FeedOf(stage, feedId, clientId, clientType);
                state.SetRole(stage, feed, (string)input["role"] ?? "SECONDARY");
                feed.GameId = (string)input["game"]?["id"];
                feed.Quality = (string)input["sourceConnectionQuality"] ?? feed.Quality;
                var caps = (input["capabilities"] as JsonArray)?.Select(c => (string)c).ToList() ?? new List<string>();
                feed.Audio = caps.Contains("AUDIO");
                feed.Video = caps.Contains("VIDEO");
                state.OfferStream(feed, (string)input["sdpOffer"]);
                state.StageChanged(stage);
                result["feed"] = V5Stage(stage)["feeds"].AsArray().First(f => (string)f["id"] == feedId).DeepClone();
            }
            else if (operation == "StartBroadcast")
            {
                stage.Title = (string)vars["title"] ?? stage.Title;
                stage.BroadcastId ??= state.NewBroadcastId();
                stage.Live = true;
                state.StageChanged(stage);
            }
            else if (operation == "ChangeStageTitle")
            {
                stage.Title = (string)vars["title"] ?? "";
                state.StageChanged(stage);
            }
            else
            {
                state.EndBroadcast(stage);
                stage.ControllingClientId = null;
                state.StageChanged(stage);
            }
            result["stage"] = V5Stage(stage);
            return JsonReply(new JsonObject { ["data"] = new JsonObject { [root] = result } });
        }
    }

    #endregion

    #region subscription

    private static async Task Subscribe(HttpContext context, ServiceState state)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 405;
            return;
        }
        using var ws = await context.WebSockets.AcceptWebSocketAsync();
        var outbox = Channel.CreateUnbounded<string>();
        var sending = Task.Run(async () =>
        {
            await foreach (var message in outbox.Reader.ReadAllAsync())
            {
                await ws.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
            }
        });
        using var keepAlive = new Timer(_ => outbox.Writer.TryWrite("{\"type\":\"ka\"}"), null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        string credential = null;
        Action unwatch = null;
        try
        {
            while (true)
            {
                var message = await ReceiveText(ws);
                if (message == null) break;
                var type = (string)message["type"];
                if (type == "connection_init")
                {
                    credential = (string)message["payload"]?["X-Credential"];
                    if (!state.IsCredential(credential))
                    {
                        outbox.Writer.TryWrite("{\"type\":\"connection_error\",\"payload\":{\"message\":\"invalid credential\"}}");
                        break;
                    }
                    outbox.Writer.TryWrite("{\"type\":\"connection_ack\"}");
                    outbox.Writer.TryWrite("{\"type\":\"ka\"}");
                }
                else if (type == "start" && credential != null)
                {
                    var username = (string)message["payload"]?["variables"]?["username"];
                    if (username != state.Username) break;
                    unwatch?.Invoke();
                    string used = credential;
                    unwatch = state.WatchStage(stage =>
                    {
                        // A credential the service no longer holds is answered with the error on
                        // which the client signs in to the socket again.
                        var payload = state.IsCredential(used)
                            ? new JsonObject { ["data"] = new JsonObject { ["stage"] = new JsonObject { ["error"] = null, ["stage"] = V5Stage(stage) } } }
                            : new JsonObject { ["data"] = null, ["errors"] = new JsonArray(new JsonObject { ["message"] = "credential expired" }) };
                        outbox.Writer.TryWrite(new JsonObject { ["type"] = "data", ["payload"] = payload }.ToJsonString());
                    });
                }
                else if (type == "stop")
                {
                    unwatch?.Invoke();
                    unwatch = null;
                }
                else if (type == "connection_terminate")
                {
                    break;
                }
            }
        }
        catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException)
        {
        }
        finally
        {
            unwatch?.Invoke();
            outbox.Writer.TryComplete();
        }
        try
        {
            await sending;
            if (ws.State == WebSocketState.Open) await ws.CloseAsync(WebSocketCloseStatus.PolicyViolation, "subscription ended", CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException)
        {
        }
    }

    /// <summary>The next text message as JSON, or null when the socket closes.</summary>
    private static async Task<JsonObject> ReceiveText(WebSocket ws)
    {
        var buffer = new byte[16384];
        using var message = new MemoryStream();
        while (true)
        {
            var result = await ws.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage) break;
        }
        try { return JsonNode.Parse(message.ToArray()) as JsonObject ?? new JsonObject(); }
        catch (System.Text.Json.JsonException) { return new JsonObject(); }
    }

    #endregion
}
