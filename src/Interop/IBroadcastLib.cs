/*
 * Contract for a native broadcast library that works through opaque IntPtr handles. Games,
 * cameras, microphones, desktop audio and frame generators are each opened by a call that returns
 * a handle. Sinks are attached to that handle, and each Add call returns a uint sink ID that the
 * matching Remove call takes. The same handle later goes to the matching Deactivate, Destroy or
 * Delete call. Logging setup and device listing sit on the same interface, and disposal goes
 * through IDisposable.
 */
using Solrarel.Diagnostics;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Solrarel.Interop
{
    public interface IBroadcastLib : IDisposable
    {
        void EstablishLoggingMailSlots();
        void TerminateLoggingMailSlots();

        IntPtr BroadcastGetWebrtcLogSink();

        /// <summary>
        /// sourceFile and sourceFileLineNumber carry the caller's location into the native log
        /// along with the message.
        /// </summary>
        void BroadcastLogMessage(LogSeverity severity, string message, string sourceFile, int sourceFileLineNumber);

        void BroadcastAddOutputDebugLogSink(LogSeverity minSeverity);
        void BroadcastAddFileLogSink(LogSeverity minSeverity, string fileName, LogSeverity flushSeverity);
        void BroadcastRotateLogFile(string rotatedLogFileName);

        IntPtr BroadcastInjectTarget(uint processID, uint threadID);
        void BroadcastDestroyGame(IntPtr handle);

        bool BroadcastWaitForProcessHook(uint processID, uint timeoutMilliseconds);

        bool BroadcastShouldUpdateOverlay(IntPtr handle);
        void BroadcastOverlayReady(IntPtr handle);

        void BroadcastReadyToStream(IntPtr handle);
        void BroadcastOnline(IntPtr handle);
        void BroadcastOffline(IntPtr handle);
        void BroadcastWarning(IntPtr handle);

        string BroadcastDefaultMicrophoneId();

        IEnumerable<string> GetVideoCaptureDeviceNames();
        IEnumerable<string> GetAudioCaptureDeviceNames();
        /// <summary>
        /// width and height are the requested capture size. The returned IntPtr is the camera
        /// handle that the sink calls and BroadcastDeactivateVideoCaptureDevice take.
        /// </summary>
        IntPtr BroadcastActivateVideoCaptureDeviceNamed(string name, uint width, uint height);
        void BroadcastDeactivateVideoCaptureDevice(IntPtr cameraHandle);
        /// <summary>
        /// There are three ways to attach a sink: a managed BroadcastVideoSink delegate, a WPF
        /// variant, or a raw IntPtr sink. Each returns the ID that
        /// BroadcastRemoveSinkFromVideoCaptureDevice takes.
        /// </summary>
        uint BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context);
        uint BroadcastAddWPFSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context);
        uint BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, IntPtr sink, IntPtr context);
        void BroadcastRemoveSinkFromVideoCaptureDevice(IntPtr cameraHandle, uint sinkID);

        IntPtr BroadcastActivateAudioCaptureDeviceNamed(string name);
        void BroadcastDeactivateAudioCaptureDevice(IntPtr audioHandle);
        uint BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, BroadcastAudioSink sink, IntPtr context);
        uint BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, IntPtr sink, IntPtr context);
        void BroadcastRemoveSinkFromAudioCaptureDevice(IntPtr audioHandle, uint sinkID);

        /// <summary>
        /// Desktop audio takes no device name and offers only the raw IntPtr sink overload.
        /// </summary>
        IntPtr BroadcastActivateDesktopAudioCapture();
        void BroadcastDeactivateDesktopAudioCapture(IntPtr audioHandle);
        uint BroadcastAddSinkToDesktopAudioCapture(IntPtr audioHandle, IntPtr sink, IntPtr context);
        void BroadcastRemoveSinkFromDesktopAudioCapture(IntPtr audioHandle, uint sinkID);

        void BroadcastGameStartCapture(IntPtr gameHandle);
        void BroadcastGameStopCapture(IntPtr gameHandle);
        uint BroadcastGameAddVideoSink(IntPtr gameHandle, BroadcastVideoSink sink, IntPtr context);
        uint BroadcastGameAddVideoSink(IntPtr gameHandle, IntPtr sink, IntPtr context);
        void BroadcastGameRemoveVideoSink(IntPtr gameHandle, uint sinkID);

        /// <summary>
        /// fn and context are raw pointers. The returned handle is what BroadcastGenerateFrame and
        /// BroadcastDeleteFrameGenerator take.
        /// </summary>
        IntPtr BroadcastNewFrameGenerator(uint width, uint height, IntPtr fn, IntPtr context);
        void BroadcastDeleteFrameGenerator(IntPtr frameGeneratorHandle);
        void BroadcastGenerateFrame(IntPtr frameGeneratorHandle);

        void BroadcastAcknowledgeHook(IntPtr gameHandle);
        /// <summary>
        /// alignment is a plain int; no managed enum limits its values.
        /// </summary>
        void BroadcastSetOverlayAlignment(IntPtr gameHandle, int alignment);
    }
}
