// Stand-in for the online service: the account's stage, its feeds and the CDN streams the feeds
// send to. Realtime v4 (REST), v5 (GraphQL and its subscription) and the CDN stream URLs all read
// and change this one record.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

public class StageFeed
{
    public string Id;
    public string ClientId;
    public string ClientType;
    /// <summary>PRIMARY or SECONDARY.</summary>
    public string Role;
    public string GameId;
    public bool Audio;
    public bool Video;
    public string Quality = "GOOD";
    public CdnStream Stream;
}

public class CdnStream
{
    public string Id;
    public string FeedId;
    public string Url;
    public string SdpOffer;
    public string SdpAnswer;
    public List<JsonObject> RemoteCandidates = new List<JsonObject>();
    public bool Ended;
}

public class Stage
{
    public string Id;
    public string Username;
    public string Title;
    public bool Live;
    public string BroadcastId;
    public string ControllingClientId;
    public string ControllingClientType;
    public long Cursor;
    public List<StageFeed> Feeds = new List<StageFeed>();
}

public partial class ServiceState
{
    private Stage stage;
    private readonly Dictionary<string, CdnStream> streams = new Dictionary<string, CdnStream>();
    /// <summary>Clients whose stage another client took over; their further changes are refused.</summary>
    private readonly HashSet<string> displacedClients = new HashSet<string>();
    private readonly List<Action<Stage>> stageWatchers = new List<Action<Stage>>();

    /// <summary>The account's stage; call under Sync.</summary>
    public Stage StageOf(string username)
    {
        if (username != Username) return null;
        return stage ??= new Stage { Id = StageId, Username = Username, Title = "" };
    }

    public CdnStream StreamById(string id)
    {
        lock (Sync) { return streams.GetValueOrDefault(id); }
    }

    public string StageIdOfStream(CdnStream s)
    {
        lock (Sync) { return stage?.Feeds.Any(f => f.Stream == s) == true ? stage.Id : null; }
    }

    /// <summary>Runs the watcher with the stage now and after every change until the returned action is called.</summary>
    public Action WatchStage(Action<Stage> watcher)
    {
        lock (Sync)
        {
            stageWatchers.Add(watcher);
            watcher(StageOf(Username));
        }
        return () => { lock (Sync) { stageWatchers.Remove(watcher); } };
    }

    /// <summary>Call under Sync after changing the stage.</summary>
    public void StageChanged(Stage s)
    {
        s.Cursor++;
        foreach (var w in stageWatchers.ToList()) w(s);
    }

    /// <summary>
    /// Call under Sync before a client changes the stage. A client that was taken over is refused;
    /// any other client that is not the controlling one takes the stage over, which ends the
    /// broadcast of the one before.
    /// </summary>
    public bool Claim(Stage s, string clientId, string clientType)
    {
        if (displacedClients.Contains(clientId)) return false;
        if (s.ControllingClientId != null && s.ControllingClientId != clientId)
        {
            displacedClients.Add(s.ControllingClientId);
            EndBroadcast(s);
            StageChanged(s);
        }
        s.ControllingClientId = clientId;
        s.ControllingClientType = clientType;
        return true;
    }

    /// <summary>Call under Sync: the stage goes off the air and its feeds and their streams end.</summary>
    public void EndBroadcast(Stage s)
    {
        s.Live = false;
        s.BroadcastId = null;
        foreach (var f in s.Feeds.ToList()) RemoveFeed(s, f);
    }

    public void RemoveFeed(Stage s, StageFeed f)
    {
        s.Feeds.Remove(f);
        if (f.Stream != null) f.Stream.Ended = true;
    }

    /// <summary>Call under Sync: adds the feed or returns the one with that id.</summary>
    public StageFeed FeedOf(Stage s, string feedId, string clientId, string clientType)
    {
        var feed = s.Feeds.FirstOrDefault(f => f.Id == feedId);
        if (feed == null)
        {
            feed = new StageFeed { Id = feedId, Role = "SECONDARY" };
            s.Feeds.Add(feed);
        }
        feed.ClientId = clientId;
        feed.ClientType = clientType;
        return feed;
    }

    /// <summary>Call under Sync: a primary feed makes every other feed secondary.</summary>
    public void SetRole(Stage s, StageFeed feed, string role)
    {
        feed.Role = role.ToUpperInvariant();
        if (feed.Role == "PRIMARY")
        {
            foreach (var other in s.Feeds.Where(f => f != feed)) other.Role = "SECONDARY";
        }
    }

    /// <summary>Call under Sync: a new offer gets a new CDN stream and an answer built from it.</summary>
    public void OfferStream(StageFeed feed, string sdpOffer)
    {
        if (string.IsNullOrEmpty(sdpOffer) || feed.Stream?.SdpOffer == sdpOffer) return;
        if (feed.Stream != null) feed.Stream.Ended = true;
        string id = "st-" + NewToken();
        feed.Stream = new CdnStream
        {
            Id = id,
            FeedId = feed.Id,
            Url = $"{BaseUrl}/rtcdn/streams/{id}",
            SdpOffer = sdpOffer,
            SdpAnswer = AnswerFor(sdpOffer),
        };
        streams[id] = feed.Stream;
    }

    public string NewBroadcastId() => "bc-" + NewToken();

    /// <summary>
    /// An SDP answer to the offer: every media section of the offer is accepted with the same mid
    /// and codecs, received only, with this side's own ICE credentials and fingerprint.
    /// </summary>
    public static string AnswerFor(string offer)
    {
        var answer = new List<string>
        {
            "v=0",
            $"o=- {RandomNumberGenerator.GetInt32(int.MaxValue)} 2 IN IP4 127.0.0.1",
            "s=-",
            "t=0 0",
        };
        string ufrag = NewToken().Substring(0, 8);
        string pwd = NewToken() + NewToken().Substring(0, 8);
        string fingerprint = string.Join(":", RandomNumberGenerator.GetBytes(32).Select(b => b.ToString("X2")));
        bool inMedia = false;
        foreach (string line in offer.Split("\r\n"))
        {
            if (line.StartsWith("a=group:") || line.StartsWith("a=msid-semantic:"))
            {
                if (!inMedia) answer.Add(line);
            }
            else if (line.StartsWith("m="))
            {
                inMedia = true;
                var parts = line.Split(' ');
                parts[1] = "9";
                answer.Add(string.Join(' ', parts));
                answer.Add("c=IN IP4 127.0.0.1");
                answer.Add($"a=ice-ufrag:{ufrag}");
                answer.Add($"a=ice-pwd:{pwd}");
                answer.Add($"a=fingerprint:sha-256 {fingerprint}");
                answer.Add("a=setup:passive");
                answer.Add("a=recvonly");
            }
            else if (inMedia && (line.StartsWith("a=mid:") || line.StartsWith("a=rtpmap:") || line.StartsWith("a=fmtp:")
                || line.StartsWith("a=rtcp-fb:") || line.StartsWith("a=rtcp-mux") || line.StartsWith("a=extmap:")))
            {
                answer.Add(line);
            }
        }
        return string.Join("\r\n", answer) + "\r\n";
    }

    /// <summary>The mids of the media sections of an SDP, in order.</summary>
    public static List<string> MidsOf(string sdp)
        => sdp.Split("\r\n").Where(l => l.StartsWith("a=mid:")).Select(l => l.Substring(6)).ToList();
}
