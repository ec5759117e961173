/*
 * Fetches product version details as JSON from a build URL, using a client named static that takes
 * its environment from the active configuration profile.
 */
using System;
using System.Threading.Tasks;
using Solrarel.Configuration;

namespace Solrarel.Net.RestApi
{
    public class StaticApiClient : ApiClientBase, IStaticApiClient
    {
        public StaticApiClient(string baseUrl) : base("static", baseUrl, LucioConfig.Profiles.Active.Net.Environment, null)
        {
        }

        public async Task<ProductVersionDetails> GetProductVersionAsync(string buildUrl)
        {
            return await GetJsonAsync<ProductVersionDetails>(buildUrl);
        }
    }
}
