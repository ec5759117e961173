/*
 * Wraps a native video capture device, opened by name and size through BroadcastLib, as a Device
 * whose frames go to sinks registered by id. Activate is the only way to create one. It returns
 * null when no camera is chosen, when the native open throws, or when no frame arrives in time,
 * and it updates the shared in-use flag in each case. The class raises static and instance events
 * on the UI dispatcher when a camera starts and just before it is shut down. Sink calls check the
 * native handle, which Shutdown clears.
 */
namespace solrarel
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using Solrarel.Diagnostics;
    using Solrarel.Interop;

    public class Camera : Device
    {
        #region constructors
        /// <summary>
        /// With waitForFrame false the camera is returned as soon as the native open succeeds,
        /// without checking that frames flow.
        /// </summary>
        public static Camera Activate(string cameraName, uint w, uint h, bool waitForFrame)
        {
            // Both an empty name and the "no camera" choice end here, and both clear the in-use
            // flag so an earlier failure no longer shows.
            if (string.IsNullOrEmpty(cameraName) || string.Equals(cameraName, AudioVisualDevices.NoCameraSelected))
            {
                CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse = false;
                return null;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = BroadcastLib.BroadcastActivateVideoCaptureDeviceNamed(cameraName, w, h);
                CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse = false;
            }
            catch (ExternalException)
            {
                CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse = true;
                Log.Debug("Could not activate camera '" + cameraName + "'");
                return null;
            }
               
            if(waitForFrame)
            {
                // A throwaway sink signals the event on the first frame, which proves the device
                // delivers data and is not just open.
                using(AutoResetEvent frameReceivedRE = new AutoResetEvent(false)) {
                    var camera = new Camera(cameraName,ptr,w,h);
                    var sinkID = camera.AddSink((data,byteCount,format,width,height,timestamp,context) => {
                        if(frameReceivedRE != null)
                            frameReceivedRE.Set();
                    });

                    // This blocks the calling thread for up to 5 seconds. The probe sink is
                    // removed whatever the outcome, so it never outlives the check.
                    var gotAFrame = frameReceivedRE.WaitOne(timeout: TimeSpan.FromSeconds(5));
                    camera.RemoveSink(sinkID);
                    // A device that opens but sends no frame within the timeout also counts as in
                    // use. The camera is disposed so its handle is not left open.
                    if(!gotAFrame)
                    {
                        CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse = true;
                        camera.Dispose(disposing: true);
                        camera = null;
                    }

                    return camera;
                }
            }
            else
                return new Camera(cameraName,ptr,w,h);
        }
        #endregion

        #region callbacks

        public delegate void CameraEventDelegate(Camera camera);

        public event CameraEventDelegate CameraWillShutdown;

        static public event CameraEventDelegate CameraDidActivate;

        #endregion

        #region properties

        public UInt32 Width { get; private set; }
        public UInt32 Height { get; private set; }
        #endregion

        #region private constructor

        /// <summary>
        /// CameraDidActivate is queued with BeginInvoke rather than raised inline, so it runs on
        /// the UI thread after construction and after Activate returns. Nothing is raised when
        /// there is no current UI app.
        /// </summary>
        private Camera(string name, IntPtr ptr, UInt32 width, UInt32 height) : base(name,name)
        {
            _Handle = ptr;
            this.Width = width;
            this.Height = height;
            Solrarel.UIDependencies.UIApp.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                CameraDidActivate?.Invoke(this);
            }));
        }
        #endregion

        #region device overrides

        /// <summary>
        /// Subscribers to CameraWillShutdown run synchronously on the UI thread while the handle is
        /// still valid, so they can remove their sinks before deactivation. Zeroing the handle
        /// makes a second Shutdown a no-op.
        /// </summary>
        public override void Shutdown()
        {
            if(_Handle != IntPtr.Zero)
            {
                Solrarel.UIDependencies.UIApp.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    CameraWillShutdown?.Invoke(this);
                }));

                BroadcastLib.BroadcastDeactivateVideoCaptureDevice(_Handle);
                _Handle = IntPtr.Zero;
            }
        }

        #endregion

        #region public methods

        public UInt32 AddSink(BroadcastVideoSink sink)
        {
            return AddSink(sink, IntPtr.Zero); 
        }

        public UInt32 AddWPFSink(BroadcastVideoSink sink)
        {
            return BroadcastLib.BroadcastAddWPFSinkToVideoCaptureDevice(_Handle, sink, IntPtr.Zero);
        }

        /// <summary>
        /// After shutdown this returns 0 and adds nothing, so 0 serves as the "no sink" id.
        /// </summary>
        public UInt32 AddSink(IntPtr sink, IntPtr context)
        {
            if(_Handle == IntPtr.Zero)
                return 0;
            return BroadcastLib.BroadcastAddSinkToVideoCaptureDevice(_Handle, sink, context);
        }

        public UInt32 AddSink(BroadcastVideoSink sink, IntPtr context)
        {
            if(_Handle == IntPtr.Zero)
                return 0;

            return BroadcastLib.BroadcastAddSinkToVideoCaptureDevice(_Handle,sink,context);
        }

        /// <summary>
        /// After shutdown this does nothing, so removing a sink late is harmless.
        /// </summary>
        public void RemoveSink(UInt32 sinkID)
        {
            if(_Handle == IntPtr.Zero)
                return;

            BroadcastLib.BroadcastRemoveSinkFromVideoCaptureDevice(_Handle,sinkID);
        }
        #endregion
    }
}
