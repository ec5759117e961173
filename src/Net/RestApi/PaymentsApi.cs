/*
 * Holds one shared IPaymentsApiClient in a static field and forwards store calls to it through
 * guards that throw InvalidOperationException until Init has supplied a client. Init must run
 * before any call, and Close puts the class back into the uninitialized state.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

#endregion Imports

namespace Solrarel.Net.RestApi
{
    public class PaymentsApi
    {
        /// <summary>
        /// Shared by every caller in the process, so the last Init call decides which client all
        /// calls use.
        /// </summary>
        static IPaymentsApiClient client;

        public static IPaymentsApiClient Init(IPaymentsApiClient client)
        {
            PaymentsApi.client = client;

            return client;
        }

        public static void Close()
        {
            PaymentsApi.client = null;
        }

        static void CheckInst(Action toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            toExecute();
        }

        /// <summary>
        /// The client check sits inside an async method, so an uninitialized class faults the
        /// returned task rather than throwing before the task exists.
        /// </summary>
        static async Task CheckInstAsync(Func<Task> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            await toExecute();
        }

        static async Task<T> CheckInstAsync<T>(Func<Task<T>> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            return await toExecute();
        }

        #region store

        /// <summary>
        /// Passes both arguments through unchanged and returns whatever wallet details the client
        /// produces.
        /// </summary>
        public static async Task<WalletDetails> GetStoreWalletAsync(string accessToken, string credential) =>
            await CheckInstAsync(async () => await client?.GetStoreWalletAsync(accessToken, credential));

        #endregion store
    }
}
