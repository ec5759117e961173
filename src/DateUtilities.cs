/*
 * Extension methods on DateTime for Unix seconds and a punctuation-adjusted ISO 8601 string.
 */
using System;

namespace solrarel
{
    public static class DateUtilities
    {
        public static long ToUnixTime(this DateTime dateTime)
        {
            TimeSpan timeSpan = dateTime - new DateTime(1970, 1, 1);
            // The cast truncates, so 1.9 seconds becomes 1.
            return (long)timeSpan.TotalSeconds;
        }
        public static string AWSSafeDateString(this DateTime dateTime)
        {
            return dateTime.ToString("o").ToLower().Replace(":", "_");
        }
    }
}
