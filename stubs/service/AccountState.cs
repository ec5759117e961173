// Stand-in for the online service: the one account it holds (its user record, connected
// identities, follows and ignores, sign-in failures), its broadcasts, reports, the games list,
// and the upload tickets it handed out.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

public partial class ServiceState
{
    /// <summary>Failed sign-ins allowed within ThrottleWindow before sign-in answers 429.</summary>
    public const int MaxFailedSignIns = 5;
    public static readonly TimeSpan ThrottleWindow = TimeSpan.FromMinutes(1);

    private readonly List<DateTime> failedSignIns = new List<DateTime>();
    private string caid;

    /// <summary>The account's id: the first 16 hex digits of SHA-256 of its username.</summary>
    public string Caid => caid ??= Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Username))).Substring(0, 16).ToLowerInvariant();
    public string StageId => "stage-" + Caid;
    public bool TwitterAutoPostOnline;
    public readonly List<JsonObject> Identities = new List<JsonObject>();
    public readonly HashSet<string> Following = new HashSet<string>();
    public readonly HashSet<string> Followers = new HashSet<string>();
    public readonly HashSet<string> Ignores = new HashSet<string>();
    public readonly Dictionary<string, JsonObject> Broadcasts = new Dictionary<string, JsonObject>();
    public readonly List<JsonObject> Reports = new List<JsonObject>();
    public readonly Dictionary<string, string> UploadTickets = new Dictionary<string, string>();
    public int VerificationMailsSent;
    /// <summary>"true", "false" (the user record says unverified) or "held-up" (unverified, and sign-in is held up for it).</summary>
    public string EmailVerified = "true";
    public bool CanBroadcast = true;
    public long WalletCredits;
    public bool MaintenanceMode;

    /// <summary>The games the service supports, and a few it knows but does not support.</summary>
    public readonly JsonObject[] Games =
    {
        Game("g-racer", "Racer", true, false, "racer.exe"),
        Game("g-tactics", "Tactics", true, false, "tactics.exe", "tactics64.exe"),
        Game("g-old-arcade", "Old Arcade", false, false, "arcade.exe"),
        Game("g-capture", "Capture Studio", true, true, "capture.exe"),
    };

    private static JsonObject Game(string id, string name, bool supported, bool isCapture, params string[] processNames) => new JsonObject
    {
        ["id"] = id, ["name"] = name, ["description"] = name, ["icon_image_path"] = $"/games/{id}/icon.png",
        ["banner_image_path"] = $"/games/{id}/banner.png", ["website"] = null, ["window_title"] = name,
        ["process_names"] = new JsonArray(processNames.Select(p => (JsonNode)p).ToArray()),
        ["supported"] = supported, ["is_capture_software"] = isCapture,
    };

    public bool IsOwnId(string caidOrUsername) => caidOrUsername == Caid || string.Equals(caidOrUsername, Username, StringComparison.OrdinalIgnoreCase);

    public JsonObject UserJson() => new JsonObject
    {
        ["caid"] = Caid, ["stage_id"] = StageId, ["username"] = Username, ["email"] = Username + "@standin.local",
        ["badge"] = null, ["email_verified"] = EmailVerified == "true", ["can_broadcast"] = CanBroadcast,
        ["avatar_image_path"] = $"/avatars/{Caid}.png", ["twitter_auto_post_online"] = TwitterAutoPostOnline,
    };

    /// <summary>True while sign-ins are refused for too many recent failures.</summary>
    public bool SignInThrottled()
    {
        lock (Sync)
        {
            failedSignIns.RemoveAll(t => DateTime.UtcNow - t > ThrottleWindow);
            return failedSignIns.Count >= MaxFailedSignIns;
        }
    }

    public void SignInFailed()
    {
        lock (Sync) { failedSignIns.Add(DateTime.UtcNow); }
    }

    /// <summary>A new session: access token, refresh token and credential.</summary>
    public JsonObject NewSession() => new JsonObject
    {
        ["access_token"] = IssueAccessToken(), ["refresh_token"] = IssueRefreshToken(), ["caid"] = Caid, ["credential"] = IssueCredential(),
    };

    /// <summary>Connects an identity with a provider, replacing an earlier one with the same provider.</summary>
    public void Connect(string provider)
    {
        lock (Sync)
        {
            Identities.RemoveAll(i => (string)i["provider"] == provider);
            Identities.Add(new JsonObject { ["uid"] = NewToken(), ["provider"] = provider, ["display_name"] = "@" + Username, ["reauthorize"] = false });
        }
    }
}
