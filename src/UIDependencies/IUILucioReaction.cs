namespace Solrarel.UIDependencies
{
	/// <summary>
	/// The main window's row for one reaction, built by IUIOverlayMessage.BuildLucioControl; the
	/// interface layer's implementation is a control it adds to its reaction list.
	/// </summary>
	public interface IUILucioReaction
	{
	}
}
