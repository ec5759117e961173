using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Net.RestApi;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// Loads the supported games list, then watches the foreground window for a listed game: a found
    /// game is hooked through the broadcast library and reported to BroadcastManager when hooked,
    /// when it comes forward again and when it quits.
    /// </summary>
    public class ApplicationMonitor
    {
        private static readonly TimeSpan kPollInterval = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan kHookRetryInterval = TimeSpan.FromSeconds(10);
        private const uint kHookTimeoutMilliseconds = 5000;

        /// <summary>
        /// Completes with whether the games list could be had; set anew by each monitor.
        /// </summary>
        public static Task<bool> InitializationTask { get; private set; }

        /// <summary>
        /// The overlay alignment chosen in Settings (1 lays the overlay out from the left).
        /// </summary>
        public static int OverlayAlignment => LucioConfig.Persistent.OverlayAlignment;

        private List<GameDetails> _games;
        private readonly Dictionary<int, InjectedGame> _hookedGames = new Dictionary<int, InjectedGame>();
        private readonly Dictionary<int, int> _sentAlignment = new Dictionary<int, int>();
        private readonly HashSet<int> _hooking = new HashSet<int>();
        private readonly Dictionary<int, DateTime> _failedHooks = new Dictionary<int, DateTime>();
        private int _foregroundPID;
        private SolrarelTimer _pollTimer;
        private bool _shutdown;

        public ApplicationMonitor()
        {
            InitializationTask = _LoadGamesListAsync();
        }

        private async Task<bool> _LoadGamesListAsync()
        {
            try
            {
                _games = await Game.GetGamesListAsync();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            if (_games == null)
            {
                return false;
            }

            try
            {
                _StartWatching();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return true;
        }

        private void _StartWatching()
        {
            lock (this)
            {
                if (!_shutdown)
                {
                    _pollTimer = SolrarelTimer.RegisterTimer(kPollInterval, _Poll, DispatcherPriority.Background, true);
                }
            }
        }

        /// <summary>
        /// Stops watching and lets go of every hooked game.
        /// </summary>
        public void PrepareForShutdown()
        {
            lock (this)
            {
                _shutdown = true;
                _pollTimer?.Invalidate();
                _pollTimer = null;
                foreach (InjectedGame g in _hookedGames.Values)
                {
                    g.Quit();
                }
                _hookedGames.Clear();
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher.
        /// </summary>
        private void _Poll(object sender, EventArgs e)
        {
            lock (this)
            {
                if (_shutdown)
                {
                    return;
                }

                foreach (InjectedGame g in _hookedGames.Values.Where(x => x.Process.HasExited).ToList())
                {
                    _hookedGames.Remove(g.Process.Id);
                    _sentAlignment.Remove(g.Process.Id);
                    BroadcastManager.GameQuit(g);
                    g.Quit();
                }

                foreach (InjectedGame g in _hookedGames.Values)
                {
                    if (!_sentAlignment.TryGetValue(g.Process.Id, out int sent) || sent != OverlayAlignment)
                    {
                        BroadcastLib.BroadcastSetOverlayAlignment(g.Handle, OverlayAlignment);
                        _sentAlignment[g.Process.Id] = OverlayAlignment;
                    }
                }

                IntPtr windowHandle = GetForegroundWindow();
                int threadId = (int)GetWindowThreadProcessId(windowHandle, out uint pid);
                int previousForeground = _foregroundPID;
                _foregroundPID = (int)pid;
                if (windowHandle == IntPtr.Zero || pid == 0 || pid == Process.GetCurrentProcess().Id)
                {
                    return;
                }

                if (_hookedGames.TryGetValue((int)pid, out InjectedGame hooked))
                {
                    if (previousForeground != (int)pid)
                    {
                        BroadcastManager.GameCameForward(hooked);
                    }
                    return;
                }

                if (_hooking.Contains((int)pid) || (_failedHooks.TryGetValue((int)pid, out DateTime failedAt) && DateTime.UtcNow - failedAt < kHookRetryInterval))
                {
                    return;
                }

                Process process;
                try
                {
                    process = Process.GetProcessById((int)pid);
                }
                catch (ArgumentException)
                {
                    return;
                }

                GameDetails game = _FindGame(process.ProcessName, _GetWindowTitle(windowHandle));
                if (game != null)
                {
                    _hooking.Add((int)pid);
                    Task.Run(() => _Hook(process, game, windowHandle, threadId));
                }
            }
        }

        /// <summary>
        /// The listed game whose process name (and window title, where the list gives one) fits;
        /// the profile's own game and capture process names count too.
        /// </summary>
        private GameDetails _FindGame(string processName, string windowTitle)
        {
            bool Fits(string name) => string.Equals(name, processName, StringComparison.OrdinalIgnoreCase) || string.Equals(name, processName + ".exe", StringComparison.OrdinalIgnoreCase);

            GameDetails listed = _games.FirstOrDefault(x => x.ProcessNames != null && x.ProcessNames.Any(Fits) && (string.IsNullOrEmpty(x.WindowTitle) || windowTitle.Contains(x.WindowTitle)));
            if (listed != null)
            {
                return listed;
            }

            ConfigurationProfile.SourcesSettings sources = LucioConfig.Profiles.Active.Sources;
            bool isGame = sources.GameProcessNames.Any(Fits);
            bool isCapture = sources.CaptureProcessNames.Any(Fits);
            if (!isGame && !isCapture)
            {
                return null;
            }
            return new GameDetails { Id = processName, Name = processName, ProcessNames = new[] { processName }, Supported = sources.AllowUnsupportedGames, IsCaptureSoftware = isCapture };
        }

        /// <summary>
        /// Runs off the UI thread, since waiting for the hook blocks; the hooked game is handed back
        /// to the UI dispatcher.
        /// </summary>
        private void _Hook(Process process, GameDetails game, IntPtr windowHandle, int threadId)
        {
            IntPtr handle = BroadcastLib.BroadcastInjectTarget((uint)process.Id, (uint)threadId);
            bool hooked = handle != IntPtr.Zero && BroadcastLib.BroadcastWaitForProcessHook((uint)process.Id, kHookTimeoutMilliseconds);
            if (!hooked && handle != IntPtr.Zero)
            {
                BroadcastLib.BroadcastDestroyGame(handle);
            }

            UIApp.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (this)
                {
                    _hooking.Remove(process.Id);
                    if (!hooked)
                    {
                        Log.Info($"Could not hook {game.Name} ({process.Id})");
                        _failedHooks[process.Id] = DateTime.UtcNow;
                        return;
                    }
                    if (_shutdown)
                    {
                        BroadcastLib.BroadcastDestroyGame(handle);
                        return;
                    }

                    InjectedGame g = new InjectedGame(process, game, windowHandle, threadId)
                    {
                        Handle = handle,
                        Hooked = true
                    };
                    BroadcastLib.BroadcastAcknowledgeHook(handle);
                    BroadcastLib.BroadcastSetOverlayAlignment(handle, OverlayAlignment);
                    _sentAlignment[process.Id] = OverlayAlignment;
                    _RegisterGameEvents(g);
                    _hookedGames[process.Id] = g;
                    _failedHooks.Remove(process.Id);
                    BroadcastManager.GameHooked(g);
                }
            }));
        }

        /// <summary>
        /// The events the hook in the game sets for the client.
        /// </summary>
        private static void _RegisterGameEvents(InjectedGame g)
        {
            void On(SolrarelStringConstant name, Action action)
            {
                g.EventManager.RegisterEventWaitHandleNamed(name).Handler += (sender, e) => action();
            }

            On(SolrarelStringConstant.kSolrarelEvtStartStreaming, () => BroadcastManager.StartStreamingGameWithPID(g));
            On(SolrarelStringConstant.kSolrarelEvtStopStreaming, () => BroadcastManager.StopStreamingGameWithPID(g));
            On(SolrarelStringConstant.kSolrarelEvtConfigurationOK, () => BroadcastManager.GameConfigurationOK(g));
            On(SolrarelStringConstant.kSolrarelEvtUnsupportedAspectRatio, () => BroadcastManager.AspectRatioIncorrect(g));
            On(SolrarelStringConstant.kSolrarelEvtSettings, () => UISolrarelMainWindowController.ShowMainWindow());
            On(SolrarelStringConstant.kSolrarelEvtTweetNow, () => BroadcastManager.TweetNow());
            On(SolrarelStringConstant.kSolrarelEvtToggleOverlay, () =>
            {
                LucioConfig.Persistent.HideMessages = !LucioConfig.Persistent.HideMessages;
                LucioConfig.Save();
                UIReactionWindowSource.DrawOverlay();
            });
            On(SolrarelStringConstant.kSolrarelEvtEnableAutoReaction, () => UIReactionWindowSource.AutoReactionsEnabled = true);
            On(SolrarelStringConstant.kSolrarelEvtDisableAutoReaction, () => UIReactionWindowSource.AutoReactionsEnabled = false);
            On(SolrarelStringConstant.kSolrarelEvtAPIHookInstalled, () => Log.Info($"Graphics hook installed in {g.Name}"));
            g.EventManager.MonitorEvents();
        }

        private static string _GetWindowTitle(IntPtr windowHandle)
        {
            StringBuilder title = new StringBuilder(256);
            GetWindowText(windowHandle, title, title.Capacity);
            return title.ToString();
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);
    }
}
