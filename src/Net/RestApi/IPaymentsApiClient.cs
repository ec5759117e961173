/*
 * Reads the user's store wallet, given an access token and credential.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public interface IPaymentsApiClient : IDisposable
    {
        Task<WalletDetails> GetStoreWalletAsync(string accessToken, string credential);
    }
}
