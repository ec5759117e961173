/*
 * Brings up the game and webcam WebRTC streams in one pass, then hands them to two heartbeat
 * clients. StartAsync creates both offers, registers both feeds with the stage in a single call,
 * applies each returned answer after rewriting its H264 bitrates, sends each stream's gathered ICE
 * candidates in one batch, and only then starts the heartbeats. The offers live in fields because
 * the same strings are set as local descriptions after the stage answers. Both heartbeat clients
 * feed the same handlers, so a failure or poor quality on either stream raises the same streamer
 * event.
 */
using System;
using System.Collections.Generic;
using Solrarel.Interop;
using Solrarel.Diagnostics;
using Solrarel.Configuration;
using Solrarel.Net.RestApi;
using Solrarel.Broadcasting;
using System.Threading.Tasks;
using System.Threading;

namespace solrarel
{
    /// <summary>
    /// Reyes Streamer module manages media acquisition and transmission to the stream endpoint(s)/CDN.
    /// 
    /// Dependencies: 
    ///     ReyesShepardClient (backwards compatible w/ reyes; stream/transmission management)
    ///
    /// Runs the game and webcam WebRTC streams: offers, stage stream creation, SDP answers, ICE
    /// trickle and per-stream heartbeats. Failures are reported through the events below.
    /// </summary>
    internal class ReyesStreamer : IDisposable
    {
        public delegate void StreamingEventHandler();
        /// <summary>
        /// CDN has received data.
        /// </summary>
        public event StreamingEventHandler CDNReceivingVideo;
        public event StreamingEventHandler CDNConnectionFailed;
        public event StreamingEventHandler CDNOutOfCapacityEvent;
        public event StreamingEventHandler CDNEndpointDied;
        public event StreamingEventHandler JanusSlowLink;

        /// <summary>
        /// Token of the source that Dispose cancels and disposes; read it before Dispose, since
        /// Token on a disposed source throws ObjectDisposedException.
        /// </summary>
        public CancellationToken getCancellationToken()
        {
            return _cancellationTokenSource.Token;
        }
        public static DateTime StreamerReady { get; private set; } = DateTime.MinValue;

        IStage stage;
        /// <summary>
        /// One heartbeat client per stream; each has a null StreamID until StartAsync initializes
        /// it from the stage's stream details.
        /// </summary>
        readonly ReyesShepardClient _shepardWebcam;
        readonly ReyesShepardClient _shepardGame;

        string _gameOffer = null;
        string _webcamOffer = null;

        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// H264 encoder type
        /// </summary>
        public static string H264EncoderType { set; get; } = "default";

        readonly WebRtcPeerConnection _peerConnectionGame;
        readonly WebRtcPeerConnection _peerConnectionWebcam;

        /// <summary>
        /// Dispose also disposes both peer connections passed here, so the streamer takes ownership
        /// of them.
        /// </summary>
        public ReyesStreamer(IStage stage, WebRtcPeerConnection game, WebRtcPeerConnection webcam)
        {
            this.stage = stage;
            // Instantiate/assign stream_session clients (2, one for each type).
            _shepardWebcam = new ReyesShepardClient("webcam");

            // StreamFailure carries no sender, so _shepard_StreamFailure cannot tell which stream
            // failed.
            _shepardWebcam.StreamFailure += this._shepard_StreamFailure;
            _shepardWebcam.ConnectionQualityEvent += this._shepard_ConnectionQualityEvent;

            _shepardGame = new ReyesShepardClient("game");
            _shepardGame.StreamFailure += this._shepard_StreamFailure;
            _shepardGame.ConnectionQualityEvent += this._shepard_ConnectionQualityEvent;

            _peerConnectionGame = game;
            _peerConnectionWebcam = webcam;
        }

        private void _janus_VideoRoomFailure()
        {
            CDNEndpointDied?.Invoke();
        }

        private void _janus_SlowLinkEvent()
        {
            JanusSlowLink?.Invoke();
        }

        private void _shepard_StreamStarted()
        {
            CDNReceivingVideo?.Invoke();
        }

        private void _shepard_StreamFailure()
        {
            CDNEndpointDied?.Invoke();
        }

        private void _shepard_ConnectionQualityEvent(object sender, ReyesShepardClient.ConnectionQualityEventArgs e)
        {
            // Exact, case-sensitive match; every reported quality, POOR or not, is also passed to
            // the stage under the stream ID from the heartbeat response.
            if (e.ConnectionQuality == "POOR")
            {
                JanusSlowLink?.Invoke();
            }

            stage?.UpdateStreamConnectionQuality(e.StreamID, e.ConnectionQuality);
        }

