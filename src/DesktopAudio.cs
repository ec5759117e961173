/*
 * Keeps one process-wide native desktop audio capture handle in a static field and passes sink
 * registration through it. Restart must run first, since AddSink and RemoveSink return early while
 * the handle is zero, and Restart closes any earlier capture before opening a new one.
 */
using System;
using Solrarel.Interop;

namespace solrarel
{
    public class DesktopAudio
    {
        static IntPtr _Handle;

        public static void Restart()
        {
            Shutdown();
            _Handle = BroadcastLib.BroadcastActivateDesktopAudioCapture();
        }

        public static void Shutdown()
        {
            if (_Handle != IntPtr.Zero)
            {
                BroadcastLib.BroadcastDeactivateDesktopAudioCapture(_Handle);
                _Handle = IntPtr.Zero;
            }
        }

        public static uint AddSink(IntPtr sink, IntPtr context)
        {
            if (_Handle == IntPtr.Zero)
            {
                // Returns 0 without calling the native library when capture is not active.
                return 0;
            }
            return BroadcastLib.BroadcastAddSinkToDesktopAudioCapture(_Handle, sink, context);
        }

        public static void RemoveSink(uint sinkID)
        {
            if (_Handle == IntPtr.Zero)
            {
                return;
            }
            BroadcastLib.BroadcastRemoveSinkFromDesktopAudioCapture(_Handle, sinkID);
        }
    }
}
