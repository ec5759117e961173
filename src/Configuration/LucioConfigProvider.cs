/*
 * Holds the application's persistent state and configuration profiles, loaded from config.json in
 * a .solrarel folder under the user profile and written back when disposed. The constructor seeds
 * a built-in Default profile and makes it active. Load then appends saved profiles and imports a
 * legacy lucio.json from the user profile folder as a LucioJson profile that becomes active.
 * Finally, Load applies a command-line profile name. Save writes everything except the Default
 * profile and keeps the active name as it was before the command-line override. File errors are
 * swallowed, so missing or broken files leave the defaults in use.
 */
using Solrarel.Diagnostics;
using Solrarel.Interop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Solrarel.Configuration {
    public class LucioConfigProvider : ILucioConfigProvider, IDisposable {
        /// <summary>
        /// Name of the built-in profile; every constructor rebuilds it, and Save never writes it.
        /// </summary>
        private const string DefaultTestingProfile = "Default";
        /// <summary>
        /// Name given to the profile imported from lucio.json.
        /// </summary>
        private const string LucioJsonTestingProfile = "LucioJson";

        private bool disposedValue;
        private string lucioJsonFileName;
        private string fileName;
        private PersistentState persistentValue;
        private ConfigurationProfiles profilesValue;
        /// <summary>
        /// The active name as loaded, before the command line overrides it; Save writes it while
        /// the override is still the active one.
        /// </summary>
        private string storedNameOfActive;

        /// <summary>
        /// These return the held objects themselves, so changes callers make to them reach the next
        /// Save.
        /// </summary>
        public PersistentState Persistent => persistentValue;
        public ConfigurationProfiles Profiles => profilesValue;

        #region Constructors
        /// <summary>
        /// Defaults are put in place before Load, so a missing or unreadable file leaves Default
        /// active, and saved profiles end up after it in the list. Creating the folder here lets
        /// Save write the file later.
        /// </summary>
        public LucioConfigProvider() {
            string userProfileDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string lucioDir = Path.Combine(userProfileDir, ".solrarel");
            if (!Directory.Exists(lucioDir)) {
                Directory.CreateDirectory(lucioDir);
            }

            fileName = Path.Combine(lucioDir, "config.json");
            lucioJsonFileName = Path.Combine(userProfileDir, "lucio.json");

            persistentValue = GetDefaultRuntimeConfiguration();
            profilesValue = new ConfigurationProfiles();

            profilesValue.AllProfiles.Add(GetDefaultTestingConfiguration());
            profilesValue.NameOfActive = DefaultTestingProfile;
            Load();
        }

        ~LucioConfigProvider()
            => Dispose(false);
        #endregion  // Constructors

        #region IDisposable
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Saves on the first call from either Dispose or the finalizer; disposing is not
        /// consulted, so collection without Dispose also writes the file.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                Save();
                disposedValue = true;
            }
        }
        #endregion  // IDisposable

        #region Internals
        /// <summary>
        /// Gets the default runtime configuration
        /// </summary>
        /// <returns>The runtime configuration</returns>
        private PersistentState GetDefaultRuntimeConfiguration() {
            return new PersistentState {
                PurgeMessagesAfter = 30
            };
        }

        /// <summary>
        /// Gets the default configuration profile for testing changes to
        /// </summary>
        /// <returns>The configuration profile containing default testing values</returns>
        private ConfigurationProfile GetDefaultTestingConfiguration() {
            // Returns a new object on each call, so the lucio.json import can change its copy
            // without touching the Default profile in the list. Bitrates start at the default of
            // zero with source Default.
            return new ConfigurationProfile {
                Name = DefaultTestingProfile,
                UsedDefaultValues = true,
                Sources = {
                    AllowUnsupportedGames = false
                },
                Logging = {
                    LogLevel = LogSeverity.Info,
                    FlushLevel = LogSeverity.Info,
                    WebRtcLevel = WebRtcLogSeverity.Info,
                    DisableUpload = false
                },
                Updates = {
                    AllowPrerelease = false,
                    Enabled = true
                },
                Streaming = {
                    Game = {
                        AudioSource = ConfigurationValueSources.Default,
                        AudioBitrate = default
                    },
                    Webcam = {
                        AudioSource = ConfigurationValueSources.Default,
                        AudioBitrate = default
                    }
                },
                Net = {
                    Environment = "",
                    UseReyesV4 = false,
                    Urls = {
                        RealtimeMessages = "wss://realtime.streamhost.example/v2/reaper/stages/{0}/messages",
                        RealtimeViewers = "wss://realtime.streamhost.example/v2/reaper/stages/{0}/viewers",
                        CDNManager = "https://manager.rtcdn.streamhost.example/v1/stages",
                        CDNRouter = "https://manager.rtcdn.streamhost.example/v1/cdn",
                        EncoderSelection = "https://lakitu.streamhost.example/v2/encoderselection",
                    }
                }
            };
        }

        /// <summary>
        /// Attempts to upgrade from the deprecated lucio.json format to the configuration file
        /// </summary>
        /// <returns>True if upgraded, false otherwise</returns>
        public bool TryUpgradeLucioJson() {
            // Called by every Load, and the legacy file is not removed. While it exists, each load
            // rebuilds the LucioJson profile from it and makes that profile active.
            if (!File.Exists(lucioJsonFileName)) {
                return false;
            }

            // Profiles are changed only after the whole file has been read and mapped. Any
            // exception, such as malformed JSON or a file that deserializes to null, therefore
            // leaves them untouched and returns false.
            try {
                // Import deprecated lucio.json to testing configuration
                string json = File.ReadAllText(lucioJsonFileName);
                var upgrade = JsonConvert.DeserializeObject<LucioJsonData>(json);

                // Get new testing configuration held in this profile
                // for importing deprecated config to
                var testingConfiguration = GetDefaultTestingConfiguration();
                testingConfiguration.Name = LucioJsonTestingProfile;
                // Each legacy setting below overrides this copy only when present; absent or empty
                // ones keep the default values.
                testingConfiguration.UsedDefaultValues = false;

                // Import profile settings
                if (upgrade.CanStreamUnsupportedGames.HasValue) {
                    testingConfiguration.Sources.AllowUnsupportedGames = upgrade.CanStreamUnsupportedGames.Value;
                }

                // Import logging settings
                if (!string.IsNullOrEmpty(upgrade.LogLevel)) {
                    // Level text that does not parse falls back to Info rather than failing the
                    // import.
                    testingConfiguration.Logging.LogLevel = LogSeverityHelper.ParseWithDefault(upgrade.LogLevel, LogSeverity.Info);
                }
                if (!string.IsNullOrEmpty(upgrade.LogFlushLevel)) {
                    testingConfiguration.Logging.FlushLevel = LogSeverityHelper.ParseWithDefault(upgrade.LogFlushLevel, LogSeverity.Info);
                }
                if (!string.IsNullOrEmpty(upgrade.WebRtcLogLevel)) {
                    testingConfiguration.Logging.WebRtcLevel = WebRtcLogSeverityHelper.ParseWithDefault(upgrade.WebRtcLogLevel, WebRtcLogSeverity.Info);
                }
                if (upgrade.EnablePreReleaseUpdates.HasValue) {
                    testingConfiguration.Updates.AllowPrerelease = upgrade.EnablePreReleaseUpdates.Value;
                }
                if (upgrade.DisableUpdates.HasValue) {
                    // The legacy flag is negated: DisableUpdates true gives Enabled false.
                    testingConfiguration.Updates.Enabled = !upgrade.DisableUpdates.Value;
                }
                if (upgrade.DisableLogUpload.HasValue) {
                    testingConfiguration.Logging.DisableUpload = upgrade.DisableLogUpload.Value;
                }
                // Setting a bitrate also marks its source as Override, which keeps it
                // distinct from an untouched default of 0.
                if (upgrade.GameAudioBitrate.HasValue) {
                    testingConfiguration.Streaming.Game.AudioBitrate = upgrade.GameAudioBitrate.Value;
                    testingConfiguration.Streaming.Game.AudioSource = ConfigurationValueSources.Override;
                }
                if (upgrade.WebcamAudioBitrate.HasValue) {
                    testingConfiguration.Streaming.Webcam.AudioBitrate = upgrade.WebcamAudioBitrate.Value;
                    testingConfiguration.Streaming.Webcam.AudioSource = ConfigurationValueSources.Override;
                }

                // Network settings
                if (!string.IsNullOrEmpty(upgrade.Environment)) {
                    testingConfiguration.Net.Environment = upgrade.Environment;
                }
                // Only the five known keys are read; other keys are ignored, and missing ones keep
                // the default URLs.
                if (upgrade.URLS?.Count > 0) {
                    if (upgrade.URLS.TryGetValue("RealtimeMessages", out string realtimeMessages)) {
                        testingConfiguration.Net.Urls.RealtimeMessages = realtimeMessages;
                    }
                    if (upgrade.URLS.TryGetValue("RealtimeViewers", out string realtimeViewers)) {
                        testingConfiguration.Net.Urls.RealtimeViewers = realtimeViewers;
                    }
                    if (upgrade.URLS.TryGetValue("CDNManager", out string cdnManager)) {
                        testingConfiguration.Net.Urls.CDNManager = cdnManager;
                    }
                    if (upgrade.URLS.TryGetValue("CDNRouter", out string cdnRouter)) {
                        testingConfiguration.Net.Urls.CDNRouter = cdnRouter;
                    }
                    if (upgrade.URLS.TryGetValue("EncoderSelection", out string encoderSelection)) {
                        testingConfiguration.Net.Urls.EncoderSelection = encoderSelection;
                    }
                }
                if (upgrade.UseReyesV4.HasValue) {
                    testingConfiguration.Net.UseReyesV4 = upgrade.UseReyesV4.Value;
                }
                if (upgrade.GameProcessNames?.Count > 0) {
                    // A non-empty legacy list replaces the default list rather than adding to it.
                    testingConfiguration.Sources.GameProcessNames.Clear();
                    testingConfiguration.Sources.GameProcessNames.AddRange(upgrade.GameProcessNames);
                }
                if (upgrade.CaptureProcessNames?.Count > 0) {
                    testingConfiguration.Sources.CaptureProcessNames.Clear();
                    testingConfiguration.Sources.CaptureProcessNames.AddRange(upgrade.CaptureProcessNames);
                }

                // Find existing mainTestConfig;
                ConfigurationProfile mainTestConfig = profilesValue.AllProfiles.Where(x => x.Name == testingConfiguration.Name).FirstOrDefault();
                // Removes an earlier LucioJson profile, e.g. one loaded from config.json, before
                // adding the new one. When there is none, FirstOrDefault gives null and the
                // removal finds nothing.
                profilesValue.AllProfiles.Remove(mainTestConfig);
                profilesValue.AllProfiles.Add(testingConfiguration);
                // Makes the import active, replacing whatever active name config.json held.
                profilesValue.NameOfActive = LucioJsonTestingProfile;

                return true;
            } catch (Exception) {
            }
            return false;
        }
        #endregion  // Internals

        #region Helpers
        /// <summary>
        /// Loads the configuration
        /// NOTE: Assumes profilesValue is not NULL
        /// </summary>
        public void Load() {
            // A missing file skips straight to the import and override steps.
            if (File.Exists(fileName)) {
                try {
                    using (FileStream fileStream = File.OpenRead(fileName))
                    using (StreamReader streamReader = new StreamReader(fileStream)) {
                        var data = LucioConfigData.FromJson(streamReader.ReadToEnd());
                        if (data.Persistent != null) {
                            // Each part of the file replaces the default only when present.
                            persistentValue = data.Persistent;
                        }
                        if (data.Profiles != null) {
                            if (data.Profiles.AllProfiles?.Count > 0) {
                                // Appended after the built-in Default profile; since Save never
                                // writes Default, it is not duplicated across loads.
                                profilesValue.AllProfiles.AddRange(data.Profiles.AllProfiles);
                            }
                            // Taken as stored, without checking that it names a profile in the
                            // list.
                            profilesValue.NameOfActive = data.Profiles.NameOfActive;
                        }
                    }
                } catch (Exception) {
                    // The unreadable file is kept beside it, so the save of the defaults in use
                    // does not lose the profiles it held.
                    try {
                        // Overwrites any earlier copy; a failed copy is ignored as well.
                        File.Copy(fileName, fileName + ".unreadable", true);
                    } catch (Exception) {
                    }
                }
            }

            // Attempt to load lucio.json
            TryUpgradeLucioJson();

            // Override active profile with app arg if set
            storedNameOfActive = profilesValue.NameOfActive;
            if (!string.IsNullOrEmpty(AppArgs.Config)) {
                profilesValue.NameOfActive = AppArgs.Config;
            }
        }

        /// <summary>
        /// Saves the configuration
        /// </summary>
        public void Save() {
            // Any failure, including a write error, is swallowed, so an unsaved configuration goes
            // unreported.
            try {
                LucioConfigData data = new LucioConfigData();

                // Copy persistent without any tampering
                data.Persistent = Persistent;

                // Serialize profiles without overrides
                ConfigurationProfiles profilesWithoutOverrides = new ConfigurationProfiles();
                // Default is left out because the constructor rebuilds it.
                profilesWithoutOverrides.AllProfiles.AddRange(Profiles.AllProfiles.Where(x => x.Name != DefaultTestingProfile));
                // If only Default exists, data.Profiles is not assigned here, so no profile list
                // is written.
                if (profilesWithoutOverrides.AllProfiles.Count() > 0) {
                    // Writes the pre-override name only while the command-line profile is still
                    // active. With "A" stored and "B" from the command line, "A" is saved; after
                    // switching to "C" during the run, "C" is saved.
                    profilesWithoutOverrides.NameOfActive = !string.IsNullOrEmpty(AppArgs.Config) && Profiles.NameOfActive == AppArgs.Config ? storedNameOfActive : Profiles.NameOfActive;
                    data.Profiles = profilesWithoutOverrides;
                }

                // File.Create truncates an existing file, so the whole file is rewritten on each
                // save.
                using (FileStream fileStream = File.Create(fileName))
                using (StreamWriter streamWriter = new StreamWriter(fileStream)) {
                    streamWriter.Write(data.ToJson());
                }
            } catch (Exception) {
            }
        }
        #endregion  // Helpers
    }
}
