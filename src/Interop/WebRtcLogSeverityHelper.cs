using System;

namespace Solrarel.Interop
{
    public static class WebRtcLogSeverityHelper
    {
        public static bool TryParse(string value, out WebRtcLogSeverity? result)
        {
            // Case is ignored; null or unrecognized text, a number outside the levels, or several
            // names joined by commas fall through to the "warn" check, then to null.
            if (Enum.TryParse(value, ignoreCase: true, out WebRtcLogSeverity parsed) && Enum.IsDefined(typeof(WebRtcLogSeverity), parsed) && value.IndexOf(',') < 0)
            {
                result = parsed;
            }
            else if (string.Equals(value, "warn", StringComparison.OrdinalIgnoreCase))
            {
                result = WebRtcLogSeverity.Warning;
            }
            else
            {
                result = null;
            }

            return result.HasValue;
        }

        public static WebRtcLogSeverity ParseWithDefault(string value, WebRtcLogSeverity defaultValue)
        {
            // The return value is ignored because a null severity already signals failure.
            TryParse(value, out WebRtcLogSeverity? severity);
            return severity ?? defaultValue;
        }
    }
}
