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
            Assert.Equal(AuthenticationResult.Success, SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password).Result);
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
        public async Task AnOfferIsAnsweredByTheStageAndItsCandidatesReachTheCdn()
        {
            var source = new WebRtcExternalVideoSource();
            WebRtcPeerConnection connection = new WebRtcPeerConnectionFactory(WebRtcAudioDevice.External).CreatePeerConnection();
            connection.SelectExternalVideoSource(source);
            IStage stage = StageFactory.CreateNew();
            try
            {
                WebRtcLib.WebRtcSetH264EncoderType(ReyesStreamer.H264EncoderType);
                string offer = await connection.CreateOfferAsync();
                Assert.Contains("H264/90000", offer);

                await stage.SetupAsync("Negotiation");
                IStageFeed feed = stage.AddFeed(true);
                await stage.CreateStreamsAsync(new[] { new StageFeedStreamSessionDescription(feed, offer) });
                IStageFeedStreamDetails stream = feed.GetStreamDetails();

                var answer = new SDP(stream.SdpAnswer);
                answer.UpdateFormatParameters(SDP.Codec.H264, new Dictionary<string, string> { { "x-google-max-bitrate", "4000" }, { "x-google-min-bitrate", "500" }, { "x-google-start-bitrate", "2500" } });
                await connection.SetLocalDescriptionAsync(offer);
                connection.EnableSpeechProcessing(false);
                connection.ForceOpusParameters(2, 64000, WebRtcOpusApplication.Audio);
                await connection.SetRemoteDescriptionAsync("answer", answer.ToString());
                connection.UpdateVideoBitrate(new WebRtcPeerConnection.VariableBitrateConfig { minBps = 500000, maxBps = 4000000, nextTargetBps = 2500000 });

                RtCdnIceCandidate[] candidates = (await connection.iceCandidatesTask).Select(c => new RtCdnIceCandidate { Candidate = c.sdp, SpdMid = c.sdpMid, SpdMLineIndex = c.sdpMLineIndex }).ToArray();
                Assert.Equal(new[] { "0", "1" }, candidates.Select(c => c.SpdMid));

                var shepard = new ReyesShepardClient("game");
                shepard.Initialize(stream.ID, stream.Url);
                Assert.NotNull(await shepard.TrickleIceCandidates(candidates));
                Assert.Contains("\"connected\":true", await connection.GetStatsJsonAsync());
            }
            finally
            {
                stage.EndBroadcast();
                stage.Dispose();
                connection.Dispose();
                source.Dispose();
            }
        }
    }
}
