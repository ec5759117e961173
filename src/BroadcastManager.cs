/*
 * Runs the app's live broadcast as a static state machine. Public entry points and callbacks from
 * devices, games and the streamer become BroadcastEvents, and the handlers registered in the
 * static constructor do the work and return the next BroadcastState. A start goes from Idle
 * through an optional game configuration check, ConnectingToCDN and InitializingBroadcast, and
 * ends in Broadcasting or BroadcastingWithGame. Any failure, stop or takeover ends in _Reset,
 * which tears everything down on a deferred thread and fires ResetComplete to return to Idle. Two
 * WebRTC peer connections carry the media: the primary takes game video and desktop audio, the
 * secondary takes camera video and microphone audio, and a side with no real source is fed
 * low-rate generated frames. Shared static state is guarded by _stateLock, which is also the state
 * machine's lock, and a throttled frame grabber supplies preview images and lobby-card uploads.
 */
using Solrarel;
using solrarel.Properties;
using Solrarel.Broadcasting;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Media;
using Solrarel.Net.RestApi;
using Solrarel.UIDependencies;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace solrarel
{
    public class BroadcastManager
    {
        private static bool _PrimaryPeerConnectionExternalSourcesSet { get; set; } = false;
        /// <summary>
        /// Shared by every handler and public method and passed to the state machine, so
        /// transitions and direct field changes made under it cannot interleave.
        /// </summary>
        private static readonly object _stateLock = new object();
        /// <summary>
        /// Native frame-generator handles for the game side and the camera side; zero means no
        /// generator is running. StartGeneratingFrames writes them by ref and StopGeneratingFrames
        /// clears them.
        /// </summary>
        private static IntPtr _videoFrame = IntPtr.Zero;
        private static IntPtr _cameraFrame = IntPtr.Zero;
        /// <summary>
        /// A single timer drives both generators; it exists only while at least one of the two
        /// handles above is non-zero.
        /// </summary>
        private static SolrarelTimer _sendFrameTimer = null;
        /// <summary>
        /// Created in _InitializePeerConnections and stopped in EndStream, so it runs only while
        /// peer connections exist.
        /// </summary>
        private static SolrarelTimer _webrtcMetricsTimer = null;
        /// <summary>
        /// Linked to the app's cancellation token for the length of one broadcast; _Reset cancels
        /// and disposes it.
        /// </summary>
        private static CancellationTokenSource _cts = null;

        /// <summary>
        /// Tick of the generated-frame timer, which gives a generated source about one frame per
        /// second.
        /// </summary>
        private static TimeSpan kSendFrameInterval = TimeSpan.FromSeconds(1.0);
        private static readonly TimeSpan kEvaluateQualityInterval = TimeSpan.FromSeconds(3.0); 
        /// <summary>
        /// Interval of the WebRTC stats timer.
        /// </summary>
        private static readonly TimeSpan kMetricsInterval = TimeSpan.FromSeconds(10.0);

        /// <summary>
        /// Fixed-rate presets that are swapped between the two peer connections: whichever side
        /// shows the main picture gets the high one.
        /// </summary>
        private static WebRtcPeerConnection.VariableBitrateConfig _lowBandwidth;
        private static WebRtcPeerConnection.VariableBitrateConfig _highBandwidth;
        private static EncoderSettingsDetail _defaultEncoderSetting;
        /// <summary>
        /// Earliest time the next stats report may be sent; MinValue lets the first report through.
        /// </summary>
        private static DateTime _webrtcEventNextSendTime = DateTime.MinValue;
        private static readonly TimeSpan _webrtcEventInterval = TimeSpan.FromSeconds(3.0);

        public delegate void BroadcastStateChangedEvent();
        public static event BroadcastStateChangedEvent Online;
        public static event BroadcastStateChangedEvent Offline;

        public delegate void StateMachineDidBecomeIdleDelegate(object sender);
        public static event StateMachineDidBecomeIdleDelegate StateMachineDidBecomeIdle;

        public static Broadcast Broadcast { get; private set; }

        private static StateMachine<BroadcastState, BroadcastEvent, MediaSource> _StateMachine { get; set; }
        /// <summary>
        /// True while a system information report is being gathered; _StartBroadcast refuses to
        /// start in the meantime.
        /// </summary>
        private static bool SystemGatheringData { get; set; }

        /// <summary>
        /// Sink IDs use 0 for no sink and uint.MaxValue for generated frames, the value
        /// StartGeneratingFrames returns; teardown code branches on both.
        /// </summary>
        private static uint _WebRtcCameraSinkID { get; set; }
        private static WebRtcExternalVideoSource _WebRtcCameraSink { get; set; }
        private static uint _WebRtcMicSinkID { get; set; }
        /// <summary>
        /// Carries camera video and microphone audio; _StartBroadcast also treats a non-null value
        /// as a stream left over from an earlier broadcast.
        /// </summary>
        private static WebRtcPeerConnection _secondaryPeerConnection { get; set; }

        private static uint _GameVideoSinkID { get; set; }
        private static WebRtcExternalVideoSource _WebRtcGameVideoSink { get; set; }
        /// <summary>
        /// Carries game video, or generated frames when no game is captured, plus desktop audio.
        /// </summary>
        private static WebRtcPeerConnection _primaryPeerConnection { get; set; }

        /// <summary>
        /// Created for each broadcast in _BroadcastConfigurationOK and set to null by _Reset or
        /// EndStream, which is why handlers check it before use.
        /// </summary>
        public static IStage Stage { get; set; }
        public static IStageFeed GameFeed { get; private set; }
        public static IStageFeed CameraFeed { get; private set; }

        // Debouncer for the "Go Live" function. Also used by the GameHooker.
        private static readonly TimeSpan kDebounceInterval = TimeSpan.FromSeconds(5.0);
        private static Debouncer _startDebouncer = new Debouncer(kDebounceInterval);
        /// <summary>
        /// Separate debouncers give tweeting and sharing their own five-second windows, independent
        /// of the start debouncer.
        /// </summary>
        private static Debouncer _twitterDebouncer = new Debouncer(kDebounceInterval);
        private static Debouncer _facebookDebouncer = new Debouncer(kDebounceInterval);

        // Frame grabber for roadhog image
        private static uint _frameGrabID = 0;
        /// <summary>
        /// Sink IDs of the frame grabber on the game and on the camera; _FrameGrab checks the game
        /// ID first to decide where a grabbed image belongs.
        /// </summary>
        private static uint _cameraGrabID = 0;
        private static BroadcastVideoSink _frameGrabSink = new BroadcastVideoSink(_FrameGrab);
        /// <summary>
        /// Time the last preview bitmap was built, used to limit bitmaps to one per 60 seconds.
        /// </summary>
        private static DateTime _frameGrabTime = DateTime.MinValue;

        // Reyes streaming system
        private static ReyesStreamer _reyesStreamer = null;
        /// <summary>
        /// Taken in EndStream, inside _stateLock, while the streamer is disposed and cleared.
        /// </summary>
        private static readonly object _reyesStreamerLock = new object();

        /// <summary>
        /// Creates the single Broadcast object and registers every transition before any other
        /// member can run, because a static constructor finishes before the class is first used.
        /// Handlers registered for a state run only in that state. The default registrations are
        /// what stop, takeover and reset rely on in states that have no specific handler.
        /// </summary>
        static BroadcastManager() {
            Broadcast = new Broadcast();
            Broadcast.StartGameCapture += OnStartGameCapture;
            Broadcast.StopGameCapture += OnStopGameCapture;
            // Passing _stateLock here puts the state machine and this class's own lock blocks on
            // one object; because C# monitors are reentrant, handlers can take the lock again
            // while an event is being processed.
            _StateMachine = new StateMachine<BroadcastState, BroadcastEvent, MediaSource>("Broadcast", BroadcastState.Idle, false, _stateLock);
            // StartGameBroadcast from Idle takes the same handler as a plain start;
            // _StartBroadcast tells the two apart by whether the source is an InjectedGame.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Idle, BroadcastEvent.StartBroadcast, _StartBroadcast);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Idle, BroadcastEvent.StartGameBroadcast, _StartBroadcast);
            // From Broadcasting, the same event adds a game to a running camera-only stream
            // instead of starting a new one.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.StartGameBroadcast, _AddGameToBroadcast);

            // Configuration results arrive later through GameConfigurationOK and
            // AspectRatioIncorrect; which handler runs depends on whether the check began before
            // going live or during a broadcast.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.CheckingGameConfiguration, BroadcastEvent.ConfigurationOK, _BroadcastConfigurationOK);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.CheckingGameConfiguration, BroadcastEvent.AspectRatioUnsupported, _CantStartBroadcastWithAspectRatio);

            _StateMachine.RegisterStateTransitionHandler(BroadcastState.CheckingGameConfigurationWhileBroadcasting, BroadcastEvent.ConfigurationOK, _AddValidatedGameToBroadcast);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.CheckingGameConfigurationWhileBroadcasting, BroadcastEvent.AspectRatioUnsupported, _CantAddGameWithIncorrectAspectRatio);

            // Stop and takeover have no per-state handlers, so they take effect from any state,
            // including the middle of connecting.
            _StateMachine.RegisterDefaultStateTransitionHandler(BroadcastEvent.StopGameBroadcast, _StopGameBroadcastAndReset);
            _StateMachine.RegisterDefaultStateTransitionHandler(BroadcastEvent.StopBroadcast, _StopGameBroadcastAndReset);            
            _StateMachine.RegisterDefaultStateTransitionHandler(BroadcastEvent.StreamTakeover, _StreamTakeOver);

            // Device changes are handled only while live; no handler is registered for them in the
            // connecting or idle states.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.CameraWillDeactivate, _CameraDeactivated);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.CameraDidActivate, _CameraActivated);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.MicrophoneWillDeactivate, _MicrophoneDeactivated);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.MicrophoneDidActivate, _MicrophoneActivated);

            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.CameraWillDeactivate, _CameraDeactivated);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.CameraDidActivate, _CameraActivated);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.MicrophoneWillDeactivate, _MicrophoneDeactivated);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.MicrophoneDidActivate, _MicrophoneActivated);

            // Both upload outcomes only call Broadcast.UpdateAsync, so a failed lobby-card upload
            // never changes the state.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.ImageUploadSucceeded, _UpdateRoadhog);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.ImageUploadFailed, _UpdateRoadhog);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.ImageUploadSucceeded, _UpdateRoadhog);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.ImageUploadFailed, _UpdateRoadhog);

            // ConnectingToCDN waits for the streamer to report video arriving, then
            // InitializingBroadcast waits for the service update that marks the stream online;
            // every failure event in these two states goes to _BroadcastFailed.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.ConnectingToCDN, BroadcastEvent.CDNActive, _InitializeBroadcast);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.ConnectingToCDN, BroadcastEvent.CDNInactive, _BroadcastFailed);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.ConnectingToCDN, BroadcastEvent.CDNEndpointDied, _BroadcastFailed);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.ConnectingToCDN, BroadcastEvent.CDNOutOfCapacity, _BroadcastFailed);

            _StateMachine.RegisterStateTransitionHandler(BroadcastState.InitializingBroadcast, BroadcastEvent.BroadcastOnline, _BroadcastOnline);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.InitializingBroadcast, BroadcastEvent.BroadcastOnlineFailed, _BroadcastFailed);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.InitializingBroadcast, BroadcastEvent.CDNEndpointDied, _BroadcastFailed);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.InitializingBroadcast, BroadcastEvent.CameraWasUnavailable, _BroadcastFailed);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.ConnectingToCDN, BroadcastEvent.CameraWasUnavailable, _BroadcastFailed);

            // A hooked or foregrounded game only prompts the overlay while idle, is added to a
            // camera-only stream, and may become the foreground game when a game is already being
            // captured.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Idle, BroadcastEvent.GameHooked, _GameHooked);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.GameHooked, _AddGameToBroadcast);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.GameHooked, _CheckForegroundGame);

            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Idle, BroadcastEvent.GameCameForward, _GameCameForward);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.GameCameForward, _AddGameToBroadcast);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.GameCameForward, _CheckForegroundGame);

            // GameQuit is handled only while a game is being broadcast; no handler is registered
            // for it in other states.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.GameQuit, _GameQuit);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.CDNEndpointDied, _BroadcastFailed);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.CDNEndpointDied, _BroadcastFailed);
            // Reset can arrive in any state. ResetComplete, fired by the deferred part of _Reset,
            // is a plain transition back to Idle, and entering Idle raises the notification
            // registered next.
            _StateMachine.RegisterDefaultStateTransitionHandler(BroadcastEvent.Reset, _Reset);
            _StateMachine.RegisterDefaultStateTransition(BroadcastEvent.ResetComplete, BroadcastState.Idle);
            _StateMachine.RegisterNotificationHandlerForState(BroadcastState.Idle, _StateMachineDidBecomeIdle);

            // Closing the main window while live only shows a notice; the stream keeps running and
            // the state does not change.
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.Broadcasting, BroadcastEvent.MainWindowClosing, _MainWindowClosingWhenBroadcasting);
            _StateMachine.RegisterStateTransitionHandler(BroadcastState.BroadcastingWithGame, BroadcastEvent.MainWindowClosing, _MainWindowClosingWhenBroadcasting);

            // These handlers set and clear SystemGatheringData around a system information report.
            SystemInfo.SystemInformationReportStarting += SystemInfo_SystemInformationReportStarting;
            SystemInfo.SystemInformationReportComplete += SystemInfo_SystemInformationReportComplete;

            // BROAD-2118: Start / End performance issue with WebRTC.
            // Lower bitrate initially so WebRTC can stabilize.
            _lowBandwidth.maxBps = 300000;
            _lowBandwidth.minBps = 300000;
            _lowBandwidth.nextTargetBps = 300000;
            // Min, max and next target are set equal, so each preset pins one rate: 300,000 bps
            // for low and 2,000,000 bps for high, until _ConnectToCDN replaces the high value with
            // the encoder's bitrate.
            _highBandwidth.maxBps = 2000000;
            _highBandwidth.minBps = 2000000;
            _highBandwidth.nextTargetBps = 2000000;

            // Used when SystemInfo.GetEncoderSettings yields null: 1280x720 at 30 fps, with the
            // bitrate taken from the high preset, which is 2,000,000 at this point.
            _defaultEncoderSetting = new EncoderSettingsDetail
            {
                EncoderType = "default",
                Video = new EncoderSettingsVideoDetails
                {
                    Width = 1280,
                    Height = 720,
                    BitRate = (int)_highBandwidth.maxBps,
                    FrameRate = 30
                }
            };

            // Renaming the broadcast pushes the updated properties to the service right away.
            UIBroadcastProperties.BroadcastNameDidChange += BroadcastProperties_BroadcastNameDidChange;
        }

        private static void BroadcastProperties_BroadcastNameDidChange(string broadcastName)
        {
            // Taken so the update cannot interleave with state handlers that are changing
            // Broadcast at the same time.
            lock (_stateLock)
            {
                Broadcast.UpdateAsync();
            }
        }

        public static void GameCameForward(InjectedGame application) {
            // Game notifications from outside are only forwarded as events; their effect depends
            // on the current state, as registered in the static constructor.
            _StateMachine.ProcessEvent(BroadcastEvent.GameCameForward, application, null);
        }

        public static void GameHooked(InjectedGame application) {
            _StateMachine.ProcessEvent(BroadcastEvent.GameHooked, application, null);
        }

        public static void GameQuit(InjectedGame application) {
            _StateMachine.ProcessEvent(BroadcastEvent.GameQuit, application, null);
        }

        /// <summary>
        /// Creates a native frame generator of the given size that delivers frames through fnPtr
        /// with context, stores its handle in frameObject (either _videoFrame or _cameraFrame), and
        /// makes sure the shared send timer exists. The return value uint.MaxValue is stored by
        /// callers as a sink ID, marking a sink fed by generated frames rather than by a device.
        /// </summary>
        public static uint StartGeneratingFrames(Resolution resolution, IntPtr fnPtr, IntPtr context, ref IntPtr frameObject) {
            lock (_stateLock) {
                if (frameObject != IntPtr.Zero)
                {
                    // Shouldn't happen
                    StopGeneratingFrames(frameObject);
                    BroadcastLib.BroadcastDeleteFrameGenerator(frameObject);
                }

                frameObject = BroadcastLib.BroadcastNewFrameGenerator(resolution.Width, resolution.Height, fnPtr, context);
                // Only the first generator creates the timer; a second generator reuses it, since
                // _SendFrame walks both handles on every tick.
                if (_sendFrameTimer == null) {
                    _sendFrameTimer = SolrarelTimer.RegisterTimer(
                        kSendFrameInterval, _SendFrame,
                        DispatcherPriority.Normal, true, true);
                    // Send a frame immediately instead of waiting for the next timer tick.
                    _SendFrame(Broadcast, EventArgs.Empty);
                }
                return uint.MaxValue;
            }
        }

        /// <summary>
        /// Deletes the given generator and clears whichever field held it. The handle is compared
        /// by value, so callers pass _videoFrame or _cameraFrame itself. A zero handle skips
        /// deletion but still runs the timer check below.
        /// </summary>
        public static void StopGeneratingFrames(IntPtr frameObject)
        {
            lock (_stateLock)
            {
                if (frameObject != IntPtr.Zero)
                {
                    BroadcastLib.BroadcastDeleteFrameGenerator(frameObject);

                    if (frameObject == _videoFrame)
                    {
                        _videoFrame = IntPtr.Zero;
                    }
                    else if (frameObject == _cameraFrame)
                    {
                        _cameraFrame = IntPtr.Zero;
                    }
                }

                // Clean up our send frame timer if it's not being used anymore.
                if (_cameraFrame == IntPtr.Zero && _videoFrame == IntPtr.Zero && _sendFrameTimer != null)
                {
                    _sendFrameTimer.Invalidate();
                    _sendFrameTimer = null;
                }
            }
        }


        /// <summary>
        /// Timer callback: asks each running generator for one frame per tick. Exceptions are
        /// logged rather than rethrown, so a failing native call does not escape into the timer.
        /// </summary>
        private static void _SendFrame(object sender, EventArgs e) {
            try
            {
                lock (_stateLock)
                {
                    if (_videoFrame != IntPtr.Zero) {
                        BroadcastLib.BroadcastGenerateFrame(_videoFrame);
                    }

                    if (_cameraFrame != IntPtr.Zero) {
                        BroadcastLib.BroadcastGenerateFrame(_cameraFrame);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private static void _WebrtcMetricsTimerFired(object sender, EventArgs e)
        {
            try
            {
                // Both connections must exist, so no stats are gathered before
                // _InitializePeerConnections or after EndStream has cleared them.
                if (_primaryPeerConnection == null || _secondaryPeerConnection == null)
                {
                    return;
                }
                Task<string> getPrimaryPeerConnectionMetrics = _primaryPeerConnection.GetStatsJsonAsync();
                Task<string> getSecondaryPeerConnectionMetrics = _secondaryPeerConnection.GetStatsJsonAsync();
                // Blocks this timer callback for at most one second while both stats requests run
                // at once; false means at least one had not finished, and that sample is dropped.
                if (Task.WaitAll(new[] { getPrimaryPeerConnectionMetrics, getSecondaryPeerConnectionMetrics }, millisecondsTimeout: 1000))
                {
                    string primaryStatsJson = getPrimaryPeerConnectionMetrics.Result;
                    string secondaryStatsJson = getSecondaryPeerConnectionMetrics.Result;
                    DateTime now = DateTime.Now;
                    // With 10-second ticks and a 3-second gap, a sample that completes in time is
                    // normally sent on every tick.
                    if(_webrtcEventNextSendTime <= now)
                    {
                        // We don't want to spam Megaman, so we only send this every few seconds.
                        Megaman.WebRtcStats(primaryStatsJson, secondaryStatsJson);
                        _webrtcEventNextSendTime = now + _webrtcEventInterval;
                    }
                }
                else
                {
                    Log.Debug("Timeout getting webrtc metrics");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #region Debugging Information Gathering & Events
        private static void SystemInfo_SystemInformationReportComplete(object sender, EventArgs e) {
            // Pairs with the Starting handler below; both write under _stateLock so
            // _StartBroadcast reads a consistent flag.
            lock (_stateLock)
            {
                SystemGatheringData = false;
            }
        }

        private static void SystemInfo_SystemInformationReportStarting(object sender, EventArgs e) {
            lock (_stateLock) {
                SystemGatheringData = true;
            }
        }

        #endregion

        #region Miscellaneous Notification
        /// <summary>
        /// Reads the state without taking _stateLock; callers that need the answer to stay valid
        /// hold the lock themselves, as StartStreamingGameWithPID does.
        /// </summary>
        public static bool IsIdle => _StateMachine.CurrentState == BroadcastState.Idle;

        /// <summary>
        /// Registered as the notification for entering Idle; the state machine itself is passed as
        /// the sender.
        /// </summary>
        private static void _StateMachineDidBecomeIdle(BroadcastState from, BroadcastState to) {
            lock (_stateLock) {
                StateMachineDidBecomeIdle?.Invoke(_StateMachine);
            }
        }

        #endregion

        #region Managing the GAME
        /// <summary>
        /// While idle, a hooked game only gets the overlay prompt that it is ready to broadcast;
        /// returning CurrentState leaves the machine where it is.
        /// </summary>
        private static BroadcastState _GameHooked(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                var game = src as InjectedGame;
                if (game != null) {
                    UIInstructionOverlayWindow.ReadyToBroadcast(game);
                }

                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Same as _GameHooked, for a game that comes to the foreground; a source that is not a
        /// game is ignored.
        /// </summary>
        private static BroadcastState _GameCameForward(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                var game = src as InjectedGame;
                if (game != null) {
                    UIInstructionOverlayWindow.ReadyToBroadcast(game);
                }

                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Runs while a game is already captured. The incoming game becomes the foreground game
        /// only if the captured game is capture software, the incoming one has SupportedGame
        /// details, its Id differs from the captured game's, and it is not already the foreground
        /// game. Example: with capture software A captured, foregrounding game B sets B as
        /// foreground; foregrounding B again changes nothing.
        /// </summary>
        private static BroadcastState _CheckForegroundGame(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                var capturedDetails = Broadcast.CapturedGame?.SupportedGame;
                var injectedGame = src as InjectedGame;
                var injectedDetails = injectedGame?.SupportedGame;

                if (injectedDetails != null && capturedDetails?.IsCaptureSoftware == true && injectedDetails.Id != capturedDetails.Id) {
                    if (injectedDetails.Id != Broadcast.ForegroundGame?.Id) {
                        _UpdateForegroundGame(injectedDetails);
                    }
                }

                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Records the foreground game, pushes it to the service and tells the game feed. Passing
        /// null clears it, and the feed then gets the captured game's GameID, or an empty string
        /// when nothing is captured.
        /// </summary>
        private static void _UpdateForegroundGame(GameDetails game) {
            lock (_stateLock) {
                Broadcast.ForegroundGame = game;
                Broadcast.UpdateAsync();
                GameFeed?.UpdateGame(game?.Id ?? Broadcast.CapturedGame?.GameID ?? "");
            }
        }

        /// <summary>
        /// Handler for both image-upload outcomes: refreshes the broadcast on the service and
        /// leaves the state unchanged.
        /// </summary>
        private static BroadcastState _UpdateRoadhog(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                Broadcast.UpdateAsync();
                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Last step of going live: shows the overlay or the notification, raises Online on the UI
        /// thread, starts the stage and begins processing reactions. The returned state depends
        /// only on whether the source is a game; _FrameGrab passes the captured game, and
        /// _InitializeBroadcast passes null when there is no camera.
        /// </summary>
        private static BroadcastState _BroadcastOnline(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                var game = src as InjectedGame;
                if (game != null) {
                    UIInstructionOverlayWindow.Online(game);
                } else {
                    UINotificationWindow.Live();
                }

                // BROAD-167: Make sure we fire click events on the main thread.
                UIApp.Current.Dispatcher.Invoke(() => {
                    Online?.Invoke();                    
                });

                // Stage can be null here if a teardown has already run, in which case neither the
                // stage nor Broadcast.State is touched.
                if (Stage != null) {
                    Stage.BeginBroadcast();
                    Broadcast.State = Broadcast.kOnline;
                }

                UIReactionWindowSource.StartProcessingReactions();

                return game != null ? BroadcastState.BroadcastingWithGame : BroadcastState.Broadcasting;
            }
        }

        private static BroadcastState _MainWindowClosingWhenBroadcasting(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                UINotificationWindow.StillLiveNoWindow();
                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Runs for every connection failure. It returns BroadcastFailed at once and does all of
        /// its work on a deferred thread: EndStream, a warning chosen by event and shown on the UI
        /// thread, a Reset event, and after five seconds the offline overlay or notification. The
        /// game is read from src, so the right overlay is used even after teardown clears
        /// Broadcast.CapturedGame.
        /// </summary>
        private static BroadcastState _BroadcastFailed(BroadcastEvent evt, MediaSource src) {
            var game = src as InjectedGame;
            ThreadUtilities.Defer(() => {
                EndStream();
                UIApp.Current.Dispatcher.BeginInvoke(((Action)(() => {
                    var warningTitle = string.Empty;
                    var warningSubText = string.Empty;
                    switch (evt) {
                        case BroadcastEvent.CDNInactive: {
                                warningTitle = Resources.FailedBroadcastCDNMessage;
                                warningSubText = Resources.FailedBroadcastCDNSubText;
                                Megaman.CdnConnectionFailed();
                                break;
                            }
                        case BroadcastEvent.CDNEndpointDied:
                            {
                                // Waits on an internet check so a lost connection can be told
                                // apart from a dead endpoint; only the dead endpoint is reported
                                // to Megaman.
                                var internetConnected = Task.Run(async () => {
                                    return (await UIApp.CheckInternetConnectionAsync());
                                }).Result;
                                if (!internetConnected) {
                                    warningTitle = Resources.TxtInternetConnectionLost;
                                    warningSubText = Resources.TxtInternetConnectionRequired;
                                } else {
                                    warningTitle = Resources.FailedBroadcastCDNMessage;
                                    warningSubText = Resources.FailedBroadcastMessage;
                                    Megaman.CdnConnectionLost();
                                }
                                break;
                            }
                        case BroadcastEvent.CDNOutOfCapacity:
                            {
                                warningTitle = Resources.FailedOutOfCapacityCDNMessage;
                                warningSubText = Resources.FailedOutOfCapacityCDNSubText;
                                Megaman.CdnOutOfCapacity();
                                break;
                            }
                        case BroadcastEvent.JanusSlowLink:
                            {
                                warningTitle = Resources.FailedBroadcastNetworkIssueMessage;
                                warningSubText = Resources.FailedBroadcastNetworkIssueSubtext;
                                Megaman.JanusSlowLink();
                                break;
                            }
                        case BroadcastEvent.CameraWasUnavailable:
                            {
                                warningTitle = Resources.CameraIsBusy;
                                warningSubText = Resources.CameraIsBusySubtext;
                                break;
                            }
                        // Any other event is logged as unexpected and gets the generic failure
                        // text.
                        default: {
                                Log.Error(string.Format("Unexpected state machine event {0} in broadcast failed.", evt));
                                warningTitle = Resources.FailedBroadcastTitle;
                                warningSubText = Resources.FailedBroadcastMessage;
                                break;
                            }
                    }
                    
                    if (game != null) {
#pragma warning disable CS4014
                        UIInstructionOverlayWindow.BroadcastFailed(game, warningTitle, warningSubText, "");
#pragma warning restore CS4014
                    } else {
#pragma warning disable CS4014
                        UINotificationWindow.BroadcastFailed(warningTitle, warningSubText, "");
#pragma warning restore CS4014
                    }
                })));
                // Processed from the BroadcastFailed state by the default Reset handler, which
                // clears the stage and returns the machine to Idle once its own deferred work
                // finishes.
                _StateMachine.ProcessEvent(BroadcastEvent.Reset, null, null);
                // Five seconds after the reset is queued, the offline overlay or notification is
                // shown on the UI thread; errors there are logged, not rethrown.
                Task.Run(async () => {
                    await Task.Delay(5000);
                    UIApp.Current.Dispatcher.Invoke(() => {
                        try {
                            if (game != null) {
                                UIInstructionOverlayWindow.Offline(game);
                            } else {
                                UINotificationWindow.Offline();
                            }
                        }
                        catch (Exception ex) {
                            Log.Exception(ex);
                        }
                    });
                });
            });
            return BroadcastState.BroadcastFailed;
        }

        /// <summary>
        /// Shared by stop, stop-game and takeover. Only a game source clears the captured and
        /// foreground game here. The offline notification is posted with BeginInvoke, so this
        /// handler does not wait on the UI thread, and _Reset then does the rest and supplies the
        /// returned state.
        /// </summary>
        private static BroadcastState _StopGameBroadcastAndReset(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                var g = src as InjectedGame;
                if (g != null) {
                    UIInstructionOverlayWindow.Offline(g);
                    Broadcast.CapturedGame = null;
                    Broadcast.ForegroundGame = null;
                }
            }

            UIApp.Current.Dispatcher.BeginInvoke((Action)(() => {
                UINotificationWindow.Offline();
            }));
            return _Reset(evt, src);
        }

        /// <summary>
        /// Tears the broadcast down in two phases. Under the lock it ends and disposes the stage
        /// and clears the feeds, then it returns Resetting at once. The deferred phase releases the
        /// peer connections, sinks, devices and cancellation source, fires ResetComplete to reach
        /// Idle, raises Offline on the UI thread, resets the client and re-arms the start
        /// debouncer.
        /// </summary>
        private static BroadcastState _Reset(BroadcastEvent evt, MediaSource src) {
            lock (_stateLock) {
                // Make sure we get the event before we clear the app state so the app can do real cleanup operations
                if (Stage != null) {
                    var s = Stage;
                    // Stage is cleared before EndBroadcast so no other code picks it up during
                    // teardown, and the takeover handler is detached so ending the broadcast
                    // cannot feed a StreamTakeover back into the machine.
                    Stage = null;
                    s.Takeover -= _stageState_StreamTakeover;
                    
                    try {
                        s.EndBroadcast();
                    }
                    catch (Exception) { /* reyes might have disconnected ungracefully */ }

                    s.Dispose();
                }

                Broadcast.State = Broadcast.kOffline;
                GameFeed = null;
                CameraFeed = null;
            }

            // After EndStream these removal calls mostly find IDs already zeroed; they still
            // release sinks on src when it is a game that is no longer Broadcast.CapturedGame.
            var g = src as InjectedGame;
            UIReactionWindowSource.StopProcessingReactions();

            // BROAD-869: Continue on a different thread to avoid deadlock with dispatch synchronization
            ThreadUtilities.Defer(
                () => {
                    lock (_stateLock) {
                        EndStream();
                        _PrimaryPeerConnectionExternalSourcesSet = false;
                        _RemoveSinksFromCameraAndMic();
                        _RemoveSinksFromGame(g);

                        Broadcast.CapturedGame = null;
                        Broadcast.ForegroundGame = null;
                        Broadcast.GameImage = null;
                        Broadcast.CameraImage = null;
                    }

                    AudioVisualDevices.DeactivateCaptureDevices(Broadcast);
                    // The camera's desired resolution returns to LowResolution, so a later
                    // camera-only start must raise it again in _BroadcastConfigurationOK.
                    AudioVisualDevices.DesiredResolution = AudioVisualDevices.LowResolution;

                    lock (_stateLock) {
                        if (_cts != null) {
                            // Cancelling before disposing lets work linked to this source see the
                            // cancellation; the next start creates a fresh linked source.
                            _cts.Cancel();
                            _cts.Dispose();
                            _cts = null;
                        }
                    }

                    // ResetComplete is a plain transition to Idle, which raises
                    // StateMachineDidBecomeIdle through the registered notification.
                    _StateMachine.ProcessEvent(BroadcastEvent.ResetComplete, null, null);
                    UIApp.Current.Dispatcher.Invoke(() => {
                        Offline?.Invoke();
                    });
                    UIApp.CurrentApp.ResetClient();
                    // Re-arms the start debouncer with a one-second delay; StartBroadcast and
                    // StartStreamingGameWithPID check it before accepting a start.
                    _startDebouncer.EnableAfter(TimeSpan.FromSeconds(1.0));
                });
            return BroadcastState.Resetting;
        }

        private static BroadcastState _StreamTakeOver(BroadcastEvent evt, MediaSource src) {
            // A takeover reported by the stage is handled the same way as a user stop.
            lock (_stateLock) {
                return _StopGameBroadcastAndReset(evt, src);
            }
        }

        private static void _InfoGatheringInProcess() {
            // Shown when a start is attempted during a system information report; the start is not
            // retried afterwards.
            UIApp.Current.Dispatcher.BeginInvoke(((Action)(() => {
                UINotificationWindow.Warning("Please Wait", "INFO GATHERING WILL BE DONE SOON", "");
            })));
        }
        #endregion

        #region Managing the BROADCAST

        /// <summary>
        /// Checks, in order: internet connection, a valid microphone, a selected camera not held by
        /// another app, no system report in progress, no leftover secondary peer connection, and no
        /// app cancellation. The first three warn the user and queue a Reset. A leftover connection
        /// is ended and the same event replayed; the last two only return the current state. A game
        /// start then waits for the deferred configuration check, while a camera-only start goes
        /// straight to _BroadcastConfigurationOK.
        /// </summary>
        private static BroadcastState _StartBroadcast(BroadcastEvent evt, MediaSource src) {
            // To broadcast, the user needs to be connected to the internet
            if (!UIApp.CheckSolrarelConnection()) {
                UINotificationWindow.Warning(Resources.TxtNoInternetConnection, Resources.TxtInternetConnectionRequired, "");
                ThreadUtilities.Defer(() =>
                {
                    _StateMachine.ProcessEvent(BroadcastEvent.Reset, null, null);
                }
                );
                return _StateMachine.CurrentState;
            }

            // To broadcast, the user needs a microphone selected
            var g = src as InjectedGame;
            AudioVisualDevices.RefreshDevices();
            if (!AudioVisualDevices.IsSelectedMicValid()) {
                UINotificationWindow.Warning(Resources.NoAVDevicesMessageText, Resources.NoAVDevicesSubText);
                if (g != null) {
                    UIInstructionOverlayWindow.AVDevicesNotSet(g);
                }
                ThreadUtilities.Defer(() =>
                {
                    _StateMachine.ProcessEvent(BroadcastEvent.Reset, null, null);
                }
                );
                return _StateMachine.CurrentState;
            }
            AudioVisualDevices.ActivateCaptureDevices(Broadcast , softwareChangeOnly: true);
            // Only a selected camera is checked for being busy; with no camera selected this check
            // is skipped.
            if (!AudioVisualDevices.IsNoCameraSelected && CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse)
            {
                UINotificationWindow.Warning(Resources.CameraIsBusy, Resources.CameraIsBusySubtext);
                if (g != null)
                {
                    UIInstructionOverlayWindow.CameraIsBusy(g);
                }

                ThreadUtilities.Defer(() =>
                {
                    _StateMachine.ProcessEvent(BroadcastEvent.Reset, null, null);
                }
                );
                return _StateMachine.CurrentState;
            }
            // Unlike the checks above, this one queues no Reset, so the machine stays where it is
            // until the user tries again.
            if (SystemGatheringData) {
                _InfoGatheringInProcess();
                return _StateMachine.CurrentState;
            }

            lock (_stateLock) {
                // A secondary connection from an earlier stream is torn down by EndStream, and the
                // same event and source are fed back in, so the retry gets past this check.
                if (_secondaryPeerConnection != null) {
                    Log.Error( "Peer connection already initialized when starting a stream from lucio.");
                    ThreadUtilities.Defer(() => {
                        EndStream();
                        _StateMachine.ProcessEvent(evt, src, null);
                    });
                    return _StateMachine.CurrentState;
                }
            }

            if (UIApp.Current.ApplicationCancellationToken.IsCancellationRequested) {
                Log.Error("Attempting to start broadcast when cancellation token has been cancelled");
                return _StateMachine.CurrentState;
            }

            // BROAD-391: Check the current configuration of the game with the service and wait on the answer.
            if (g != null) {
                ThreadUtilities.Defer(async () => {
                    // Delay for Lux, then check the configuration of the hooked game (this will also alert us if we don't match the aspect ratio).
                    await Task.Delay(1500);
                    g.CheckConfiguration();
                });
                // The answer comes back through GameConfigurationOK or AspectRatioIncorrect and is
                // handled in the CheckingGameConfiguration state.
                return BroadcastState.CheckingGameConfiguration;
            }

            return _BroadcastConfigurationOK(evt, src);
        }

        /// <summary>
        /// Builds the stream once configuration is accepted: a new stage with two feeds, a linked
        /// cancellation source, capture devices at the right resolution, both peer connections,
        /// camera and mic sinks, and the game sink. It returns ConnectingToCDN while stage setup
        /// and the CDN connection run on a deferred thread; an exception there is reported as
        /// CDNEndpointDied.
        /// </summary>
        private static BroadcastState _BroadcastConfigurationOK(BroadcastEvent evt, MediaSource src) {
            lock(_stateLock) {
                var g = src as InjectedGame;
                Stage = StageFactory.CreateNew();
                Stage.Takeover += _stageState_StreamTakeover;

                if (g != null) {
                    UIInstructionOverlayWindow.PreparingStream(g);

                    // Tell the service if there's a game or not
                    Broadcast.CapturedGame = g;
                    // With a game, the game feed is created with true and the camera feed with
                    // false; without a game the flags are swapped, matching which connection gets
                    // the high bitrate in _ConnectToCDN.
                    GameFeed = Stage.AddFeed(true);
                    GameFeed.SetGame(g.GameID);
                    CameraFeed = Stage.AddFeed(false);    
                } else {
                    Broadcast.CapturedGame = null;
                    Broadcast.ForegroundGame = null;
                    GameFeed = Stage.AddFeed(false);
                    CameraFeed = Stage.AddFeed(true);
                }

                // These flags reflect device selection at start; later changes reach the feed
                // through the camera and microphone handlers.
                if (AudioVisualDevices.SelectedCameraName != AudioVisualDevices.NoCameraSelected) {
                    CameraFeed.VideoEnabled = true;
                }

                if (AudioVisualDevices.IsSelectedMicValid()) {
                    CameraFeed.AudioEnabled = true;
                }

                _cts = CancellationTokenSource.CreateLinkedTokenSource(UIApp.Current.ApplicationCancellationToken);

                // The camera gets high resolution only when it is the main picture, that is, when
                // no game is captured.
                AudioVisualDevices.DesiredResolution = g == null ? AudioVisualDevices.HighResolution : AudioVisualDevices.LowResolution;
                AudioVisualDevices.ActivateCaptureDevices(Broadcast, softwareChangeOnly: true);

                // The order matters: the peer connections create the external video sources that
                // _ConfigureMicAndCamera and _AddSinksToGame attach to.
                _InitializePeerConnections();
                _ConfigureMicAndCamera();
                _AddSinksToGame(g);

                if (CameraAlreadyInUseByOtherApps.Instance.IsCameraInUse) {
                    // We use a different code path for CameraWasUnavailable here because we still want to go through _BroadcastOnline.
                    ThreadUtilities.Defer(() =>
                    {
                        _av_CameraWasUnavailable();
                    });                    
                } else {
                    ThreadUtilities.Defer(async () => {
                        try {
                            await Stage.SetupAsync(solrarel.Broadcast.Name);
                            await _ConnectToCDN(g);
                        }
                        catch (Exception ex) {
                            Log.Error("Caught an exception when setting up cursed stage for reyes. " + ex.ToString());
                            _streamer_CDNEndpointDied();
                        }                        
                    });
                }
                return BroadcastState.ConnectingToCDN;
            }
        }

        /// <summary>
        /// A game rejected for its aspect ratio before going live only shows the overlay and sends
        /// the machine straight to Idle, without running _Reset.
        /// </summary>
        private static BroadcastState _CantStartBroadcastWithAspectRatio(BroadcastEvent evt, MediaSource src) {
            lock(_stateLock) {
                var g = src as InjectedGame;
                if (g != null) {
                    UIInstructionOverlayWindow.UnsupportedAspectRatio(g);                    
                }

                return BroadcastState.Idle;
            }
        }

        /// <summary>
        /// Creates the streamer for the current stage and both peer connections, hooks its events,
        /// then reads encoder settings and starts streaming. With a game, game video gets the high
        /// preset and the webcam the 300,000 bps low preset; without one they swap. Audio defaults
        /// to 64,000 bps for the game side and 24,000 for the webcam unless the active profile
        /// overrides them.
        /// </summary>
        private static async Task _ConnectToCDN(InjectedGame g)
        {
            // BROADWEB-116: We require direct access to reyes to discover if its working or not.
            lock (_stateLock)
            {
                // A leftover streamer is disposed and replaced, and the start goes on.
                if (_reyesStreamer != null)
                {
                    Log.Error("Connecting to CDN with active streamer, will dispose() and continue");
                    _reyesStreamer.Dispose();
                }
                _reyesStreamer = new ReyesStreamer(Stage, _primaryPeerConnection, _secondaryPeerConnection);
                _reyesStreamer.CDNReceivingVideo += _streamer_CDNReceivingVideo;
                _reyesStreamer.CDNConnectionFailed += _streamer_CDNConnectionFailed;
                _reyesStreamer.CDNEndpointDied += _streamer_CDNEndpointDied;
                _reyesStreamer.JanusSlowLink += _streamer_JanusSlowLink;
                _reyesStreamer.CDNOutOfCapacityEvent += _streamer_CDNOutOfCapacity;
            }
            // Awaited outside the lock so the settings query does not hold _stateLock.
            EncoderSettingsDetail setting = await SystemInfo.GetEncoderSettings() ?? _defaultEncoderSetting;
            uint gameAudioBitrate = 64000;
            uint webcamAudioBitrate = 24000;
            WebRtcPeerConnection.VariableBitrateConfig gameBitrateConfig;
            WebRtcPeerConnection.VariableBitrateConfig webcamBitrateConfig;
            lock (_stateLock)
            {
                ReyesStreamer.H264EncoderType = setting.EncoderType;
                // A bitrate of zero or less falls back to the default's 2,000,000. Min and next
                // target follow max, and the new high value also applies to the later swaps when a
                // game is added or quits.
                _highBandwidth.maxBps = (uint)(setting.Video.BitRate > 0 ? setting.Video.BitRate : _defaultEncoderSetting.Video.BitRate);
                _highBandwidth.minBps = _highBandwidth.maxBps;
                _highBandwidth.nextTargetBps = _highBandwidth.maxBps;

                if (g != null)
                {
                    // The nodes managing the webrtc connection will give us a certain amount of bitrate initially.
                    gameBitrateConfig = _highBandwidth;
                    webcamBitrateConfig = _lowBandwidth;
                }
                else
                {
                    gameBitrateConfig = _lowBandwidth;
                    webcamBitrateConfig = _highBandwidth;
                }

                if (LucioConfig.Profiles.Active.Streaming.Game.AudioSource == ConfigurationValueSources.Override) {
                    gameAudioBitrate = LucioConfig.Profiles.Active.Streaming.Game.AudioBitrate;
                }
                if (LucioConfig.Profiles.Active.Streaming.Webcam.AudioSource == ConfigurationValueSources.Override) {
                    webcamAudioBitrate = LucioConfig.Profiles.Active.Streaming.Webcam.AudioBitrate;
                }
            }

            // Runs outside the lock; readiness and failure come back through the handlers hooked
            // above.
            await _reyesStreamer.StartAsync(gameBitrateConfig, gameAudioBitrate, webcamBitrateConfig, webcamAudioBitrate, SolrarelUser.User.StageID);
        }

        private static void _streamer_JanusSlowLink() {
            // Feeds JanusSlowLink into the machine and marks the network as poor on the broadcast.
            lock (_stateLock) {
                _StateMachine.ProcessEvent(BroadcastEvent.JanusSlowLink, Broadcast.CapturedGame);
                Broadcast.NetworkGood = false;
            }
        }

        private static void _streamer_CDNReceivingVideo() {
            lock (_stateLock) {
                // Only a report made while ConnectingToCDN advances the machine; later reports
                // that video is arriving are ignored.
                if (_StateMachine.CurrentState == BroadcastState.ConnectingToCDN) {
                    _StateMachine.ProcessEvent(BroadcastEvent.CDNActive, Broadcast.CapturedGame);
                }
            }
        }

        /// <summary>
        /// Streamer failures log the calling stack and then go through the state machine, which
        /// routes them to _BroadcastFailed in the states that register them.
        /// </summary>
        private static void _streamer_CDNConnectionFailed() {
            LogBroadcastEndingStack();
            _StateMachine.ProcessEvent(BroadcastEvent.CDNInactive, Broadcast.CapturedGame);
        }

        private static void _streamer_CDNOutOfCapacity() {
            LogBroadcastEndingStack();
            _StateMachine.ProcessEvent(BroadcastEvent.CDNOutOfCapacity, Broadcast.CapturedGame);
        }

        /// <summary>
        /// Also used for exceptions during stage setup; CDNEndpointDied is handled in the
        /// connecting and live states alike.
        /// </summary>
        private static void _streamer_CDNEndpointDied() {
            LogBroadcastEndingStack();
            _StateMachine.ProcessEvent(BroadcastEvent.CDNEndpointDied, Broadcast.CapturedGame);
        }

        /// <summary>
        /// Used when the camera is found busy during setup; it is handled in ConnectingToCDN and
        /// InitializingBroadcast, so it fails the start.
        /// </summary>
        private static void _av_CameraWasUnavailable()
        {
            LogBroadcastEndingStack();
            _StateMachine.ProcessEvent(BroadcastEvent.CameraWasUnavailable, Broadcast.CapturedGame);
        }

        private static void _stageState_StreamTakeover(object sender, EventArgs e)
        {
            LogBroadcastEndingStack();
            _StateMachine.ProcessEvent(BroadcastEvent.StreamTakeover, Broadcast.CapturedGame);                        
        }

        /// <summary>
        /// Adds a game to a camera-only stream. Ignored when the source is not a game or a game is
        /// already captured; otherwise the configuration check runs on a deferred thread while the
        /// machine waits in CheckingGameConfigurationWhileBroadcasting.
        /// </summary>
        private static BroadcastState _AddGameToBroadcast(BroadcastEvent evt, MediaSource src) {
            lock(_stateLock) {
                var g = src as InjectedGame;
                if (g == null || Broadcast.CapturedGame != null) {
                    // Can't add game to stream if we don't have a valid game or a stream
                    return _StateMachine.CurrentState;
                }
                
                ThreadUtilities.Defer(() =>
                {
                    lock (_stateLock)
                    {
                        // Check the configuration of the hooked game
                        g.CheckConfiguration();
                    }
                });
                return BroadcastState.CheckingGameConfigurationWhileBroadcasting;
            }
        }

        /// <summary>
        /// After a rejected game the camera-only broadcast goes on unchanged.
        /// </summary>
        private static BroadcastState _CantAddGameWithIncorrectAspectRatio(BroadcastEvent evt, MediaSource src) {
            lock(_stateLock) {
                var g = src as InjectedGame;
                if (g != null) {
                    UIInstructionOverlayWindow.UnsupportedAspectRatio(g);
                }

                return BroadcastState.Broadcasting;
            }
        }

        /// <summary>
        /// Switches the stream to the accepted game. Removing the previous game's sinks first stops
        /// the generated game frames when no game was captured. The game then feeds the primary
        /// connection, game video takes the high preset and the camera the low one, and a
        /// frame-grab sink is attached to the game on a deferred thread.
        /// </summary>
        private static BroadcastState _AddValidatedGameToBroadcast(BroadcastEvent evt, MediaSource src) {
            lock(_stateLock) {
                var g = src as InjectedGame;
                if (g == null) {
                    return BroadcastState.Broadcasting;
                }

                // BROADWEB-124: Silently replace existing game
                _RemoveSinksFromGame(Broadcast.CapturedGame);
                Broadcast.CapturedGame = g;
                _AddSinksToGame(g);
                GameFeed?.AddGame(g.GameID);

                _primaryPeerConnection.UpdateVideoBitrate(_highBandwidth);
                _secondaryPeerConnection.UpdateVideoBitrate(_lowBandwidth);
                AudioVisualDevices.DesiredResolution = AudioVisualDevices.LowResolution;
                ThreadUtilities.Defer(() =>
                {
                    lock (_stateLock)
                    {
                        _frameGrabID = g.AddVideoSink(_frameGrabSink);
                        UIInstructionOverlayWindow.GameAdded(g);
                        UISolrarelMainWindowController.GameDidHookOrClose();
                    }
                });
                return BroadcastState.BroadcastingWithGame;
            }
        }

        /// <summary>
        /// Attaches the frame grabber so a grabbed image drives the online update in _FrameGrab: on
        /// the game when src is one, otherwise on the active camera. With no camera there is no
        /// image to wait for, so the service update runs directly and its callbacks raise
        /// BroadcastOnline or BroadcastOnlineFailed.
        /// </summary>
        private static BroadcastState _InitializeBroadcast(BroadcastEvent evt, MediaSource src) {
            ThreadUtilities.Defer(() => {
                lock (_stateLock) {
                    if (src != null) {
                        var g = src as InjectedGame;
                        _frameGrabID = g.AddVideoSink(_frameGrabSink);
                    } else {
                        // Get initial camera grab for roadhog image
                        if (AudioVisualDevices.ActiveCamera != null) {
                            _cameraGrabID = AudioVisualDevices.ActiveCamera.AddWPFSink(_frameGrabSink);
                        } else {
                            Broadcast.UpdateAsync(null,
                                () => {
                                    lock (_stateLock) {
                                        _StateMachine.ProcessEvent(BroadcastEvent.BroadcastOnline, null);
                                    }
                                },
                                () => {
                                    lock (_stateLock) {
                                        LogBroadcastEndingStack();
                                        _StateMachine.ProcessEvent(BroadcastEvent.BroadcastOnlineFailed, null);
                                    }
                                }
                            );
                        }
                    }
                }
            });            

            return BroadcastState.InitializingBroadcast;
        }

        /// <summary>
        /// Quitting the captured game drops the stream back to camera-only; quitting any other game
        /// matters only when it is the foreground game, which is then cleared.
        /// </summary>
        private static BroadcastState _GameQuit(BroadcastEvent evt, MediaSource src) {
            lock(_stateLock) {
                var g = src as InjectedGame;
                if (g == Broadcast.CapturedGame) {
                    return _ActiveGameQuit(g);
                }

                if (g.SupportedGame == Broadcast.ForegroundGame) {
                    _UpdateForegroundGame(null);
                }
                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Undoes _AddValidatedGameToBroadcast. It clears the game state and tells the game feed of
        /// the quit, passing the camera feed. The presets swap back so the camera gets the high
        /// rate and high resolution, and generated frames replace the game's video. Then the main
        /// window is shown.
        /// </summary>
        private static BroadcastState _ActiveGameQuit(InjectedGame game) {
            lock (_stateLock) {
                Broadcast.CapturedGame = null;
                Broadcast.ForegroundGame = null;
                Broadcast.GameImage = null;
                try {
                    GameFeed?.QuitGame(CameraFeed);
                }
                catch (Exception ex) {
                    Log.Exception(ex);
                }

                _primaryPeerConnection.UpdateVideoBitrate(_lowBandwidth);
                _secondaryPeerConnection.UpdateVideoBitrate(_highBandwidth);
                AudioVisualDevices.DesiredResolution = AudioVisualDevices.HighResolution;
                _RemoveSinksFromGame(game);
                _AddSinksToGame(null);
                UINotificationWindow.StillLive();
                UISolrarelMainWindowController.ShowMainWindow();
                UISolrarelMainWindowController.GameDidHookOrClose();
                return BroadcastState.Broadcasting;
            }
        }

        /// <summary>
        /// Detaches the WebRTC sink from a camera that is going away, turns camera video off on the
        /// feed, and switches the camera source to generated frames through _ConfigureCamera(null).
        /// </summary>
        private static BroadcastState _CameraDeactivated(BroadcastEvent evt, MediaSource src)
        {
            lock (_stateLock)
            {
                var c = src as Camera;
                if (c != null && _WebRtcCameraSinkID != 0)
                {
                    c.RemoveSink(_WebRtcCameraSinkID);
                    _WebRtcCameraSinkID = 0;
                }

                if (CameraFeed != null) {
                    try {
                        CameraFeed.VideoEnabled = false;
                    }
                    catch (Exception) {
                        Log.Error("Could not inform Solrarel service that camera went OFFLINE");
                    }
                }

                _ConfigureCamera(null);

                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// A newly active camera replaces generated frames: a sink ID of uint.MaxValue means the
        /// generator is running, so it is stopped before the real sink is attached.
        /// </summary>
        private static BroadcastState _CameraActivated(BroadcastEvent evt, MediaSource src)
        {
            lock (_stateLock)
            {
                var c = src as Camera;
                if (c != null)
                {
                    if (_WebRtcCameraSinkID == uint.MaxValue)
                    {
                        // Stop cursed frame generation
                        StopGeneratingFrames(_cameraFrame);
                        _WebRtcCameraSinkID = 0;
                    }
                    _ConfigureCamera(c);
                    if (CameraFeed != null) {
                        try {
                            CameraFeed.VideoEnabled = true;
                        }
                        catch (Exception) {
                            Log.Error("Could not inform Solrarel service that camera went ONLINE");
                        }
                    }
                }

                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Detaches the mic sink and turns audio off on the camera feed; unlike the camera path,
        /// nothing takes the mic's place.
        /// </summary>
        private static BroadcastState _MicrophoneDeactivated(BroadcastEvent evt, MediaSource src)
        {
            lock (_stateLock)
            {
                var m = src as Microphone;
                if (m != null && _WebRtcMicSinkID != 0)
                {
                    m.RemoveSink(_WebRtcMicSinkID);
                    _WebRtcMicSinkID = 0;
                }

                if (CameraFeed != null) {
                    try {
                        CameraFeed.AudioEnabled = false;
                    }
                    catch (Exception) {
                        Log.Error("Could not inform Solrarel service that camera went OFFLINE");
                    }
                }

                return _StateMachine.CurrentState;
            }
        }

        /// <summary>
        /// Attaches the new mic to the secondary connection and turns audio back on for the camera
        /// feed.
        /// </summary>
        private static BroadcastState _MicrophoneActivated(BroadcastEvent evt, MediaSource src)
        {
            lock (_stateLock)
            {
                var m = src as Microphone;
                if (m != null)
                {
                    _ConfigureMic(m);
                }
                if (CameraFeed != null) {
                    try {
                        CameraFeed.AudioEnabled = true;
                    }
                    catch (Exception) {
                        Log.Error("Could not inform Solrarel service that camera went ONLINE");
                    }
                }

                return _StateMachine.CurrentState;
            }
        }

        public static void MainWindowDidClose() {
            // Forwarded as an event; only the two live states react to it.
            _StateMachine.ProcessEvent(BroadcastEvent.MainWindowClosing, null, null);
        }
        #endregion

        #region Peer Connection Management
        /// <summary>
        /// The primary connection takes game video from its own external source plus desktop audio;
        /// the secondary takes camera video from another external source. _AddSinksToGame and
        /// _ConfigureCamera later feed these sources. The metrics timer starts here and is stopped
        /// in EndStream.
        /// </summary>
        private static void _InitializePeerConnections() {
            lock (_stateLock) {
                _WebRtcGameVideoSink = new WebRtcExternalVideoSource();
                _primaryPeerConnection = _CreatePeerConnection();
                _primaryPeerConnection.SelectExternalVideoSource(_WebRtcGameVideoSink);

                // Start desktop audio
                DesktopAudio.Restart();
                DesktopAudio.AddSink(WebRtcLib.WebRtcAudioSinkAdapterPtr(), _primaryPeerConnection.PeerConnection);

                _WebRtcCameraSink = new WebRtcExternalVideoSource();
                _secondaryPeerConnection = _CreatePeerConnection();
                _secondaryPeerConnection.SelectExternalVideoSource(_WebRtcCameraSink);
                _webrtcMetricsTimer = SolrarelTimer.RegisterTimer(
                        kMetricsInterval, _WebrtcMetricsTimerFired,
                        DispatcherPriority.Background, true, true);
            }
        }

        /// <summary>
        /// Attaches the active devices and subscribes to the static activation events so devices
        /// that come online mid-stream are picked up; EndStream unsubscribes them. A null camera
        /// gets generated frames through _ConfigureCamera.
        /// </summary>
        private static void _ConfigureMicAndCamera() {
            lock (_stateLock) {
                // Configure the camera
                var cam = AudioVisualDevices.ActiveCamera;
                _ConfigureCamera(cam);

                // Configure the mic
                var mic = AudioVisualDevices.ActiveMicrophone;
                if (mic != null) {
                    _ConfigureMic(mic);
                }

                Camera.CameraDidActivate += Camera_CameraDidActivate;
                Microphone.MicrophoneDidActivate += Microphone_MicrophoneDidActivate;
            }
        }

        private static void Microphone_MicrophoneDidActivate(Microphone mic) {
            _StateMachine.ProcessEvent(BroadcastEvent.MicrophoneDidActivate, mic, null);
        }

        private static void Mic_MicrophoneWillShutdown(Microphone mic) {
            // The handler removes itself before raising the event, so each subscription made in
            // _ConfigureMic reports a shutdown only once.
            lock (_stateLock) {
                mic.MicrophoneWillShutdown -= Mic_MicrophoneWillShutdown;
            }
            _StateMachine.ProcessEvent(BroadcastEvent.MicrophoneWillDeactivate, mic, null);
        }

        private static void Camera_CameraDidActivate(Camera camera) {
            _StateMachine.ProcessEvent(BroadcastEvent.CameraDidActivate, camera, null);
        }

        private static void Camera_CameraWillShutdown(Camera camera) {
            // Same self-removal as for the microphone; _ConfigureCamera adds the subscription
            // again for the next camera.
            lock (_stateLock) {
                camera.CameraWillShutdown -= Camera_CameraWillShutdown;
            }
            _StateMachine.ProcessEvent(BroadcastEvent.CameraWillDeactivate, camera, null);
        }

        /// <summary>
        /// Configures the microphone to be used for the stream
        /// </summary>
        private static void _ConfigureMic(Microphone mic) {
            lock (_stateLock) {
                if (mic != null) {
                    mic.MicrophoneWillShutdown += Mic_MicrophoneWillShutdown;
                    // Feeds the mic's audio into the secondary peer connection; the returned ID is
                    // what _MicrophoneDeactivated and _RemoveSinksFromCameraAndMic remove later.
                    _WebRtcMicSinkID = mic.AddSink(WebRtcLib.WebRtcAudioSinkAdapterPtr(), _secondaryPeerConnection.PeerConnection);
                }
            }
        }

        /// <summary>
        /// Configures the camera to be used for the broadcast
        /// </summary>
        private static void _ConfigureCamera(Camera camera) {
            lock (_stateLock) {
                if (camera != null) {
                    camera.CameraWillShutdown += Camera_CameraWillShutdown;
                    var sinkExternal = _WebRtcCameraSink.getInternalPtr();
                    // Real camera frames go to the secondary connection's external source; the
                    // sink ID is kept for later removal.
                    _WebRtcCameraSinkID = camera.AddSink(WebRtcLib.WebRtcVideoSinkAdapterPtr(), sinkExternal);
                } else if (_WebRtcCameraSink != null) {
                    // Add cursed frames
                    Resolution res = new Resolution { Width = 128, Height = 72 };
                    var context = _WebRtcCameraSink.getInternalPtr();
                    // With no camera, a 128x72 generator feeds the camera source at the timer's
                    // rate of one frame per second, and the sink ID becomes uint.MaxValue.
                    _WebRtcCameraSinkID = StartGeneratingFrames(res, WebRtcLib.WebRtcVideoSinkAdapterPtr(), context, ref _cameraFrame);
                }
            }
        }

        private static WebRtcPeerConnection _CreatePeerConnection() {
            // Each connection gets its own factory with an external audio device; audio reaches it
            // through the sinks added in _InitializePeerConnections and _ConfigureMic.
            lock (_stateLock) {
                var factory = new WebRtcPeerConnectionFactory(WebRtcAudioDevice.External);
                return factory.CreatePeerConnection();
            }
        }
        #endregion

        #region Broadcasting
        /// <summary>
        /// Ends any active broadcast stream
        /// </summary>
        public static void EndStream() {
            // Releases what a start created, in order: stage and feeds, game sinks, camera and mic
            // sinks, activation subscriptions, desktop audio, both peer connections, both external
            // sources, the metrics timer, and last the streamer. Fields are checked for null
            // first, so a repeated call skips what is already released. Unlike _Reset, the stage
            // is disposed without EndBroadcast.
            lock (_stateLock) {
                // Properly tear down the connection to the service
                if (Stage != null) {
                    var s = Stage;
                    Stage = null;
                    s.Takeover -= _stageState_StreamTakeover;
                    s.Dispose();
                }

                Broadcast.State = Broadcast.kOffline;
                GameFeed = null;
                CameraFeed = null;

                // Release our hooks into the game if one exists.
                _RemoveSinksFromGame(Broadcast.CapturedGame);

                _RemoveSinksFromCameraAndMic();

                Camera.CameraDidActivate -= Camera_CameraDidActivate;
                Microphone.MicrophoneDidActivate -= Microphone_MicrophoneDidActivate;

                DesktopAudio.Shutdown();

                if (_primaryPeerConnection != null) {
                    _primaryPeerConnection.Dispose();
                    _primaryPeerConnection = null;
                }

                if (_secondaryPeerConnection != null) {
                    _secondaryPeerConnection.Dispose();
                    _secondaryPeerConnection = null;
                }

                if(_WebRtcCameraSink != null)
                {
                    _WebRtcCameraSink.Dispose();
                    _WebRtcCameraSink = null;
                }

                if(_WebRtcGameVideoSink != null)
                {
                    _WebRtcGameVideoSink.Dispose();
                    _WebRtcGameVideoSink = null;
                }

                if(_webrtcMetricsTimer != null)
                {
                    _webrtcMetricsTimer.Invalidate();
                    _webrtcMetricsTimer = null;
                }

                _WebRtcCameraSinkID = 0;
                _WebRtcMicSinkID = 0;

                // BROADWEB-116: Shut down reyes after everything else, so that we can clearly see CDN broadcast failure in the logs
                lock (_reyesStreamerLock) {
                    // The only place in this class where both locks are held, always with
                    // _stateLock taken first.
                    _reyesStreamer?.Dispose();
                    _reyesStreamer = null;
                }
            }
        }

        private static void OnStopGameCapture(InjectedGame game)
        {
            // Raised by Broadcast when game capture stops: the frame grabber moves from the game
            // to the active camera.
            lock (_stateLock)
            {
                if (AudioVisualDevices.ActiveCamera != null)
                {
                    _cameraGrabID = AudioVisualDevices.ActiveCamera.AddSink(_frameGrabSink);
                }

                if (_frameGrabID != 0)
                {
                    game.RemoveVideoSink(_frameGrabID);
                }
                _frameGrabID = 0;
            }
        }

        private static void OnStartGameCapture(InjectedGame game)
        {
            // The reverse of OnStopGameCapture: the grabber attaches to the game and is removed
            // from the camera.
            lock (_stateLock)
            {
                _frameGrabID = game.AddVideoSink(_frameGrabSink);

                if (_cameraGrabID != 0 && AudioVisualDevices.ActiveCamera != null)
                {
                    AudioVisualDevices.ActiveCamera.RemoveSink(_cameraGrabID);
                }
                _cameraGrabID = 0;
            }
        }

        /// <summary>
        /// Native video callback for the frame grabber. Calls with empty data or zero size are
        /// dropped. At most one bitmap per 60 seconds is built and frozen so it can cross to the UI
        /// thread; the first frame always qualifies because _frameGrabTime starts at MinValue. The
        /// rest runs on the dispatcher at Render priority.
        /// </summary>
        private static void _FrameGrab(
            IntPtr data, uint byteCount, uint format,
            uint width, uint height, ulong timestamp, IntPtr context)
        {
            if (data == IntPtr.Zero || byteCount == 0 || width == 0 || height == 0)
            {
                Log.Debug("Received an invalid call to _FrameGrab, either data, byteCount, width or height was zero.");
                return;
            }

            BitmapFrame image = null;
            
            if (DateTime.Now - _frameGrabTime >= TimeSpan.FromSeconds(60))
            {
                // creating a bitmap frame unconditionally on a 60FPS feed is causing performance issues
                var bitmap = ImageUtilities.CreateBitmapSource(
                    data, (int)byteCount, (int)width, (int)height, (SolrarelVideoFormat)format);

                // A frame that cannot be converted counts as a failed upload, which refreshes the
                // broadcast just as a success would.
                if (bitmap == null)
                {
                    _StateMachine.ProcessEvent(BroadcastEvent.ImageUploadFailed, Broadcast.CapturedGame);
                    return;
                }

                image = BitmapFrame.Create(bitmap);
                image.Freeze();
                _frameGrabTime = DateTime.Now;
            }

            // Runs on the UI thread for every valid frame, even when no new image was built. The
            // image goes to GameImage or CameraImage depending on which grabber is attached. While
            // live with a game, a pending game image is uploaded once and cleared; while
            // initializing, the service update is issued with the captured game, and its callbacks
            // raise BroadcastOnline or BroadcastOnlineFailed.
            Action fn = () =>
            {
                if (image != null)
                {
                    if (_frameGrabID != 0)
                    {
                        Broadcast.GameImage = image;
                    }
                    else if (_cameraGrabID != 0)
                    {
                        Broadcast.CameraImage = image;
                    }
                }

                if (_StateMachine.CurrentState == BroadcastState.BroadcastingWithGame && Broadcast.GameImage != null)
                {
                    _UpdateBroadcastImageAsync(Broadcast.GameImage);
                    Broadcast.GameImage = null;
                }
                else if (_StateMachine.CurrentState == BroadcastState.InitializingBroadcast)
                {
                    var captured = Broadcast.CapturedGame;
                    Broadcast.UpdateAsync(
                        captured,
                        () => {
                            _StateMachine.ProcessEvent(BroadcastEvent.BroadcastOnline, captured);
                        },
                        () => {
                            _StateMachine.ProcessEvent(BroadcastEvent.BroadcastOnlineFailed, captured);
                        }
                    );
                }
            };

            // Prioritize rendering of the broadcast image call to avoid starving important user events
            UIApp.Current.Dispatcher.BeginInvoke(fn, DispatcherPriority.Render);
        }

        public static bool StartBroadcast() {
            // Accepts a camera-only start only when the debouncer is ready and returns whether it
            // did; the StartBroadcast event is raised from the callback passed to the update
            // check.
            lock (_stateLock) {
                if (_startDebouncer.IsReady()) {
                    var su = new SoftwareUpdate();
                    su.CheckForNewVersion(() => {
                        _StateMachine.ProcessEvent(BroadcastEvent.StartBroadcast, null, null);
                    });
                    return true;
                }

                return false;
            }
        }

        public static void StopBroadcast() {
            // Logs the stack and then raises StopBroadcast, which has a default handler and is
            // handled the same way in every state.
            LogBroadcastEndingStack();
            _StateMachine.ProcessEvent(BroadcastEvent.StopBroadcast, Broadcast.CapturedGame);
        }

        public static void StartStreamingGameWithPID(InjectedGame g) {
            // Game starts share the start debouncer. From Idle the update check runs first, as in
            // StartBroadcast; in any other state the event goes straight in, which from
            // Broadcasting adds the game.
            lock (_stateLock) {
                if (!_startDebouncer.IsReady()) {
                    return;
                }

                if (IsIdle) {
                    var su = new SoftwareUpdate();
                    su.CheckForNewVersion(() => {
                        _IfGameProcessEvent(g, BroadcastEvent.StartGameBroadcast);
                    });
                    return;
                }
                _IfGameProcessEvent(g, BroadcastEvent.StartGameBroadcast);
            }
        }

        public static void StopStreamingGameWithPID(InjectedGame g) {
            // A null game is ignored by _IfGameProcessEvent, as for the other game entry points.
            LogBroadcastEndingStack();
            _IfGameProcessEvent(g, BroadcastEvent.StopGameBroadcast);
        }

        public static void GameConfigurationOK(InjectedGame g) {
            // Called with the result of the configuration check started by _StartBroadcast or
            // _AddGameToBroadcast.
            _IfGameProcessEvent(g, BroadcastEvent.ConfigurationOK);
        }

        public static void AspectRatioIncorrect(InjectedGame g) {
            _IfGameProcessEvent(g, BroadcastEvent.AspectRatioUnsupported);
        }

        private static void _IfGameProcessEvent(InjectedGame g, BroadcastEvent evt) {
            lock (_stateLock) {
                if (g != null) {
                    _StateMachine.ProcessEvent(evt, g);
                }
                return;
            }
        }
        #endregion

        #region Add & Remove Sinks & Helpers

        private static void _AddSinksToGame(InjectedGame g) {
            // Feeds the primary connection's external source: from the game when one is given,
            // under the game's own lock taken after _stateLock, or else from generated frames at
            // HighResolution, in which case the sink ID becomes uint.MaxValue.
            lock (_stateLock) {
                IntPtr sinkPtr;
                if (g != null) {
                    lock (g) {
                        // Use WebRTC peer connection as game sink
                        sinkPtr = _WebRtcGameVideoSink.getInternalPtr();
                        _GameVideoSinkID = g.AddVideoSink(WebRtcLib.WebRtcVideoSinkAdapterPtr(), sinkPtr);
                        return;
                    }
                }

                // Use cursed frames as game sink
                sinkPtr = _WebRtcGameVideoSink.getInternalPtr();
                _GameVideoSinkID = StartGeneratingFrames(AudioVisualDevices.HighResolution, WebRtcLib.WebRtcVideoSinkAdapterPtr(), sinkPtr, ref _videoFrame);
            }
        }

        private static void _RemoveSinksFromGame(InjectedGame g) {
            // Releases the game's WebRTC and frame-grab sinks under the game's lock. With no game,
            // it stops the generated game frames if they are running, which the uint.MaxValue sink
            // ID shows.
            lock (_stateLock) {
                if (g != null) {
                    lock (g) {
                        if (_GameVideoSinkID != 0) {
                            g.RemoveVideoSink(_GameVideoSinkID);
                            _GameVideoSinkID = 0;
                        }

                        if (_frameGrabID != 0) {
                            g.RemoveVideoSink(_frameGrabID);
                            _frameGrabID = 0;
                        }

                        return;
                    }
                }

                if (_GameVideoSinkID == uint.MaxValue) {
                    StopGeneratingFrames(_videoFrame);
                    _GameVideoSinkID = 0;
                }
            }
        }

        private static void _RemoveSinksFromCameraAndMic()
        {
            // Removes the camera and mic sinks by their stored IDs. When no camera is active and
            // the ID marks generated frames, the generator is stopped instead; in every case both
            // IDs end at zero.
            lock (_stateLock)
            {
                if (_WebRtcCameraSinkID != 0)
                {
                    if (AudioVisualDevices.ActiveCamera != null)
                    {
                        AudioVisualDevices.ActiveCamera.RemoveSink(_WebRtcCameraSinkID);
                    }
                    else if (_WebRtcCameraSinkID == uint.MaxValue)
                    {
                        StopGeneratingFrames(_cameraFrame);
                    }

                    _WebRtcCameraSinkID = 0;
                }

                if (_WebRtcMicSinkID != 0)
                {
                    if (AudioVisualDevices.ActiveMicrophone != null)
                    {
                        AudioVisualDevices.ActiveMicrophone.RemoveSink(_WebRtcMicSinkID);
                    }

                    _WebRtcMicSinkID = 0;
                }
            }
        }

        private static void LogBroadcastEndingStack() {
            // Logs the full call stack at info level on each path that ends or fails a broadcast,
            // so the trigger can be traced.
            var stackTrace = new System.Diagnostics.StackTrace(true).ToString();
            Log.Info("*** Broadcast Ending/Failed called from " + stackTrace);
        }

        /// <summary>
        /// async void, so callers do not wait for it; the outcome is raised as ImageUploadSucceeded
        /// or ImageUploadFailed. With no broadcast ID or no image it logs and returns without
        /// raising either event. The image is JPEG-encoded at quality 80 before upload.
        /// </summary>
        private static async void _UpdateBroadcastImageAsync(BitmapFrame gameImage) {
            string broadcastId = Stage?.BroadcastID;

            if (string.IsNullOrEmpty(broadcastId)) {
                Log.Error("Failed to update lobbycard image: BroadcastID was empty");
                return;
            }

            if (gameImage == null) {
                Log.Error("Failed to update lobbycard image: gameImage was null");
                return;
            }

            byte[] encodedImage = Encode.JpegFromBitmapFrame(gameImage, 80);

            bool success = false;

            try {
                await Api.UpdateLobbyCardJpegAsync(broadcastId, encodedImage, SolrarelUser.AccessToken, SolrarelUser.Credential);
                success = true;
            } catch (Exception ex) {
                Log.Exception(ex);
            }

            if (success) {
                _StateMachine.ProcessEvent(BroadcastEvent.ImageUploadSucceeded, Broadcast.CapturedGame);
            } else {
                _StateMachine.ProcessEvent(BroadcastEvent.ImageUploadFailed, Broadcast.CapturedGame);
            }
        }
        #endregion

        #region Social
        public static void TweetNow() {
            // Tweets only when the Twitter debouncer is ready, the machine is in a live state and
            // the user can tweet; the result is posted to the reaction window when the request
            // completes.
            lock (_stateLock) {
                if (!_twitterDebouncer.IsReady()) {
                    return;
                }

                if (_StateMachine.CurrentState != BroadcastState.BroadcastingWithGame &&
                    _StateMachine.CurrentState != BroadcastState.Broadcasting) {
                    return;
                }

                if (!SolrarelUser.User.CanTweet) {
                    UIReactionWindowSource.PostErrorMessage(Resources.TxtSocialTwitterNotConfigured);
                    return;
                }

                // _TweetNow catches its own exceptions and returns false, so t.Result here holds
                // success or failure.
                _TweetNow().ContinueWith(t => {
                    if (t.Result) {
                        UIReactionWindowSource.PostSimpleMessage(Resources.TxtSocialTweetSent);
                    } else {
                        UIReactionWindowSource.PostErrorMessage(Resources.TxtSocialTweetFailed);
                    }
                });
            }
        }

        private static async Task<bool> _TweetNow() {
            bool result = false;
            try {
                // Blank or whitespace custom text falls back to the default tweet.
                string message = string.IsNullOrWhiteSpace(LucioConfig.Persistent.TweetNowText)
                    ? UITwitterPanel.DefaultTweet
                    : LucioConfig.Persistent.TweetNowText;
                await Api.PostBroadcastTweetAsync(Broadcast.Id, message, SolrarelUser.AccessToken, SolrarelUser.Credential);
                result = true;
            }
            catch (Exception ex) {
                Log.Exception(ex);
            }

            return result;
        }

        public static void PostToFacebook() {
            // Builds an attribution blob naming the current user as both sharer and broadcaster,
            // with the current Unix time. It serializes the blob to JSON, base64-encodes it and
            // puts it into the formatted stage URL, which is URL-escaped and passed as href to the
            // share dialog opened in the browser. Like tweeting, it is debounced and works only
            // while live.
            lock(_stateLock) {
                if (!_facebookDebouncer.IsReady()) {
                    return;
                }

                if (_StateMachine.CurrentState != BroadcastState.BroadcastingWithGame &&
                    _StateMachine.CurrentState != BroadcastState.Broadcasting) {
                    return;
                }
                var broadcasterName = SolrarelUser.User.Username;

                // The same timestamp goes into the blob and the formatted URL.
                long unixTimestamp = DateUtilities.ToUnixTime(DateTime.UtcNow);
                FacebookShareBlob shareAttribution = new FacebookShareBlob
                {
                    SharerCaid = SolrarelUser.User.CAID,
                    BroadcasterCaid = SolrarelUser.User.CAID,
                    ShareTime = unixTimestamp,
                };

                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(FacebookShareBlob), new DataContractJsonSerializerSettings
                {
                    UseSimpleDictionaryFormat = true
                });
                MemoryStream shareBlobBuffer = new MemoryStream();
                jsonSerializer.WriteObject(shareBlobBuffer, shareAttribution);

                String base64Entity = Convert.ToBase64String(shareBlobBuffer.ToArray());
                var shareTargetUrl = Uri.EscapeDataString(string.Format(Resources.http_FacebookShareStageUrl, broadcasterName, unixTimestamp, base64Entity));

                var facebookUriBase = "https://www.facebook.com/dialog/share?app_id=YOUR_FACEBOOK_APP_ID&display=page";
                var sharePostUri = Uri.EscapeDataString("https://www.facebook.com");
                var shareUri = facebookUriBase + "&href=" + shareTargetUrl + "&redirect_uri=" + sharePostUri;
                Log.Debug(shareUri);
                HttpUtilities.LaunchBrowser(shareUri);
            }
        }

        /// <summary>
        /// Data contract for the attribution blob; each DataMember name is the JSON key that member
        /// is written under.
        /// </summary>
        [DataContract]
        private class FacebookShareBlob
        {
            // Compile-time per-platform constants. No reason to pay for them in serialization.
            [DataMember(Name = "provider")]
            public const string Provider = "facebook";

            [DataMember(Name = "share_client_type")]
            public const string ShareClientType = "lucio";

            // Profile views and stream reporting.
            [DataMember(Name = "sharer_caid")]
            public string SharerCaid { get; set; }

            // Broadcast view and notification deep link.
            [DataMember(Name = "broadcaster_caid")]
            public string BroadcasterCaid { get; set; }

            // Timestamp of stream creation (Unix epoch time in seconds).
            [DataMember(Name = "share_time")]
            public long ShareTime { get; set; }
        }

        #endregion
    }
}
