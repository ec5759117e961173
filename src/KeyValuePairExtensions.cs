namespace solrarel
{
	using System.Collections.Generic;

	/// <summary>
	/// Lets foreach (var (key, value) in dictionary) deconstruct pairs on .NET Framework, which has no
	/// KeyValuePair.Deconstruct.
	/// </summary>
	public static class KeyValuePairExtensions
	{
		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
		}
	}
}
