// Stand-in for the online service: the audience of each stage (who watches it, what they say) and
// the broadcaster's realtime sockets that report it (the viewers and messages sockets that the
// client's RealtimeClient speaks to). Kept by stage id.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace ServiceStandIn;

public partial class ServiceState
{
    private readonly Dictionary<string, StageAudience> audiences = new Dictionary<string, StageAudience>();

    public StageAudience AudienceOf(string stageId)
    {
        lock (Sync)
        {
            if (!audiences.TryGetValue(stageId, out StageAudience audience))
            {
                audiences[stageId] = audience = new StageAudience();
            }
            return audience;
        }
    }
}

public class StageAudience
{
    /// <summary>Signed-in viewers, CAID to username.</summary>
    public readonly Dictionary<string, string> Viewers = new Dictionary<string, string>();
    public readonly HashSet<string> AnonymousViewers = new HashSet<string>();
    public readonly List<RealtimeSubscriber> ViewerSockets = new List<RealtimeSubscriber>();
    public readonly List<RealtimeSubscriber> MessageSockets = new List<RealtimeSubscriber>();
    public int NextMessageId;

    /// <summary>What the viewers socket sends: the audience as it stands. Call under Sync.</summary>
    public string ViewersJson() => JsonSerializer.Serialize(new Dictionary<string, object>
    {
        ["total_viewer_count"] = Viewers.Count + AnonymousViewers.Count,
        ["anonymous_viewer_count"] = AnonymousViewers.Count,
        ["viewers"] = Viewers.Keys.ToArray(),
    });
}

/// <summary>
/// One open realtime socket. Sends are serialised, since a websocket takes one send at a time.
/// </summary>
public class RealtimeSubscriber
{
    private readonly WebSocket socket;
    public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);

    public RealtimeSubscriber(WebSocket socket) { this.socket = socket; }

    /// <summary>Sends a text frame; the caller holds SendLock.</summary>
    public async Task SendLockedAsync(string text)
    {
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
        {
        }
    }

    public async Task SendAsync(string text)
    {
        await SendLock.WaitAsync();
        try { await SendLockedAsync(text); }
        finally { SendLock.Release(); }
    }

    /// <summary>The next whole message (text or binary) as text, or null once the socket closes.</summary>
    public async Task<string> ReceiveAsync()
    {
        var buffer = new byte[4096];
        using var message = new MemoryStream();
        try
        {
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    return Encoding.UTF8.GetString(message.ToArray());
                }
            }
        }
        catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
        {
            return null;
        }
    }
}
