using Solrarel.Interop;
using Solrarel.Net.RestApi;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace solrarel
{
    /// <summary>
    /// Shepard client.
    /// </summary>
    /// <remarks>
    /// Responsibilities:
    /// Provide abstract interface to CDN; decouple REST API specifics.
    /// Maintain heartbeat state independently.
    /// </remarks>
    internal class ReyesShepardClient
    {
        /// <summary>
        /// Identifier is used only in log lines to tell the game client from the webcam client.
        /// </summary>
        public ReyesShepardClient(string identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// This must be called before trickling ICE candidates or starting the heartbeat. Until
        /// then StreamID and StreamUrl are null.
        /// </summary>
        public void Initialize(string streamID, string streamUrl)
        {
            rtCdnClient = RtCdnApiClientFactory.Create(streamID, streamUrl);
        }

        public string Identifier { get; private set; }

        public delegate void ConnectionQualityDelegate(object sender, ConnectionQualityEventArgs e);
        public event ConnectionQualityDelegate ConnectionQualityEvent;
        public delegate void OnStreamFailure();
        public event OnStreamFailure StreamFailure;

        /// <summary>
        /// These return null before Initialize and after Dispose.
        /// </summary>
        public string StreamID { get => rtCdnClient?.StreamID; }

        public string StreamUrl { get => rtCdnClient?.StreamUrl; }

        public class ConnectionQualityEventArgs : EventArgs
        {
            public string StageID { get; set; }
            public string StreamID { get; set; }
            public string ConnectionQuality { get; set; }
        }

        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Trickle data interface.
        /// </summary>
        /// <remarks>
        /// Returns null on timeout or other error if we don't get a response from the CDN.
        /// </remarks>
        public async Task<RtCdnTrickleResponseDetails> TrickleIceCandidates(RtCdnIceCandidate[] iceCandidates)
        {
            try
            {
                // Any failure, including a timeout, is logged and turned into a null return.
                return await rtCdnClient.UpdateAsync(iceCandidates, SolrarelUser.AccessToken, SolrarelUser.Credential);
            }
            catch (Exception ex)
            {
                Solrarel.Diagnostics.Log.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// Starts the heartbeat (long poll)
        /// </summary>
        public void StartHeartbeat()
        {
            Solrarel.Diagnostics.Log.Debug("Starting CDN heartbeat long poll.");
            // The task is kept but never awaited, and failures are handled inside the loop.
            // Calling this twice starts two heartbeat loops.
            _heartbeatTask = _ShepardHeartbeat(_cancellationTokenSource.Token);
        }

        /// <summary>
        /// CDN Heartbeat Backoff Duration in milliseconds 
        /// </summary>
        private const int HEARTBEAT_BACKOFF_DURATION = 5000;

        /// <summary>
        /// int to track heartbeat failures.
        /// after this number of failures, trigger stream restart
        /// </summary>
        private int _heartbeatFailures;

        /// <summary>
        /// number of maximum hearbeat failures. this number assumes that each 
        /// heartbeat failure includes a HEARTBEAT_BACKOFF_DURATION
        /// </summary>
        private const int MAXIMUM_HEARTBEAT_FAILURES = 6;

        // Shepard API information
        private const double CDN_HTTP_TIMEOUT = 5;

        private const int MAXIMUM_START_STREAM_ATTEMPTS = 5;
        private static Random _random = new Random();
        private IRtCdnApiClient rtCdnClient = null;
        private Task _heartbeatTask;
        /// <summary>
        /// CDN Heartbeat Long Poll (Thread Worker)
        /// </summary>
        private async Task _ShepardHeartbeat(CancellationToken ct)
        {
            if (!ct.IsCancellationRequested)
            {
                // This is an async void lambda, so exceptions thrown after its first await are not
                // observed by this method.
                var heartbeatAction = new Action(async () =>
                {
                    await Task.Delay(HEARTBEAT_BACKOFF_DURATION);
                    await _ShepardHeartbeat(ct);
                });
                bool scheduled = false;
                try
                {
                    var response = await rtCdnClient.PostHeartbeatAsync(SolrarelUser.AccessToken, SolrarelUser.Credential);
                    // The next round is scheduled before ConnectionQualityEvent is raised. An
                    // exception from a subscriber lands in the catch block, which then only logs it.
                    _heartbeatResult(true, heartbeatAction);
                    scheduled = true;
                    // streamID can sometimes be different and that's OK
                    ConnectionQualityEvent?.Invoke(this, new ConnectionQualityEventArgs()
                    {
                        StageID = response.StageID,
                        StreamID = response.ID,
                        ConnectionQuality = response.ConnectionQuality
                    });
                }

                catch (Exception ex)
                {
                    Solrarel.Diagnostics.Log.Error($"Shepard heartbeat long poll caught exception. {ex}");
                    if (!scheduled)
                    {
                        _heartbeatResult(false, heartbeatAction);
                    }
                }
            }
            else
            {
                Solrarel.Diagnostics.Log.Debug("Exiting Shepard heartbeat long poll due to cancellation.");
            }
        }

        /// <summary>
        /// One success resets the failure count. With 6 allowed failures and a 5-second backoff,
        /// about 30 seconds of consecutive failures, plus request time, raise StreamFailure and end
        /// the loop.
        /// </summary>
        private void _heartbeatResult(bool success, Action action)
        {
            if (success)
            {
                Solrarel.Diagnostics.Log.Info($"Shepard heartbeat succeeded for {this.Identifier}");
                _heartbeatFailures = 0;
                ThreadUtilities.Defer(action);
            }

            else
            {
                _heartbeatFailures++;
                if (_heartbeatFailures == 1)
                {
                    Solrarel.Diagnostics.Log.Error($"Shepard heartbeat failed for {this.Identifier}" +
                                                $" stream.");
                }

                else
                {
                    Solrarel.Diagnostics.Log.Error($"Shepard heartbeat failed again for {this.Identifier}" +
                                                $" stream. Consecutive failure #{_heartbeatFailures}");
                }

                if (_heartbeatFailures >= MAXIMUM_HEARTBEAT_FAILURES)
                {
                    StreamFailure?.Invoke();
                }

                else
                {
                    ThreadUtilities.Defer(action);
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Cancelling the token stops the heartbeat at its next round. A request already in
            // flight can still complete and raise events.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                }

                // dispose of our api client
                rtCdnClient?.Dispose();
                rtCdnClient = null;

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
       public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
