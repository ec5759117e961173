/*
 * Fetches the store wallet from the payments service. Credentials are checked first, and the
 * request runs inside the base class's retry wrapper.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Solrarel.Configuration;

namespace Solrarel.Net.RestApi {
    public class PaymentsApiClient : ApiClientBase, IPaymentsApiClient {
        #region CONSTRUCTOR

        /// <summary>
        /// The configurator adds "Connection: close" to the client's default headers, so every
        /// request from this client asks the server not to keep the connection open.
        /// </summary>
        public PaymentsApiClient(string baseUrl) : base("payments", baseUrl, LucioConfig.Profiles.Active.Net.Environment, c => c.DefaultRequestHeaders.Add("Connection", "close")) {}

        #endregion // CONSTRUCTOR

        #region IPaymentsApiClient

        public async Task<WalletDetails> GetStoreWalletAsync(string accessToken, string credential) {
            CheckCredentials(accessToken, credential);

            // Posts a null body under the WalletDetails request type and decodes the reply as
            // WalletDetails.
            return await WithRetryAsync(async () => await PostJsonAsync<WalletDetails, WalletDetails>(BaseUrl + "/store/get-wallet", null, accessToken, credential));
        }

        #endregion // IPaymentsApiClient
    }
}
