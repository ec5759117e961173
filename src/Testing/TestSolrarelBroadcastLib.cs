/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace Solrarel.Testing
{
    internal class TestSolrarelBroadcastLib
    {
        public TestSolrarelBroadcastLib()
        {
        }
    }
}
