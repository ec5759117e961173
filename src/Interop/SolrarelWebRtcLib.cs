using System;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;

namespace Solrarel.Interop
{
	/// <summary>
	/// Wrapper class for calling the solrarel-webrtc.dll exports
	/// </summary>
	public class SolrarelWebRtcLib : IWebRtcLib, IDisposable
	{
		#region Native exports
		/// <summary>
		/// Every import binds to this one module by file name. It is loaded on the first call into
		/// any of them, so a missing DLL shows up as DllNotFoundException at that call, not when
		/// this class is constructed.
		/// </summary>
		const string DllName = "solrarel-webrtc.dll";

		/// <summary>
		/// With no MarshalAs, native bool results are marshalled as 4-byte Win32 BOOL values. If
		/// logSink comes from Marshal.GetFunctionPointerForDelegate, the delegate must stay
		/// referenced for as long as native code can log, or the collector may reclaim it.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WebrtcInitialize")]
		static extern bool _WebrtcInitialize(IntPtr logSink, WebRtcLogSeverity minSeverity);

		/// <summary>
		/// This is the release path for strings the native side allocates, such as the offer SDP.
		/// They must not be freed through Marshal, because the memory was not allocated by the CLR.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WebrtcFreeString")]
		static extern void _WebrtcFreeString(IntPtr stringPtr);

		// returns PeerConnectionFactoryHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionFactoryCreate")]
		static extern IntPtr _WebrtcPeerConnectionFactoryCreate(WebRtcAudioDevice module);

		// returns PeerConnectionHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionFactoryCreatePeerConnection")]
		static extern IntPtr _WebrtcPeerConnectionFactoryCreatePeerConnection(IntPtr factoryHandle);

		// peerConnection is a PeerConnectionHandle
		// externalVideoSource is an ExternalVideoSourceHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionSelectExternalVideoSource")]
		static extern bool _WebrtcPeerConnectionSelectExternalVideoSource(IntPtr peerConnection, IntPtr externalVideoSource);

		// peerConnection is a PeerConnectionHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionClose")]
		static extern void _WebrtcPeerConnectionClose(IntPtr peerConnection);

		// peerConnection is a PeerConnectionHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionFree")]
		static extern void _WebrtcPeerConnectionFree(IntPtr peerConnection);

		// peerConnection is a PeerConnectionHandle
		// returns CAFString:
		// - A string containing the SDP description.
		// - Null if the function fails.
		// - The caller must call WebrtcFreeString when done with the returned string.
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionCreateOffer")]
		static extern IntPtr _WebrtcPeerConnectionCreateOffer(IntPtr peerConnection);

		// peerConnection is a PeerConnectionHandle
		// returns bool
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionSetLocalDescription")]
		static extern bool _WebrtcPeerConnectionSetLocalDescription(IntPtr peerConnection, [MarshalAs(UnmanagedType.LPStr)] string sdp);

		// peerConnection is a PeerConnectionHandle
		// returns bool
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionSetRemoteDescription")]
		static extern bool _WebrtcPeerConnectionSetRemoteDescription(IntPtr peerConnection, [MarshalAs(UnmanagedType.LPStr)] string typeString, [MarshalAs(UnmanagedType.LPStr)] string sdpString);

		// peerConnection is a PeerConnectionHandle
		// returns bool
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionForceOpus")]
		static extern bool _WebrtcPeerConnectionForceOpus(IntPtr peerConnection, UInt32 channels, UInt32 bps, WebRtcOpusApplication application);

		// peerConnection is a PeerConnectionHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionEnableSpeechProcessing")]
		static extern void _WebrtcPeerConnectionEnableSpeechProcessing(IntPtr peerConnection, bool enable);

		// peerConnection is a PeerConnectionHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionSetOnIceCandidateCallback")]
		static extern void _WebrtcPeerConnectionSetOnIceCandidateCallback(IntPtr peerConnection, WebRtcICECandidateCallback callback);

		// peerConnection is a PeerConnectionHandle
		// returns bool
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionSetVideoBitrates")]
		static extern bool _WebrtcPeerConnectionSetVideoBitrates(IntPtr peerConnection, UInt32 minBps, UInt32 maxBps, UInt32 targetBps);

