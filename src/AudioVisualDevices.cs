using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Solrarel.Configuration;
using Solrarel.Interop;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// The capture devices: the camera and microphone names known to the broadcast library, the
    /// selected ones, and the active Camera and Microphone, kept open while any owner holds them.
    /// </summary>
    public static class AudioVisualDevices
    {
        public delegate void AudioVisualDevicesRefreshHandler(List<string> cameras, List<string> microphones);

        public static event AudioVisualDevicesRefreshHandler AudioVisualDevicesWillRefresh;
        public static event AudioVisualDevicesRefreshHandler AudioVisualDevicesDidRefresh;

        public static string NoCameraSelected { get; } = "No Camera";
        public static string NoMicrophoneSelected { get; } = "No Microphone";

        public static Resolution HighResolution { get; } = new Resolution { Width = 1280, Height = 720 };
        public static Resolution LowResolution { get; } = new Resolution { Width = 640, Height = 360 };

        /// <summary>
        /// The size used for the next camera activation.
        /// </summary>
        public static Resolution DesiredResolution { get; set; } = LowResolution;

        public static Camera ActiveCamera { get; private set; }
        public static Microphone ActiveMicrophone { get; private set; }

        static readonly object _lock = new object();
        static readonly HashSet<object> _owners = new HashSet<object>();
        static List<string> _microphones = new List<string>();
        static string _selectedCameraName = NoCameraSelected;
        static string _selectedMicrophoneName = NoMicrophoneSelected;

        /// <summary>
        /// Choosing another camera while devices are held switches the active camera to it.
        /// </summary>
        public static string SelectedCameraName
        {
            get { return _selectedCameraName; }
            set
            {
                _selectedCameraName = value;
                if (_IsHeld() && ActiveCamera?.Name != value)
                {
                    _ActivateCamera(false);
                }
            }
        }

        public static string SelectedMicrophoneName
        {
            get { return _selectedMicrophoneName; }
            set
            {
                _selectedMicrophoneName = value;
                if (_IsHeld() && ActiveMicrophone?.Name != value)
                {
                    _ActivateMicrophone();
                }
            }
        }

        public static bool IsNoCameraSelected => string.IsNullOrEmpty(SelectedCameraName) || SelectedCameraName == NoCameraSelected;

        /// <summary>
        /// The selected microphone is valid when it is a real name found by the last refresh.
        /// </summary>
        public static bool IsSelectedMicValid()
        {
            var name = SelectedMicrophoneName;
            lock (_lock)
            {
                return !string.IsNullOrEmpty(name) && name != NoMicrophoneSelected && _microphones.Contains(name);
            }
        }

        /// <summary>
        /// Restores the choice saved by Settings; without a saved microphone the broadcast library's
        /// default one is taken.
        /// </summary>
        public static void Initialize()
        {
            var camera = LucioConfig.Persistent.CameraName;
            var microphone = LucioConfig.Persistent.MicrophoneName;
            if (string.IsNullOrEmpty(microphone))
            {
                microphone = BroadcastLib.BroadcastDefaultMicrophoneId();
            }

            SelectedCameraName = string.IsNullOrEmpty(camera) ? NoCameraSelected : camera;
            SelectedMicrophoneName = string.IsNullOrEmpty(microphone) ? NoMicrophoneSelected : microphone;
            RefreshDevices();
        }

        public static void Shutdown()
        {
            lock (_lock)
            {
                _owners.Clear();
            }
            _ShutdownDevices();
        }

        /// <summary>
        /// Reads the device names from the broadcast library. The camera list starts with the
        /// no-camera entry so it can be chosen. The events are raised on the UI thread.
        /// </summary>
        public static void RefreshDevices()
        {
            var cameras = new List<string> { NoCameraSelected };
            cameras.AddRange(BroadcastLib.GetVideoCaptureDeviceNames());
            var microphones = BroadcastLib.GetAudioCaptureDeviceNames().ToList();

            _OnUIThread(() => AudioVisualDevicesWillRefresh?.Invoke(cameras, microphones));
            lock (_lock)
            {
                _microphones = microphones;
            }
            _OnUIThread(() => AudioVisualDevicesDidRefresh?.Invoke(cameras, microphones));
        }

        /// <summary>
        /// Adds the owner and makes sure the selected devices are active. With softwareChangeOnly
        /// an active device is reopened only when the selection or the desired size changed;
        /// otherwise both are reopened. waitForFrame lets the camera prove it delivers frames.
        /// </summary>
        public static void ActivateCaptureDevices(object owner, bool softwareChangeOnly = false, bool waitForFrame = true)
        {
            lock (_lock)
            {
                _owners.Add(owner);
            }

            var camera = ActiveCamera;
            if (!softwareChangeOnly || camera == null || camera.Name != SelectedCameraName
                || camera.Width != DesiredResolution.Width || camera.Height != DesiredResolution.Height)
            {
                _ActivateCamera(waitForFrame);
            }

            if (!softwareChangeOnly || ActiveMicrophone == null || ActiveMicrophone.Name != SelectedMicrophoneName)
            {
                _ActivateMicrophone();
            }
        }

        /// <summary>
        /// Removes the owner; the devices are shut down when no owner is left.
        /// </summary>
        public static void DeactivateCaptureDevices(object owner)
        {
            bool lastOwner;
            lock (_lock)
            {
                lastOwner = _owners.Remove(owner) && _owners.Count == 0;
            }
            if (lastOwner)
            {
                _ShutdownDevices();
            }
        }

        /// <summary>
        /// Only the owner list is locked: shutting a device down waits for the UI thread, which
        /// may itself be calling in here.
        /// </summary>
        static bool _IsHeld()
        {
            lock (_lock)
            {
                return _owners.Count > 0;
            }
        }

        static void _ActivateCamera(bool waitForFrame)
        {
            ActiveCamera?.Shutdown();
            ActiveCamera = Camera.Activate(SelectedCameraName, DesiredResolution.Width, DesiredResolution.Height, waitForFrame);
        }

        static void _ActivateMicrophone()
        {
            ActiveMicrophone?.Shutdown();
            ActiveMicrophone = Microphone.Activate(SelectedMicrophoneName);
        }

        static void _ShutdownDevices()
        {
            ActiveCamera?.Shutdown();
            ActiveCamera = null;
            ActiveMicrophone?.Shutdown();
            ActiveMicrophone = null;
        }

        static void _OnUIThread(Action action)
        {
            var dispatcher = UIApp.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(DispatcherPriority.Send, action);
            }
        }
    }
}
