// Stand-in for the online service: the CDN stream URLs that stage replies hand out
// ({BaseUrl}/rtcdn/streams/{id}). PUT takes the client's ICE candidates and answers with this
// side's own; POST .../heartbeat answers with the stream's state while the stream is on the stage.
using System.Text;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

public static class CdnEndpoints
{
    public static void Map(WebApplication app, ServiceState state)
    {
        app.MapPut("/rtcdn/streams/{id}", (HttpRequest request, string id) => Trickle(request, id, state));
        app.MapPost("/rtcdn/streams/{id}/heartbeat", (HttpRequest request, string id) => Heartbeat(request, id, state));
    }

    private static IResult JsonReply(JsonNode body, int status = 200)
        => Results.Content(body.ToJsonString(), "application/json", Encoding.UTF8, status);

    private static IResult Error(int status, string message)
        => JsonReply(new JsonObject { ["error"] = message }, status);

    /// <summary>The stream the request is for, or the error reply why there is none.</summary>
    private static (CdnStream, IResult) Open(HttpRequest request, string id, ServiceState state)
    {
        if (!state.IsAccessToken(ServiceState.BearerOf(request)) || !state.IsCredential(request.Headers["X-Credential"].ToString()))
        {
            return (null, Error(401, "unknown access token or credential"));
        }
        var stream = state.StreamById(id);
        if (stream == null) return (null, Error(404, "no such stream"));
        if (stream.Ended) return (null, Error(410, "the stream has ended"));
        return (stream, null);
    }

    private static async Task<IResult> Trickle(HttpRequest request, string id, ServiceState state)
    {
        var (stream, error) = Open(request, id, state);
        if (error != null) return error;
        JsonObject body;
        try { body = await JsonNode.ParseAsync(request.Body) as JsonObject; }
        catch (System.Text.Json.JsonException) { body = null; }
        if (body?["ice_candidates"] is not JsonArray candidates) return Error(400, "ice_candidates missing");
        var own = new JsonArray();
        lock (state.Sync)
        {
            stream.RemoteCandidates.AddRange(candidates.OfType<JsonObject>().Select(c => (JsonObject)c.DeepClone()));
            var port = new Uri(state.BaseUrl).Port;
            var mids = ServiceState.MidsOf(stream.SdpAnswer);
            for (int i = 0; i < mids.Count; i++)
            {
                own.Add(new JsonObject
                {
                    ["candidate"] = $"candidate:{i + 1} 1 udp 2130706431 127.0.0.1 {port} typ host",
                    ["sdpMid"] = mids[i],
                    ["sdpMLineIndex"] = i,
                });
            }
        }
        return JsonReply(new JsonObject { ["id"] = stream.Id, ["ice_candidates"] = own });
    }

    private static IResult Heartbeat(HttpRequest request, string id, ServiceState state)
    {
        var (stream, error) = Open(request, id, state);
        if (error != null) return error;
        lock (state.Sync)
        {
            // Media can only reach this side once the client has told it where from.
            return JsonReply(new JsonObject
            {
                ["stage_id"] = state.StageIdOfStream(stream),
                ["id"] = stream.Id,
                ["connection_quality"] = stream.RemoteCandidates.Count > 0 ? "GOOD" : "POOR",
            });
        }
    }
}
