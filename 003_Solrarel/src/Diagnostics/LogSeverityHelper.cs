using System;

namespace Solrarel.Diagnostics
{
    public static class LogSeverityHelper
    {
        public static bool TryParse(string value, out LogSeverity? result)
        {
            // Matching ignores case; null or unrecognized text leaves result null and returns
            // false.
            if (Enum.TryParse(value, ignoreCase: true, out LogSeverity parsed))
            {
                result = parsed;
            }
            else
            {
                result = null;
            }

            return result.HasValue;
        }

        public static LogSeverity ParseWithDefault(string value, LogSeverity defaultValue)
        {
            // Null or unrecognized text, including "warn", yields defaultValue.
            TryParse(value, out LogSeverity? severity);
            return severity ?? defaultValue;
        }
    }
}
