using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Solrarel.Diagnostics;

namespace Solrarel.Interop
{
	/// <summary>
	/// Wrapper class for calling the solrarel-broadcast.dll exports
	/// </summary>
	public class SolrarelBroadcastLib : IBroadcastLib, IDisposable
	{
		#region Native exports
		/// <summary>
		/// Every import binds to this one module by file name, the counterpart of
		/// solrarel-webrtc.dll. It is loaded on the first call into any of them, not when this
		/// class is constructed.
		/// </summary>
		const string DllName = "solrarel-broadcast.dll";

		[DllImport(DllName, EntryPoint = "EstablishLoggingMailSlots")]
		static extern void _EstablishLoggingMailSlots();

		[DllImport(DllName, EntryPoint = "TerminateLoggingMailSlots")]
		static extern void _TerminateLoggingMailSlots();

		// returns a native log function for solrarel-webrtc.dll's WebrtcInitialize
		[DllImport(DllName, EntryPoint = "BroadcastGetWebrtcLogSink")]
		static extern IntPtr _BroadcastGetWebrtcLogSink();

		[DllImport(DllName, EntryPoint = "BroadcastLogMessage")]
		static extern void _BroadcastLogMessage(LogSeverity severity, [MarshalAs(UnmanagedType.LPStr)] string message, [MarshalAs(UnmanagedType.LPStr)] string sourceFile, int sourceFileLineNumber);

		[DllImport(DllName, EntryPoint = "BroadcastAddOutputDebugLogSink")]
		static extern void _BroadcastAddOutputDebugLogSink(LogSeverity minSeverity);

		[DllImport(DllName, EntryPoint = "BroadcastAddFileLogSink")]
		static extern void _BroadcastAddFileLogSink(LogSeverity minSeverity, [MarshalAs(UnmanagedType.LPStr)] string fileName, LogSeverity flushSeverity);

		[DllImport(DllName, EntryPoint = "BroadcastRotateLogFile")]
		static extern void _BroadcastRotateLogFile([MarshalAs(UnmanagedType.LPStr)] string rotatedLogFileName);

		// returns a game handle, or zero if the process could not be targeted
		[DllImport(DllName, EntryPoint = "BroadcastInjectTarget")]
		static extern IntPtr _BroadcastInjectTarget(uint processID, uint threadID);

		[DllImport(DllName, EntryPoint = "BroadcastDestroyGame")]
		static extern void _BroadcastDestroyGame(IntPtr handle);

		[DllImport(DllName, EntryPoint = "BroadcastWaitForProcessHook")]
		static extern bool _BroadcastWaitForProcessHook(uint processID, uint timeoutMilliseconds);

		[DllImport(DllName, EntryPoint = "BroadcastShouldUpdateOverlay")]
		static extern bool _BroadcastShouldUpdateOverlay(IntPtr handle);

		[DllImport(DllName, EntryPoint = "BroadcastOverlayReady")]
		static extern void _BroadcastOverlayReady(IntPtr handle);

		[DllImport(DllName, EntryPoint = "BroadcastReadyToStream")]
		static extern void _BroadcastReadyToStream(IntPtr handle);

		[DllImport(DllName, EntryPoint = "BroadcastOnline")]
		static extern void _BroadcastOnline(IntPtr handle);

		[DllImport(DllName, EntryPoint = "BroadcastOffline")]
		static extern void _BroadcastOffline(IntPtr handle);

		[DllImport(DllName, EntryPoint = "BroadcastWarning")]
		static extern void _BroadcastWarning(IntPtr handle);

		// Strings the library returns are released with BroadcastFreeString, never through Marshal.
		[DllImport(DllName, EntryPoint = "BroadcastFreeString")]
		static extern void _BroadcastFreeString(IntPtr stringPtr);

		[DllImport(DllName, EntryPoint = "BroadcastDefaultMicrophoneId")]
		static extern IntPtr _BroadcastDefaultMicrophoneId();

