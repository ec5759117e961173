using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using solrarel;
using Solrarel.Configuration;
using Solrarel.Interop;
using Solrarel.UIDependencies;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// J20/J21: the camera and microphone chosen in Settings, against the broadcast library
    /// stand-in, with no UI (UIApp.Current is null, so device events are skipped).
    /// </summary>
    public class CaptureDeviceTests : IDisposable
    {
        public CaptureDeviceTests()
        {
            // The stand-in's devices, named by the test.
            Environment.SetEnvironmentVariable("SOLRAREL_STUB_CAMERAS", "Test Camera A;Test Camera B");
            Environment.SetEnvironmentVariable("SOLRAREL_STUB_MICROPHONES", "Test Microphone A;Test Microphone B");
            LucioConfig.Init(new LucioConfigProvider());
            BroadcastLib.Init(new SolrarelBroadcastLib());
            UIApp.Init(() => null, () => "1.2.0.0", () => null, () => true, null, null);
        }

        /// <summary>
        /// The devices stay held: releasing the last owner runs Camera.Shutdown, whose
        /// Dispatcher.Invoke(Action) Mono's WindowsBase lacks, so that step is Windows-only.
        /// </summary>
        public void Dispose()
        {
            LucioConfig.Persistent.CameraName = null;
            LucioConfig.Persistent.MicrophoneName = null;
            LucioConfig.Save();
            BroadcastLib.Close();
            LucioConfig.Close();
            Environment.SetEnvironmentVariable("SOLRAREL_STUB_CAMERAS", null);
            Environment.SetEnvironmentVariable("SOLRAREL_STUB_MICROPHONES", null);
        }

        [Fact]
        public void ChooseCameraAndMicrophone()
        {
            // With nothing saved: no camera, and the library's default microphone.
            LucioConfig.Persistent.CameraName = null;
            LucioConfig.Persistent.MicrophoneName = null;
            AudioVisualDevices.Initialize();
            Assert.True(AudioVisualDevices.IsNoCameraSelected);
            Assert.Equal(BroadcastLib.BroadcastDefaultMicrophoneId(), AudioVisualDevices.SelectedMicrophoneName);
            Assert.True(AudioVisualDevices.IsSelectedMicValid());

            List<string> cameras = null, microphones = null;
            AudioVisualDevices.AudioVisualDevicesRefreshHandler refreshed = (c, m) => { cameras = c; microphones = m; };
            AudioVisualDevices.AudioVisualDevicesDidRefresh += refreshed;
            try
            {
                AudioVisualDevices.RefreshDevices();
            }
            finally
            {
                AudioVisualDevices.AudioVisualDevicesDidRefresh -= refreshed;
            }
            Assert.Equal(new[] { AudioVisualDevices.NoCameraSelected }.Concat(BroadcastLib.GetVideoCaptureDeviceNames()), cameras);
            Assert.Equal(BroadcastLib.GetAudioCaptureDeviceNames(), microphones);

            // Chosen in Settings, as SettingsPanel's combo items do; not the default microphone.
            string camera = cameras.Last(), microphone = microphones.Last();
            AudioVisualDevices.SelectedCameraName = camera;
            LucioConfig.Persistent.CameraName = camera;
            AudioVisualDevices.SelectedMicrophoneName = microphone;
            LucioConfig.Persistent.MicrophoneName = microphone;
            LucioConfig.Save();

            // The next start reads the saved choice back.
            AudioVisualDevices.SelectedCameraName = AudioVisualDevices.NoCameraSelected;
            LucioConfig.Init(new LucioConfigProvider());
            AudioVisualDevices.Initialize();
            Assert.Equal(camera, AudioVisualDevices.SelectedCameraName);
            Assert.Equal(microphone, AudioVisualDevices.SelectedMicrophoneName);
            Assert.True(AudioVisualDevices.IsSelectedMicValid());

            // A microphone that is no longer plugged in is not valid, nor is none.
            AudioVisualDevices.SelectedMicrophoneName = "Unplugged " + Guid.NewGuid();
            AudioVisualDevices.RefreshDevices();
            Assert.False(AudioVisualDevices.IsSelectedMicValid());
            AudioVisualDevices.SelectedMicrophoneName = AudioVisualDevices.NoMicrophoneSelected;
            Assert.False(AudioVisualDevices.IsSelectedMicValid());
            AudioVisualDevices.SelectedMicrophoneName = microphone;

            // A broadcast and a preview both hold the devices.
            object broadcast = new object(), preview = new object();
            AudioVisualDevices.ActivateCaptureDevices(broadcast, softwareChangeOnly: true);
            Camera active = AudioVisualDevices.ActiveCamera;
            Assert.Equal(camera, active.Name);
            Assert.False(CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse);
            Assert.Equal(microphone, AudioVisualDevices.ActiveMicrophone.Name);
            AudioVisualDevices.ActivateCaptureDevices(preview, softwareChangeOnly: true);
            Assert.Same(active, AudioVisualDevices.ActiveCamera);

            AudioVisualDevices.DeactivateCaptureDevices(broadcast);
            Assert.Same(active, AudioVisualDevices.ActiveCamera);
            using (var frame = new ManualResetEvent(false))
            {
                BroadcastVideoSink sink = (d, n, f, w, h, t, c) => frame.Set();
                uint id = active.AddSink(sink);
                Assert.True(frame.WaitOne(TimeSpan.FromSeconds(5)));
                active.RemoveSink(id);
                GC.KeepAlive(sink);
            }
        }
    }
}
