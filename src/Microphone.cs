/*
 * Wraps an activated native audio capture device. Activate opens the device by name and returns
 * null on a placeholder name or failure. Sinks are added and removed against the handle and return
 * 0 or do nothing once it is zero. Shutdown raises MicrophoneWillShutdown before releasing the
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.UIDependencies;

namespace solrarel
{   
    public class Microphone : Device
    {
        public delegate void MicrophoneEventDelegate(Microphone mic);

        public event MicrophoneEventDelegate MicrophoneWillShutdown;
        public static event MicrophoneEventDelegate MicrophoneDidActivate;
        public static Microphone Activate(string microphoneName)
        {
            // A null name or the no-microphone placeholder returns null without any native call.
            if (microphoneName == null || microphoneName == AudioVisualDevices.NoMicrophoneSelected) return null;
            IntPtr newHandle = IntPtr.Zero;
            try
            {
                newHandle = BroadcastLib.BroadcastActivateAudioCaptureDeviceNamed(microphoneName);
            }
            catch (ExternalException)
            {
                Log.Debug($"{microphoneName} could not be activated");
                return null;
            }
            
            return new Microphone(microphoneName, newHandle);
        }
        /// <summary>
        /// The device id is the name. MicrophoneDidActivate is queued with BeginInvoke, so handlers
        /// run after construction returns, and not at all without a current app.
        /// </summary>
        private Microphone(string name, IntPtr handle) : base(name, name)
        {
            _Handle = handle;
            UIApp.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                MicrophoneDidActivate?.Invoke(this);
            }));
        }
        public override void Shutdown()
        {
            if (_Handle != IntPtr.Zero)
            {
                // Invoke blocks until handlers finish, so they can still use the handle before it
                // is deactivated.
                UIApp.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    MicrophoneWillShutdown?.Invoke(this);
                }));

                BroadcastLib.BroadcastDeactivateAudioCaptureDevice(_Handle);
                _Handle = IntPtr.Zero;
            }
        }

        public uint AddSink(BroadcastAudioSink sink)
        {
            return AddSink(sink, IntPtr.Zero);
        }

        public uint AddSink(BroadcastAudioSink sink, IntPtr context)
        {
            // Zero means no sink was added.
            if (_Handle == IntPtr.Zero) return 0;

            return BroadcastLib.BroadcastAddSinkToAudioCaptureDevice(_Handle, sink, context);
        }

        public uint AddSink(IntPtr sink, IntPtr context)
        {
            if (_Handle == IntPtr.Zero) return 0;

            return BroadcastLib.BroadcastAddSinkToAudioCaptureDevice(_Handle, sink, context);
        }

        public void RemoveSink(uint sinkID)
        {
            if (_Handle == IntPtr.Zero) return;

            BroadcastLib.BroadcastRemoveSinkFromAudioCaptureDevice(_Handle, sinkID);
        }
    }
}