		// returns the device names, one per line
		[DllImport(DllName, EntryPoint = "BroadcastGetVideoCaptureDeviceNames")]
		static extern IntPtr _BroadcastGetVideoCaptureDeviceNames();

		[DllImport(DllName, EntryPoint = "BroadcastGetAudioCaptureDeviceNames")]
		static extern IntPtr _BroadcastGetAudioCaptureDeviceNames();

		// returns a camera handle, or zero if the camera is missing or busy
		[DllImport(DllName, EntryPoint = "BroadcastActivateVideoCaptureDeviceNamed")]
		static extern IntPtr _BroadcastActivateVideoCaptureDeviceNamed([MarshalAs(UnmanagedType.LPStr)] string name, uint width, uint height);

		[DllImport(DllName, EntryPoint = "BroadcastDeactivateVideoCaptureDevice")]
		static extern void _BroadcastDeactivateVideoCaptureDevice(IntPtr cameraHandle);

		// The add-sink exports take a plain function pointer; the delegate forms below are
		// marshalled to one. Each returns a sink ID, zero on failure.
		[DllImport(DllName, EntryPoint = "BroadcastAddSinkToVideoCaptureDevice")]
		static extern uint _BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastAddSinkToVideoCaptureDevice")]
		static extern uint _BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, IntPtr sink, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastAddWPFSinkToVideoCaptureDevice")]
		static extern uint _BroadcastAddWPFSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context);

		// returns once the sink is no longer being called
		[DllImport(DllName, EntryPoint = "BroadcastRemoveSinkFromVideoCaptureDevice")]
		static extern void _BroadcastRemoveSinkFromVideoCaptureDevice(IntPtr cameraHandle, uint sinkID);

		// returns a microphone handle, or zero if the microphone is missing
		[DllImport(DllName, EntryPoint = "BroadcastActivateAudioCaptureDeviceNamed")]
		static extern IntPtr _BroadcastActivateAudioCaptureDeviceNamed([MarshalAs(UnmanagedType.LPStr)] string name);

		[DllImport(DllName, EntryPoint = "BroadcastDeactivateAudioCaptureDevice")]
		static extern void _BroadcastDeactivateAudioCaptureDevice(IntPtr audioHandle);

		[DllImport(DllName, EntryPoint = "BroadcastAddSinkToAudioCaptureDevice")]
		static extern uint _BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, BroadcastAudioSink sink, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastAddSinkToAudioCaptureDevice")]
		static extern uint _BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, IntPtr sink, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastRemoveSinkFromAudioCaptureDevice")]
		static extern void _BroadcastRemoveSinkFromAudioCaptureDevice(IntPtr audioHandle, uint sinkID);

		[DllImport(DllName, EntryPoint = "BroadcastActivateDesktopAudioCapture")]
		static extern IntPtr _BroadcastActivateDesktopAudioCapture();

		[DllImport(DllName, EntryPoint = "BroadcastDeactivateDesktopAudioCapture")]
		static extern void _BroadcastDeactivateDesktopAudioCapture(IntPtr audioHandle);

