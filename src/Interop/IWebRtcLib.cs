/*
 * Contract for a native WebRTC wrapper, plus the enums and callback delegates its calls take. A
 * factory is created for one WebRtcAudioDevice, and peer connections are created from its handle.
 * Each peer connection then receives SDP, audio and bitrate settings and callbacks, and has its
 * own Close and Free calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Solrarel.Interop
{
    public interface IWebRtcLib : IDisposable
    {
        // WebRTC

        void WebRtcInitialize(IntPtr logSink, WebRtcLogSeverity minSeverity);

        // Platform
        IntPtr WebRtcPeerConnectionFactoryCreate(WebRtcAudioDevice module);

        // PeerConnectionFactory
        IntPtr WebRtcPeerConnectionFactoryCreatePeerConnection(IntPtr factoryHandle);

        // ExternalVideoSource
        void WebRtcPeerConnectionSelectExternalVideoSource(IntPtr peerConnection, IntPtr externalVideoSource);

        // PeerConnection (Common)
        void WebRtcPeerConnectionClose(IntPtr peerConnection);
        void WebRtcPeerConnectionFree(IntPtr peerConnection);

        // PeerConnection (Initiating Call)
        String WebRtcPeerConnectionCreateOffer(IntPtr peerConnection);

        // PeerConnection (Receiving Call)
        void WebRtcPeerConnectionSetLocalDescription(IntPtr peerConnection, string sdp);
        /// <summary>
        /// Unlike SetLocalDescription, the remote form takes the SDP type string separately from
        /// the SDP text.
        /// </summary>
        void WebRtcPeerConnectionSetRemoteDescription(IntPtr peerConnection, String typeString, String sdpString);
        void WebRtcPeerConnectionForceOpus(IntPtr peerConnection, uint channels, uint bps, WebRtcOpusApplication application);
        void WebRtcPeerConnectionEnableSpeechProcessing(IntPtr peerConnection, bool enable);

        // PeerConnectionObserver
        void WebRtcPeerConnectionSetOnIceCandidateCallback(IntPtr peerConnection, WebRtcICECandidateCallback callback);

        // QoS
        void WebRtcPeerConnectionSetVideoBitrates(IntPtr peerConnection, uint minBps, uint maxBps, uint targetBps);
        /// <summary>
        /// The result arrives later through callback as a JSON string. context travels with it, so
        /// a reply can be matched to its request.
        /// </summary>
        void WebRtcPeerConnectionGetStatsAsync(IntPtr peerConnection, WebRtcGetStatsResult callback, IntPtr context);

        // ExternalVideoSource
        IntPtr WebRtcExternalVideoSourceCreate();
        void WebRtcExternalVideoSourceFree(IntPtr externalVideoSource);

        // Video Utility
        void WebRtcConvertToARGB(IntPtr src, uint srcSize, IntPtr dest, int destStride, int cropX, int cropY,
            int srcWidth, int srcHeight, int cropWidth, int cropHeight, UInt16 rotation, UInt32 format);
        IntPtr WebRtcVideoSinkAdapterPtr();
        IntPtr WebRtcAudioSinkAdapterPtr();

        void WebRtcPeerConnectionStartRecordingAudioFiles(IntPtr peerConnection, string filename);
        void WebRtcPeerConnectionStopRecordingAudioFiles(IntPtr peerConnection);

        void WebRtcSetH264EncoderType(string encoder);
    }

    /// <summary>
    /// Implicit values run from 0 for Sensitive to 5 for None, so None ranks above every real
    /// level.
    /// </summary>
    public enum WebRtcLogSeverity
    {
        Sensitive,  //!< Sensitive info useful for debugging but shouldn't be logged
        Verbose,    //!< Things that are overly detailed for debugging
        Info,       //!< Things that aren't of interest ot the user
        Warning,    //!< Things the user should probably investigate
        Error,      //!< We need to abort programatically for some reason
        None        //!< Disables logging entirely
    }

    public enum WebRtcAudioDevice
    {
        Microphone,
        Desktop,
        External
    }

    /// <summary>
    /// Values start at 1, so default(WebRtcOpusApplication), which is 0, matches no named member.
    /// </summary>
    public enum WebRtcOpusApplication : uint
    {
        Speech = 1,
        Audio = 2,
        MusicNoSpeech = 3
    }

    /// <summary>
    /// StdCall sets the calling convention used when the delegate becomes a native function
    /// pointer. The delegate instance must stay referenced while native code may call it, or the
    /// garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void WebRtcICECandidateCallback(WebRtcICECandidate candidate);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void WebRtcGetStatsResult([MarshalAs(UnmanagedType.LPStr)] string json, IntPtr context);
}
