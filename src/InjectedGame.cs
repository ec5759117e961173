/*
 * Wraps a game process and its native broadcast handle. The handle is assigned through the public
 * Handle setter, and most calls do nothing while it is zero. Every public method locks on the
 * instance. StartCapture creates a named event keyed by the process id, plus a timer that signals
 * it every four seconds, for as long as capture runs. StopCapture and Quit tear that heartbeat
 * down through _StopHeartbeat. Quit also stops the event manager and destroys the native game.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Net.RestApi;
using Solrarel.UIDependencies;

namespace solrarel
{
    public class InjectedGame : MediaSource
    {
        internal bool Hooked { get; set; } = false;
        internal Solrarel.Net.RestApi.GameDetails SupportedGame { get; set; }
        internal int ThreadID { get; set; }
        internal Process Process { get; private set; }

        internal  EventManager EventManager { get; private set; }

        public IntPtr Handle { get; set; } = IntPtr.Zero;
        internal IntPtr WindowHandle { get; set; }


        internal const int kMaxAspectCheckCount = 4;
        internal int AspectRatioCheckCount { get; set; } = 0;
        /// <summary>
        /// Returns an empty string when no game details are set, so callers get a non-null id.
        /// </summary>
        internal string GameID {
            get {
                if (SupportedGame == null) {
                    return string.Empty;
                }

                return SupportedGame.Id;
            }
        }

        /// <summary>
        /// Reads game.Name and p.Id, so neither may be null; the event manager is keyed by the
        /// process id.
        /// </summary>
        public InjectedGame(Process p, Solrarel.Net.RestApi.GameDetails game, IntPtr windowHandle, int threadId)
        {
            Name = game.Name;
            ThreadID = threadId;
            SupportedGame = game;
            WindowHandle = windowHandle;
            Process = p;
            EventManager = new EventManager(Process.Id);
        }
        /// <summary>
        /// Both heartbeat fields are created together in StartCapture and cleared together, so a
        /// null event also means no timer exists.
        /// </summary>
        private static readonly TimeSpan kHeartbeatInterval = TimeSpan.FromSeconds(4);
        private EventWaitHandle _heartbeatEvent;
        private SolrarelTimer _heartbeatTimer;

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Quit()
        {
            _StopHeartbeat();
            EventManager.Stop();
            EventManager = null;
            if (Handle != IntPtr.Zero)
            {
                BroadcastLib.BroadcastDestroyGame(Handle);
                Handle = IntPtr.Zero;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CheckConfiguration()
        {
            // Signals a named auto-reset event keyed by this process id, once; the signal reaches
            // a waiter only if another handle to the same name is open.
            EventWaitHandle evt = new EventWaitHandle(false, EventResetMode.AutoReset, SolrarelStringConstant.kSolrarelEvtCheckConfiguration.FormatWithPID(Process.Id));
            evt.Set();
            evt.Dispose();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveVideoSink(uint id)
        {
            if (Handle != IntPtr.Zero)
            {
                BroadcastLib.BroadcastGameRemoveVideoSink(Handle, id);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public uint AddVideoSink(BroadcastVideoSink sink)
        {
            // Passes a zero context to the overload that takes one.
            return AddVideoSink(sink, IntPtr.Zero);
        }   //  AddVideoSink()

        [MethodImpl(MethodImplOptions.Synchronized)]
        public uint AddVideoSink(BroadcastVideoSink sink, IntPtr context)
        {
            return BroadcastLib.BroadcastGameAddVideoSink(Handle, sink, context);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public uint AddVideoSink(IntPtr sink, IntPtr context)
        {
            return BroadcastLib.BroadcastGameAddVideoSink(Handle, sink, context);
        }   //  AddVideoSink()

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ShouldUpdateOverlay()
        {
            // Short-circuits, so the native query is never made with a zero handle.
            return Handle != IntPtr.Zero && BroadcastLib.BroadcastShouldUpdateOverlay(Handle);
        }   //  ShouldUpdateOverlay()

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OverlayReady()
        {
            if (Handle != IntPtr.Zero)
            {
                BroadcastLib.BroadcastOverlayReady(Handle);
            }
        }   //  OverlayReady()

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StartCapture()
        {
            if (Handle == IntPtr.Zero) return;
            // Only the first StartCapture after a stop builds the heartbeat; repeated calls reuse
            // the existing timer and event.
            if (_heartbeatEvent == null)
            {
                _heartbeatEvent = new EventWaitHandle(false, EventResetMode.AutoReset, SolrarelStringConstant.kSolrarelEvtHeartbeat.FormatWithPID(Process.Id));
                _heartbeatTimer = SolrarelTimer.RegisterTimer(kHeartbeatInterval, _SendHeartbeat, DispatcherPriority.Normal, true, true);
            }

            BroadcastLib.BroadcastGameStartCapture(Handle);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StopCapture()
        {
            if (Handle == IntPtr.Zero) return;
            _StopHeartbeat();
            BroadcastLib.BroadcastGameStopCapture(Handle);
        }

        /// <summary>
        /// Not synchronized itself; callers hold the instance lock from Quit or StopCapture.
        /// </summary>
        void _StopHeartbeat()
        {
            if (_heartbeatEvent != null)
            {
                _heartbeatTimer.Invalidate();
                _heartbeatTimer = null;
                _heartbeatEvent.Dispose();
                _heartbeatEvent = null;
            }
        }

        void _SendHeartbeat(object sender, EventArgs e)
        {
            _heartbeatEvent.Set();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void BroadcastFailed(string message = "", string subtext = "", string settings = "")
        {
            // No failure overlay is shown once the native game is gone.
            if (Handle == IntPtr.Zero) return;
            Solrarel.UIDependencies.UIInstructionOverlayWindow.BroadcastFailed(this, message, subtext, settings);
        }
    }
}
