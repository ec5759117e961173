// Stand-in for the online service: the api host behind ApiClient (sign-in and tokens, users,
// follows, identities, broadcasts, games, uploads, reports, health).
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;

namespace ServiceStandIn;

public static class ApiEndpoints
{
    private static readonly string[] ReportReasons = { "HARASSMENT_OR_TROLLING", "INAPPROPRIATE_CONTENT", "VIOLENCE_OR_SELF_HARM", "SPAM", "OTHER" };

    public static void Map(WebApplication app, ServiceState state)
    {
        app.MapGet("/v1/health", () => Reply(new JsonObject { ["healthy"] = true }));
        app.MapPost("/v1/auth/signin", (HttpRequest r) => SignIn(r, state));
        app.MapPost("/v1/auth/refresh", (HttpRequest r) => Refresh(r, state));
        app.MapDelete("/v1/auth/token", (HttpRequest r) => DeleteToken(r, state));
        app.MapPost("/v1/account/resend-verification", () => { lock (state.Sync) { state.VerificationMailsSent++; } return Results.NoContent(); });
        app.MapGet("/v1/credentials/anonymous", () => Reply(new JsonObject { ["credential"] = state.IssueCredential() }));
        app.MapGet("/v1/oauth/twitter/url", () => Reply(new JsonObject { ["auth_url"] = state.BaseUrl + "/oauth/twitter/authorize", ["longpoll_url"] = state.BaseUrl + "/v1/users/" + state.Caid + "/identities" }));
        app.MapGet("/oauth/{provider}/authorize", (string provider) => { state.Connect(provider); return Results.Text("Connected " + provider + ". You may close this page.", "text/plain"); });

        app.MapGet("/v1/users/{id}", (HttpRequest r, string id) => Authed(r, state, () => state.IsOwnId(id) ? Reply(new JsonObject { ["user"] = state.UserJson() }) : Error(404, "no such user")));
        app.MapPut("/v1/users/{id}", (HttpRequest r, string id) => PutUser(r, id, state));
        app.MapGet("/v1/users/{id}/identities", (HttpRequest r, string id) => Own(r, id, state, () => Reply(new JsonArray(state.Identities.Select(i => i.DeepClone()).ToArray()))));
        app.MapDelete("/v1/users/{id}/identities/{provider}/{uid}", (HttpRequest r, string id, string provider, string uid) => Own(r, id, state,
            () => state.Identities.RemoveAll(i => (string)i["provider"] == provider && (string)i["uid"] == uid) > 0 ? Results.NoContent() : Error(404, "no such identity")));
        app.MapGet("/v1/users/{id}/following", (HttpRequest r, string id) => Own(r, id, state, () => CaidList(state.Following)));
        app.MapGet("/v1/users/{id}/followers", (HttpRequest r, string id) => Own(r, id, state, () => CaidList(state.Followers)));
        app.MapGet("/v1/users/{id}/ignores", (HttpRequest r, string id) => Own(r, id, state, () => CaidList(state.Ignores)));
        app.MapPut("/v1/users/{id}/following/{subject}", (HttpRequest r, string id, string subject) => Own(r, id, state,
            () => { if (subject == state.Caid) return Error(400, "cannot follow oneself"); state.Following.Add(subject); state.Ignores.Remove(subject); return Results.NoContent(); }));
        app.MapDelete("/v1/users/{id}/following/{subject}", (HttpRequest r, string id, string subject) => Own(r, id, state,
            () => state.Following.Remove(subject) ? Results.NoContent() : Error(404, "not followed")));
        app.MapPut("/v1/users/{id}/ignores/{subject}", (HttpRequest r, string id, string subject) => Own(r, id, state,
            () => { if (subject == state.Caid) return Error(400, "cannot ignore oneself"); state.Ignores.Add(subject); state.Following.Remove(subject); return Results.NoContent(); }));
        app.MapPost("/v1/users/{id}/reports", (HttpRequest r, string id) => Report(r, id, state));

        app.MapPut("/v1/broadcasts/{id}", (HttpRequest r, string id) => PutBroadcast(r, id, state));
        app.MapPut("/v1/broadcasts/{id}/images", (HttpRequest r, string id) => StoreJpegs(r, id, state, "game", "webcam"));
        app.MapPost("/v1/broadcasts/{id}/images", (HttpRequest r, string id) => StoreJpegs(r, id, state, "game", "webcam"));
        app.MapPut("/v1/broadcasts/{id}/lobbycard", (HttpRequest r, string id) => StoreJpegs(r, id, state, "lobbycard"));
        app.MapPost("/v1/broadcasts/{id}/tweet", (HttpRequest r, string id) => Tweet(r, id, state));

        app.MapGet("/v1/games", (HttpRequest r, bool? include_unsupported) => Authed(r, state,
            () => Reply(new JsonArray(state.Games.Where(g => include_unsupported == true || (bool)g["supported"]).Select(g => g.DeepClone()).ToArray()))));
        app.MapPost("/v1/problems", (HttpRequest r) => Problem(r, state));
        app.MapPost("/v1/uploads/signed-fields", (HttpRequest r) => SignFields(r, state));
        app.MapPost("/v1/uploads/raw", (Func<HttpContext, Task<IResult>>)(c => Upload(c, state)));
    }