        public string GetGameID()
        {
            // Null until StartAsync has initialized the game client.
            return _shepardGame?.StreamID;
        }

        public string GetWebcamID()
        {
            return _shepardWebcam?.StreamID;
        }

        /// <summary>
        /// Start Video Streaming
        /// </summary>
        public async Task StartAsync(WebRtcPeerConnection.VariableBitrateConfig gameBitrateConfig,
                uint gameAudioBitrateBps,
                WebRtcPeerConnection.VariableBitrateConfig webcamBitrateConfig,
                uint webcamAudioBitrateBps,
                string stageId)
        {
            Log.Debug("StartAsync called for new reyes");
            // Set before any offer is created, so it applies to both streams.
            WebRtcLib.WebRtcSetH264EncoderType(H264EncoderType);

            // The finally block raises CDNConnectionFailed unless this is set. It is set only on
            // full success and in the stage-creation catch, so a description error, a failed ICE
            // trickle or any exception caught below each raise CDNConnectionFailed once.
            bool startupCompleted = false;
            try
            {
                Log.Debug("Creating SDP offers for new reyes");
                // Offers are created one after the other, game first; a throw here reaches the
                // outer catch and is reported through the finally block.
                _gameOffer = await _peerConnectionGame.CreateOfferAsync();
                _webcamOffer = await _peerConnectionWebcam.CreateOfferAsync();
                var gameFeed = BroadcastManager.GameFeed;
                var webcamFeed = BroadcastManager.CameraFeed;
                try
                {
                    // Both feeds go in one request; the answers are read back from the feeds
                    // afterwards with GetStreamDetails.
                    await BroadcastManager.Stage.CreateStreamsAsync(new[] {
                        new StageFeedStreamSessionDescription(gameFeed, _gameOffer),
                        new StageFeedStreamSessionDescription(webcamFeed, _webcamOffer)
                    });
                }
                catch (Exception ex)
                {
                    // This can come from CreateStreamsAsync, or any other task that depends on that.
                    if (ex is RealtimeV4StageException v4StageEx ? v4StageEx.IsOutOfCapacity() : false)
                    {
                        CDNOutOfCapacityEvent?.Invoke();
                    }
                    else
                    {
                        CDNConnectionFailed?.Invoke();
                    }
                    // Reported here, so the finally block raises nothing more.
                    startupCompleted = true;
                    return;
                }

                var gameStreamDetails = gameFeed.GetStreamDetails();
                var webcamStreamDetails = webcamFeed.GetStreamDetails();

                // Must come before trickling and heartbeats, which both use the API client that
                // Initialize creates.
                _shepardGame.Initialize(gameStreamDetails.ID, gameStreamDetails.Url);
                _shepardWebcam.Initialize(webcamStreamDetails.ID, webcamStreamDetails.Url);

                Log.Info("Webcam stream setup for new reyes. " + BroadcastManager.Stage.BroadcastID);

                // Each answer gets its own stream's bitrate limits before being applied as the
                // remote description.
                var gameAnswerSdp = new SDP(gameStreamDetails.SdpAnswer);
                setVideoBitrate(gameAnswerSdp, gameBitrateConfig);
                string gameAnswer = gameAnswerSdp.ToString();

                var webcamAnswerSdp = new SDP(webcamStreamDetails.SdpAnswer);
                setVideoBitrate(webcamAnswerSdp, webcamBitrateConfig);
                string webcamAnswer = webcamAnswerSdp.ToString();

                // Game audio is stereo with the Audio application; webcam audio is mono with
                // Speech, or MusicNoSpeech when voice processing is disabled in config. Speech
                // processing is enabled only for Speech, so never for the game and for the webcam
                // only when voice processing stays on.
                uint gameAudioChannels = 2;
                WebRtcOpusApplication gameApplication = WebRtcOpusApplication.Audio;

                uint webcamAudioChannels = 1;
                WebRtcOpusApplication webcamApplication = LucioConfig.Persistent.DisableVoiceProcessing ? WebRtcOpusApplication.MusicNoSpeech : WebRtcOpusApplication.Speech;

                try
                {
                    // Per stream the order is local offer, audio settings, then remote answer; the
                    // game stream is finished before the webcam starts.
                    await _peerConnectionGame.SetLocalDescriptionAsync(_gameOffer);
                    _peerConnectionGame.EnableSpeechProcessing(gameApplication == WebRtcOpusApplication.Speech);
                    _peerConnectionGame.ForceOpusParameters(gameAudioChannels, gameAudioBitrateBps, gameApplication);
                    await _peerConnectionGame.SetRemoteDescriptionAsync("answer", gameAnswer);

                    await _peerConnectionWebcam.SetLocalDescriptionAsync(_webcamOffer);
                    _peerConnectionWebcam.EnableSpeechProcessing(webcamApplication == WebRtcOpusApplication.Speech);
                    _peerConnectionWebcam.ForceOpusParameters(webcamAudioChannels, webcamAudioBitrateBps, webcamApplication);
                    await _peerConnectionWebcam.SetRemoteDescriptionAsync("answer", webcamAnswer);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    // startupCompleted is still false here, so the finally block raises
                    // CDNConnectionFailed.
                    return;
                }

                var gameIceCandidates = new List<RtCdnIceCandidate>();
                // Waits for the whole gathered candidate set after the descriptions are applied,
                // so candidates reach the CDN in a single batch rather than one at a time.
                var gameIce = await _peerConnectionGame.iceCandidatesTask;
                foreach (WebRtcICECandidate candidate in gameIce)
                {
                    gameIceCandidates.Add(new RtCdnIceCandidate
                    {
                        Candidate = candidate.sdp,
                        SdpMid = candidate.sdpMid,
                        SdpMLineIndex = candidate.sdpMLineIndex
                    });
                }

                var webcamIceCandidates = new List<RtCdnIceCandidate>();
                var webcamIce = await _peerConnectionWebcam.iceCandidatesTask;
                foreach (WebRtcICECandidate candidate in webcamIce)
                {
                    webcamIceCandidates.Add(new RtCdnIceCandidate
                    {
                        Candidate = candidate.sdp,
                        SdpMid = candidate.sdpMid,
                        SdpMLineIndex = candidate.sdpMLineIndex
                    });
                }

                // TrickleIceCandidates returns null on any failure; when the game trickle fails
                // the webcam candidates are never sent.
                if (await _shepardGame.TrickleIceCandidates(gameIceCandidates.ToArray()) == null)
                {
                    Log.Error("Failed to send ICE candidate trickle to Shepard for game.");
                    return;
                }

                if (await _shepardWebcam.TrickleIceCandidates(webcamIceCandidates.ToArray()) == null)
                {
                    Log.Error("Failed to send ICE candidate trickle to Shepard for webcam.");
                    return;
                }

                // CDNReceivingVideo is raised before either heartbeat starts; the heartbeats then
                // run until Dispose cancels each client.
                _shepard_StreamStarted();
                _shepardGame.StartHeartbeat();
                _shepardWebcam.StartHeartbeat();

                startupCompleted = true;
            }
            catch (Exception ex)
            {
                Log.Error("Streamer.StartAsync caught an exception. " + ex.ToString());
            }
            finally
            {
                if (!startupCompleted)
                {
                    CDNConnectionFailed?.Invoke();
                }
            }
        }

