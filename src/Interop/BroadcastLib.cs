using System;
using System.Collections.Generic;
using Solrarel.Diagnostics;

namespace Solrarel.Interop
{
    /// <summary>
    /// Static facade over one IBroadcastLib; every call fails with InvalidOperationException until Init
    /// has been called, and again after Close.
    /// </summary>
    public static class BroadcastLib
    {
        private static IBroadcastLib lib = null;

        /// <summary>
        /// Stores the IBroadcastLib that every call is forwarded to.
        /// </summary>
        /// <returns>Reference to the passed in IBroadcastLib instance</returns>
        public static IBroadcastLib Init(IBroadcastLib lib)
        {
            BroadcastLib.lib = lib;
            return BroadcastLib.lib;
        }

        /// <summary>
        /// Clears out the reference to the IBroadcastLib passed in to Init.
        /// </summary>
        public static void Close()
        {
            BroadcastLib.lib = null;
        }

        private static IBroadcastLib CheckInst()
        {
            if (BroadcastLib.lib == null)
            {
                throw new InvalidOperationException("BroadcastLib has not been initialized");
            }
            return BroadcastLib.lib;
        }

        public static void EstablishLoggingMailSlots()
        {
            CheckInst().EstablishLoggingMailSlots();
        }

        public static void TerminateLoggingMailSlots()
        {
            CheckInst().TerminateLoggingMailSlots();
        }

        public static IntPtr BroadcastGetWebrtcLogSink()
        {
            return CheckInst().BroadcastGetWebrtcLogSink();
        }

        public static void BroadcastLogMessage(LogSeverity severity, string message, string sourceFile, int sourceFileLineNumber)
        {
            CheckInst().BroadcastLogMessage(severity, message, sourceFile, sourceFileLineNumber);
        }

        public static void BroadcastAddOutputDebugLogSink(LogSeverity minSeverity)
        {
            CheckInst().BroadcastAddOutputDebugLogSink(minSeverity);
        }

        public static void BroadcastAddFileLogSink(LogSeverity minSeverity, string fileName, LogSeverity flushSeverity)
        {
            CheckInst().BroadcastAddFileLogSink(minSeverity, fileName, flushSeverity);
        }

        public static void BroadcastRotateLogFile(string rotatedLogFileName)
        {
            CheckInst().BroadcastRotateLogFile(rotatedLogFileName);
        }

        public static IntPtr BroadcastInjectTarget(uint processID, uint threadID)
        {
            return CheckInst().BroadcastInjectTarget(processID, threadID);
        }

        public static void BroadcastDestroyGame(IntPtr handle)
        {
            CheckInst().BroadcastDestroyGame(handle);
        }

        public static bool BroadcastWaitForProcessHook(uint processID, uint timeoutMilliseconds)
        {
            return CheckInst().BroadcastWaitForProcessHook(processID, timeoutMilliseconds);
        }

        public static bool BroadcastShouldUpdateOverlay(IntPtr handle)
        {
            return CheckInst().BroadcastShouldUpdateOverlay(handle);
        }

        public static void BroadcastOverlayReady(IntPtr handle)
        {
            CheckInst().BroadcastOverlayReady(handle);
        }

        public static void BroadcastReadyToStream(IntPtr handle)
        {
            CheckInst().BroadcastReadyToStream(handle);
        }

        public static void BroadcastOnline(IntPtr handle)
        {
            CheckInst().BroadcastOnline(handle);
        }

        public static void BroadcastOffline(IntPtr handle)
        {
            CheckInst().BroadcastOffline(handle);
        }

        public static void BroadcastWarning(IntPtr handle)
        {
            CheckInst().BroadcastWarning(handle);
        }

        public static string BroadcastDefaultMicrophoneId()
        {
            return CheckInst().BroadcastDefaultMicrophoneId();
        }

        public static IEnumerable<string> GetVideoCaptureDeviceNames()
        {
            return CheckInst().GetVideoCaptureDeviceNames();
        }

        public static IEnumerable<string> GetAudioCaptureDeviceNames()
        {
            return CheckInst().GetAudioCaptureDeviceNames();
        }

        public static IntPtr BroadcastActivateVideoCaptureDeviceNamed(string name, uint width, uint height)
        {
            return CheckInst().BroadcastActivateVideoCaptureDeviceNamed(name, width, height);
        }

        public static void BroadcastDeactivateVideoCaptureDevice(IntPtr cameraHandle)
        {
            CheckInst().BroadcastDeactivateVideoCaptureDevice(cameraHandle);
        }

        public static uint BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context)
        {
            return CheckInst().BroadcastAddSinkToVideoCaptureDevice(cameraHandle, sink, context);
        }

