/*
 * Defines the handler delegate type taking a sender and MethodCalledEventArgs.
 */
namespace Solrarel.Testing
{
    public delegate void MethodCalledEventHandler(object sender, MethodCalledEventArgs e);
}
