// Stand-in for the online service: the realtime viewers and messages sockets of a stage
// (/v2/reaper/stages/{stageId}/viewers|messages, the profile's Net.Urls.RealtimeViewers and
// RealtimeMessages), and the viewer side that fills them: /__standin/stages/{stageId}/... lets a
// viewer join, leave or say something, as the service's viewers would.
//
// Socket protocol (RealtimeClient): the first text frame is {"Headers":{"Authorization":"Bearer
// <access token>", ...}}; the reply is {"Status":200}, or {"Status":401} and a close. Then "HEALZ"
// (quoted, any frame type) gets a text "THANKS" (quoted), and every change is pushed as text.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

public static class ViewersEndpoints
{
    public static void Map(WebApplication app, ServiceState state)
    {
        app.Map("/v2/reaper/stages/{stageId}/viewers", (HttpContext context, string stageId) =>
        {
            StageAudience audience = state.AudienceOf(stageId);
            return RealtimeSocket.Serve(context, state, audience.ViewerSockets, audience.ViewersJson);
        });

        // A viewer starts watching: {"caid":..., "username":...}, or no caid for an anonymous one.
        app.MapPost("/__standin/stages/{stageId}/viewers", async (HttpRequest request, string stageId) =>
        {
            JsonNode body = await RealtimeSocket.ReadJsonAsync(request);
            string caid = (string)body?["caid"];
            string username = (string)body?["username"];
            StageAudience audience = state.AudienceOf(stageId);
            string viewerId;
            lock (state.Sync)
            {
                if (caid != null)
                {
                    audience.Viewers[caid] = username;
                    viewerId = caid;
                }
                else
                {
                    viewerId = "anonymous-" + Guid.NewGuid().ToString("N");
                    audience.AnonymousViewers.Add(viewerId);
                }
            }
            await ViewersChanged(state, audience);
            if (caid != null)
            {
                await MessagesEndpoints.PostAsync(state, audience, "JOIN", caid, username, "joined");
            }
            return Results.Json(new Dictionary<string, string> { ["viewer_id"] = viewerId });
        });

        app.MapDelete("/__standin/stages/{stageId}/viewers/{viewerId}", async (string stageId, string viewerId) =>
        {
            StageAudience audience = state.AudienceOf(stageId);
            string username;
            bool signedIn;
            lock (state.Sync)
            {
                signedIn = audience.Viewers.Remove(viewerId, out username);
                if (!signedIn && !audience.AnonymousViewers.Remove(viewerId))
                {
                    return Results.NotFound();
                }
            }
            await ViewersChanged(state, audience);
            if (signedIn)
            {
                await MessagesEndpoints.PostAsync(state, audience, "LEAVE", viewerId, username, "left");
            }
            return Results.NoContent();
        });
    }

    private static Task ViewersChanged(ServiceState state, StageAudience audience)
    {
        string json;
        lock (state.Sync) { json = audience.ViewersJson(); }
        return RealtimeSocket.PushAsync(state, audience.ViewerSockets, json);
    }
}

public static class MessagesEndpoints
{
    public static void Map(WebApplication app, ServiceState state)
    {
        app.Map("/v2/reaper/stages/{stageId}/messages", (HttpContext context, string stageId) =>
            RealtimeSocket.Serve(context, state, state.AudienceOf(stageId).MessageSockets, null));

        // A viewer says something: {"caid", "username", "badge", "text", "digital_item"}.
        app.MapPost("/__standin/stages/{stageId}/messages", async (HttpRequest request, string stageId) =>
        {
            JsonNode body = await RealtimeSocket.ReadJsonAsync(request);
            if (body?["caid"] == null)
            {
                return Results.BadRequest();
            }
            string id = await PostAsync(state, state.AudienceOf(stageId), "MESSAGE", (string)body["caid"], (string)body["username"],
                (string)body["text"], (string)body["badge"], body["digital_item"]?.DeepClone());
            return Results.Json(new Dictionary<string, string> { ["id"] = id });
        });
    }

    /// <summary>Sends one message to the stage's messages sockets; returns its id.</summary>
    public static async Task<string> PostAsync(ServiceState state, StageAudience audience, string type, string caid, string username,
        string text, string badge = null, JsonNode digitalItem = null)
    {
        string id;
        lock (state.Sync) { id = (++audience.NextMessageId).ToString(); }
        var message = new JsonObject
        {
            ["id"] = id,
            ["type"] = type,
            ["publisher"] = new JsonObject { ["caid"] = caid, ["username"] = username, ["badge"] = badge },
            ["body"] = new JsonObject { ["text"] = text, ["digital_item"] = digitalItem },
            ["endorsement_count"] = 0,
        };
        await RealtimeSocket.PushAsync(state, audience.MessageSockets, message.ToJsonString());
        return id;
    }
}

public static class RealtimeSocket
{
    public static async Task<JsonNode> ReadJsonAsync(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        string text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    public static async Task PushAsync(ServiceState state, List<RealtimeSubscriber> subscribers, string json)
    {
        RealtimeSubscriber[] current;
        lock (state.Sync) { current = subscribers.ToArray(); }
        foreach (RealtimeSubscriber subscriber in current)
        {
            await subscriber.SendAsync(json);
        }
    }

    /// <summary>
    /// Runs one socket: authorises it, registers it (sending the current state first, if there is
    /// one), answers heals until it closes.
    /// </summary>
    public static async Task Serve(HttpContext context, ServiceState state, List<RealtimeSubscriber> subscribers, Func<string> current)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var subscriber = new RealtimeSubscriber(socket);
        bool authorized = IsAuthorized(state, await subscriber.ReceiveAsync());
        await subscriber.SendLockedAsync(JsonSerializer.Serialize(new { Status = authorized ? 200 : 401 }));
        if (!authorized)
        {
            await socket.CloseAsync(System.Net.WebSockets.WebSocketCloseStatus.PolicyViolation, "unauthorized", CancellationToken.None);
            return;
        }
        // The first state is sent before any push can reach this socket, so pushes never arrive
        // ahead of it.
        await subscriber.SendLock.WaitAsync();
        try
        {
            string first;
            lock (state.Sync)
            {
                subscribers.Add(subscriber);
                first = current?.Invoke();
            }
            if (first != null)
            {
                await subscriber.SendLockedAsync(first);
            }
        }
        finally
        {
            subscriber.SendLock.Release();
        }
        try
        {
            string message;
            while ((message = await subscriber.ReceiveAsync()) != null)
            {
                if (message == "\"HEALZ\"")
                {
                    await subscriber.SendAsync("\"THANKS\"");
                }
            }
        }
        finally
        {
            lock (state.Sync) { subscribers.Remove(subscriber); }
        }
    }

    private static bool IsAuthorized(ServiceState state, string first)
    {
        try
        {
            string authorization = (string)JsonNode.Parse(first ?? "")?["Headers"]?["Authorization"];
            return authorization != null && authorization.StartsWith("Bearer ") && state.IsAccessToken(authorization.Substring(7).Trim());
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