		[DllImport(DllName, EntryPoint = "BroadcastAddSinkToDesktopAudioCapture")]
		static extern uint _BroadcastAddSinkToDesktopAudioCapture(IntPtr audioHandle, IntPtr sink, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastRemoveSinkFromDesktopAudioCapture")]
		static extern void _BroadcastRemoveSinkFromDesktopAudioCapture(IntPtr audioHandle, uint sinkID);

		[DllImport(DllName, EntryPoint = "BroadcastGameStartCapture")]
		static extern void _BroadcastGameStartCapture(IntPtr gameHandle);

		// returns once the capture has stopped
		[DllImport(DllName, EntryPoint = "BroadcastGameStopCapture")]
		static extern void _BroadcastGameStopCapture(IntPtr gameHandle);

		[DllImport(DllName, EntryPoint = "BroadcastGameAddVideoSink")]
		static extern uint _BroadcastGameAddVideoSink(IntPtr gameHandle, BroadcastVideoSink sink, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastGameAddVideoSink")]
		static extern uint _BroadcastGameAddVideoSink(IntPtr gameHandle, IntPtr sink, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastGameRemoveVideoSink")]
		static extern void _BroadcastGameRemoveVideoSink(IntPtr gameHandle, uint sinkID);

		[DllImport(DllName, EntryPoint = "BroadcastNewFrameGenerator")]
		static extern IntPtr _BroadcastNewFrameGenerator(uint width, uint height, IntPtr fn, IntPtr context);

		[DllImport(DllName, EntryPoint = "BroadcastDeleteFrameGenerator")]
		static extern void _BroadcastDeleteFrameGenerator(IntPtr frameGeneratorHandle);

		// calls the generator's function on the calling thread
		[DllImport(DllName, EntryPoint = "BroadcastGenerateFrame")]
		static extern void _BroadcastGenerateFrame(IntPtr frameGeneratorHandle);

		[DllImport(DllName, EntryPoint = "BroadcastAcknowledgeHook")]
		static extern void _BroadcastAcknowledgeHook(IntPtr gameHandle);

		[DllImport(DllName, EntryPoint = "BroadcastSetOverlayAlignment")]
		static extern void _BroadcastSetOverlayAlignment(IntPtr gameHandle, int alignment);

		#endregion
		#region Destruction

		/// <summary>
		/// Construction touches no native code; the first logging call does.
		/// </summary>
		public SolrarelBroadcastLib()
		{
		}

		~SolrarelBroadcastLib()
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
		/// caller and must be released through the matching call.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}
		#endregion

		#region Sink delegates
		/// <summary>
		/// The marshaller does not keep a delegate alive once it has been handed to native code,
		/// so every delegate sink is held here, by device handle and sink ID, until it is removed
		/// or its device goes away.
		/// </summary>
		readonly Dictionary<IntPtr, Dictionary<uint, Delegate>> sinks = new Dictionary<IntPtr, Dictionary<uint, Delegate>>();

		uint Keep(IntPtr handle, uint sinkID, Delegate sink)
		{
			if (sinkID == 0)
			{
				return sinkID;
			}
			lock (sinks)
			{
				if (!sinks.TryGetValue(handle, out Dictionary<uint, Delegate> held))
				{
					sinks[handle] = held = new Dictionary<uint, Delegate>();
				}
				held[sinkID] = sink;
			}
			return sinkID;
		}

		void Drop(IntPtr handle, uint sinkID)
		{
			lock (sinks)
			{
				if (sinks.TryGetValue(handle, out Dictionary<uint, Delegate> held))
				{
					held.Remove(sinkID);
				}
			}
		}

		void DropAll(IntPtr handle)
		{
			lock (sinks)
			{
				sinks.Remove(handle);
			}
		}

		/// <summary>
		/// Copies a string the library allocated, then frees it.
		/// </summary>
		static string TakeString(IntPtr result)
		{
			if (IntPtr.Zero == result)
			{
				return null;
			}
			string text = Marshal.PtrToStringAnsi(result);
			_BroadcastFreeString(result);
			return text;
		}

		static IEnumerable<string> TakeNames(IntPtr result)
		{
			string names = TakeString(result);
			return string.IsNullOrEmpty(names) ? new List<string>() : new List<string>(names.Split('\n'));
		}
		#endregion

		public void EstablishLoggingMailSlots()
		{
			_EstablishLoggingMailSlots();
		}

		public void TerminateLoggingMailSlots()
		{
			_TerminateLoggingMailSlots();
		}

		public IntPtr BroadcastGetWebrtcLogSink()
		{
			return _BroadcastGetWebrtcLogSink();
		}

		public void BroadcastLogMessage(LogSeverity severity, string message, string sourceFile, int sourceFileLineNumber)
		{
			_BroadcastLogMessage(severity, message, sourceFile, sourceFileLineNumber);
		}

		public void BroadcastAddOutputDebugLogSink(LogSeverity minSeverity)
		{
			_BroadcastAddOutputDebugLogSink(minSeverity);
		}

		public void BroadcastAddFileLogSink(LogSeverity minSeverity, string fileName, LogSeverity flushSeverity)
		{
			_BroadcastAddFileLogSink(minSeverity, fileName, flushSeverity);
		}

		/// <summary>
		/// Closes the log file, renames it to rotatedLogFileName and starts a new one.
		/// </summary>
		public void BroadcastRotateLogFile(string rotatedLogFileName)
		{
			_BroadcastRotateLogFile(rotatedLogFileName);
		}

		public IntPtr BroadcastInjectTarget(uint processID, uint threadID)
		{
			return _BroadcastInjectTarget(processID, threadID);
		}

		public void BroadcastDestroyGame(IntPtr handle)
		{
			_BroadcastDestroyGame(handle);
			DropAll(handle);
		}

		public bool BroadcastWaitForProcessHook(uint processID, uint timeoutMilliseconds)
		{
			return _BroadcastWaitForProcessHook(processID, timeoutMilliseconds);
		}

		public bool BroadcastShouldUpdateOverlay(IntPtr handle)
		{
			return _BroadcastShouldUpdateOverlay(handle);
		}

		public void BroadcastOverlayReady(IntPtr handle)
		{
			_BroadcastOverlayReady(handle);
		}

		public void BroadcastReadyToStream(IntPtr handle)
		{
			_BroadcastReadyToStream(handle);
		}

		public void BroadcastOnline(IntPtr handle)
		{
			_BroadcastOnline(handle);
		}

		public void BroadcastOffline(IntPtr handle)
		{
			_BroadcastOffline(handle);
		}

		public void BroadcastWarning(IntPtr handle)
		{
			_BroadcastWarning(handle);
		}

		public string BroadcastDefaultMicrophoneId()
		{
			return TakeString(_BroadcastDefaultMicrophoneId());
		}

		public IEnumerable<string> GetVideoCaptureDeviceNames()
		{
			return TakeNames(_BroadcastGetVideoCaptureDeviceNames());
		}

		public IEnumerable<string> GetAudioCaptureDeviceNames()
		{
			return TakeNames(_BroadcastGetAudioCaptureDeviceNames());
		}

		public IntPtr BroadcastActivateVideoCaptureDeviceNamed(string name, uint width, uint height)
		{
			IntPtr result = _BroadcastActivateVideoCaptureDeviceNamed(name, width, height);
			if (IntPtr.Zero == result)
			{
				throw new ExternalException("Could not activate video capture device " + name);
			}
			return result;
		}

		public void BroadcastDeactivateVideoCaptureDevice(IntPtr cameraHandle)
		{
			_BroadcastDeactivateVideoCaptureDevice(cameraHandle);
			DropAll(cameraHandle);
		}

		public uint BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context)
		{
			return Keep(cameraHandle, _BroadcastAddSinkToVideoCaptureDevice(cameraHandle, sink, context), sink);
		}

		public uint BroadcastAddWPFSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context)
		{
			return Keep(cameraHandle, _BroadcastAddWPFSinkToVideoCaptureDevice(cameraHandle, sink, context), sink);
		}

		public uint BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, IntPtr sink, IntPtr context)
		{
			return _BroadcastAddSinkToVideoCaptureDevice(cameraHandle, sink, context);
		}

