/*
 * Static access point to one broadcasting-information client: Init stores and returns it, Close
 * clears it, and calls throw InvalidOperationException while none is set. Unlike the image
 * wrapper, each delegated call is started through Task.Run, so the client's work begins on a
 * thread pool thread.
 */
using Solrarel.Net.RestApi;
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Server for acquisition information on broadcasting
    /// </summary>
    public class LakituApi
    {
        /// <summary>
        /// Shared by all callers; Init overwrites any earlier client.
        /// </summary>
        private static ILakituApiClient client;
        public static ILakituApiClient Init(ILakituApiClient client)
        {
            LakituApi.client = client;

            return client;
        }

        public static void Close()
        {
            client = null;
        }

        private static void CheckInst(Action toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            toExecute();
        }

        private static async Task CheckInstAsync(Func<Task> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            // Task.Run with a Task-returning delegate unwraps the inner task, so awaiting it waits
            // for the client call to complete, not just to start.
            await Task.Run(() =>
            {
                return toExecute();
            });
        }

        private static async Task<T> CheckInstAsync<T>(Func<Task<T>> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            return await Task.Run(() =>
            {
                return toExecute();
            });
        }

        /// <summary>
        /// Passes every argument unchanged to the client and returns its encoder settings.
        /// </summary>
        public static async Task<EncoderSettingsDetail> GetEncoderSelectionAsync(string caid, SysCpuInfoDetails cpuInfo, SysGpuInfoDetails[] gpuInfo, string accessToken, string credential)
        {
            return
                await CheckInstAsync<EncoderSettingsDetail>(async () => await client.GetEncoderSelectionAsync(caid, cpuInfo, gpuInfo, accessToken, credential));
        }
    }
}
