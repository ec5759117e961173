/*
 * Process entry point. It exits at once if another instance holds the instance lock, parses
 * arguments, then opens a nested stack of disposable service singletons (configuration, REST
 * clients, broadcast and WebRTC libraries, error tracking, logging, system info). These stay alive
 * while the WPF application runs and are disposed in reverse order when it returns. Inside that
 * scope it installs an unhandled-exception logger and registers the factories and callbacks
 * through which the UI-independent layers create windows and notifications, then runs App.
 * Exceptions inside the scope go to the log; exceptions outside it go to a boot-fatal text file
 * under the user profile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Solrarel.Broadcasting;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Net.RestApi;
using Solrarel.Runtime;
using Solrarel.UIDependencies;
using solrarel;

namespace Solrarel
{
    static class Program
    {
        /// <summary>
        /// Environment name passed to MegamanApiClient along with the app version.
        /// </summary>
        private const String MegamanEnvironment = "release";

        /// <summary>
        /// 0x6400000 is 104,857,600 bytes, which is 100 × 1024 × 1024.
        /// </summary>
        const int kMaxLogFileSize = 0x6400000; // 100 MB

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // A second instance returns here without touching configuration, logging or any
                // API client.
                if (!AppInstanceLock.TryAcquire(out AppInstanceLock instanceLock))
                {
                    return; // Instance lock could not be acquired, so this is not the first instance.
                }

                AppArgs.Parse(args);
                string appVersion = GetAppVersion();

                // The lock is held until app.Run returns and every service below has been
                // disposed.
                using (instanceLock)
                {
                    // Order matters: configuration comes first because the Log arguments read the
                    // active profile, and the error tracker is created before Log and handed to
                    // it, so Log is disposed before the tracker. The upload callback reads the
                    // user token and credential when an upload runs, not now.
                    using (LucioConfig.Init(new LucioConfigProvider()))
                    using (Api.Init(new ApiClient("https://api.service.example")))
                    using (PaymentsApi.Init(new PaymentsApiClient("https://payments.service.example")))
                    using (ImagesApi.Init(new ImagesApiClient("https://images.service.example")))
                    using (StaticApi.Init(new StaticApiClient("https://static.service.example")))
                    using (RealtimeApi.Init(new RealtimeApiClient("https://realtime.service.example")))
                    using (LakituApi.Init(new LakituApiClient("https://lakitu.service.example")))
                    using (MegamanApi.Init(new MegamanApiClient("https://events.service.example", "lucio", appVersion, MegamanEnvironment)))
                    using (BroadcastLib.Init(new SolrarelBroadcastLib()))
                    using (WebRtcLib.Init(new SolrarelWebRtcLib()))
                    using (IErrorTracker errorTracker = ErrorTracker.Init(new SentryErrorTracker(solrarel.App.Version)))
                    using (Log.Init(new RuntimeLog(errorTracker, LucioConfig.Profiles.Active.Logging.LogLevel, LucioConfig.Profiles.Active.Logging.FlushLevel, kMaxLogFileSize, LucioConfig.Profiles.Active.Logging.DisableUpload, async (path, fileName, logDataStream) => await Api.PostLargeFileUploadAsync(path, fileName, logDataStream, "text/plain", SolrarelUser.AccessToken, SolrarelUser.Credential))))
                    using (SysInfo.Init(new SysInfoProvider()))
                    {
                        try
                        {
                            ErrorTracker.ConfigureScope("UNKNOWN", "UNKNOWN");

                            AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs e) =>
                            {
                                // Terminating exceptions are logged as fatal and others as
                                // ordinary exceptions; the object is cast to Exception either way.
                                if (e.IsTerminating)
                                {
                                    Log.Fatal((Exception)e.ExceptionObject);
                                }
                                else
                                {
                                    Log.Exception((Exception)e.ExceptionObject);
                                }
                            };

                            // The factory reads configuration each time it runs. Only UseReyesV4
                            // equal to true gives StageV4; any other value gives StageV5.
                            StageFactory.Init(() => {return LucioConfig.Profiles.Active.Net.UseReyesV4 == true ? (IStage)new StageV4() : new StageV5();});
                            RtCdnApiClientFactory.Configure((streamID, streamUrl) => new RtCdnApiClient(streamID, streamUrl));
                            
                            // Mail slots are set up before WebRTC initialization, which takes a
                            // log sink from BroadcastLib; App's exit handler tears them down.
                            BroadcastLib.EstablishLoggingMailSlots();
                            WebRtcLib.WebRtcInitialize(BroadcastLib.BroadcastGetWebrtcLogSink(), LucioConfig.Profiles.Active.Logging.WebRtcLevel);
                            
                            // The application getter reads Application.Current when called, so
                            // these callbacks only find an App once it is constructed below.
                            UIApp.Init(() => System.Windows.Application.Current as IUIApp, () => appVersion, null, solrarel.App.CheckSolrarelConnection, solrarel.App.CheckInternetConnectionAsync, () => solrarel.App.kSelfUpdateArg);
                            // Each delegate forwards to the matching static
                            // InstructionOverlayWindow method, so lower layers can show overlay
                            // states without referencing the window type.
                            UIInstructionOverlayWindow.Init(() => new InstructionOverlayWindow(),g => InstructionOverlayWindow.PreparingStream(g), g => InstructionOverlayWindow.ReadyToBroadcast(g), g => InstructionOverlayWindow.Online(g), g => InstructionOverlayWindow.GameAdded(g), (g, version) => InstructionOverlayWindow.SoftwareUpdateNotification(g, version), (fn, g) => InstructionOverlayWindow.RenderInstruction(fn, g), (g, isInMaintenance) => InstructionOverlayWindow.MaintenanceMode(g, isInMaintenance), g => InstructionOverlayWindow.UnsupportedAspectRatio(g), g => InstructionOverlayWindow.AVDevicesNotSet(g), g => InstructionOverlayWindow.CameraIsBusy(g), (g, message, subtext, settingsText) => InstructionOverlayWindow.BroadcastFailed(g, message, subtext, settingsText), g => InstructionOverlayWindow.Offline(g));
                            UINotificationWindow.Init(() => NotificationWindow.ReadyToBroadcastNotification(), () => NotificationWindow.Offline(), (message, subtext, instruction) => NotificationWindow.BroadcastFailed(message, subtext, instruction), (isInMaintenance) => NotificationWindow.MaintenanceMode(isInMaintenance), (title, message, instruction, action, autoDismiss) => NotificationWindow.Info(title, message, instruction, action, autoDismiss), (title, message, instruction, action, autoDismiss) => NotificationWindow.Warning(title, message, instruction, action, autoDismiss), () => NotificationWindow.StillLive(), () => NotificationWindow.StillLiveNoWindow(), () => NotificationWindow.Live());
                            UIReactionWindowSource.Init(() => ReactionWindowSource.DrawOverlay(), (text) => ReactionWindowSource.PostSimpleMessage(text), (text) => ReactionWindowSource.PostErrorMessage(text), () => ReactionWindowSource.AutoReactionsEnabled, (value) => ReactionWindowSource.AutoReactionsEnabled = value, () => ReactionWindowSource.StartProcessingReactions(), () => ReactionWindowSource.StopProcessingReactions());
                            UIWindowController.Init(showFailure => new AuthenticationWindow(showFailure), (username, password, wasFailed) => new OTPWindow(username, password, wasFailed));
                            UISolrarelMainWindowController.Init(() => new SolrarelMainWindow());

                            // The handler brings up the main window whenever the instance lock
                            // raises AppStarted.
                            instanceLock.AppStarted += (object sender, EventArgs e) => { UISolrarelMainWindowController.ShowMainWindow(); };

                            solrarel.App app = new solrarel.App();
                            app.InitializeComponent();
                            // Run blocks until the application shuts down, after which the using
                            // blocks dispose every service in reverse order.
                            app.Run();
                        }
                        catch (Exception ex)
                        {
                            // Log is still usable here because this catch is inside the using
                            // scope.
                            Log.Fatal(ex);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    // Logging may not exist yet, so the failure is written straight to a .solrarel
                    // folder in the user profile.
                    string rootFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solrarel");
                    if (!Directory.Exists(rootFolderPath))
                    {
                        Directory.CreateDirectory(rootFolderPath);
                    }

                    // FileMode.Create overwrites the file, so only the latest boot failure is
                    // kept.
                    using (FileStream stream = File.Open(Path.Combine(rootFolderPath, "boot-fatal.txt"), FileMode.Create, FileAccess.Write))
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine($"Exception: {e}");
                        writer.WriteLine();
                        if (e.InnerException != null)
                        {
                            writer.WriteLine($"InnerException: {e.InnerException}");
                            writer.WriteLine();
                        }
                    }
                }
                catch (Exception)
                {
                    // C'est la vie.
                }
            }
        }

        private static string GetAppVersion()
        {
            // Reads the same ProductVersion as App.Version, but without caching.
            return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion;
        }
    }
}
