/*
 * Lets any string be URL-encoded by forwarding to HttpUtility.UrlEncode.
 */
using System.Web;

namespace Solrarel.Net.Http
{
    public static class StringHttpExtensions
    {
        public static string UrlEncode(this string input)
        {
            return HttpUtility.UrlEncode(input);
        }
    }
}
