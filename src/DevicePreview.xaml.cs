/*
 * Shows a live preview of the active camera and, optionally, a microphone level meter, sized
 * relative to its hosting window. Camera and microphone callbacks copy each buffer into a reusable
 * array, turn it into an image or a peak level, and post the result to a latest-value mailbox. A
 * 60 Hz dispatcher timer drains those mailboxes on the UI thread, updates the image and MicVolume,
 * and rescales the control. If no frame arrives for two seconds, it hides the image and tries to
 * reopen the devices, at most once every five seconds. Loaded attaches handlers and starts the
 * timer, and Unloaded undoes both.
 */
using Solrarel.Diagnostics;
using Solrarel.Interop;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using solrarel.View;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for DevicePreview.xaml
    /// </summary>

    public partial class DevicePreview : UserControl
    {
        static DependencyProperty ShowMicPreviewProperty = DependencyProperty.Register("ShowMicPreview", typeof(bool), typeof(DevicePreview), new PropertyMetadata(false, (sender, property)=> {
            var control = sender as DevicePreview;
            control.ShowMicPreview = (bool)property.NewValue;
        }));
        [DefaultValue(false)]
        public bool ShowMicPreview
        {
            get { return (bool)GetValue(ShowMicPreviewProperty); }
            set { SetValue(ShowMicPreviewProperty, value); }
        }

        static DependencyProperty MicVolumeProperty = DependencyProperty.Register("MicVolume", typeof(float), typeof(DevicePreview), new PropertyMetadata(0.0f, (sender, property) => {
            var control = sender as DevicePreview;
            control.MicVolume = (float)property.NewValue;
        }));
        [DefaultValue(0.0f)]
        public float MicVolume
        {
            get { return (float)GetValue(MicVolumeProperty); }
            set { SetValue(MicVolumeProperty, value); }
        }

        static DependencyProperty ResizeRatioProperty = DependencyProperty.Register("ResizeRatio", typeof(double), typeof(DevicePreview), new PropertyMetadata(1.0, (sender, property) => {
            var control = sender as DevicePreview;
            control.ResizeRatio = (double)property.NewValue;
        }));
        [DefaultValue(1.0)]
        public double ResizeRatio
        {
            get { return (double)GetValue(ResizeRatioProperty); }
            set { SetValue(ResizeRatioProperty, value); }
        }

        /// <summary>
        /// The current camera and microphone; each is null whenever no sink is registered on it.
        /// </summary>
        Camera camera;
        Microphone mic;
        /// <summary>
        /// Each handler is built once in the constructor, so the same delegate instance is used to
        /// subscribe and unsubscribe and stays referenced for the control's lifetime.
        /// </summary>
        Camera.CameraEventDelegate cameraActivatedHandler;
        Camera.CameraEventDelegate cameraWillShutdownHandler;
        Microphone.MicrophoneEventDelegate micActivatedHandler;
        Microphone.MicrophoneEventDelegate micWillShutdownHandler;
        BroadcastVideoSink broadcastVideoSink;
        BroadcastAudioSink broadcastAudioSink;
        /// <summary>
        /// Sink IDs returned when a sink is added; they are reset to 0 after the sink is removed.
        /// </summary>
        UInt32 videoSinkID = 0;
        UInt32 audioSinkID = 0;
        /// <summary>
        /// Reused copy targets for incoming video bytes and audio samples, so a new array is not
        /// allocated per callback.
        /// </summary>
        NoGCBuffer<byte> videoSinkBuffer;
        NoGCBuffer<float> audioFloatSinkBuffer;
        /// <summary>
        /// Single-slot mailboxes between the device callbacks and the render timer; only the most
        /// recent value survives.
        /// </summary>
        SinkManager<ImageSource> videoSink;
        SinkManager<float?> audioSink;
        DispatcherTimer renderTimer;
        EventHandler renderHandler;
        /// <summary>
        /// Times of the last shown frame and the last mic-level update, used by the timer to decide
        /// when to act.
        /// </summary>
        DateTime lastFrameTime;
        DateTime lastMicTime;
        Window ownerWindow;

        /// <summary>
        /// Copies size bytes from src to dest through the Win32 RtlMoveMemory routine, which allows
        /// the regions to overlap.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static internal extern void MoveMemory(IntPtr dest, IntPtr src, int size);

        public DevicePreview()
        {
            InitializeComponent();
            DataContext = this;

            cameraActivatedHandler = Camera_CameraDidActivate;
            cameraWillShutdownHandler = Camera_CameraWillShutdown;
            micActivatedHandler = Microphone_MicrophoneDidActivate;
            micWillShutdownHandler = Microphone_MicrophoneWillShutdown;
            broadcastVideoSink = BroadcastDll_BroadcastVideoSink;
            broadcastAudioSink = BroadcastDll_BroadcastAudioSink;
            renderHandler = RenderTimer_Tick;
            videoSinkBuffer = new NoGCBuffer<byte>();
            audioFloatSinkBuffer = new NoGCBuffer<float>();
            videoSink = new SinkManager<ImageSource>();
            audioSink = new SinkManager<float?>();
            // The interval is 1000/60 ms, so the timer runs about 60 times a second on the
            // application dispatcher.
            renderTimer = new DispatcherTimer(DispatcherPriority.Normal,UIApp.Current.Dispatcher);
            renderTimer.Interval = TimeSpan.FromMilliseconds(16.666666666666666666666666666667);
            // Tick zero makes the first timer tick see a huge gap since the last frame, so the
            // no-video path runs at once if nothing has arrived.
            lastFrameTime = new DateTime(0, DateTimeKind.Utc);
            lastMicTime = new DateTime(0, DateTimeKind.Utc);
            // MinValue lets the first reactivation attempt pass its throttle check.
            nextTryAV = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);

            // Start in the no-video state until the first frame is rendered.
            HidePreviewImage();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens the devices before subscribing to global activation, so the current camera is
            // attached straight away.
            TryAudioVisualReactivation();
            Camera.CameraDidActivate += cameraActivatedHandler;
            // Mic activation is only followed when the level meter is wanted.
            if (ShowMicPreview)
                Microphone.MicrophoneDidActivate += micActivatedHandler;

            // Cached for ApplyScale, which reads the window's size on every tick.
            this.ownerWindow = GetParentWindow() as Window;
            renderTimer.Tick += renderHandler;
            renderTimer.Start();
        }

        /// <summary>
        /// Climbs VisualTreeHelper parents until one is null and returns that root; the caller's
        /// cast yields null if the root is not a Window.
        /// </summary>
        private DependencyObject GetParentWindow()
        {
            // walk the tree
            DependencyObject current = this;
            while (true)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(current);
                if (parent == null)
                {
                    break;
                }
                current = parent;
            }

            return current;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Teardown mirrors Loaded: devices are released, the timer stops, and sinks and event
            // handlers are detached.
            AudioVisualDevices.DeactivateCaptureDevices(this);

            renderTimer.Stop();
            renderTimer.Tick -= renderHandler;

            OnCameraWillShutdown();
            Camera.CameraDidActivate -= cameraActivatedHandler;

            if (ShowMicPreview)
            {
                OnMicrophoneWillShutdown();
                Microphone.MicrophoneDidActivate -= micActivatedHandler;
            }

            // Clears both camera-in-use flags, which HidePreviewImage may have set, so nothing
            // stays flagged after the preview closes.
            CameraAlreadyInUseByOtherApps.Instance.IsCameraInUseUIOverride = false;
            UICameraAlreadyInUseByOtherApps.Instance.IsCameraInUse = false;
        }

        /// <summary>
        /// Any previous camera is released first, so at most one video sink is registered at a
        /// time.
        /// </summary>
        private void Camera_CameraDidActivate(Camera camera)
        {
            OnCameraWillShutdown();
            this.camera = camera;
            this.camera.CameraWillShutdown += cameraWillShutdownHandler;

            videoSinkID = this.camera.AddWPFSink(broadcastVideoSink); 
        }

        private void Camera_CameraWillShutdown(Camera camera)
        {
            OnCameraWillShutdown();
        }

        /// <summary>
        /// Removes the sink and unsubscribes; the null check makes repeated calls harmless, so both
        /// shutdown and reactivation paths can call it freely.
        /// </summary>
        private void OnCameraWillShutdown()
        {
            if (camera != null)
            {
                camera.RemoveSink(videoSinkID);
                videoSinkID = 0;
                camera.CameraWillShutdown -= cameraWillShutdownHandler;
                camera = null;
            }
        }

        /// <summary>
        /// Same pattern as the camera: detach the old microphone, then attach the new one and keep
        /// its sink ID.
        /// </summary>
        private void Microphone_MicrophoneDidActivate(Microphone microphone)
        {
            OnMicrophoneWillShutdown();
            this.mic = microphone;
            this.mic.MicrophoneWillShutdown += micWillShutdownHandler;
            audioSinkID = mic.AddSink(broadcastAudioSink);
        }

        private void Microphone_MicrophoneWillShutdown(Microphone microphone)
        {
            OnMicrophoneWillShutdown();
        }

        private void OnMicrophoneWillShutdown()
        {
            if (mic != null)
            {
                mic.RemoveSink(audioSinkID);
                audioSinkID = 0;
                mic.MicrophoneWillShutdown -= micWillShutdownHandler;
                mic = null;
            }
        }

        /// <summary>
        /// Video callback: copies byteCount bytes, builds a BitmapSource with the given size and
        /// format, and posts it for the render timer.
        /// </summary>
        private void BroadcastDll_BroadcastVideoSink(IntPtr data, uint byteCount, 
            uint format, uint width, uint height, ulong timestamp, IntPtr context)
        {
            videoSinkBuffer.FillWith(data, (int)byteCount);
            BitmapSource updatedVideo = ImageUtilities.CreateBitmapSource(
                videoSinkBuffer.Value, videoSinkBuffer.Length, (int)width, (int)height, (SolrarelVideoFormat)format);
            videoSink.WriteNew(updatedVideo);
        }

        /// <summary>
        /// Audio callback: only IEEE float data is measured; other formats are logged and produce
        /// no level.
        /// </summary>
        private void BroadcastDll_BroadcastAudioSink(IntPtr data, uint byteCount, 
            uint format, uint channels, uint channelMask, uint blockAlignment, uint samplesPerSecond, uint bitsPerSample, ulong timestamp, 
            IntPtr context)
        {
            SolrarelAudioFormat formatType = (SolrarelAudioFormat)format;
            if (formatType == SolrarelAudioFormat.IEEE_FLOAT)
            {
                audioFloatSinkBuffer.FillWith(data, (int)byteCount);
                float peakLevel = 0.0f;
                // Peak absolute sample value, stopping early once full scale is reached. For
                // samples -0.3, 0.7 and 1.4 the peak becomes 1.4 and is clamped to 1.0. An empty
                // buffer gives 0.
                for (int i = 0; i < audioFloatSinkBuffer.Length; i++)
                {
                    peakLevel = Math.Max(peakLevel, Math.Abs(audioFloatSinkBuffer.Value[i]));

                    if(peakLevel >= 1.0f)
                    {
                        break;
                    }
                }

                peakLevel = Math.Min(peakLevel, 1.0f);
                audioSink.WriteNew(peakLevel);
            }
            else if (formatType == SolrarelAudioFormat.PCM_INTEGER16)
            {
                Log.Error("Audio preview: Skipping PCM");
            }
            else
            {
                Log.Error("Audio preview: Format unsupported");
            }
        }

        /// <summary>
        /// Runs on the UI thread and consumes whatever the device callbacks posted since the last
        /// tick.
        /// </summary>
        private void RenderTimer_Tick(object sender, EventArgs e)
        {
            DateTime currentTime = DateTime.UtcNow;
            ImageSource newVideo = videoSink.GetNew();
            // Null means no new frame since the last tick, not a lost camera; only a two-second
            // gap counts as lost video.
            if (newVideo == null)
            {
                if ((currentTime - lastFrameTime).TotalSeconds >= 2)
                {
                    HidePreviewImage();
                    TryAudioVisualReactivation();
                }
            }
            else
            {
                previewImage.Source = newVideo;
                lastFrameTime = currentTime;
                ShowPreviewImage();
            }

            // Limits meter updates to once per 80 ms, about 12 times a second. With no new level,
            // GetNew returns null and the meter drops to 0.
            if ((currentTime - lastMicTime).TotalMilliseconds >= 80)
            {
                lastMicTime = currentTime;
                MicVolume = audioSink.GetNew() ?? 0.0f;
            }

            this.ApplyScale();
        }

        /// <summary>
        /// Earliest UTC time at which TryAudioVisualReactivation may act again.
        /// </summary>
        DateTime nextTryAV;
        /// <summary>
        /// Reopens the capture devices and reattaches or detaches the camera and microphone to
        /// match what is now active. Calls within five seconds of the last attempt do nothing, so a
        /// missing camera does not cause a restart on every tick.
        /// </summary>
        private void TryAudioVisualReactivation()
        {
            DateTime now = DateTime.UtcNow;
            if (now > nextTryAV)
            {
                nextTryAV = now.AddSeconds(5);

                AudioVisualDevices.DeactivateCaptureDevices(this);
                AudioVisualDevices.ActivateCaptureDevices(this,false,false);

                if (AudioVisualDevices.ActiveCamera == null)
                    OnCameraWillShutdown();
                else
                    Camera_CameraDidActivate(AudioVisualDevices.ActiveCamera);

                if (AudioVisualDevices.ActiveMicrophone == null)
                    OnMicrophoneWillShutdown();
                else
                    Microphone_MicrophoneDidActivate(AudioVisualDevices.ActiveMicrophone);
            }
        }

        /// <summary>
        /// Grows the control by the window's size beyond its minimum, scaled by ResizeRatio, using
        /// the smaller of the two extra amounts for both dimensions. Example: an 800x600 window
        /// with 400x300 minimums and ratio 1 leaves 400 and 300, so 300 is added to this control's
        /// minimum width and height. If the amounts are equal or not positive, the size is left
        /// unchanged.
        /// </summary>
        private void ApplyScale()
        {
            //get parent window min width height
            double parentMinWidth = GetDoubleValueOrDefault(ownerWindow.MinWidth, 0);
            //get parent window actual width, less its min width
            double parentWindowWidth = GetDoubleValueOrDefault(ownerWindow.ActualWidth, GetDoubleValueOrDefault(ownerWindow.Width, 0)) - parentMinWidth;
            //min width of this control
            double thisMinWidth = GetDoubleValueOrDefault(this.MinWidth, 0);
            //same as above but for height
            double parentMinHeight = GetDoubleValueOrDefault(ownerWindow.MinHeight, 0);
            double parentWindowHeight = GetDoubleValueOrDefault(ownerWindow.ActualHeight, GetDoubleValueOrDefault(ownerWindow.Height, 0)) - parentMinHeight;
            double thisMinHeight = GetDoubleValueOrDefault(this.MinHeight, 0);

            double availableWindowWidth = parentWindowWidth * ResizeRatio;
            double availableWindowHeight = parentWindowHeight * ResizeRatio;
            if (availableWindowWidth > 0 && availableWindowWidth < availableWindowHeight)
            {
                this.Width = thisMinWidth + availableWindowWidth;
                this.Height = thisMinHeight + availableWindowWidth;
            }

            if (availableWindowHeight > 0 && availableWindowHeight < availableWindowWidth)
            {
                this.Width = thisMinWidth + availableWindowHeight;
                this.Height = thisMinHeight + availableWindowHeight;
            }
        }

        /// <summary>
        /// Returns defaultValue for NaN or infinite input; for example, Width is NaN when sizing is
        /// automatic, so the caller falls back to another value.
        /// </summary>
        private double GetDoubleValueOrDefault(double value, double defaultValue)
        {
            if (!double.IsNaN(value) && !double.IsInfinity(value))
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Clears the image and shows one of two messages. With no camera selected it shows the
        /// no-camera text and clears the override. Otherwise it shows the error text and sets the
        /// override. Either way the resulting in-use state is copied to the UI-facing singleton.
        /// </summary>
        private void HidePreviewImage()
        {
            previewImage.Source = null;

            if (AudioVisualDevices.IsNoCameraSelected == true)
            {
                CameraAlreadyInUseByOtherApps.Instance.IsCameraInUseUIOverride = false;
                txtNoCameraSelected.Visibility = Visibility.Visible;
                txtPreviewError.Visibility = Visibility.Hidden;
                previewImage.Visibility = Visibility.Hidden;
            }
            else
            {
                CameraAlreadyInUseByOtherApps.Instance.IsCameraInUseUIOverride = true;
                txtNoCameraSelected.Visibility = Visibility.Hidden;
                txtPreviewError.Visibility = Visibility.Visible;
                previewImage.Visibility = Visibility.Hidden;
            }

            UICameraAlreadyInUseByOtherApps.Instance.IsCameraInUse = CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse;
        }

        private void ShowPreviewImage()
        {
            CameraAlreadyInUseByOtherApps.Instance.IsCameraInUseUIOverride = false;
            UICameraAlreadyInUseByOtherApps.Instance.IsCameraInUse = false;

            txtNoCameraSelected.Visibility = Visibility.Hidden;
            txtPreviewError.Visibility = Visibility.Hidden;
            previewImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Holds the latest written value plus a write counter. GetNew returns it once per write
        /// and returns default(T) until the next write, so repeated writes between reads keep only
        /// the last value.
        /// </summary>
        private class SinkManager<T>
        {
            long lastRead, lastWritten;
            T data;

            public SinkManager()
            {
                lastRead = 0;
                lastWritten = 0;
                data = default(T);
            }

            public void WriteNew(T newData)
            {
                data = newData;
                lastWritten += 1;
            }

            public T GetNew()
            {
                long currentlyWritten = lastWritten;
                if (lastRead == currentlyWritten)
                    return default(T);
                lastRead = currentlyWritten;
                return data;
            }
        }

        /// <summary>
        /// Growable array for copying native data; it grows only when a larger payload arrives and
        /// never shrinks.
        /// </summary>
        private class NoGCBuffer<T>
            where T : struct
        {
            T[] value;
            /// <summary>
            /// May be longer than the current payload, so readers must use Length, not
            /// Value.Length.
            /// </summary>
            public T[] Value { get { return value; } }

            int length;
            public int Length { get { return length; } }

            int elementSize;

            public NoGCBuffer()
            {
                value = new T[0];
                elementSize = Marshal.SizeOf<T>();
            }

            /// <summary>
            /// Length is dataLength divided by the element size, rounded down; 4096 bytes of floats
            /// gives 1024 elements.
            /// </summary>
            public void FillWith(IntPtr data, int dataLength)
            {
                var tmpLen = dataLength / elementSize;
                if (value.Length < tmpLen)
                    value = new T[tmpLen];

                // The array is pinned while raw memory is copied into it, so the garbage collector
                // cannot move it during the copy.
                GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
                try
                {
                    MoveMemory(handle.AddrOfPinnedObject(), data, dataLength);
                }
                finally
                {
                    handle.Free();
                }
                length = tmpLen;
            }
        }
    }
}
