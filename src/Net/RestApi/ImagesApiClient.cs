/*
 * Downloads avatar images as raw bytes from the images service. The given path is appended to the
 * base URL, and the fetch runs inside the base class's retry wrapper.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Solrarel.Configuration;

namespace Solrarel.Net.RestApi {
    public class ImagesApiClient : ApiClientBase, IImagesApiClient {
        #region CONSTRUCTOR

        public ImagesApiClient(string baseUrl) : base("images", baseUrl, LucioConfig.Profiles.Active.Net.Environment) {}

        #endregion // CONSTRUCTOR

        #region IImagesApiClient

        public async Task<byte[]> GetUserAvatarAsync(string avatarPath) {
            // Sanity
            if (string.IsNullOrEmpty(avatarPath))
                throw new ArgumentNullException("avatarPath", "Cannot be null or empty");

            // The path is concatenated with no separator added, so a base ending ".../cdn" and a
            // path "/u/1.png" give ".../cdn/u/1.png".
            return await WithRetryAsync(async () => await GetByteArrayAsync(BaseUrl + avatarPath));
        }

        #endregion // IImagesApiClient
    }
}
