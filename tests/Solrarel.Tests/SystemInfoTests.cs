using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using solrarel;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Solrarel.Net.RestApi;
using Solrarel.Runtime;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// J40/J55: the hardware SysInfo knows, sent to the encoder selection service and uploaded after
    /// sign-in. WMI does not answer under Mono, so the tests hand SysInfo the hardware they made.
    /// </summary>
    public class SystemInfoTests : IClassFixture<ServiceStandIn>, IDisposable
    {
        readonly ServiceStandIn service;

        public SystemInfoTests(ServiceStandIn service)
        {
            this.service = service;
            LucioConfig.Init(new LucioConfigProvider());
            BroadcastLib.Init(new SolrarelBroadcastLib());
            Log.Init(new RuntimeLog(null, LogSeverity.Debug, LogSeverity.Error, 1 << 20, true, null));
            Api.Init(new ApiClient(service.Url));
            LakituApi.Init(new LakituApiClient(service.Url));
            // Signed in as SolrarelUser.AuthOk does it, short of the user's change notices and
            // polling, which need the WPF dispatcher (GetUser keeps the loaded details regardless).
            var auth = (AuthOkResult)Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null).Result;
            SolrarelUser.ProcessCredential(auth.AccessToken, auth.RefreshToken, auth.Credential);
            SolrarelUser.User = SolrarelUser.GetUser(auth.CAID).Result;
        }

        public void Dispose()
        {
            SolrarelUser.SignOut();
            LakituApi.Close();
            Api.Close();
            Log.Close();
            BroadcastLib.Close();
            LucioConfig.Close();
        }

        static SysInfoDetails MadeHardware() => new SysInfoDetails
        {
            OS = new SysOSDetails { Name = "Test OS", Version = "10.0" },
            Cpu = new SysCpuInfoDetails { Name = "Test CPU " + Guid.NewGuid(), NumberOfCores = 8, NumberOfLogicalProcessors = 16, ClockSpeed = 3600 },
            Gpu = new[] { new SysGpuInfoDetails { Name = "Test GPU", MemoryBytes = 8L << 30, DriverVersion = "1.0" } },
        };

        [Fact]
        public async Task EncoderSelection()
        {
            SysInfo.Init(new GivenSysInfo(MadeHardware()));
            EncoderSettingsDetail settings = await SystemInfo.GetEncoderSettings();
            Assert.False(string.IsNullOrEmpty(settings.EncoderType));
            Assert.True(settings.Video.BitRate > 0 && settings.Video.Width > 0 && settings.Video.Height > 0);

            // With the hardware unknown there is nothing to ask: the caller keeps its defaults.
            SysInfo.Init(new GivenSysInfo(null));
            Assert.Null(await SystemInfo.GetEncoderSettings());
        }

        [Fact]
        public async Task SystemDataUpload()
        {
            var hardware = MadeHardware();
            SysInfo.Init(new GivenSysInfo(hardware));
            int started = 0, completed = 0;
            EventHandler onStart = (s, e) => { Assert.Equal(0, completed); started++; };
            EventHandler onComplete = (s, e) => completed++;
            SystemInfo.SystemInformationReportStarting += onStart;
            SystemInfo.SystemInformationReportComplete += onComplete;
            try
            {
                await SystemInfo.GatherSystemDataAsync();
            }
            finally
            {
                SystemInfo.SystemInformationReportStarting -= onStart;
                SystemInfo.SystemInformationReportComplete -= onComplete;
            }

            Assert.Equal(1, started);
            Assert.Equal(1, completed);
            Assert.Contains(Directory.GetFiles(service.UploadsDir, "*", SearchOption.AllDirectories),
                f => File.ReadAllText(f).Contains(hardware.Cpu.Name));
        }

        /// <summary>The hardware a test made, as SysInfo hands it on.</summary>
        class GivenSysInfo : ISysInfoProvider
        {
            readonly SysInfoDetails details;
            public GivenSysInfo(SysInfoDetails details) { this.details = details; }
            public Task<SysInfoDetails> GetSysInfoAsync() => Task.FromResult(details);
            public void Dispose() { }
        }
    }
}
