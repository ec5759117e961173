using System;
using System.IO;
using System.Linq;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The configuration profiles as LucioConfigProvider keeps them in ~/.solrarel/config.json, the
    /// legacy ~/lucio.json import, and the command line that picks the active profile.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        private static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        private static readonly string ConfigFile = Path.Combine(Home, ".solrarel", "config.json");
        private static readonly string LucioJsonFile = Path.Combine(Home, "lucio.json");

        public ConfigurationTests()
        {
            // Other test classes leave their providers to the finalizer, which saves them: let that happen first.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.Delete(ConfigFile);
            File.Delete(LucioJsonFile);
            AppArgs.Parse(new string[0]);
        }

        public void Dispose()
        {
            File.Delete(ConfigFile);
            File.Delete(LucioJsonFile);
            AppArgs.Parse(new string[0]);
        }

        [Fact]
        public void StoredProfilesAndActiveNameComeBackInANewProvider()
        {
            using (var provider = new LucioConfigProvider())
            {
                Assert.Equal("Default", provider.Profiles.Active.Name);
                var staging = new ConfigurationProfile { Name = "Staging", Net = { Environment = "staging", UseReyesV4 = true }, Sources = { GameProcessNames = { "game.exe" } } };
                provider.Profiles.AllProfiles.Add(staging);
                provider.Profiles.NameOfActive = "Staging";
                provider.Persistent.RefreshToken = "refresh-1";
            }

            using (var provider = new LucioConfigProvider())
            {
                ConfigurationProfile active = provider.Profiles.Active;
                Assert.Equal("Staging", active.Name);
                Assert.Equal("staging", active.Net.Environment);
                Assert.True(active.Net.UseReyesV4);
                Assert.Equal(new[] { "game.exe" }, active.Sources.GameProcessNames);
                Assert.Equal("refresh-1", provider.Persistent.RefreshToken);
                // Default is rebuilt at every start and never stored, so it is there once.
                Assert.Single(provider.Profiles.AllProfiles, p => p.Name == "Default");
            }
        }

        [Fact]
        public void AnUnknownActiveNameStillGivesAProfile()
        {
            File.WriteAllText(ConfigFile, "{\"Profiles\":{\"AllProfiles\":[{\"Name\":\"Other\"}],\"NameOfActive\":\"Gone\"}}");
            using (var provider = new LucioConfigProvider())
            {
                Assert.Equal("Default", provider.Profiles.Active.Name);
                Assert.Equal(LogSeverity.Info, provider.Profiles.Active.Logging.LogLevel);
            }
        }

        [Fact]
        public void LegacyLucioJsonIsImportedAsTheActiveProfile()
        {
            File.WriteAllText(LucioJsonFile, @"{
                ""CanStreamUnsupportedGames"": true,
                ""LogLevel"": ""debug"",
                ""WebRtcLogLevel"": ""verbose"",
                ""DisableUpdates"": true,
                ""GameAudioBitrate"": 96000,
                ""Environment"": ""dev"",
                ""URLS"": [ { ""Key"": ""RealtimeViewers"", ""Value"": ""ws://127.0.0.1:1/viewers/{0}"" } ],
                ""UseReyesV4"": true,
                ""GameProcessNames"": [ ""one.exe"", ""two.exe"" ]
            }");

            using (var provider = new LucioConfigProvider())
            {
                ConfigurationProfile active = provider.Profiles.Active;
                Assert.Equal("LucioJson", active.Name);
                Assert.False(active.UsedDefaultValues);
                Assert.True(active.Sources.AllowUnsupportedGames);
                Assert.Equal(LogSeverity.Debug, active.Logging.LogLevel);
                Assert.Equal(LogSeverity.Info, active.Logging.FlushLevel);
                Assert.Equal(WebRtcLogSeverity.Verbose, active.Logging.WebRtcLevel);
                Assert.False(active.Updates.Enabled);
                Assert.Equal(96000u, active.Streaming.Game.AudioBitrate);
                Assert.Equal(ConfigurationValueSources.Override, active.Streaming.Game.AudioSource);
                Assert.Equal(ConfigurationValueSources.Default, active.Streaming.Webcam.AudioSource);
                Assert.Equal("dev", active.Net.Environment);
                Assert.Equal("ws://127.0.0.1:1/viewers/{0}", active.Net.Urls.RealtimeViewers);
                Assert.True(active.Net.UseReyesV4);
                Assert.Equal(new[] { "one.exe", "two.exe" }, active.Sources.GameProcessNames);
            }

            // The import is stored, and made active again at the next start.
            using (var provider = new LucioConfigProvider())
            {
                Assert.Single(provider.Profiles.AllProfiles, p => p.Name == "LucioJson");
                Assert.Equal("LucioJson", provider.Profiles.Active.Name);
            }
        }

        [Fact]
        public void AMalformedLucioJsonIsSkippedAtStart()
        {
            File.WriteAllText(ConfigFile, "{\"Profiles\":{\"AllProfiles\":[{\"Name\":\"A\"}],\"NameOfActive\":\"A\"}}");
            File.WriteAllText(LucioJsonFile, "{ \"LogLevel\": ");
            // Program.Main builds the provider before Log is initialised.
            Log.Close();

            using (LucioConfig.Init(new LucioConfigProvider()))
            {
                Assert.Equal("A", LucioConfig.Profiles.Active.Name);
            }
            LucioConfig.Close();
        }

        [Fact]
        public void AMalformedConfigFileIsKeptAsideWhenTheDefaultsAreSaved()
        {
            // A stored profile with the closing brace lost.
            const string stored = "{\"Profiles\":{\"AllProfiles\":[{\"Name\":\"A\"}],\"NameOfActive\":\"A\"}";
            File.WriteAllText(ConfigFile, stored);
            File.Delete(ConfigFile + ".unreadable");
            using (var provider = new LucioConfigProvider())
            {
                Assert.Equal("Default", provider.Profiles.Active.Name);
            }
            Assert.Equal(stored, File.ReadAllText(ConfigFile + ".unreadable"));
        }

        [Fact]
        public void TheCommandLineConfigPicksTheActiveProfile()
        {
            File.WriteAllText(ConfigFile, "{\"Profiles\":{\"AllProfiles\":[{\"Name\":\"A\"},{\"Name\":\"B\",\"Net\":{\"Environment\":\"b\"}}],\"NameOfActive\":\"A\"}}");
            AppArgs.Parse(new[] { "--config", "B" });

            using (var provider = new LucioConfigProvider())
            {
                Assert.Equal("B", provider.Profiles.Active.Name);
                Assert.Equal("b", provider.Profiles.Active.Net.Environment);
            }
        }

        [Fact]
        public void CommandLineOptions()
        {
            AppArgs.Parse(new[] { "--show-window", "--diagnostics", "/tmp/diag", "--config", "P" });
            Assert.True(AppArgs.ShowWindow);
            Assert.True(AppArgs.Diagnostics);
            Assert.Equal("/tmp/diag", AppArgs.DiagnosticsDir);
            Assert.Equal("P", AppArgs.Config);

            // A bare --diagnostics keeps the folder; options not given are off again.
            AppArgs.Parse(new[] { "--diagnostics", "--show-window" });
            Assert.True(AppArgs.Diagnostics);
            Assert.True(AppArgs.ShowWindow);
            Assert.Null(AppArgs.Config);

            AppArgs.Parse(new[] { "self-update" });
            Assert.False(AppArgs.Diagnostics);
            Assert.False(AppArgs.ShowWindow);
        }
    }
}
