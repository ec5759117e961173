using System;

namespace Solrarel.Interop
{
    /// <summary>
    /// A native PeerConnectionFactory for one audio device. The library has no call that frees a
    /// factory.
    /// </summary>
    public class WebRtcPeerConnectionFactory
    {
        readonly IntPtr factory;

        public WebRtcPeerConnectionFactory(WebRtcAudioDevice module)
        {
            factory = WebRtcLib.WebRtcPeerConnectionFactoryCreate(module);
        }

        public WebRtcPeerConnection CreatePeerConnection()
        {
            return new WebRtcPeerConnection(WebRtcLib.WebRtcPeerConnectionFactoryCreatePeerConnection(factory));
        }
    }
}
