using System;
using System.IO;
using System.Threading;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Runtime;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The log as Program.Main builds it: Log over RuntimeLog, which writes through the broadcast
    /// library's file sink (stubs/native), and WebRTC logging into the same sink.
    /// </summary>
    public class LoggingTests : IDisposable
    {
        private static readonly string LogFile = Path.Combine(AppPaths.LogDirectory, RuntimeLog.kLogFilename);
        private static readonly string UploadFile = Path.Combine(AppPaths.LogDirectory, RuntimeLog.kUploadFilename);
        private readonly IBroadcastLib broadcastLib;
        private readonly IWebRtcLib webRtcLib;

        public LoggingTests()
        {
            if (Directory.Exists(AppPaths.LogDirectory))
            {
                Directory.Delete(AppPaths.LogDirectory, true);
            }
            broadcastLib = BroadcastLib.Init(new SolrarelBroadcastLib());
            webRtcLib = WebRtcLib.Init(new SolrarelWebRtcLib());
        }

        public void Dispose()
        {
            Log.Close();
            WebRtcLib.Close();
            BroadcastLib.Close();
            webRtcLib.Dispose();
            broadcastLib.Dispose();
        }

        private static string Read(string path)
        {
            using (var reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void MessagesLandInTheLogFileAndRotationMovesItAsideForUpload()
        {
            string uploaded = null;
            using (Log.Init(new RuntimeLog(null, LogSeverity.Info, LogSeverity.Debug, 0x6400000, false, async (path, fileName, data) =>
            {
                uploaded = await new StreamReader(data).ReadToEndAsync();
            })))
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
                SpinWait.SpinUntil(() => uploaded != null, 5000);
                Assert.Contains("camera went away", uploaded);
            }
        }
    }
}
