/*
 * Sender-plus-args delegate types for frame rendering and frame timer completion events.
 */
namespace solrarel
{
    public delegate void FrameRenderingEventHandler(object sender, FrameRenderingEventArgs e);
    public delegate void FrameTimerCompleteEventHandler(object sender, FrameTimerCompleteEventArgs e);
}
