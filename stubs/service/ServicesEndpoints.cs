// Stand-in for the online service: the smaller hosts. Payments (POST /store/get-wallet), images
// (GET /avatars/CAID.png), static (GET /lucio/version.json and version-internal.json, the version given with --version,
// 1.0.0.0 by default, located at the file given with --download, which GET /lucio/downloads/NAME serves),
// lakitu (POST /v2/encoderselection) and events (POST /v1/events, appended to events.jsonl in the uploads folder).
using System.Text.Json.Nodes;

namespace ServiceStandIn;

public static class ServicesEndpoints
{
    public static void Map(WebApplication app, ServiceState state)
    {
        app.MapPost("/store/get-wallet", (HttpRequest r) => ApiEndpoints.Authorized(r, state)
            ? ApiEndpoints.Reply(new JsonObject { ["cumulative_credits"] = state.WalletCredits, ["maintenance_mode"] = state.MaintenanceMode })
            : ApiEndpoints.Error(401, "unknown access token or credential"));
        app.MapGet("/avatars/{file}", (string file) => file == state.Caid + ".png" ? Results.File(Avatar(state.Caid), "image/bmp") : ApiEndpoints.Error(404, "no such avatar"));
        // JSON "build" is the third part of the version and "build_number" the fourth, as ProductVersionDetails reads them.
        Func<IResult> versionReply = () => ApiEndpoints.Reply(new JsonObject
        {
            ["major"] = state.Version.Major, ["minor"] = state.Version.Minor, ["build"] = Math.Max(state.Version.Build, 0), ["build_number"] = Math.Max(state.Version.Revision, 0),
            ["location"] = state.Download != null ? state.BaseUrl + "/lucio/downloads/" + Path.GetFileName(state.Download) : null,
        });
        app.MapGet("/lucio/version.json", versionReply);
        app.MapGet("/lucio/version-internal.json", versionReply);
        app.MapGet("/lucio/downloads/{file}", (string file) => state.Download != null && file == Path.GetFileName(state.Download) ? Results.File(Path.GetFullPath(state.Download), "application/octet-stream") : ApiEndpoints.Error(404, "no such download"));
        app.MapPost("/v2/encoderselection", (HttpRequest r) => EncoderSelection(r, state));
        app.MapPost("/v1/events", (HttpRequest r) => Event(r, state));
    }

    /// <summary>An 8x8 bitmap in one colour taken from the CAID.</summary>
    private static byte[] Avatar(string caid)
    {
        const int side = 8, pixels = 54, size = pixels + side * side * 4;
        var bmp = new byte[size];
        void Put(int at, int value) => BitConverter.GetBytes(value).CopyTo(bmp, at);
        bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
        Put(2, size); Put(10, pixels); Put(14, 40); Put(18, side); Put(22, side);
        bmp[26] = 1; bmp[28] = 32; Put(34, side * side * 4);
        byte[] colour = Convert.FromHexString(caid.Substring(0, 6));
        for (int at = pixels; at < size; at += 4)
        {
            bmp[at] = colour[2]; bmp[at + 1] = colour[1]; bmp[at + 2] = colour[0]; bmp[at + 3] = 0xFF;
        }
        return bmp;
    }

    /// <summary>
    /// Chooses from the machine described: a GPU of a known vendor gets its hardware encoder at
    /// 1080p60, otherwise software encoding with a bitrate that grows with the logical processors.
    /// </summary>
    private static async Task<IResult> EncoderSelection(HttpRequest request, ServiceState state)
    {
        if (!ApiEndpoints.Authorized(request, state)) return ApiEndpoints.Error(401, "unknown access token or credential");
        JsonObject body;
        try { body = await JsonNode.ParseAsync(request.Body) as JsonObject; }
        catch (System.Text.Json.JsonException) { body = null; }
        if (body?["cpu"] is not JsonObject cpu || body["gpu"] is not JsonArray gpus) return ApiEndpoints.Error(400, "cpu and gpu are needed");
        if ((string)body["caid"] != state.Caid) return ApiEndpoints.Error(403, "not this user's");
        string gpuNames = string.Join(" ", gpus.Select(g => (string)g?["name"] ?? "")).ToUpperInvariant();
        string encoder = gpuNames.Contains("NVIDIA") ? "nvenc" : gpuNames.Contains("AMD") || gpuNames.Contains("RADEON") ? "amf" : gpuNames.Contains("INTEL") ? "qsv" : "x264";
        int logical = (int?)cpu["number_of_logical_processors"] ?? 1;
        bool hardware = encoder != "x264";
        var setting = new JsonObject
        {
            ["width"] = hardware || logical >= 8 ? 1920 : 1280,
            ["height"] = hardware || logical >= 8 ? 1080 : 720,
            ["bitrate"] = hardware ? 6000000 : Math.Clamp(1500000 * logical / 4, 1000000, 6000000),
            ["framerate"] = hardware ? 60 : 30,
        };
        return ApiEndpoints.Reply(new JsonObject { ["encoder_type"] = encoder, ["encoder_setting"] = setting });
    }

    private static async Task<IResult> Event(HttpRequest request, ServiceState state)
    {
        JsonObject body;
        try { body = await JsonNode.ParseAsync(request.Body) as JsonObject; }
        catch (System.Text.Json.JsonException) { body = null; }
        if (new[] { "event_type", "event_source", "environment" }.Any(k => string.IsNullOrEmpty((string)body?[k])))
        {
            return ApiEndpoints.Error(400, "event_type, event_source and environment are needed");
        }
        lock (state.Sync)
        {
            File.AppendAllText(Path.Combine(state.UploadsDir, "events.jsonl"), body.ToJsonString() + "\n");
        }
        return Results.NoContent();
    }
}
