using System;
using System.Threading;
using System.Threading.Tasks;
using Solrarel.Interop;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The rules the callers of the native libraries rest on, through the facades as Program.Main
    /// sets them up over SolrarelBroadcastLib and SolrarelWebRtcLib (the stand-ins in stubs/native).
    /// </summary>
    public class NativeInteropTests : IDisposable
    {
        private readonly IBroadcastLib broadcastLib = BroadcastLib.Init(new SolrarelBroadcastLib());
        private readonly IWebRtcLib webRtcLib = WebRtcLib.Init(new SolrarelWebRtcLib());

        public void Dispose()
        {
            webRtcLib.Dispose();
            broadcastLib.Dispose();
            WebRtcLib.Close();
            BroadcastLib.Close();
        }

        [Fact]
        public void ASinkHandedToNativeCodeIsCalledUntilItsRemovalReturns()
        {
            IntPtr mic = BroadcastLib.BroadcastActivateAudioCaptureDeviceNamed(BroadcastLib.BroadcastDefaultMicrophoneId());
            try
            {
                int calls = 0;
                var called = new ManualResetEventSlim();
                // Nothing but the wrapper holds this lambda, as in Camera.Activate.
                uint id = BroadcastLib.BroadcastAddSinkToAudioCaptureDevice(mic, (data, bytes, format, channels, mask, align, rate, bits, ts, ctx) =>
                {
                    Thread.Sleep(5);
                    Interlocked.Increment(ref calls);
                    called.Set();
                }, IntPtr.Zero);
                Assert.NotEqual(0u, id);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Interlocked.Exchange(ref calls, 0);
                called.Reset();
                Assert.True(called.Wait(TimeSpan.FromSeconds(5)));

                BroadcastLib.BroadcastRemoveSinkFromAudioCaptureDevice(mic, id);
                int atRemoval = Volatile.Read(ref calls);
                Thread.Sleep(100);
                Assert.Equal(atRemoval, Volatile.Read(ref calls));
            }
            finally
            {
                BroadcastLib.BroadcastDeactivateAudioCaptureDevice(mic);
            }
        }

        [Fact]
        public void AMissingCameraIsAnExternalException()
        {
            Assert.Throws<System.Runtime.InteropServices.ExternalException>(() => BroadcastLib.BroadcastActivateVideoCaptureDeviceNamed("No Such Camera", 640, 360));
        }

        [Fact]
        public void PeerConnectionsSurviveASecondDisposeAndEndTheirCandidateTask()
        {
            var source = new WebRtcExternalVideoSource();
            WebRtcPeerConnection connection = new WebRtcPeerConnectionFactory(WebRtcAudioDevice.External).CreatePeerConnection();
            connection.SelectExternalVideoSource(source);

            // As EndStream and then ReyesStreamer.Dispose do.
            connection.Dispose();
            connection.Dispose();
            source.Dispose();
            source.Dispose();

            Assert.True(connection.iceCandidatesTask.Wait(TimeSpan.FromSeconds(1)));
            Assert.Empty(connection.iceCandidatesTask.Result);
        }

        [Fact]
        public void StatsCompleteWhileTheCallingThreadBlocksOnThem()
        {
            WebRtcPeerConnection connection = new WebRtcPeerConnectionFactory(WebRtcAudioDevice.External).CreatePeerConnection();
            try
            {
                // BroadcastManager's metrics timer blocks the UI thread, whose context runs nothing
                // meanwhile, in Task.WaitAll.
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                Task<string> stats = connection.GetStatsJsonAsync();
                Assert.True(Task.WaitAll(new[] { stats }, 1000));
                Assert.StartsWith("[{", stats.Result);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
                connection.Dispose();
            }
        }

        private class BlockedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { }
        }
    }
}
