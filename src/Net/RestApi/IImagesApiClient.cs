/*
 * Fetches a user's avatar as raw bytes from an avatar path.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public interface IImagesApiClient : IDisposable
    {
        Task<byte[]> GetUserAvatarAsync(string avatarPath);
    }
}
