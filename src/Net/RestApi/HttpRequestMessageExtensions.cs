/*
 * Adds optional authentication to an outgoing request. A Bearer token is added only when the
 * access token is non-empty, and the custom credential header only when the credential is
 * non-empty.
 */
using System.Net.Http;
using System.Net.Http.Headers;
namespace Solrarel.Net.RestApi {
    internal static class HttpRequestMessageExtensions {
        #region METHODS

        public static void TryAddAuthorizationHeaders(this HttpRequestMessage request, string accessToken = null, string credential = null) {
            // Sanity
            if (!string.IsNullOrEmpty(accessToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // Headers.Add appends a value, so calling this twice with a credential leaves two
            // X-Credential values.
            if (!string.IsNullOrEmpty(credential))
                request.Headers.Add("X-Credential", credential);
        }

        #endregion // METHODS
    }
}
