/*
 * Reads and writes OverlayAlignment on the persistent config, and each assignment saves the config
 * immediately.
 */
namespace Solrarel.UIDependencies
{
	using Solrarel.Configuration;

	public static class UISettingsPanel
	{
		public static int OverlayAlignment
		{
			get => LucioConfig.Persistent.OverlayAlignment;
			set
			{
				LucioConfig.Persistent.OverlayAlignment = value;
				LucioConfig.Save();
			}
		}
	}
}
