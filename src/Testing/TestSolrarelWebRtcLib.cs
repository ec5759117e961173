/*
 * Declares a public class in the testing namespace with no members.
 */
namespace Solrarel.Testing
{
    public class TestSolrarelWebRtcLib
    {
    }
}
