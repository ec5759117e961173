/*
 * Declares result codes and three callback shapes for video, audio and frame data coming from
 * unmanaged code; each delegate uses the C calling convention so native code can call it through a
 * function pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Solrarel.Interop
{
    /// <summary>
    /// Error codes returned by the Broadcaster API.
    /// </summary>
    public enum SolrarelError : int
    {
        /// <summary>
        /// Success is 0, and the other codes follow as 1 to 3.
        /// </summary>
        Success,
        Failed,
        NotNeeded,
        BadID,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BroadcastVideoSink(IntPtr data, uint byteCount, uint format, uint width, uint height, ulong timestamp, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BroadcastAudioSink(IntPtr data, uint byteCount, uint format, uint channels, uint channelMask, uint blockAlignment, uint samplesPerSecond, uint bitsPerSample, ulong timestamp, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BroadcastFrameCallback(IntPtr data, uint width, uint height);
}