		// peerConnection is a PeerConnectionHandle
		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionGetStatsAsync")]
		static extern void _WebrtcPeerConnectionGetStatsAsync(IntPtr peerConnection, WebRtcGetStatsResult callback, IntPtr context);

		// Allocate a WebRTC ExternalVideoSource.
		// Returns an ExternalVideoSourceHandle:
		// - If successful, the value of the handle is nonzero and will identify the new object in other function calls.
		// - The caller must call WebrtcExternalVideoSourceFree when done with the object.
		// - If the allocation fails, the returned value is zero.
		[DllImport(DllName, EntryPoint = "WebrtcExternalVideoSourceCreate")]
		static extern IntPtr _WebrtcExternalVideoSourceCreate();

		// Free a WebRTC ExternalVideoSource.
		// externalVideoSource is the ExternalVideoSourceHandle returned by WebrtcExternalVideoSourceCreate.
		[DllImport(DllName, EntryPoint = "WebrtcExternalVideoSourceFree")]
		static extern void _WebrtcExternalVideoSourceFree(IntPtr externalVideoSource);

		// WebRtcConvertToARGB
		// Convert frames with the supplied geometry to a bitmap
		//
		// src: Pointer to source image frame
		// srcSize: Size of image in bytes
		// dest: Pointer to destination bitmap
		// destStride: Row padding on destination bitmap, in bytes
		// cropX: Horizontal cropping for source, in pixels
		// cropY: Vertical cropping for source, in pixels
		// srcWidth: Width of the souce frame in pixels
		// srcHeight: Height of the source frame in pixels
		// cropWidth: Width of the source frame to be cropped, in pixels
		// cropHeight: Height of the source frame to be cropped, in pixels
		// rotation: Rotation flag
		// format: Pixel format flag
		[DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "WebRtcConvertToARGB")]
		static extern Int32 _WebRtcConvertToARGB(IntPtr src, UInt32 srcSize, IntPtr dest, Int32 destStride, Int32 cropX, Int32 cropY, Int32 srcWidth, Int32 srcHeight, Int32 cropWidth, Int32 cropHeight, UInt16 rotation, UInt32 format);

		[DllImport(DllName, EntryPoint = "WebrtcVideoSinkAdapterPtr")]
		static extern IntPtr _WebrtcVideoSinkAdapterPtr();

		[DllImport(DllName, EntryPoint = "WebrtcAudioSinkAdapterPtr")]
		static extern IntPtr _WebrtcAudioSinkAdapterPtr();

		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionStartRecordingAudioFiles")]
		static extern bool _WebrtcPeerConnectionStartRecordingAudioFiles(IntPtr peerConnection, [MarshalAs(UnmanagedType.LPStr)] string filename);

		[DllImport(DllName, EntryPoint = "WebrtcPeerConnectionStopRecordingAudioFiles")]
		static extern bool _WebrtcPeerConnectionStopRecordingAudioFiles(IntPtr peerConnection);

		/// <summary>
		/// With no CharSet and no MarshalAs, this string is marshalled as ANSI, like the LPStr
		/// parameters above.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WebrtcSetH264EncoderType")]
		static extern void _WebrtcSetH264EncoderType(string encoder);

		#endregion
		#region Destruction

		/// <summary>
		/// Construction touches no native code; WebRtcInitialize does the setup.
		/// </summary>
		public SolrarelWebRtcLib()
		{
		}

		~SolrarelWebRtcLib()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool disposedValue = false; // So we can detect redundant calls

		/// <summary>
		/// Disposing marks the object only. Every handle this class returns stays owned by the
		/// caller and must be released through the matching Free method.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}
		#endregion

		/// <summary>
		/// Initializes the native library
		/// </summary>
		/// <param name="logSink">A C-compatible function pointer to call for log sinks</param>
		/// <param name="minSeverity">Minimum log severity to pass through the native log sink</param>
		public void WebRtcInitialize(IntPtr logSink, WebRtcLogSeverity minSeverity)
		{
			if (!_WebrtcInitialize(logSink, minSeverity))
				throw new ExternalException("WebRtcInitialize failed");
		}

