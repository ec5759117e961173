/*
 * Gives process-wide static access to one image client: Init stores the client and returns it,
 * Close clears it, and each call checks that a client is set before delegating to it. Init must
 * run before GetUserAvatar or GetUserAvatarAsync, or they throw InvalidOperationException.
 */
using Solrarel.Net.RestApi;
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public class ImagesApi
    {
        /// <summary>
        /// Shared by all callers; a second Init replaces the first client.
        /// </summary>
        private static IImagesApiClient client;
        public static IImagesApiClient Init(IImagesApiClient client)
        {
            ImagesApi.client = client;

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

            await toExecute();
        }

        private static async Task<T> CheckInstAsync<T>(Func<Task<T>> toExecute)
        {
            if (client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }

            return await toExecute();
        }

        
        public static byte[] GetUserAvatar(string avatarPath)
        {
            // Runs the async call on the thread pool and blocks on Result, so failures arrive
            // wrapped in an AggregateException.
            return Task.Run(async () => await GetUserAvatarAsync(avatarPath)).Result;
        }
        public static async Task<byte[]> GetUserAvatarAsync(string avatarPath)
        {
            return
                await CheckInstAsync<byte[]>(async () => await client?.GetUserAvatarAsync(avatarPath));
        }
    }
}
