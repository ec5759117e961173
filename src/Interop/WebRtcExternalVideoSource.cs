using System;

namespace Solrarel.Interop
{
    /// <summary>
    /// A native ExternalVideoSource: frames handed to the WebRTC video sink adapter with this
    /// source's pointer as context are sent on the peer connection that selected it. Disposing
    /// frees it; disposing again does nothing.
    /// </summary>
    public class WebRtcExternalVideoSource : IDisposable
    {
        IntPtr source;

        public WebRtcExternalVideoSource()
        {
            source = WebRtcLib.WebRtcExternalVideoSourceCreate();
        }

        public IntPtr getInternalPtr()
        {
            return source;
        }

        public void Dispose()
        {
            IntPtr freed = System.Threading.Interlocked.Exchange(ref source, IntPtr.Zero);
            if (freed != IntPtr.Zero)
            {
                WebRtcLib.WebRtcExternalVideoSourceFree(freed);
            }
        }
    }
}
