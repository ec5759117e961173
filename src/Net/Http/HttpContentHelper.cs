using System.Net.Http;
using System.Threading.Tasks;

namespace Solrarel.Net.Http
{
    public static class HttpContentHelper
    {
        /// <summary>
        /// Reads the whole body as bytes; a response without content gives an empty array.
        /// </summary>
        public static async Task<byte[]> ReadByteArrayResponseContentAsync(HttpContent content)
        {
            if (content == null)
            {
                return new byte[0];
            }
            return await content.ReadAsByteArrayAsync();
        }
    }
}
