/*
 * Holds one process-wide static API client that Init sets and Close clears, and routes each API
 * call through a guard that throws InvalidOperationException while no client is set.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public static class StaticApi
    {
        static IStaticApiClient client;

        /// <summary>
        /// Returns the client it stores, so a caller can initialize and keep the reference in one
        /// step.
        /// </summary>
        public static IStaticApiClient Init(IStaticApiClient client)
        {
            StaticApi.client = client;

            return client;
        }

        public static void Close()
        {
            StaticApi.client = null;
        }

        private static void CheckInst(Action toExecute)
        {
            if (client == null)
                throw new InvalidOperationException("Api has not been initialized");

            toExecute();
        }

        private static async Task CheckInstAsync(Func<Task> toExecute)
        {
            if (client == null)
                throw new InvalidOperationException("Api has not been initialized");

            await toExecute();
        }

        /// <summary>
        /// Because the method is async, a failed null check faults the returned task instead of
        /// throwing when the method is called.
        /// </summary>
        private static async Task<T> CheckInstAsync<T>(Func<Task<T>> toExecute)
        {
            if (client == null)
                throw new InvalidOperationException("Api has not been initialized");

            return await toExecute();
        }

        public static async Task<ProductVersionDetails> GetProductVersionAsync(string buildUrl)
            => await CheckInstAsync(async () => await client.GetProductVersionAsync(buildUrl));
    }
}
