using System;
using System.IO;
using System.Linq;
using System.Threading;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Net.RestApi;
using Solrarel.Runtime;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The log as Program.Main builds it: Log over RuntimeLog, which writes through the broadcast
    /// library's file sink (stubs/native), WebRTC logging into the same sink, and rotated logs
    /// uploaded through Api to the service stand-in.
    /// </summary>
    public class LoggingTests : IClassFixture<ServiceStandIn>, IDisposable
    {
        private static readonly string LogFile = Path.Combine(AppPaths.LogDirectory, RuntimeLog.kLogFilename);
        private static readonly string UploadFile = Path.Combine(AppPaths.LogDirectory, RuntimeLog.kUploadFilename);
        private readonly ServiceStandIn service;
        private readonly AuthOkResult auth;
        private readonly IDisposable config;
        private readonly IBroadcastLib broadcastLib;
        private readonly IWebRtcLib webRtcLib;

        public LoggingTests(ServiceStandIn service)
        {
            this.service = service;
            if (Directory.Exists(AppPaths.LogDirectory))
            {
                Directory.Delete(AppPaths.LogDirectory, true);
            }
            config = LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
            broadcastLib = BroadcastLib.Init(new SolrarelBroadcastLib());
            webRtcLib = WebRtcLib.Init(new SolrarelWebRtcLib());
            auth = (AuthOkResult)Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null).Result;
        }

        public void Dispose()
        {
            Log.Close();
            WebRtcLib.Close();
            BroadcastLib.Close();
            webRtcLib.Dispose();
            broadcastLib.Dispose();
            config.Dispose();
        }

        private static string Read(string path)
        {
            using (var reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void MessagesLandInTheLogFileAndRotationMovesItAsideAndUploadsIt()
        {
            // Program.Main's upload function, with the tokens of this sign-in.
            using (Log.Init(new RuntimeLog(null, LogSeverity.Info, LogSeverity.Debug, 0x6400000, false, async (path, fileName, data) =>
                await Api.PostLargeFileUploadAsync(path, fileName, data, "text/plain", auth.AccessToken, auth.Credential))))
            {
                WebRtcLib.WebRtcInitialize(BroadcastLib.BroadcastGetWebrtcLogSink(), WebRtcLogSeverity.Info);
                Log.Debug("below the level");
                Log.Info("broadcast starting ü");
                Log.Error("camera went away");

                string logged = Read(LogFile);
                Assert.Contains("broadcast starting ü", logged);
                Assert.Contains("camera went away", logged);
                Assert.Contains("webrtc stand-in initialized", logged);
                Assert.DoesNotContain("below the level", logged);

                Log.RotateAndUpload();
                Log.Info("after rotation");

                Assert.Contains("camera went away", Read(UploadFile));
                Assert.DoesNotContain("after rotation", Read(UploadFile));
                Assert.Contains("after rotation", Read(LogFile));
                Assert.DoesNotContain("camera went away", Read(LogFile));

                string uploads = Path.Combine(service.UploadsDir, "log");
                Assert.True(SpinWait.SpinUntil(() => Directory.Exists(uploads) && Directory.GetFiles(uploads, "log_*").Any(), 10000));
                Thread.Sleep(200);
                Assert.Equal(Read(UploadFile), Read(Directory.GetFiles(uploads, "log_*").Single()));
            }
        }
    }
}
