using System.Runtime.InteropServices;

namespace Solrarel.Interop
{
    /// <summary>
    /// An ICE candidate as the native library hands it to WebRtcICECandidateCallback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct WebRtcICECandidate
    {
        public string sdp;
        public string sdpMid;
        public int sdpMLineIndex;
    }
}
