using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Solrarel.Interop
{
    /// <summary>
    /// One native peer connection, made by WebRtcPeerConnectionFactory. Disposing closes and frees
    /// it; disposing again does nothing.
    /// </summary>
    public class WebRtcPeerConnection : IDisposable
    {
        /// <summary>
        /// Video bitrate limits in bits per second, handed to the connection as they are.
        /// </summary>
        public struct VariableBitrateConfig
        {
            public uint minBps;
            public uint maxBps;
            public uint nextTargetBps;
        }

        /// <summary>
        /// The native PeerConnectionHandle; also the context of the WebRTC audio sink adapter.
        /// </summary>
        public IntPtr PeerConnection { get; private set; }

        /// <summary>
        /// Completes with every candidate gathered, once the native side reports the end of
        /// gathering (a candidate with no sdp) or the connection is disposed.
        /// </summary>
        public Task<IEnumerable<WebRtcICECandidate>> iceCandidatesTask => iceCandidatesSource.Task;

        readonly List<WebRtcICECandidate> iceCandidates = new List<WebRtcICECandidate>();
        readonly TaskCompletionSource<IEnumerable<WebRtcICECandidate>> iceCandidatesSource = new TaskCompletionSource<IEnumerable<WebRtcICECandidate>>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Held for the life of the connection, since native code keeps calling it.
        /// </summary>
        readonly WebRtcICECandidateCallback iceCandidateCallback;

        internal WebRtcPeerConnection(IntPtr peerConnection)
        {
            PeerConnection = peerConnection;
            iceCandidateCallback = OnIceCandidate;
            WebRtcLib.WebRtcPeerConnectionSetOnIceCandidateCallback(peerConnection, iceCandidateCallback);
        }

        void OnIceCandidate(WebRtcICECandidate candidate)
        {
            lock (iceCandidates)
            {
                if (candidate.sdp == null)
                {
                    iceCandidatesSource.TrySetResult(iceCandidates.ToArray());
                }
                else
                {
                    iceCandidates.Add(candidate);
                }
            }
        }

        public void SelectExternalVideoSource(WebRtcExternalVideoSource source)
        {
            WebRtcLib.WebRtcPeerConnectionSelectExternalVideoSource(PeerConnection, source.getInternalPtr());
        }

        public Task<string> CreateOfferAsync()
        {
            return Task.Run(() => WebRtcLib.WebRtcPeerConnectionCreateOffer(PeerConnection));
        }

        /// <summary>
        /// Starts ICE gathering; the candidates arrive through iceCandidatesTask.
        /// </summary>
        public Task SetLocalDescriptionAsync(string sdp)
        {
            return Task.Run(() => WebRtcLib.WebRtcPeerConnectionSetLocalDescription(PeerConnection, sdp));
        }

        public Task SetRemoteDescriptionAsync(string type, string sdp)
        {
            return Task.Run(() => WebRtcLib.WebRtcPeerConnectionSetRemoteDescription(PeerConnection, type, sdp));
        }

        public void EnableSpeechProcessing(bool enable)
        {
            WebRtcLib.WebRtcPeerConnectionEnableSpeechProcessing(PeerConnection, enable);
        }

        public void ForceOpusParameters(uint channels, uint bps, WebRtcOpusApplication application)
        {
            WebRtcLib.WebRtcPeerConnectionForceOpus(PeerConnection, channels, bps, application);
        }

        public void UpdateVideoBitrate(VariableBitrateConfig config)
        {
            WebRtcLib.WebRtcPeerConnectionSetVideoBitrates(PeerConnection, config.minBps, config.maxBps, config.nextTargetBps);
        }

        #region Stats
        static readonly WebRtcGetStatsResult statsCallback = OnStats;
        static readonly Dictionary<long, TaskCompletionSource<string>> pendingStats = new Dictionary<long, TaskCompletionSource<string>>();
        static long nextStatsRequest;

        static void OnStats(string json, IntPtr context)
        {
            TaskCompletionSource<string> request;
            lock (pendingStats)
            {
                if (!pendingStats.TryGetValue((long)context, out request))
                {
                    return;
                }
                pendingStats.Remove((long)context);
            }
            request.TrySetResult(json);
        }

        /// <summary>
        /// The stats JSON of this connection. The task completes on the thread the native side
        /// answers on, never through the caller's synchronization context, so a caller may block
        /// the UI thread waiting for it.
        /// </summary>
        public Task<string> GetStatsJsonAsync()
        {
            var request = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            long id = Interlocked.Increment(ref nextStatsRequest);
            lock (pendingStats)
            {
                pendingStats[id] = request;
            }
            try
            {
                WebRtcLib.WebRtcPeerConnectionGetStatsAsync(PeerConnection, statsCallback, (IntPtr)id);
            }
            catch (Exception ex)
            {
                lock (pendingStats)
                {
                    pendingStats.Remove(id);
                }
                request.TrySetException(ex);
            }
            return request.Task;
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        public void Dispose()
        {
            lock (iceCandidates)
            {
                if (disposedValue)
                {
                    return;
                }
                disposedValue = true;
            }
            WebRtcLib.WebRtcPeerConnectionClose(PeerConnection);
            WebRtcLib.WebRtcPeerConnectionFree(PeerConnection);
            PeerConnection = IntPtr.Zero;
            lock (iceCandidates)
            {
                iceCandidatesSource.TrySetResult(iceCandidates.ToArray());
            }
        }
        #endregion
    }
}
