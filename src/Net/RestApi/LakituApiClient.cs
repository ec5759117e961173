/*
 * Asks the lakitu service which encoder settings to use by posting a snapshot of this machine's
 * CPU and GPU details. The snapshot is tagged with the caid and the current UTC time. The decoded
 * reply is returned. All arguments and credentials are checked before any request is sent. Unlike
 * the other clients here, the post is not wrapped in WithRetryAsync.
 */
using System;
using System.Threading.Tasks;
using Solrarel;
using Solrarel.Configuration;

namespace Solrarel.Net.RestApi {
    public class LakituApiClient : ApiClientBase, ILakituApiClient {
        #region URL

        /// <summary>
        /// The URL to send encoder selection requests to.
        /// </summary>
        private const string EncoderSelectionUrl = "/v2/encoderselection";

        #endregion URL

        #region CONSTRUCTOR

        public LakituApiClient(string baseUrl) : base("lakitu", baseUrl, LucioConfig.Profiles.Active.Net.Environment) {}

        #endregion // CONSTRUCTOR

        #region ILakituApiClient

        public async Task<EncoderSettingsDetail> GetEncoderSelectionAsync(string caid, SysCpuInfoDetails cpuInfo, SysGpuInfoDetails[] gpuInfo, string accessToken, string credential) {
            // Sanity
            if (string.IsNullOrEmpty(caid))
                throw new ArgumentException("Cannot be null or Empty", "caid");

            if (cpuInfo == null)
                throw new ArgumentException("Cannot be null", "cpuInfo");

            // Only null is rejected here; an empty GPU array passes and is sent as is.
            if (gpuInfo == null)
                throw new ArgumentException("Cannot be null", "gpuInfo");

            // This runs after the argument checks, so a bad caid, cpuInfo or gpuInfo is reported
            // before a credential problem.
            CheckCredentials(accessToken, credential);

            // The date is taken from DateTime.UtcNow at call time, so each call carries its own
            // timestamp.
            return await PostJsonAsync<SysInfoDetails, EncoderSettingsDetail>(
                BaseUrl + EncoderSelectionUrl, new SysInfoDetails {
                    CAID = caid, 
                    Date = DateTime.UtcNow.ToAWSString(),
                    Cpu = cpuInfo,
                    Gpu = gpuInfo
                }, accessToken, credential
            );
        }

        #endregion // ILakituApiClient
    }
}