        static void setVideoBitrate(SDP sdp, WebRtcPeerConnection.VariableBitrateConfig conf)
        {
            // Integer division truncates to kbps: a maxBps of 2,500,750 gives 2500, and any value
            // under 1000 bps gives 0.
            UInt32 maxKbps = conf.maxBps / 1000;
            UInt32 minKbps = conf.minBps / 1000;
            UInt32 nextKbps = conf.nextTargetBps / 1000;
            var bitrateDict = new Dictionary<string, string>();
            bitrateDict["x-google-max-bitrate"] = maxKbps.ToString();
            bitrateDict["x-google-min-bitrate"] = minKbps.ToString();
            // The start bitrate comes from nextTargetBps; all three values are written into the
            // H264 format parameters of the answer.
            bitrateDict["x-google-start-bitrate"] = nextKbps.ToString();
            sdp.UpdateFormatParameters(SDP.Codec.H264, bitrateDict);
        }

        static void setAudioBitrate(SDP sdp, UInt32 audioBitrateKbps)
        {
            sdp.SetMediaBandwidth("audio", audioBitrateKbps);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The token source, both heartbeat clients and both peer connections are released only
        /// when disposing is true; disposedValue makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Log.Debug("Disposing of Streamer cancellation token source");
                    // Cancelling here only reaches holders of getCancellationToken; the heartbeats
                    // stop through each client's own Dispose below.
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();

                    if (_shepardGame != null) { _shepardGame.Dispose(); }
                    if (_shepardWebcam != null) { _shepardWebcam.Dispose(); }

                    _peerConnectionGame.Dispose();
                    _peerConnectionWebcam.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

    }

}
