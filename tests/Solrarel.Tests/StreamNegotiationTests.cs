using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Stream negotiation as BroadcastManager._InitializePeerConnections and ReyesStreamer.StartAsync
    /// do it, below them (both load BroadcastManager, which needs WPF): a peer connection from the
    /// factory with an external video source offers, the stage answers, the edited answer is taken
    /// and the gathered candidates are trickled to the CDN stand-in.
    /// </summary>
    public class StreamNegotiationTests : IClassFixture<ServiceStandIn>, IDisposable
    {
        private readonly IDisposable config;
        private readonly IDisposable log;
        private readonly IBroadcastLib broadcastLib;
        private readonly IWebRtcLib webRtcLib;

        public StreamNegotiationTests(ServiceStandIn service)
        {
            config = LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
            PaymentsApi.Init(new PaymentsApiClient(service.Url));
            RealtimeApi.Init(new RealtimeApiClient(service.Url));
            broadcastLib = BroadcastLib.Init(new SolrarelBroadcastLib());
            webRtcLib = WebRtcLib.Init(new SolrarelWebRtcLib());
            log = Log.Init(new RuntimeLog(null, LogSeverity.Debug, LogSeverity.Error, 0x100000, true, (path, name, data) => Task.FromResult(0)));
            StageFactory.Init(() => { return LucioConfig.Profiles.Active.Net.UseReyesV4 == true ? (IStage)new StageV4() : new StageV5(); });
            RtCdnApiClientFactory.Configure((streamID, streamUrl) => new RtCdnApiClient(streamID, streamUrl));
            WebRtcLib.WebRtcInitialize(BroadcastLib.BroadcastGetWebrtcLogSink(), WebRtcLogSeverity.Info);
            // Signed in as SolrarelUser.AuthOk does it, short of the user's change notices and
            // polling, which need the WPF dispatcher (GetUser keeps the loaded details regardless).
            var auth = (AuthOkResult)Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null).Result;
            SolrarelUser.ProcessCredential(auth.AccessToken, auth.RefreshToken, auth.Credential);
            SolrarelUser.User = SolrarelUser.GetUser(auth.CAID).Result;
        }

        public void Dispose()
        {
            SolrarelUser.SignOut();
            log.Dispose();
            WebRtcLib.Close();
            BroadcastLib.Close();
            webRtcLib.Dispose();
            broadcastLib.Dispose();
            config.Dispose();
        }

        [Fact]
        public async Task OffersAreAnsweredByTheStageAndTheirCandidatesReachTheCdn()
        {
            // One connection for the game and one for the webcam, each with its own video source.
            var sources = new[] { new WebRtcExternalVideoSource(), new WebRtcExternalVideoSource() };
            var connections = sources.Select(source =>
            {
                WebRtcPeerConnection connection = new WebRtcPeerConnectionFactory(WebRtcAudioDevice.External).CreatePeerConnection();
                connection.SelectExternalVideoSource(source);
                return connection;
            }).ToArray();
            IStage stage = StageFactory.CreateNew();
            try
            {
                WebRtcLib.WebRtcSetH264EncoderType(ReyesStreamer.H264EncoderType);
                string[] offers = { await connections[0].CreateOfferAsync(), await connections[1].CreateOfferAsync() };
                Assert.All(offers, offer => Assert.Contains("H264/90000", offer));

                await stage.SetupAsync("Negotiation");
                IStageFeed[] feeds = { stage.AddFeed(true), stage.AddFeed(false) };
                await stage.CreateStreamsAsync(new[] { new StageFeedStreamSessionDescription(feeds[0], offers[0]), new StageFeedStreamSessionDescription(feeds[1], offers[1]) });

                for (int i = 0; i < 2; i++)
                {
                    IStageFeedStreamDetails stream = feeds[i].GetStreamDetails();
                    var answer = new SDP(stream.SdpAnswer);
                    answer.UpdateFormatParameters(SDP.Codec.H264, new Dictionary<string, string> { { "x-google-max-bitrate", "4000" }, { "x-google-min-bitrate", "500" }, { "x-google-start-bitrate", "2500" } });
                    await connections[i].SetLocalDescriptionAsync(offers[i]);
                    connections[i].EnableSpeechProcessing(i == 1);
                    connections[i].ForceOpusParameters(i == 0 ? 2u : 1u, 64000, i == 0 ? WebRtcOpusApplication.Audio : WebRtcOpusApplication.Speech);
                    await connections[i].SetRemoteDescriptionAsync("answer", answer.ToString());
                    connections[i].UpdateVideoBitrate(new WebRtcPeerConnection.VariableBitrateConfig { minBps = 500000, maxBps = 4000000, nextTargetBps = 2500000 });

                    RtCdnIceCandidate[] candidates = (await connections[i].iceCandidatesTask).Select(c => new RtCdnIceCandidate { Candidate = c.sdp, SdpMid = c.sdpMid, SdpMLineIndex = c.sdpMLineIndex }).ToArray();
                    Assert.Equal(new[] { "0", "1" }, candidates.Select(c => c.SdpMid));

                    var shepard = new ReyesShepardClient(i == 0 ? "game" : "webcam");
                    shepard.Initialize(stream.ID, stream.Url);
                    Assert.NotNull(await shepard.TrickleIceCandidates(candidates));
                    Assert.Contains("\"connected\":true", await connections[i].GetStatsJsonAsync());
                    shepard.Dispose();
                }
            }
            finally
            {
                stage.EndBroadcast();
                stage.Dispose();
                foreach (var connection in connections) connection.Dispose();
                foreach (var source in sources) source.Dispose();
            }
        }
    }

    /// <summary>How ReyesStreamer edits an answer's format parameters before taking it.</summary>
    public class AnswerEditTests
    {
        [Fact]
        public void ParametersWhoseValuesHoldEqualsSignsAreKept()
        {
            var answer = new SDP("v=0\r\nm=video 9 UDP/TLS/RTP/SAVPF 102\r\nc=IN IP4 0.0.0.0\r\na=rtpmap:102 H264/90000\r\n"
                + "a=fmtp:102 packetization-mode=1;sprop-parameter-sets=Z0IAH5WoFAFuQA==,aM48gA==\r\n");

            answer.UpdateFormatParameters(SDP.Codec.H264, new Dictionary<string, string> { { "x-google-max-bitrate", "4000" } });

            Assert.Contains("\r\na=fmtp:102 packetization-mode=1; sprop-parameter-sets=Z0IAH5WoFAFuQA==,aM48gA==; x-google-max-bitrate=4000\r\n", answer.ToString());
        }
    }
}
