/*
 * Maps null and empty strings to null and returns other strings unchanged.
 */
namespace Solrarel
{
	public static class StringExtensions
	{
		public static string GetValueOrNull(this string value)
		{
			return string.IsNullOrEmpty(value) ? null : value;
		}
	}
}
