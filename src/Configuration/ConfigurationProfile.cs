using System.Collections.Generic;
using Solrarel.Diagnostics;
using Solrarel.Interop;

namespace Solrarel.Configuration
{
    /// <summary>
    /// One named set of settings for sources, logging, updates, streaming and the network.
    /// </summary>
    public class ConfigurationProfile
    {
        public string Name { get; set; }
        public bool UsedDefaultValues { get; set; }
        public SourcesSettings Sources { get; } = new SourcesSettings();
        public LoggingSettings Logging { get; } = new LoggingSettings();
        public UpdatesSettings Updates { get; } = new UpdatesSettings();
        public StreamingSettings Streaming { get; } = new StreamingSettings();
        public NetSettings Net { get; } = new NetSettings();

        public class SourcesSettings
        {
            public bool AllowUnsupportedGames { get; set; }
            public List<string> GameProcessNames { get; } = new List<string>();
            public List<string> CaptureProcessNames { get; } = new List<string>();
        }

        public class LoggingSettings
        {
            public LogSeverity LogLevel { get; set; }
            public LogSeverity FlushLevel { get; set; }
            public WebRtcLogSeverity WebRtcLevel { get; set; }
            public bool DisableUpload { get; set; }
        }

        public class UpdatesSettings
        {
            public bool AllowPrerelease { get; set; }
            public bool Enabled { get; set; }
        }

        public class StreamingSettings
        {
            public AudioStreamSettings Game { get; } = new AudioStreamSettings();
            public AudioStreamSettings Webcam { get; } = new AudioStreamSettings();
        }

        public class AudioStreamSettings
        {
            public ConfigurationValueSources AudioSource { get; set; }
            public uint AudioBitrate { get; set; }
        }

        public class NetSettings
        {
            public string Environment { get; set; }
            public bool UseReyesV4 { get; set; }
            public UrlSettings Urls { get; } = new UrlSettings();
        }

        public class UrlSettings
        {
            public string RealtimeMessages { get; set; }
            public string RealtimeViewers { get; set; }
            public string CDNManager { get; set; }
            public string CDNRouter { get; set; }
            public string EncoderSelection { get; set; }
        }
    }
}
