/*
 * Contract for a window that can begin and end a virtual minimize.
 */
namespace solrarel
{
    public interface IVirtualMinimizeWindow
    {
        void BeginVirtualMinimize();
        void EndVirtualMinimize();
    }
}
