using System;
using System.Threading.Tasks;
using Solrarel;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;
using Solrarel.Runtime;

namespace solrarel
{
    /// <summary>
    /// Reports the hardware that SysInfo gathered: to the encoder selection service, and as an
    /// upload after sign-in.
    /// </summary>
    public static class SystemInfo
    {
        public static event EventHandler SystemInformationReportStarting;
        public static event EventHandler SystemInformationReportComplete;

        /// <summary>
        /// Returns null when the hardware is unknown or the service gives no answer, so the caller
        /// keeps its defaults.
        /// </summary>
        public static async Task<EncoderSettingsDetail> GetEncoderSettings()
        {
            try
            {
                var sysInfo = await SysInfo.GetSysInfoAsync();
                if (sysInfo == null)
                {
                    return null;
                }

                return await LakituApi.GetEncoderSelectionAsync(SolrarelUser.User?.CAID, sysInfo.Cpu, sysInfo.Gpu, SolrarelUser.AccessToken, SolrarelUser.Credential);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return null;
            }
        }

        /// <summary>
        /// Uploads the gathered system data. The report events bracket the work, whatever its
        /// outcome.
        /// </summary>
        public static async Task GatherSystemDataAsync()
        {
            SystemInformationReportStarting?.Invoke(null, EventArgs.Empty);
            try
            {
                var sysInfo = await SysInfo.GetSysInfoAsync();
                if (sysInfo != null)
                {
                    await Api.PostLargeJsonUploadAsync("sysinfo", $"sysinfo_{DateTime.UtcNow.ToAWSString()}", sysInfo, SolrarelUser.AccessToken, SolrarelUser.Credential);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            finally
            {
                SystemInformationReportComplete?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
