namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// Reply to a trickle PUT. Nothing in it is read: a reply object at all means the CDN took the
	/// candidates.
	/// </summary>
	public class RtCdnTrickleResponseDetails
	{
	}
}
