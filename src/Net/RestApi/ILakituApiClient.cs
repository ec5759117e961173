/*
 * Asks the service for encoder settings, sending caid together with CPU details and an array of
 * GPU details.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public interface ILakituApiClient : IDisposable
    {
        Task<EncoderSettingsDetail> GetEncoderSelectionAsync(String caid, SysCpuInfoDetails cpuInfo, SysGpuInfoDetails[] gpuInfo, String accessToken, String credential);
    }
}
