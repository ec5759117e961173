/*
 * Holds a flat set of settings with no logic of its own. The nullable bools and numbers can stay
 * null, so a setting that was never given stays distinct from false or zero.
 */
using System;
using System.Collections.Generic;

namespace Solrarel.Configuration
{
    internal class LucioJsonData
    {
        public bool? CanStreamUnsupportedGames { get; set; }
        public bool? EnableDebugLogging { get; set; }
        public string LogLevel { get; set; }
        public string LogFlushLevel { get; set; }
        public string WebRtcLogLevel { get; set; }
        public bool? EnablePreReleaseUpdates { get; set; }
        public bool? DisableUpdates { get; set; }
        public bool? DisableLogUpload { get; set; }
        /// <summary>
        /// An unsigned type, so a bitrate can be unset or zero or more, but never negative.
        /// </summary>
        public uint? GameAudioBitrate { get; set; }
        public uint? WebcamAudioBitrate { get; set; }
        public string Environment { get; set; }
        public LucioJsonUrls URLS { get; set; }
        /// <summary>
        /// These lists may be null as well as empty, so code that reads them has to handle both.
        /// </summary>
        public List<string> GameProcessNames { get; set; }
        public List<string> CaptureProcessNames { get; set; }
        public string ShepardHost { get; set; }
        public bool? UseReyesV4 { get; set; }
    }
}
