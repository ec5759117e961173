/*
 * Runs the WPF application object. At startup it rejects Windows versions older than 6.1, pauses
 * briefly when relaunched with the self-update argument, hooks session-ending, suspend and
 * unobserved-task events, and shows the notification window. It then either warns that the health
 * check failed or logs the version and runs an update check whose completion starts
 * UIWindowController on the UI thread. A tray icon with settings, update and exit entries is
 * created and removed on demand. Shutdown goes through StartShutdownSequence, which cancels the
 * shared token before threads and timers are stopped; ApplicationExit then closes windows, devices
 * and logging mail slots.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Solrarel.Broadcasting;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;
using Solrarel.UIDependencies;
using Microsoft.Win32;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using MenuItem = System.Windows.Forms.MenuItem;
using ContextMenu = System.Windows.Forms.ContextMenu;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : IUIApp
    {
        private const string kApplication = "Lucio";

        // Source code is written to look for this argument on the command line; if present, we are executing
        // a self-update after having been recently killed and restarted for updating. Do not change its name
        // or value without changing the corresponding alteration in the source code.
        public const string kSelfUpdateArg = "self-update";

        /// <summary>
        /// The timeout for a WebClientWithTimeout; the pings below have their own.
        /// </summary>
        private static readonly TimeSpan kCheckInternetTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Stays null until the first InitializeClient call. Each later call prepares the old
        /// monitor for shutdown before replacing it, and StartShutdownSequence prepares whichever
        /// one is current.
        /// </summary>
        private ApplicationMonitor _AppMonitor = null;
        /// <summary>
        /// Cache for Version; it is filled on first read from the entry assembly's file version
        /// resource.
        /// </summary>
        private static string _version = null;
        /// <summary>
        /// Shown in ApplicationStartup before the health check and closed first in ApplicationExit.
        /// </summary>
        private UtilityWindow _notificationWindow = new UtilityWindow();
        private NotifyIcon _icon;
        /// <summary>
        /// Also serves as the flag that a tray icon exists: CreateSystemTrayIcon returns early
        /// while it is non-null, and RemoveSystemTrayIcon sets it back to null.
        /// </summary>
        private IContainer _components;
        /// <summary>
        /// Created once and cancelled once in StartShutdownSequence; it is never recreated, so the
        /// token stays cancelled for the rest of the process.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Cancelled when shutdown begins, so anything started after that sees it cancelled.
        /// </summary>
        public CancellationToken ApplicationCancellationToken { get { return _cts.Token; } }

        /// <summary>
        /// Yields null if Application.Current is not an App.
        /// </summary>
        public static App CurrentApp
        {
            get
            {
                return Application.Current as App;
            }
        }

        public static string Version
        {
            get
            {
                // An empty ProductVersion is treated like an unread one, so in that case the file
                // version resource is read again on every call.
                if (String.IsNullOrEmpty(_version))
                {
                    _version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).ProductVersion;
                }

                return _version;
            }
        }

        /// <summary>
        /// Runs the asynchronous health check on a thread-pool task and blocks the calling thread
        /// on Result until it completes. Program registers this method with UIApp, and
        /// ApplicationStartup calls it through UIApp.
        /// </summary>
        public static bool CheckSolrarelConnection()
        {
            return Task.Run(async () => { return await Api.HealthCheckAsync(); }).Result;
        }

        /// <summary>
        /// Pings three public hosts in parallel and reports online if at least one replies
        /// successfully.
        /// </summary>
        public static async Task<bool> CheckInternetConnectionAsync()
        {
            // Returns true only for a reply with Success status; a timeout, error status or thrown
            // exception all count as offline.
            Func<String, bool> fnPing = hostNameOrAddress => {
                bool isOffline = true;

                try
                {
                    using (Ping pinger = new Ping())
                    {
                        // Waits up to 2000 ms per host with a 32-byte zero-filled payload.
                        var reply = pinger.Send(hostNameOrAddress, 2000, new byte[32], new PingOptions());
                        isOffline = reply.Status != IPStatus.Success;
                    }
                }
                catch (Exception)
                {
                }

                return !isOffline;
            };

            var tests = new[] {
                    Task.Run(()=> fnPing.Invoke("www.apple.com")),
                    Task.Run(() => fnPing.Invoke("www.google.com")),
                    Task.Run(() => fnPing.Invoke("www.amazon.com"))
            };

            // Waits for all three pings, so the result is known only when the slowest one finishes
            // or times out.
            await Task.WhenAll(tests);

            // For example, results false, true, false give a count of 1, which returns true. Only
            // all three failing returns false.
            return tests.Where(x=>x.Result).Count() > 0;
        }

        private void ApplicationStartup(object sender, System.Windows.StartupEventArgs e)
        {
            Version version = Environment.OSVersion.Version;
            // Windows 7 is version 6.1. A 6.0 system fails because Minor 0 < 1, while 6.1, 6.2 and
            // 10.0 pass.
            if (version.Major < 6 || (version.Major == 6 && version.Minor < 1))
            {
                // Windows 7 is required since we are dependent on WASAPI.
                string operatingSystem = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName") as string;
                // The message includes the registry ProductName upper-cased, so a missing value
                // would make ToUpper throw here.
                NotificationWindow.Warning(solrarel.Properties.Resources.TxtRequiredOS, String.Format(solrarel.Properties.Resources.TxtOSNotSupported, operatingSystem.ToUpper()), null);
                // Blocks the UI thread for three seconds before requesting shutdown, then returns
                // so none of the handlers below are attached.
                System.Threading.Thread.Sleep(3000);
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Matches only when the single argument is exactly kSelfUpdateArg; extra arguments
            // skip the pause.
            if (e.Args.Length == 1 && e.Args[0] == App.kSelfUpdateArg)
            {
                // Give the old process a moment to entirely die once killed.
                System.Threading.Thread.Sleep(1000);
            }

            this.SessionEnding += this.App_SessionEnding;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            _notificationWindow.Show();

            // Program wires UIApp's check to CheckSolrarelConnection above, so this blocks startup
            // until the health check returns.
            if (!UIApp.CheckSolrarelConnection())
            {
                // The final false is the autoDismiss flag, so the warning stays up until clicked,
                // and clicking starts shutdown.
                NotificationWindow.Warning(solrarel.Properties.Resources.TxtNoInternetConnection, solrarel.Properties.Resources.TxtInternetConnectionRequired, solrarel.Properties.Resources.TxtClickToExit, () => App.CurrentApp.StartShutdownSequence(), false);
            }
            else
            {
                Solrarel.Diagnostics.Log.Info("Running Solrarel version=" + App.Version);

                if (!LucioConfig.Profiles.Active.UsedDefaultValues)
                {
                    Log.Info("Testing configuration present. Non-default values may be in use.");
                }

                // The completion may arrive on any thread SoftwareUpdate uses, so
                // Dispatcher.Invoke moves UIWindowController.Start onto the UI thread.
                CheckForNewVersionAsync(() => { System.Windows.Application.Current.Dispatcher.Invoke(() => { UIWindowController.Start(); }); });
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Suspend is acted on; nothing here handles resume.
            if (e.Mode == PowerModes.Suspend)
            {
                // stop if it's in the middle - it'll re-init after resume.
                BroadcastManager.StopBroadcast();
            }
        }

        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // The session-ending request is not cancelled; shutdown simply starts alongside it.
            this.StartShutdownSequence();
        }

        /// <summary>
        /// Safe to call repeatedly: the _components guard makes later calls no-ops until
        /// RemoveSystemTrayIcon runs.
        /// </summary>
        public void CreateSystemTrayIcon()
        {
            if (_components != null)
            {
                // We are already initialized with a system tray icon.
                return;
            }

            _components = new Container();

            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/solrarel-ui;component/Resources/solrarel.ico")).Stream;
            _icon = new NotifyIcon(_components);
            _icon.Icon = new Icon(iconStream);
            _icon.Visible = true;

            _icon.DoubleClick += delegate (object obj, EventArgs e)
            {
                // Double-clicks are ignored until a user access token exists.
                if (String.IsNullOrEmpty(SolrarelUser.AccessToken))
                {
                    return;
                }

                UISolrarelMainWindowController.ShowMainWindow();
            };

            // After the check completes, the ready-to-broadcast notification is shown on the UI
            // thread.
            MenuItem checkUpdateMenuItem = new MenuItem(solrarel.Properties.Resources.CheckForUpdate, new System.EventHandler((object obj, System.EventArgs e) =>
            {
                CheckForNewVersionAsync(() =>
                {
                    App.Current.Dispatcher.Invoke(() => {
                        NotificationWindow.ReadyToBroadcastNotification();
                    });
                });
            }));

            MenuItem exitMenuItem = new MenuItem(solrarel.Properties.Resources.Exit, new System.EventHandler((object obj, System.EventArgs e) =>
            {
                  // Exit is refused while BroadcastManager reports not idle; the warning's action
                  // opens the main window instead.
                  if(!BroadcastManager.IsIdle){
                    NotificationWindow.Warning("Still broadcasting...", "YOU NEED TO STOP YOUR BROADCAST", "", () => UISolrarelMainWindowController.ShowMainWindow());
                    return;
                }

                // The icon is removed before shutdown so it does not linger in the tray.
                this.RemoveSystemTrayIcon();
                this.StartShutdownSequence();
            }));

            MenuItem settings = new MenuItem(solrarel.Properties.Resources.Settings, new System.EventHandler((object obj, System.EventArgs e) =>
            {
                if (String.IsNullOrEmpty(SolrarelUser.AccessToken))
                {
                    return;
                }

                UISolrarelMainWindowController.ShowMainWindow();
            }));
            _icon.ContextMenu = new ContextMenu();
            _icon.ContextMenu.MenuItems.Add(settings);
            _icon.ContextMenu.MenuItems.Add(checkUpdateMenuItem);
            _icon.ContextMenu.MenuItems.Add(exitMenuItem);
        }

        public void RemoveSystemTrayIcon()
        {
            if (_components == null)
            {
                return;
            }

            // Hidden before disposal so the tray area drops it at once.
            _icon.Visible = false;

            // Clean up system tray icon resources.
            _components.Dispose();
            _icon.Dispose();
            // Both fields are cleared so a later CreateSystemTrayIcon builds a fresh icon.
            _components = null;
            _icon = null;
        }

        private void LogException(String message, Exception e)
        {
            try
            {
                // The null-conditional operators mean a null exception or a missing inner
                // exception just leaves blanks in the message.
                Log.Error(message + " " + e?.Message + " " + e?.InnerException?.Message);
            }
            catch { } // In case we're in the middle of a shutdown sequence for some reason.
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogException("Unobserved TaskScheduler Exception", e.Exception);
            // Marks the exception observed after logging it, so the task system treats it as
            // handled.
            e.SetObserved();
        }

        /// <summary>
        /// This will completely close down the entire application and all of its sub-threads.
        /// </summary>
        public void StartShutdownSequence()
        {
            // Shuts down immediately, with no wait.
            StartShutdownSequence(waitTime: TimeSpan.Zero);
        }

        public void StartShutdownSequence(TimeSpan waitTime)
        {
            try
            {
                Log.Debug("Shutting down Solrarel...");

                // The steps run in order: the broadcast stream ends first, then the monitor is
                // prepared, then the token is cancelled before threads and timers are torn down,
                // so work started after this point sees cancellation.
                BroadcastManager.EndStream();

                _AppMonitor?.PrepareForShutdown();

                _cts.Cancel();
                ThreadUtilities.TerminateApplicationThreads();
                SolrarelTimer.InvalidateTimers();

                // Blocks the calling thread for waitTime before Shutdown; TimeSpan.Zero makes it
                // return at once.
                Thread.Sleep(waitTime);

                System.Windows.Application.Current.Shutdown();
            }
            catch { } // In case we're in the middle of a shutdown sequence for some reason.
        }

        private void ApplicationExit(object sender, System.Windows.ExitEventArgs args)
        {
            // The notification window closes first, then devices and logging mail slots, and the
            // main window last.
            _notificationWindow.Close();
            AudioVisualDevices.Shutdown();
            Solrarel.Interop.BroadcastLib.TerminateLoggingMailSlots();
            UISolrarelMainWindowController.CloseMainWindow(false);
        }

        /// <summary>
        /// Devices are initialized before the monitor is replaced; any previous monitor is prepared
        /// for shutdown first so two are never both active.
        /// </summary>
        public void InitializeClient()
        {
            AudioVisualDevices.Initialize();

            if (_AppMonitor != null)
            {
                _AppMonitor.PrepareForShutdown();
            }
            _AppMonitor = new ApplicationMonitor();
        }

        public void ResetClient()
        {
            Log.RotateAndUpload();
        }

        private void CheckForNewVersionAsync(Action completion)
        {
            // Each call creates a new SoftwareUpdate and passes the completion straight through;
            // this method itself returns without waiting for the check.
            var job = new SoftwareUpdate();
            job.CheckForNewVersion(completion);
        }
        
        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            // Registered before base.OnStartup, so the handlers exist before the Startup event
            // creates any windows.
            this.RegisterAutoSelect(typeof(TextBox));
            this.RegisterAutoSelect(typeof(PasswordBox));
            base.OnStartup(eventArgs);
        }

        private void RegisterAutoSelect(Type textBoxType)
        {
            // Class handlers apply to every instance of the given type across the whole
            // application, not to a single control.
            System.Windows.EventManager.RegisterClassHandler(textBoxType, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SelectivelyIgnoreMouseButton));
            System.Windows.EventManager.RegisterClassHandler(textBoxType, UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(this.SelectAllText));
            System.Windows.EventManager.RegisterClassHandler(textBoxType, Control.MouseDoubleClickEvent, new RoutedEventHandler(this.SelectAllText));
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Climbs the visual tree from the clicked element to its owning TextBox, since a click
            // usually lands on an inner part of the template.
            DependencyObject visual = e.OriginalSource as UIElement;
            while (visual != null && !(visual is TextBox))
            {
                visual = VisualTreeHelper.GetParent(visual);
            }

            if (visual != null)
            {
                var textBox = (TextBox)visual;
                // The first click on an unfocused box only focuses it and is marked handled, so
                // the caret is not placed and the select-all from GotKeyboardFocus survives. Later
                // clicks behave normally.
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            var source = e.OriginalSource;
            // Only TextBox and PasswordBox sources are selected; any other source is ignored.
            if (typeof(TextBox).IsInstanceOfType(source))
            {
                (source as TextBox).SelectAll();
            }
            else if (typeof(PasswordBox).IsInstanceOfType(source))
            {
                (source as PasswordBox).SelectAll();
            }
        }

        #region IUIApp

        /// <summary>
        /// Exposes the Application's Exit event and Dispatcher through IUIApp by forwarding to the
        /// inherited members.
        /// </summary>
        event ExitEventHandler IUIApp.Exit
        {
            add => this.Exit += value;
            remove => this.Exit -= value;
        }

        System.Windows.Threading.Dispatcher IUIApp.Dispatcher
        {
            get => this.Dispatcher;
        }
        #endregion

        #region

        /// <summary>
        /// A WebClient whose requests get a fixed timeout; for example, kCheckInternetTimeout of 5
        /// s becomes 5000 ms on each WebRequest.
        /// </summary>
        class WebClientWithTimeout : System.Net.WebClient
        {
            private TimeSpan _timeout;

            public WebClientWithTimeout(TimeSpan timeout)
            {
                _timeout = timeout;
            }

            protected override System.Net.WebRequest GetWebRequest(Uri address)
            {
                System.Net.WebRequest wr = base.GetWebRequest(address);
                wr.Timeout = (int)_timeout.TotalMilliseconds;
                return wr;
            }
        }

        #endregion
    }
}
