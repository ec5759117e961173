/*
 * Formats the default tweet resource template with the current broadcast name.
 */
namespace Solrarel.UIDependencies
{
	public static class UITwitterPanel
	{
		public static string DefaultTweet => string.Format(solrarel.Properties.Resources.TxtSocialDefaultTweet, solrarel.Broadcast.Name);
	}
}
