namespace Solrarel.Helpers
{
	using System;

	/// <summary>
	/// Ids of the realtime V4 and V5 APIs are random GUIDs in two forms: V4 writes the 32 hex digits
	/// alone, V5 in the hyphenated form. RealtimeV4ToRealtimeV5 gives the V5 form of the same GUID for
	/// an id in either form, so a V5 id maps to itself.
	/// </summary>
	public static class UuidHelpers
	{
		public static string NewRealtimeV4Uuid()
		{
			return Guid.NewGuid().ToString("N");
		}

		public static string NewRealtimeV5Uuid()
		{
			return Guid.NewGuid().ToString("D");
		}

		public static string RealtimeV4ToRealtimeV5(string realtimeV4Id)
		{
			return Guid.Parse(realtimeV4Id).ToString("D");
		}
	}
}