		public void BroadcastRemoveSinkFromVideoCaptureDevice(IntPtr cameraHandle, uint sinkID)
		{
			_BroadcastRemoveSinkFromVideoCaptureDevice(cameraHandle, sinkID);
			Drop(cameraHandle, sinkID);
		}

		public IntPtr BroadcastActivateAudioCaptureDeviceNamed(string name)
		{
			IntPtr result = _BroadcastActivateAudioCaptureDeviceNamed(name);
			if (IntPtr.Zero == result)
			{
				throw new ExternalException("Could not activate audio capture device " + name);
			}
			return result;
		}

		public void BroadcastDeactivateAudioCaptureDevice(IntPtr audioHandle)
		{
			_BroadcastDeactivateAudioCaptureDevice(audioHandle);
			DropAll(audioHandle);
		}

		public uint BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, BroadcastAudioSink sink, IntPtr context)
		{
			return Keep(audioHandle, _BroadcastAddSinkToAudioCaptureDevice(audioHandle, sink, context), sink);
		}

		public uint BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, IntPtr sink, IntPtr context)
		{
			return _BroadcastAddSinkToAudioCaptureDevice(audioHandle, sink, context);
		}

		public void BroadcastRemoveSinkFromAudioCaptureDevice(IntPtr audioHandle, uint sinkID)
		{
			_BroadcastRemoveSinkFromAudioCaptureDevice(audioHandle, sinkID);
			Drop(audioHandle, sinkID);
		}

		/// <summary>
		/// Returns zero, without throwing, when there is no desktop audio to capture.
		/// </summary>
		public IntPtr BroadcastActivateDesktopAudioCapture()
		{
			return _BroadcastActivateDesktopAudioCapture();
		}

		public void BroadcastDeactivateDesktopAudioCapture(IntPtr audioHandle)
		{
			_BroadcastDeactivateDesktopAudioCapture(audioHandle);
		}

		public uint BroadcastAddSinkToDesktopAudioCapture(IntPtr audioHandle, IntPtr sink, IntPtr context)
		{
			return _BroadcastAddSinkToDesktopAudioCapture(audioHandle, sink, context);
		}

		public void BroadcastRemoveSinkFromDesktopAudioCapture(IntPtr audioHandle, uint sinkID)
		{
			_BroadcastRemoveSinkFromDesktopAudioCapture(audioHandle, sinkID);
		}

		public void BroadcastGameStartCapture(IntPtr gameHandle)
		{
			_BroadcastGameStartCapture(gameHandle);
		}

		public void BroadcastGameStopCapture(IntPtr gameHandle)
		{
			_BroadcastGameStopCapture(gameHandle);
		}

		public uint BroadcastGameAddVideoSink(IntPtr gameHandle, BroadcastVideoSink sink, IntPtr context)
		{
			return Keep(gameHandle, _BroadcastGameAddVideoSink(gameHandle, sink, context), sink);
		}

		public uint BroadcastGameAddVideoSink(IntPtr gameHandle, IntPtr sink, IntPtr context)
		{
			return _BroadcastGameAddVideoSink(gameHandle, sink, context);
		}

		public void BroadcastGameRemoveVideoSink(IntPtr gameHandle, uint sinkID)
		{
			_BroadcastGameRemoveVideoSink(gameHandle, sinkID);
			Drop(gameHandle, sinkID);
		}

		public IntPtr BroadcastNewFrameGenerator(uint width, uint height, IntPtr fn, IntPtr context)
		{
			return _BroadcastNewFrameGenerator(width, height, fn, context);
		}

		public void BroadcastDeleteFrameGenerator(IntPtr frameGeneratorHandle)
		{
			_BroadcastDeleteFrameGenerator(frameGeneratorHandle);
		}

		public void BroadcastGenerateFrame(IntPtr frameGeneratorHandle)
		{
			_BroadcastGenerateFrame(frameGeneratorHandle);
		}

		public void BroadcastAcknowledgeHook(IntPtr gameHandle)
		{
			_BroadcastAcknowledgeHook(gameHandle);
		}

		public void BroadcastSetOverlayAlignment(IntPtr gameHandle, int alignment)
		{
			_BroadcastSetOverlayAlignment(gameHandle, alignment);
		}
	}
}
