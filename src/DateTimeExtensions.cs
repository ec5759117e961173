namespace Solrarel
{
	using System;

	public static class DateTimeExtensions
	{
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);

		public static Int64 ToUnixTime(this DateTime dateTime)
		{
			// Whole seconds since 1970-01-01; the fractional part is truncated toward zero, and
			// Kind is ignored, so a local time gives a local offset.
			return (Int64)(dateTime - UnixEpoch).TotalSeconds;
		}

		/// <summary>Return date time format used by AWS S3, i.e. `2020-10-13t18_49_47.5256950`</summary>
		public static string ToAWSString(this DateTime dateTime)
		{
			// Round-trip "o" format with colons replaced by underscores and letters lowercased, so
			// the T separator becomes t.
			return dateTime.ToString("o").ToLower().Replace(":", "_");
		}
	}
}
