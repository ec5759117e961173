/*
 * Raises BroadcastNameDidChange with the new name; with no subscribers, the null-conditional call
 * does nothing.
 */
namespace Solrarel.UIDependencies
{
	public static class UIBroadcastProperties
	{
		public static event BroadcastNameChanged BroadcastNameDidChange;
		public static void InvokeBroadcastNameDidChange(string broadcastName) => BroadcastNameDidChange?.Invoke(broadcastName);
	}
}