        public static uint BroadcastAddWPFSinkToVideoCaptureDevice(IntPtr cameraHandle, BroadcastVideoSink sink, IntPtr context)
        {
            return CheckInst().BroadcastAddWPFSinkToVideoCaptureDevice(cameraHandle, sink, context);
        }

        public static uint BroadcastAddSinkToVideoCaptureDevice(IntPtr cameraHandle, IntPtr sink, IntPtr context)
        {
            return CheckInst().BroadcastAddSinkToVideoCaptureDevice(cameraHandle, sink, context);
        }

        public static void BroadcastRemoveSinkFromVideoCaptureDevice(IntPtr cameraHandle, uint sinkID)
        {
            CheckInst().BroadcastRemoveSinkFromVideoCaptureDevice(cameraHandle, sinkID);
        }

        public static IntPtr BroadcastActivateAudioCaptureDeviceNamed(string name)
        {
            return CheckInst().BroadcastActivateAudioCaptureDeviceNamed(name);
        }

        public static void BroadcastDeactivateAudioCaptureDevice(IntPtr audioHandle)
        {
            CheckInst().BroadcastDeactivateAudioCaptureDevice(audioHandle);
        }

        public static uint BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, BroadcastAudioSink sink, IntPtr context)
        {
            return CheckInst().BroadcastAddSinkToAudioCaptureDevice(audioHandle, sink, context);
        }

        public static uint BroadcastAddSinkToAudioCaptureDevice(IntPtr audioHandle, IntPtr sink, IntPtr context)
        {
            return CheckInst().BroadcastAddSinkToAudioCaptureDevice(audioHandle, sink, context);
        }

        public static void BroadcastRemoveSinkFromAudioCaptureDevice(IntPtr audioHandle, uint sinkID)
        {
            CheckInst().BroadcastRemoveSinkFromAudioCaptureDevice(audioHandle, sinkID);
        }

        public static IntPtr BroadcastActivateDesktopAudioCapture()
        {
            return CheckInst().BroadcastActivateDesktopAudioCapture();
        }

        public static void BroadcastDeactivateDesktopAudioCapture(IntPtr audioHandle)
        {
            CheckInst().BroadcastDeactivateDesktopAudioCapture(audioHandle);
        }

        public static uint BroadcastAddSinkToDesktopAudioCapture(IntPtr audioHandle, IntPtr sink, IntPtr context)
        {
            return CheckInst().BroadcastAddSinkToDesktopAudioCapture(audioHandle, sink, context);
        }

        public static void BroadcastRemoveSinkFromDesktopAudioCapture(IntPtr audioHandle, uint sinkID)
        {
            CheckInst().BroadcastRemoveSinkFromDesktopAudioCapture(audioHandle, sinkID);
        }

        public static void BroadcastGameStartCapture(IntPtr gameHandle)
        {
            CheckInst().BroadcastGameStartCapture(gameHandle);
        }

        public static void BroadcastGameStopCapture(IntPtr gameHandle)
        {
            CheckInst().BroadcastGameStopCapture(gameHandle);
        }

        public static uint BroadcastGameAddVideoSink(IntPtr gameHandle, BroadcastVideoSink sink, IntPtr context)
        {
            return CheckInst().BroadcastGameAddVideoSink(gameHandle, sink, context);
        }

        public static uint BroadcastGameAddVideoSink(IntPtr gameHandle, IntPtr sink, IntPtr context)
        {
            return CheckInst().BroadcastGameAddVideoSink(gameHandle, sink, context);
        }

        public static void BroadcastGameRemoveVideoSink(IntPtr gameHandle, uint sinkID)
        {
            CheckInst().BroadcastGameRemoveVideoSink(gameHandle, sinkID);
        }

        public static IntPtr BroadcastNewFrameGenerator(uint width, uint height, IntPtr fn, IntPtr context)
        {
            return CheckInst().BroadcastNewFrameGenerator(width, height, fn, context);
        }

        public static void BroadcastDeleteFrameGenerator(IntPtr frameGeneratorHandle)
        {
            CheckInst().BroadcastDeleteFrameGenerator(frameGeneratorHandle);
        }

        public static void BroadcastGenerateFrame(IntPtr frameGeneratorHandle)
        {
            CheckInst().BroadcastGenerateFrame(frameGeneratorHandle);
        }

        public static void BroadcastAcknowledgeHook(IntPtr gameHandle)
        {
            CheckInst().BroadcastAcknowledgeHook(gameHandle);
        }

        public static void BroadcastSetOverlayAlignment(IntPtr gameHandle, int alignment)
        {
            CheckInst().BroadcastSetOverlayAlignment(gameHandle, alignment);
        }
    }
}