		/// <summary>
		/// Creates a PeerConnectionFactory with the specified configuration.
		/// </summary>
		/// <param name="module">the Windows audio device to use</param>
		/// <returns>A peer connection factory to use</returns>
		public IntPtr WebRtcPeerConnectionFactoryCreate(WebRtcAudioDevice module)
		{
			// A zero handle means allocation failed. Turning it into an exception means callers
			// never receive IntPtr.Zero.
			IntPtr result = _WebrtcPeerConnectionFactoryCreate(module);
			if (IntPtr.Zero == result)
			{
				throw new ExternalException("Unable to allocate WebrtcPeerConnectionFactory");
			}
			return result;
		}

		/// <summary>
		/// Creates a PeerConnection with the specified configuration.
		/// </summary>
		/// <param name="factoryHandle">the result of a successful call to WebRtcPeerConnectionFactoryCreate</param>
		/// <returns></returns>
		public IntPtr WebRtcPeerConnectionFactoryCreatePeerConnection(IntPtr factoryHandle)
		{
			// factoryHandle must be a live handle from WebRtcPeerConnectionFactoryCreate; it is
			// passed to native code unchecked.
			IntPtr result = _WebrtcPeerConnectionFactoryCreatePeerConnection(factoryHandle);
			if (IntPtr.Zero == result)
			{
				throw new ExternalException("Failed to create peer connection");
			}
			return result;
		}

		/// <summary>
		/// Set the external video source object to be used by the next call to
		/// WebRtcPeerConnectionCreateOffer in the supplied PeerConnection.
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <param name="externalVideoSource">the result of a successful call to WebRtcExternalVideoSourceCreate</param>
		public void WebRtcPeerConnectionSelectExternalVideoSource(IntPtr peerConnection, IntPtr externalVideoSource)
		{
			if (!_WebrtcPeerConnectionSelectExternalVideoSource(peerConnection, externalVideoSource))
			{
				throw new ExternalException("Failed to add stream to peer connection");
			}
		}

		/// <summary>
		/// Close the supplied PeerConnection.
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		public void WebRtcPeerConnectionClose(IntPtr peerConnection)
		{
			_WebrtcPeerConnectionClose(peerConnection);
		}


		/// <summary>
		/// Free the supplied PeerConnection.
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		public void WebRtcPeerConnectionFree(IntPtr peerConnection)
		{
			// After this call the handle is invalid. Stop any audio recording first, so the output
			// file is closed correctly.
			_WebrtcPeerConnectionFree(peerConnection);
		}

		/// <summary>
		/// Create a PeerConnection local description blob.
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <returns></returns>
		public String WebRtcPeerConnectionCreateOffer(IntPtr peerConnection)
		{
			IntPtr result = _WebrtcPeerConnectionCreateOffer(peerConnection);
			if (IntPtr.Zero == result)
			{
				throw new ExternalException("Could not create offer.");
			}

			// The text is copied into a managed string before the native buffer is freed. Swapping
			// these two lines would read freed memory. PtrToStringAnsi stops at the first NUL
			// byte.
			String sdp = Marshal.PtrToStringAnsi(result);
			_WebrtcFreeString(result);
			return sdp;
		}

		/// <summary>
		/// Set the local description for the PeerConnection, asynchronously.
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <param name="sdp">the result of a successful call to WebRtcPeerConnectionCreateOffer</param>
		public void WebRtcPeerConnectionSetLocalDescription(IntPtr peerConnection, string sdp)
		{
			// The SDP goes out as ANSI, matching how CreateOffer reads it back.
			if (!_WebrtcPeerConnectionSetLocalDescription(peerConnection, sdp))
			{
				throw new ExternalException("Failed to set local description.");
			}
		}

		/// <summary>
		/// set the remote description on a peer connection; asynchronous
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <param name="typeString">"offer" or "answer" - determines the type of remote supplied sdp param</param>
		/// <param name="sdpString">the remote description to set</param>
		public void WebRtcPeerConnectionSetRemoteDescription(IntPtr peerConnection, string typeString, string sdpString)
		{
			if (!_WebrtcPeerConnectionSetRemoteDescription(peerConnection, typeString, sdpString))
			{
				throw new ExternalException("Failed to set remote description.");
			}
		}