    #region replies

    /// <summary>Every reply carries a JSON Content-Type, errors included: the client reads it.</summary>
    public static IResult Reply(JsonNode body, int status = 200) => Results.Content(body.ToJsonString(), "application/json", Encoding.UTF8, status);

    public static IResult Error(int status, string message) => Reply(new JsonObject { ["error"] = message }, status);

    private static IResult CaidList(IEnumerable<string> caids) => Reply(new JsonArray(caids.Select(c => (JsonNode)new JsonObject { ["caid"] = c }).ToArray()));

    public static bool Authorized(HttpRequest request, ServiceState state)
        => state.IsAccessToken(ServiceState.BearerOf(request)) && state.IsCredential(request.Headers["X-Credential"].ToString());

    private static IResult Authed(HttpRequest request, ServiceState state, Func<IResult> answer)
    {
        if (!Authorized(request, state)) return Error(401, "unknown access token or credential");
        lock (state.Sync) { return answer(); }
    }

    /// <summary>Only the signed-in user's own lists and records can be read or changed.</summary>
    private static IResult Own(HttpRequest request, string id, ServiceState state, Func<IResult> answer)
        => Authed(request, state, () => state.IsOwnId(id) ? answer() : Error(403, "not this user's"));

    private static async Task<JsonObject> ReadObject(HttpRequest request)
    {
        try { return await JsonNode.ParseAsync(request.Body) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    #endregion

    #region sign-in

    private static async Task<IResult> SignIn(HttpRequest request, ServiceState state)
    {
        if (state.SignInThrottled()) return Error(429, "too many failed sign-ins");
        var body = await ReadObject(request);
        string username = (string)body?["account"]?["username"], password = (string)body?["account"]?["password"], otp = (string)body?["mfa"]?["otp"];
        if (!string.Equals(username, state.Username, StringComparison.OrdinalIgnoreCase) || password != state.Password)
        {
            state.SignInFailed();
            return Error(401, "invalid_credentials");
        }
        if (state.EmailVerified == "held-up") return Reply(new JsonObject { ["held_up"] = "EMAIL_VERIFICATION" });
        if (state.Otp != null && otp == null) return Reply(new JsonObject { ["held_up"] = "MFA_OTP_REQUIRED" });
        if (state.Otp != null && otp != state.Otp)
        {
            state.SignInFailed();
            return Error(401, "invalid_otp");
        }
        return Reply(state.NewSession());
    }

    private static async Task<IResult> Refresh(HttpRequest request, ServiceState state)
    {
        string token = (string)(await ReadObject(request))?["refresh_token"];
        if (!state.IsRefreshToken(token)) return Error(401, "unknown refresh token");
        state.Revoke(null, token);
        return Reply(state.NewSession());
    }

    private static async Task<IResult> DeleteToken(HttpRequest request, ServiceState state)
    {
        string token = (string)(await ReadObject(request))?["refresh_token"];
        if (!state.IsRefreshToken(token)) return Error(404, "unknown refresh token");
        state.Revoke(ServiceState.BearerOf(request), token);
        return Results.NoContent();
    }

    #endregion

    #region users

    private static async Task<IResult> PutUser(HttpRequest request, string id, ServiceState state)
    {
        var user = (await ReadObject(request))?["user"] as JsonObject;
        return Own(request, id, state, () =>
        {
            if (user == null || (string)user["caid"] != state.Caid) return Error(400, "the body is not this user");
            state.TwitterAutoPostOnline = (bool?)user["twitter_auto_post_online"] ?? false;
            return Reply(new JsonObject { ["user"] = state.UserJson() });
        });
    }

    private static async Task<IResult> Report(HttpRequest request, string id, ServiceState state)
    {
        var report = await ReadObject(request);
        return Authed(request, state, () =>
        {
            if (report == null || !ReportReasons.Contains((string)report["reason"]) || string.IsNullOrEmpty((string)report["report_location"]))
            {
                return Error(400, "a report needs a known reason and where it happened");
            }
            if (state.IsOwnId(id)) return Error(400, "cannot report oneself");
            report["subject"] = id;
            state.Reports.Add(report);
            return Reply(new JsonObject { ["id"] = state.Reports.Count }, 201);
        });
    }

    private static async Task<IResult> Problem(HttpRequest request, ServiceState state)
    {
        var problem = await ReadObject(request);
        return Authed(request, state, () =>
        {
            if (string.IsNullOrEmpty((string)problem?["report"])) return Error(400, "empty report");
            state.Reports.Add(problem);
            return Results.NoContent();
        });
    }

    #endregion

    #region broadcasts

    private static async Task<IResult> PutBroadcast(HttpRequest request, string id, ServiceState state)
    {
        var broadcast = (await ReadObject(request))?["broadcast"] as JsonObject;
        return Authed(request, state, () =>
        {
            if (broadcast == null || string.IsNullOrEmpty((string)broadcast["name"])) return Error(400, "a broadcast needs a name");
            state.Broadcasts[id] = broadcast;
            return Reply(new JsonObject { ["broadcast"] = broadcast.DeepClone() });
        });
    }

    /// <summary>Stores each JPEG part under uploads/broadcasts/ID/NAME.jpg; a part that is not a JPEG is refused.</summary>
    private static async Task<IResult> StoreJpegs(HttpRequest request, string id, ServiceState state, params string[] names)
    {
        if (!Authorized(request, state)) return Error(401, "unknown access token or credential");
        if (!request.HasFormContentType) return Error(400, "expected multipart/form-data");
        var form = await request.ReadFormAsync();
        var parts = new JsonArray();
        foreach (var file in form.Files.Where(f => names.Contains(f.Name)))
        {
            using var memory = new MemoryStream();
            await file.CopyToAsync(memory);
            byte[] data = memory.ToArray();
            if (data.Length < 2 || data[0] != 0xFF || data[1] != 0xD8) return Error(400, file.Name + " is not a JPEG");
            string dir = Path.Combine(state.UploadsDir, "broadcasts", Path.GetFileName(id));
            Directory.CreateDirectory(dir);
            await File.WriteAllBytesAsync(Path.Combine(dir, file.Name + ".jpg"), data);
            parts.Add(new JsonObject { ["name"] = file.Name, ["size"] = data.Length });
        }
        if (parts.Count == 0) return Error(400, "no image part");
        return Reply(new JsonObject { ["parts"] = parts });
    }

    private static async Task<IResult> Tweet(HttpRequest request, string id, ServiceState state)
    {
        string message = (string)(await ReadObject(request))?["message"];
        return Authed(request, state, () =>
        {
            if (!state.Broadcasts.TryGetValue(id, out var broadcast)) return Error(404, "no such broadcast");
            if (!state.Identities.Any(i => (string)i["provider"] == "twitter")) return Error(409, "no twitter account connected");
            if (string.IsNullOrWhiteSpace(message)) return Error(400, "empty tweet");
            (broadcast["tweets"] as JsonArray ?? (JsonArray)(broadcast["tweets"] = new JsonArray())).Add(message);
            return Results.NoContent();
        });
    }

    #endregion

    #region uploads

    private static async Task<IResult> SignFields(HttpRequest request, ServiceState state)
    {
        var body = await ReadObject(request);
        string path = (string)body?["path"], fileName = (string)body?["file_name"];
        return Authed(request, state, () =>
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(fileName) || (path + "/" + fileName).Split('/').Any(s => s == ".." || s == ""))
            {
                return Error(400, "a path and a file name are needed");
            }
            string ticket = state.IssueCredential();
            state.UploadTickets[ticket] = path + "/" + fileName;
            return Reply(new JsonObject { ["url"] = state.BaseUrl + "/v1/uploads/raw", ["fields"] = new JsonObject { ["key"] = path + "/" + fileName, ["token"] = ticket } });
        });
    }

    /// <summary>Stores the form's "file" part under the key its ticket was signed for; each ticket works once.</summary>
    private static async Task<IResult> Upload(HttpContext context, ServiceState state)
    {
        context.Features.Get<IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize = null;
        if (!context.Request.HasFormContentType) return Error(400, "expected multipart/form-data");
        var form = await context.Request.ReadFormAsync();
        string token = form["token"], key = form["key"], signedKey;
        lock (state.Sync)
        {
            if (token == null || !state.UploadTickets.TryGetValue(token, out signedKey) || signedKey != key) return Error(403, "the upload is not signed");
            state.UploadTickets.Remove(token);
        }
        var file = form.Files["file"];
        if (file == null) return Error(400, "no file part");
        string target = Path.Combine(state.UploadsDir, key);
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        using (var stream = File.Create(target))
        {
            await file.CopyToAsync(stream);
        }
        return Reply(new JsonObject { ["key"] = key, ["size"] = file.Length }, 201);
    }

    #endregion
}
