using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using solrarel;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Net.RestApi;
using Solrarel.Testing;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The metrics BroadcastManager gathers from its two peer connections every 10 s and sends as a
    /// webrtc_stats event, with media fed to the connections as _InitializePeerConnections and
    /// _ConfigureMicAndCamera feed it (desktop audio and a frame generator, through the WebRTC
    /// sink adapters). The event goes out through Megaman, as BroadcastManager sends it.
    /// </summary>
    public class WebRtcStatsTests : IClassFixture<ServiceStandIn>, IDisposable
    {
        private readonly ServiceStandIn service;
        private readonly IDisposable config;
        private readonly IBroadcastLib broadcastLib;
        private readonly IWebRtcLib webRtcLib;

        public WebRtcStatsTests(ServiceStandIn service)
        {
            this.service = service;
            config = LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
            MegamanApi.Init(new MegamanApiClient(service.Url, "lucio", "1.2.3", "release"));
            Log.Init(new TestLog());
            broadcastLib = BroadcastLib.Init(new SolrarelBroadcastLib());
            webRtcLib = WebRtcLib.Init(new SolrarelWebRtcLib());
        }

        public void Dispose()
        {
            SolrarelUser.SignOut();
            Log.Close();
            WebRtcLib.Close();
            BroadcastLib.Close();
            webRtcLib.Dispose();
            broadcastLib.Dispose();
            config.Dispose();
        }

        [Fact]
        public async Task StatsOfBothConnectionsAreSentAsAnEvent()
        {
            var auth = (AuthOkResult)await Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null);
            SolrarelUser.ProcessCredential(auth.AccessToken, auth.RefreshToken, auth.Credential);
            var gameSource = new WebRtcExternalVideoSource();
            var cameraSource = new WebRtcExternalVideoSource();
            WebRtcPeerConnection primary = new WebRtcPeerConnectionFactory(WebRtcAudioDevice.External).CreatePeerConnection();
            WebRtcPeerConnection secondary = new WebRtcPeerConnectionFactory(WebRtcAudioDevice.External).CreatePeerConnection();
            primary.SelectExternalVideoSource(gameSource);
            secondary.SelectExternalVideoSource(cameraSource);
            DesktopAudio.Restart();
            uint desktopSink = DesktopAudio.AddSink(WebRtcLib.WebRtcAudioSinkAdapterPtr(), primary.PeerConnection);
            IntPtr generator = BroadcastLib.BroadcastNewFrameGenerator(128, 72, WebRtcLib.WebRtcVideoSinkAdapterPtr(), cameraSource.getInternalPtr());
            try
            {
                BroadcastLib.BroadcastGenerateFrame(generator);
                BroadcastLib.BroadcastGenerateFrame(generator);
                Thread.Sleep(100);

                // As _WebrtcMetricsTimerFired, then Megaman.WebRtcStats.
                Task<string> primaryStats = primary.GetStatsJsonAsync();
                Task<string> secondaryStats = secondary.GetStatsJsonAsync();
                Assert.True(Task.WaitAll(new[] { primaryStats, secondaryStats }, 1000));
                Megaman.WebRtcStats(primaryStats.Result, secondaryStats.Result);
            }
            finally
            {
                BroadcastLib.BroadcastDeleteFrameGenerator(generator);
                DesktopAudio.RemoveSink(desktopSink);
                DesktopAudio.Shutdown();
                primary.Dispose();
                secondary.Dispose();
                gameSource.Dispose();
                cameraSource.Dispose();
            }

            // Megaman sends in the background.
            string events = Path.Combine(service.UploadsDir, "events.jsonl");
            for (int i = 0; i < 50 && !(File.Exists(events) && File.ReadAllText(events).EndsWith("\n")); i++) Thread.Sleep(100);
            JObject sent = File.ReadAllLines(events).Select(JObject.Parse).Single(e => (string)e["event_type"] == "webrtc_stats");
            JToken data = sent["data"];
            Assert.Equal("1.2.3", (string)data["version"]);
            Assert.True((long)data["primary"]["audio_blocks"] > 0);
            Assert.Equal(48000, (int)data["primary"]["audio_sample_rate"]);
            Assert.Equal(0, (int)data["primary"]["video_frames"]);
            Assert.Equal(2, (int)data["secondary"]["video_frames"]);
            Assert.Equal(128, (int)data["secondary"]["video_width"]);
        }
    }
}
