/*
 * Fetches product version details from a given build URL.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public interface IStaticApiClient : IDisposable
    {
        Task<ProductVersionDetails> GetProductVersionAsync(string buildUrl);
    }
}
