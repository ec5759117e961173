namespace Solrarel.IO
{
	using System.IO;
	using System.Linq;

	public static class PathHelper
	{
		/// <summary>
		/// Replaces every character a file name may not hold with an underscore.
		/// </summary>
		public static string MakeSafeFilename(string name)
		{
			char[] invalid = Path.GetInvalidFileNameChars();
			return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
		}
	}
}
