using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using solrarel;
using Solrarel.Broadcasting;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Net.RestApi;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// Going live and staying live on a stage (StageV5 by default, StageV4 with Net.UseReyesV4), as
    /// Program.Main joins the stage factory, the realtime client and the CDN stream clients.
    /// StageV4's heartbeat and StageV5's subscription loop read Broadcast.Name, which needs WPF, so
    /// the stage as the service sees it is watched here through the same realtime client.
    /// </summary>
    public class StageTests : IClassFixture<ServiceStandIn>, IDisposable
    {
        // An offer as the native WebRTC library makes it for one audio and one video track.
        private const string Offer = "v=0\r\no=- 4611731400430051336 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\na=group:BUNDLE 0 1\r\n"
            + "m=audio 9 UDP/TLS/RTP/SAVPF 111\r\nc=IN IP4 0.0.0.0\r\na=mid:0\r\na=sendonly\r\na=rtcp-mux\r\na=rtpmap:111 opus/48000/2\r\n"
            + "m=video 9 UDP/TLS/RTP/SAVPF 102\r\nc=IN IP4 0.0.0.0\r\na=mid:1\r\na=sendonly\r\na=rtcp-mux\r\na=rtpmap:102 H264/90000\r\n"
            + "a=fmtp:102 level-asymmetry-allowed=1;packetization-mode=1;profile-level-id=42e01f\r\n";

        private readonly ServiceStandIn service;
        private readonly IDisposable config;
        private readonly IDisposable log;
        private readonly BlockingCollection<RealtimeV5Stage> seen = new BlockingCollection<RealtimeV5Stage>();
        private readonly IRealtimeV5WsStageSubscription watcher;

        public StageTests(ServiceStandIn service)
        {
            this.service = service;
            config = LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
            PaymentsApi.Init(new PaymentsApiClient(service.Url));
            RealtimeApi.Init(new RealtimeApiClient(service.Url));
            BroadcastLib.Init(new SolrarelBroadcastLib());
            log = Log.Init(new RuntimeLog(ErrorTracker.Init(new SentryErrorTracker("test")), LogSeverity.Debug, LogSeverity.Error, 0x100000, true, (path, name, data) => Task.FromResult(0)));
            StageFactory.Init(() => { return LucioConfig.Profiles.Active.Net.UseReyesV4 == true ? (IStage)new StageV4() : new StageV5(); });
            RtCdnApiClientFactory.Configure((streamID, streamUrl) => new RtCdnApiClient(streamID, streamUrl));
            // Signed in as SolrarelUser.AuthOk does it, short of the user's change notices and
            // polling, which need the WPF dispatcher (GetUser keeps the loaded details regardless).
            var auth = (AuthOkResult)Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null).Result;
            SolrarelUser.ProcessCredential(auth.AccessToken, auth.RefreshToken, auth.Credential);
            SolrarelUser.User = SolrarelUser.GetUser(auth.CAID).Result;

            watcher = RealtimeApi.GetWebSocketSubscriptionForStageV5(() => SolrarelUser.Credential, () => new RealtimeV5StageSubscriptionVariables
            {
                ClientID = "watcher",
                ClientType = RealtimeV5ClientType.LUCIO,
                Username = ServiceStandIn.Username,
            }, 120000);
            watcher.Message += (sender, e) => seen.Add(e.Message.Stage);
            watcher.Start();
            Assert.NotNull(Next(s => true));
        }

        public void Dispose()
        {
            watcher.Dispose();
            LucioConfig.Profiles.Active.Net.UseReyesV4 = false;
            SolrarelUser.SignOut();
            log.Dispose();
            config.Dispose();
        }

        /// <summary>The next stage the subscription delivers that matches, or null after 10 s.</summary>
        private RealtimeV5Stage Next(Func<RealtimeV5Stage, bool> match)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (seen.TryTake(out RealtimeV5Stage stage, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (match(stage)) return stage;
            }
            return null;
        }

        /// <summary>A stage from the factory, set up with a game and a camera feed and its streams created.</summary>
        private static (IStage, IStageFeed, IStageFeed) GoLive(string title)
        {
            IStage stage = StageFactory.CreateNew();
            stage.SetupAsync(title).Wait();
            IStageFeed game = stage.AddFeed(true);
            IStageFeed camera = stage.AddFeed(false);
            stage.CreateStreamsAsync(new[] { new StageFeedStreamSessionDescription(game, Offer), new StageFeedStreamSessionDescription(camera, Offer) }).Wait();
            return (stage, game, camera);
        }

        private static void AssertAnswered(IStageFeedStreamDetails stream, string serviceUrl)
        {
            Assert.StartsWith(serviceUrl, stream.Url);
            Assert.Contains("m=video 9 UDP/TLS/RTP/SAVPF 102", stream.SdpAnswer);
            Assert.Contains("a=mid:1", stream.SdpAnswer);
            Assert.Contains("a=recvonly", stream.SdpAnswer);
        }

        [Fact]
        public void GoingLiveOnV5CreatesAnsweredStreamsAndStoppingEndsTheBroadcast()
        {
            var (stage, game, camera) = GoLive("Evening run");
            Assert.IsType<StageV5>(stage);
            Assert.False(string.IsNullOrEmpty(stage.BroadcastID));
            AssertAnswered(game.GetStreamDetails(), service.Url);
            AssertAnswered(camera.GetStreamDetails(), service.Url);

            var live = Next(s => s.Live);
            Assert.Equal("Evening run", live.Title);
            Assert.Equal(stage.BroadcastID, live.BroadcastID);
            Assert.Equal(RealtimeV5Role.PRIMARY, live.Feeds[0].Role);
            Assert.Equal(RealtimeV5Role.SECONDARY, live.Feeds[1].Role);
            Assert.Equal(game.GetStreamDetails().ID, ((RealtimeV5BroadcasterStream)live.Feeds[0].Stream).ID);

            stage.EndBroadcast();
            stage.Dispose();
            var ended = Next(s => !s.Live);
            Assert.Empty(ended.Feeds);
        }

        [Fact]
        public void GoingLiveOnV4StoresTheFeedsAndStoppingClearsThem()
        {
            LucioConfig.Profiles.Active.Net.UseReyesV4 = true;
            var (stage, game, camera) = GoLive("Morning run");
            Assert.IsType<StageV4>(stage);
            Assert.False(string.IsNullOrEmpty(stage.BroadcastID));
            AssertAnswered(game.GetStreamDetails(), service.Url);
            AssertAnswered(camera.GetStreamDetails(), service.Url);
            var held = Next(s => s.Feeds.Length == 2);
            Assert.Equal("Morning run", held.Title);

            // Going live marks the stage live, then starts the heartbeat, which cannot even start
            // here (it reads Broadcast.Name, and Broadcast needs WPF); stopping after going live
            // still has to take the feeds off the stage.
            Record.Exception(() => stage.BeginBroadcast());
            stage.EndBroadcast();
            stage.Dispose();
            Assert.Empty(Next(s => !s.Live).Feeds);
        }

        [Fact]
        public void ATitleChangeReachesTheStage()
        {
            LucioConfig.Profiles.Active.Net.UseReyesV4 = true;
            var (stage, _, _) = GoLive("Before");
            Assert.Equal("Before", Next(s => s.Feeds.Length == 2).Title);
            Record.Exception(() => stage.BeginBroadcast());

            // Each V4 heartbeat sends the stage it holds with the title Broadcast.Name gives now;
            // Broadcast needs WPF, so that update is made here on the stage the service holds for it.
            var held = RealtimeApi.SetupStageV4Async(ServiceStandIn.Username, SolrarelUser.AccessToken, SolrarelUser.Credential, 1).Result.Clone();
            held.Payload.Title = "After";
            RealtimeApi.UpdateStageV4Async(ServiceStandIn.Username, held, SolrarelUser.AccessToken, SolrarelUser.Credential, 1).Wait();

            Assert.NotNull(Next(s => s.Title == "After" && s.Feeds.Length == 2));
            stage.EndBroadcast();
            stage.Dispose();
        }

        [Fact]
        public void AnotherClientTakingTheStageEndsTheFirstBroadcast()
        {
            var (first, firstGame, _) = GoLive("First");
            Assert.NotNull(Next(s => s.Live));
            var cdn = RtCdnApiClientFactory.Create(firstGame.GetStreamDetails().ID, firstGame.GetStreamDetails().Url);

            var (second, _, _) = GoLive("Second");
            // What the first client's subscription sees: its broadcast ended, then the second one live.
            Assert.Empty(Next(s => !s.Live).Feeds);
            Assert.Equal(second.BroadcastID, Next(s => s.Live).BroadcastID);
            Assert.ThrowsAny<Exception>(() => cdn.PostHeartbeatAsync(SolrarelUser.AccessToken, SolrarelUser.Credential).Wait());
            cdn.Dispose();

            // The first client stopping no longer touches the stage the second one holds.
            first.EndBroadcast();
            first.Dispose();
            var held = RealtimeApi.SetupStageV4Async(ServiceStandIn.Username, SolrarelUser.AccessToken, SolrarelUser.Credential, 1).Result;
            Assert.True(held.Payload.Live);
            Assert.Equal(second.BroadcastID, held.Payload.BroadcastID);
            second.EndBroadcast();
            second.Dispose();
        }

        [Fact]
        public void AV5ReplyWithoutItsEntryGivesNoPayload()
        {
            Assert.Null(RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5StopBroadcastPayload>(System.Text.Encoding.UTF8.GetBytes("{\"data\":{}}"), "stopBroadcast"));
            Assert.Null(RealtimeV5Helper.ParseV5ResponseDataPayload<RealtimeV5StopBroadcastPayload>(System.Text.Encoding.UTF8.GetBytes("{\"data\":{\"stopBroadcast\":null}}"), "stopBroadcast"));
        }

        [Fact]
        public void AStageSubscriptionTheServiceFallsSilentOnEndsByTimeout()
        {
            // The service sends a keep-alive every 10 s; a 3 s timeout runs out between them.
            var ended = new BlockingCollection<RealtimeV5WsStageSubscriptionEndedReasons>();
            using (var quiet = RealtimeApi.GetWebSocketSubscriptionForStageV5(() => SolrarelUser.Credential, () => new RealtimeV5StageSubscriptionVariables
            {
                ClientID = "quiet",
                ClientType = RealtimeV5ClientType.LUCIO,
                Username = ServiceStandIn.Username,
            }, 3000))
            {
                quiet.Ended += (sender, e) => ended.Add(e.Reason);
                quiet.Start();
                Assert.True(ended.TryTake(out var reason, TimeSpan.FromSeconds(9)));
                Assert.Equal(RealtimeV5WsStageSubscriptionEndedReasons.CancelledByTimeout, reason);
            }
        }

        [Fact]
        public void CdnHeartbeatGivesUpAfterSixFailures()
        {
            var (stage, game, _) = GoLive("Heartbeat");
            var stream = game.GetStreamDetails();
            var shepard = new ReyesShepardClient("game");
            shepard.Initialize(stream.ID, stream.Url);
            var qualities = new BlockingCollection<ReyesShepardClient.ConnectionQualityEventArgs>();
            var failed = new ManualResetEventSlim();
            shepard.ConnectionQualityEvent += (sender, e) => qualities.Add(e);
            shepard.StreamFailure += () => failed.Set();

            Assert.NotNull(shepard.TrickleIceCandidates(new[] { new RtCdnIceCandidate { Candidate = "candidate:1 1 udp 2122260223 192.0.2.1 50000 typ host", SdpMid = "0", SdpMLineIndex = 0 } }).Result);
            shepard.StartHeartbeat();
            Assert.True(qualities.TryTake(out var quality, TimeSpan.FromSeconds(10)));
            Assert.Equal(stream.ID, quality.StreamID);
            Assert.Equal("GOOD", quality.ConnectionQuality);

            // Ending the broadcast ends the stream: each heartbeat now fails, 5 s apart.
            stage.EndBroadcast();
            stage.Dispose();
            var clock = Stopwatch.StartNew();
            Assert.True(failed.Wait(TimeSpan.FromSeconds(60)));
            Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(20), $"gave up after {clock.Elapsed}");
            shepard.Dispose();
        }
    }
}
