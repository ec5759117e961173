using System;

namespace Solrarel.Diagnostics
{
    public static class LogSeverityHelper
    {
        public static bool TryParse(string value, out LogSeverity? result)
        {
            // Matching ignores case; null or unrecognized text, a number outside the levels, or
            // several names joined by commas leave result null and return false.
            if (Enum.TryParse(value, ignoreCase: true, out LogSeverity parsed) && Enum.IsDefined(typeof(LogSeverity), parsed) && value.IndexOf(',') < 0)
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
