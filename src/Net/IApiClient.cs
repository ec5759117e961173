/*
 * Async contract for the main REST service: sign-in and tokens, user profiles and relationships,
 * broadcast images and data, game lists, uploads, reports and a health check. Most calls take an
 * accessToken plus a credential. Only the anonymous credentials call, sign-in, token refresh,
 * token deletion, the health check and the OAuth URL call run without that pair.
 */
using Solrarel.Net.RestApi;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Solrarel.Net
{
    public interface IApiClient : IDisposable
    {
        Task<AnonymousCredentialsResultDetails> GetAnonymousCredentialsAsync();

        /// <summary>
        /// The otp goes in the same call as the password. The IAuthResult reports Ok or HeldUp
        /// through ResultType.
        /// </summary>
        Task<IAuthResult> SignInAsync(string username, string password, string otp);

        /// <summary>
        /// Returns the same IAuthResult type as SignInAsync, so callers can handle both results
        /// alike.
        /// </summary>
        Task<IAuthResult> RefreshTokenAsync(string token);

        Task DeleteTokenAsync(string token);

        /// <summary>
        /// caidOrUsername accepts either identifier; the user calls below take the same parameter.
        /// </summary>
        Task<UserDetails> GetUserAsync(string caidOrUsername, string accessToken, string credential);

        Task PutUserAsync(UserDetails userDetails, string accessToken, string credential);

        Task<IdentityDetails[]> GetUserIdentitiesAsync(string caidOrUsername, string accessToken, string credential);

        Task DeleteUserIdentityAsync(string caidOrUsername, IdentityDetails identity, string accessToken, string credential);

        Task<UserFollowingFollowersDetail[]> GetUserFollowingAsync(string caidOrUsername, string accessToken, string credential);

        Task<UserFollowingFollowersDetail[]> GetUserFollowersAsync(string caidOrUsername, string accessToken, string credential);

        Task<UserFollowingFollowersDetail[]> GetUserIgnoresAsync(string caidOrUsername, string accessToken, string credential);

        /// <summary>
        /// Put and Update share an identical signature. Each sends a game JPEG and a webcam JPEG as
        /// raw bytes for one broadcastId.
        /// </summary>
        Task PutBroadcastJpegsAsync(string broadcastId, byte[] gameJpeg, byte[] webcamJpeg, string accessToken, string credential);

        Task UpdateBroadcastJpegsAsync(string broadcastId, byte[] gameJpeg, byte[] webcamJpeg, string accessToken, string credential);

        Task UpdateLobbyCardJpegAsync(string broadcastId, byte[] gameJpegBytes, string accessToken, string credential);

        Task UpdateBroadcastDataAsync(string broadcastId, BroadcastUpdateContainerDetails updateDetails, string accessToken, string credential);

        Task PostBroadcastTweetAsync(string broadcastId, string message, string accessToken, string credential);

        Task<GameDetails[]> GetGamesAsync(bool includeUnsupportedGames, string accessToken, string credential);

        Task<SignedFieldsResultDetails> PostSignedFieldsAsync(string path, string fileName, string accessToken, string credential);

        /// <summary>
        /// fileData is a Stream, and fileContentType gives its MIME type, such as
        /// HttpContentTypes.Jpeg.
        /// </summary>
        Task PostLargeFileUploadAsync(string path, string fileName, Stream fileData, string fileContentType, string accessToken, string credential);

        /// <summary>
        /// Generic counterpart of the file upload that takes a typed object instead of a stream.
        /// </summary>
        Task PostLargeJsonUploadAsync<T>(string path, string fileName, T fileData, string accessToken, string credential);

        Task PostAccountResendVerificationAsync(string accessToken, string credential);

        Task FollowUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential);

        Task UnfollowUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential);

        Task IgnoreUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential);

        /// <summary>
        /// Takes no token, so it can run before any sign-in.
        /// </summary>
        Task<bool> HealthCheckAsync();

        Task PostProblemsAsync(string sourceVersion, string whatHappened, string accessToken, string credential);

        Task<OAuthProviderUrlResponseDetails> GetOAuthTwitterUrlAsync();

        Task PostUserReportAsync(string userCAID, string stageUrl, string reason, string description, string accessToken, string credential);
    }
}
