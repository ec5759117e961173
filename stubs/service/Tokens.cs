// Stand-in for the online service: the tokens it issued. Every area checks the Authorization
// bearer token and the X-Credential header against these.
using System.Security.Cryptography;

namespace ServiceStandIn;

public partial class ServiceState
{
    private readonly HashSet<string> accessTokens = new HashSet<string>();
    private readonly HashSet<string> refreshTokens = new HashSet<string>();
    private readonly HashSet<string> credentials = new HashSet<string>();

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    private string Issue(HashSet<string> set)
    {
        string token = NewToken();
        lock (Sync) { set.Add(token); }
        return token;
    }

    private bool Holds(HashSet<string> set, string token)
    {
        lock (Sync) { return token != null && set.Contains(token); }
    }

    public string IssueAccessToken() => Issue(accessTokens);
    public string IssueRefreshToken() => Issue(refreshTokens);
    public string IssueCredential() => Issue(credentials);
    public bool IsAccessToken(string token) => Holds(accessTokens, token);
    public bool IsRefreshToken(string token) => Holds(refreshTokens, token);
    public bool IsCredential(string token) => Holds(credentials, token);

    /// <summary>Ends a session: its access and refresh tokens stop working.</summary>
    public void Revoke(string accessToken, string refreshToken)
    {
        lock (Sync)
        {
            if (accessToken != null) accessTokens.Remove(accessToken);
            if (refreshToken != null) refreshTokens.Remove(refreshToken);
        }
    }

    /// <summary>The bearer token of a request's Authorization header, or null.</summary>
    public static string BearerOf(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
    }
}