		/// <summary>
		/// Force Opus WebRTC audio codec to send streams with the given
		/// channels and bytes-per-second.  This function will not work unless
		/// called between calls to WebRtcPeerConnectionSetLocalDescription
		/// and WebRtcPeerConnectionSetRemoteDescription.
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <param name="channels">Audio channels for Opus stream.  This should be 1
		/// for legacy viewers.</param>
		/// <param name="bps">Target bytes per second for Opus stream</param>
		/// <param name="application">See WebRtcOpusApplication</param>
		public void WebRtcPeerConnectionForceOpus(IntPtr peerConnection, UInt32 channels, UInt32 bps, WebRtcOpusApplication application)
		{
			if (!_WebrtcPeerConnectionForceOpus(peerConnection, channels, bps, application))
			{
				throw new ExternalException("Failed to force Opus parameters.");
			}
		}

		/// <summary>
		/// Enables speech-related digital signal processing
		/// This decreases p2p bandwidth until viewers are using webm streams
		/// of at least 4Mbps
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <param name="enable">if true, DSP will be enabled</param>
		public void WebRtcPeerConnectionEnableSpeechProcessing(IntPtr peerConnection, bool enable)
		{
			_WebrtcPeerConnectionEnableSpeechProcessing(peerConnection, enable);
		}

		/// <summary>
		/// set the on-ice-candidate callback on a peer connection; multiple calls are additive
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <param name="callback">a callback as described in WebRtcICECandidateCallback</param>
		public void WebRtcPeerConnectionSetOnIceCandidateCallback(IntPtr peerConnection, WebRtcICECandidateCallback callback)
		{
			// The marshaller builds a thunk for the delegate but does not keep the delegate alive.
			// The native side stores callbacks (calls are additive), so the caller must hold a
			// reference to the delegate for the life of the peer connection.
			_WebrtcPeerConnectionSetOnIceCandidateCallback(peerConnection, callback);
		}
		/// <summary>
		/// Sets the initial, minimum, and maximum video bitrate.  This may only
		/// be called after calling WebRtcPeerConnectionCreateOffer on a peer
		/// connection.
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
		/// <param name="minBps">minimum bits-per-second to set</param>
		/// <param name="maxBps">maximum bits-per-second to set</param>
		/// <param name="targetBps">target bits-per-second to set</param>
		public void WebRtcPeerConnectionSetVideoBitrates(IntPtr peerConnection, UInt32 minBps, UInt32 maxBps, UInt32 targetBps)
		{
			// All three values are passed as given, with no check on their order. For example,
			// 500000 min, 4000000 max and 2500000 target asks for a 2.5 Mbit/s start within 0.5 to
			// 4 Mbit/s.
			if (!_WebrtcPeerConnectionSetVideoBitrates(peerConnection, minBps, maxBps, targetBps))
			{
				throw new ExternalException("SolrarelSetBitrate failed on stream");
			}
		}

		/// <summary>
		/// Get client side stats for a peer connection
		/// </summary>
		/// <param name="peerConnection">the result of a successful call to WebRtcPeerConnectionFactoryCreatePeerConnection</param>
	    /// <param name="callback">The callback to be called with the stats result</param>
		/// <param name="context">A context which will get passed to the callback when it when it's called</param>
		public void WebRtcPeerConnectionGetStatsAsync(IntPtr peerConnection, WebRtcGetStatsResult callback, IntPtr context)
		{
			// The callback fires after this returns, so the delegate must stay referenced until it
			// has run. The context value is handed back untouched, so callers can use it to tell
			// requests apart.
			_WebrtcPeerConnectionGetStatsAsync(peerConnection, callback, context);
		}

		/// <summary>
		/// Allocate a WebRTC ExternalVideoSource.
		/// Returns an ExternalVideoSourceHandle:
		/// - If successful, the value of the handle is nonzero and will identify the new object in other function calls.
		/// - The caller must call WebRtcExternalVideoSourceFree when done with the object.
		/// </summary>
		/// <returns>A WebRTC ExternalVideoSource.</returns>
		public IntPtr WebRtcExternalVideoSourceCreate()
		{
			IntPtr result = _WebrtcExternalVideoSourceCreate();
			if (IntPtr.Zero == result)
			{
				throw new ExternalException("Could not allocate ExternalVideoSource");
			}
			return result;
		}

