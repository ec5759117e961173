using System;

namespace Solrarel.Interop
{
    /// <summary>
    /// Static facade over one IWebRtcLib; every call fails with InvalidOperationException until Init
    /// has been called, and again after Close.
    /// </summary>
    public static class WebRtcLib
    {
        private static IWebRtcLib lib = null;

        /// <summary>
        /// Stores the IWebRtcLib that every call is forwarded to.
        /// </summary>
        /// <returns>Reference to the passed in IWebRtcLib instance</returns>
        public static IWebRtcLib Init(IWebRtcLib lib)
        {
            WebRtcLib.lib = lib;
            return WebRtcLib.lib;
        }

        /// <summary>
        /// Clears out the reference to the IWebRtcLib passed in to Init.
        /// </summary>
        public static void Close()
        {
            WebRtcLib.lib = null;
        }

        private static IWebRtcLib CheckInst()
        {
            if (WebRtcLib.lib == null)
            {
                throw new InvalidOperationException("WebRtcLib has not been initialized");
            }
            return WebRtcLib.lib;
        }

        public static void WebRtcInitialize(IntPtr logSink, WebRtcLogSeverity minSeverity)
        {
            CheckInst().WebRtcInitialize(logSink, minSeverity);
        }

        public static IntPtr WebRtcPeerConnectionFactoryCreate(WebRtcAudioDevice module)
        {
            return CheckInst().WebRtcPeerConnectionFactoryCreate(module);
        }

        public static IntPtr WebRtcPeerConnectionFactoryCreatePeerConnection(IntPtr factoryHandle)
        {
            return CheckInst().WebRtcPeerConnectionFactoryCreatePeerConnection(factoryHandle);
        }

        public static void WebRtcPeerConnectionSelectExternalVideoSource(IntPtr peerConnection, IntPtr externalVideoSource)
        {
            CheckInst().WebRtcPeerConnectionSelectExternalVideoSource(peerConnection, externalVideoSource);
        }

        public static void WebRtcPeerConnectionClose(IntPtr peerConnection)
        {
            CheckInst().WebRtcPeerConnectionClose(peerConnection);
        }

        public static void WebRtcPeerConnectionFree(IntPtr peerConnection)
        {
            CheckInst().WebRtcPeerConnectionFree(peerConnection);
        }

        public static String WebRtcPeerConnectionCreateOffer(IntPtr peerConnection)
        {
            return CheckInst().WebRtcPeerConnectionCreateOffer(peerConnection);
        }

        public static void WebRtcPeerConnectionSetLocalDescription(IntPtr peerConnection, string sdp)
        {
            CheckInst().WebRtcPeerConnectionSetLocalDescription(peerConnection, sdp);
        }

        public static void WebRtcPeerConnectionSetRemoteDescription(IntPtr peerConnection, String typeString, String sdpString)
        {
            CheckInst().WebRtcPeerConnectionSetRemoteDescription(peerConnection, typeString, sdpString);
        }

        public static void WebRtcPeerConnectionForceOpus(IntPtr peerConnection, uint channels, uint bps, WebRtcOpusApplication application)
        {
            CheckInst().WebRtcPeerConnectionForceOpus(peerConnection, channels, bps, application);
        }

        public static void WebRtcPeerConnectionEnableSpeechProcessing(IntPtr peerConnection, bool enable)
        {
            CheckInst().WebRtcPeerConnectionEnableSpeechProcessing(peerConnection, enable);
        }

        public static void WebRtcPeerConnectionSetOnIceCandidateCallback(IntPtr peerConnection, WebRtcICECandidateCallback callback)
        {
            CheckInst().WebRtcPeerConnectionSetOnIceCandidateCallback(peerConnection, callback);
        }

        public static void WebRtcPeerConnectionSetVideoBitrates(IntPtr peerConnection, uint minBps, uint maxBps, uint targetBps)
        {
            CheckInst().WebRtcPeerConnectionSetVideoBitrates(peerConnection, minBps, maxBps, targetBps);
        }

        public static void WebRtcPeerConnectionGetStatsAsync(IntPtr peerConnection, WebRtcGetStatsResult callback, IntPtr context)
        {
            CheckInst().WebRtcPeerConnectionGetStatsAsync(peerConnection, callback, context);
        }

        public static IntPtr WebRtcExternalVideoSourceCreate()
        {
            return CheckInst().WebRtcExternalVideoSourceCreate();
        }

        public static void WebRtcExternalVideoSourceFree(IntPtr externalVideoSource)
        {
            CheckInst().WebRtcExternalVideoSourceFree(externalVideoSource);
        }

        public static void WebRtcConvertToARGB(IntPtr src, uint srcSize, IntPtr dest, int destStride, int cropX, int cropY, int srcWidth, int srcHeight, int cropWidth, int cropHeight, UInt16 rotation, UInt32 format)
        {
            CheckInst().WebRtcConvertToARGB(src, srcSize, dest, destStride, cropX, cropY, srcWidth, srcHeight, cropWidth, cropHeight, rotation, format);
        }

        public static IntPtr WebRtcVideoSinkAdapterPtr()
        {
            return CheckInst().WebRtcVideoSinkAdapterPtr();
        }

        public static IntPtr WebRtcAudioSinkAdapterPtr()
        {
            return CheckInst().WebRtcAudioSinkAdapterPtr();
        }

        public static void WebRtcPeerConnectionStartRecordingAudioFiles(IntPtr peerConnection, string filename)
        {
            CheckInst().WebRtcPeerConnectionStartRecordingAudioFiles(peerConnection, filename);
        }

        public static void WebRtcPeerConnectionStopRecordingAudioFiles(IntPtr peerConnection)
        {
            CheckInst().WebRtcPeerConnectionStopRecordingAudioFiles(peerConnection);
        }

        public static void WebRtcSetH264EncoderType(string encoder)
        {
            CheckInst().WebRtcSetH264EncoderType(encoder);
        }
    }
}