		/// <summary>
		/// Free the supplied ExternalVideoSource, previously created by WebRtcExternalVideoSourceCreate
		/// </summary>
		/// <param name="externalVideoSource">the result of a successful call to WebRtcExternalVideoSourceCreate</param>
		public void WebRtcExternalVideoSourceFree(IntPtr externalVideoSource)
		{
			_WebrtcExternalVideoSourceFree(externalVideoSource);
		}

		/// <summary>
		/// WebRtcConvertToARGB
		/// Convert frames with the supplied geometry to a bitmap
		///</summary>
		/// <param name="src">Pointer to source image frame</param>
		/// <param name="srcSize">Size of image in bytes</param>
		/// <param name="dest">Pointer to destination bitmap</param>
		/// <param name="destStride">Row padding on destination bitmap, in bytes</param>
		/// <param name="cropX">Horizontal cropping for source, in pixels</param>
		/// <param name="cropY">Vertical cropping for source, in pixels</param>
		/// <param name="srcWidth">Width of the souce frame in pixels</param>
		/// <param name="srcHeight">Height of the source frame in pixels</param>
		/// <param name="cropWidth">Width of the source frame to be cropped, in pixels</param>
		/// <param name="cropHeight">Height of the source frame to be cropped, in pixels</param>
		/// <param name="rotation">Rotation flag</param>
		/// <param name="format">Pixel format flag</param>
		public void WebRtcConvertToARGB(IntPtr src, UInt32 srcSize,
		    IntPtr dest, Int32 destStride,
			Int32 cropX, Int32 cropY,
			Int32 srcWidth, Int32 srcHeight,
			Int32 cropWidth, Int32 cropHeight,
			UInt16 rotation, UInt32 format)
		{
			Int32 rc = _WebRtcConvertToARGB(src, srcSize,
			    dest, destStride,
				cropX, cropY,
				srcWidth, srcHeight,
				cropWidth, cropHeight,
				rotation, format);
			// Zero is the only success code. Any other value is reported only through the
			// exception text.
			if (0 != rc)
			{
				throw new ExternalException(String.Format("WebRtcConvertToARGB failed with code {0}", rc));
			}
		}

		/// <summary>
		/// Used by the C# testbed for desktop capture.
		/// </summary>
		/// <returns>IntPtr to SolrarelVideoSinkAdapter</returns>
		public IntPtr WebRtcVideoSinkAdapterPtr()
		{
			// The pointer is returned as is, with no zero check, unlike the Create methods.
			return _WebrtcVideoSinkAdapterPtr();
		}

		/// <summary>
		/// Used by the C# testbe for desktop audio recording.
		/// </summary>
		/// <returns>IntPtr to SolrarelAudioSinkAdapter</returns>
		public IntPtr WebRtcAudioSinkAdapterPtr()
		{
			return _WebrtcAudioSinkAdapterPtr();
		}

		/// <summary>
		/// Start recording the outgoing audio stream to a file. Only one
		/// recording may be active at one time.
		/// </summary>
		///
		/// <param name="peerConnection">
		/// the result of a successful call to
		/// WebRtcPeerConnectionFactoryCreatePeerConnection
		/// </param>
		/// <param name="filename">full path to the file</param>
		public void WebRtcPeerConnectionStartRecordingAudioFiles(IntPtr peerConnection, string filename)
		{
			// The filename goes out as an ANSI string, so the path must be representable in the
			// current code page.
			if (!_WebrtcPeerConnectionStartRecordingAudioFiles(peerConnection, filename))
			{
				throw new ExternalException("Failed to start recording audio files");
			}
		}

		/// <summary>
		/// Stops recording the output stream.
		/// Call this before PeerConnectionFree() to ensure the output file
		/// closed correctly.
		/// </summary>
		public void WebRtcPeerConnectionStopRecordingAudioFiles(IntPtr peerConnection)
		{
			if (!_WebrtcPeerConnectionStopRecordingAudioFiles(peerConnection))
			{
				throw new ExternalException("Failed to stop recording audio files");
			}
		}

		public void WebRtcSetH264EncoderType(string encoder)
		{
			_WebrtcSetH264EncoderType(encoder);
		}
	}
}
