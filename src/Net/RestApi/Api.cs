/*
 * Keeps one process-wide IApiClient in a static field and exposes each REST call as a static async
 * method that forwards its arguments to that client. Init stores the client and Close clears it.
 * Every forwarding method goes through CheckInstAsync, which throws InvalidOperationException
 * while the field is null. Callers must therefore call Init with a non-null client before any
 * request, and any call made before Init or after Close fails the same way. Results and exceptions
 * from the client reach the caller through the awaited task.
 */
using System;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
    public static class Api
    {
        /// <summary>
        /// Shared by every caller in the process; null means uninitialized, which is both the
        /// starting state and the state Close restores.
        /// </summary>
        private static IApiClient client = null;

        /// <summary>
        /// Attempts to initialize the Api class with a reference to an IApiClient implementation
        /// </summary>
        /// <param name="client">IApiClient implementation that will be used for all Api calls.</param>
        /// <returns>Reference to the passed in IApiClient instance</returns>
        public static IApiClient Init(IApiClient client)
        {
            // Replaces any earlier client without closing it. Passing null is accepted and leaves
            // the class uninitialized, so later calls throw.
            Api.client = client;
            // Returns the instance just stored, so a caller can create, register and keep the
            // client in one expression.
            return Api.client;
        }

        /// <summary>
        /// Closes the Api class and clears out the reference to the currently stored IApiClient instance (passed in to the Init method)
        /// </summary>
        public static void Close()
        {
            // Only drops the reference. The client object is not disposed here, and a later Init
            // can install a new one.
            Api.client = null;
        }

        /// <summary>
        /// Internal helper method that checks the reference to the IApiClient instance before attempting to call an IApiClient method
        /// </summary>
        /// <param name="toExecute">Action that references the appropriate IApiClient method.</param>
        /// <exception cref="InvalidOperationException">Thrown if the Api class is not initialized</exception>
        private static void CheckInst(Action toExecute)
        {
            // The check happens before toExecute runs, so no part of the action executes when no
            // client is set.
            if (Api.client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }
            toExecute();
        }

        /// <summary>
        /// Internal helper method that checks the reference to the IApiClient instance before attempting to call an IApiClient method
        /// </summary>
        /// <param name="toExecute">Func that references the appropriate IApiClient method.</param>
        /// <exception cref="InvalidOperationException">Thrown if the Api class is not initialized</exception>
        private static async Task CheckInstAsync(Func<Task> toExecute)
        {
            // Because this method is async, the exception is not thrown out of the call itself. It
            // is stored in the returned Task and surfaces when the caller awaits it.
            if (Api.client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }
            // Awaiting here, rather than returning the inner task, lets a fault from the client
            // method propagate through this method's own task.
            await toExecute();
        }

        /// <summary>
        /// Internal helper method that checks the reference to the IApiClient instance before attempting to call an IApiClient method
        /// </summary>
        /// <typeparam name="T">Expected object output of the method call</typeparam>
        /// <param name="toExecute">Func that references the appropriate IApiClient method.</param>
        /// <exception cref="InvalidOperationException">Thrown if the Api class is not initialized</exception>
        private static async Task<T> CheckInstAsync<T>(Func<Task<T>> toExecute)
        {
            // Same guard as the non-generic overload. The result of toExecute is awaited and
            // handed back unchanged, such as the bool from HealthCheckAsync or the array from
            // GetGamesAsync.
            if (Api.client == null)
            {
                throw new InvalidOperationException("Api has not been initialized");
            }
            return await toExecute();
        }

        /// <summary>
        /// Takes no token or credential, yet still needs Init first. Without a client the caller
        /// gets InvalidOperationException rather than empty credentials.
        /// </summary>
        public static async Task<AnonymousCredentialsResultDetails> GetAnonymousCredentialsAsync()
        {
            return await Api.CheckInstAsync(async () =>
            {
                // The lambda reads the static field when it runs, after CheckInstAsync has found
                // it non-null, so the null-conditional call reaches the client.
                return await client?.GetAnonymousCredentialsAsync();
            });
        }

        /// <summary>
        /// username, password and otp go to the client untouched. This layer does no validation, so
        /// null or empty values are left to the client.
        /// </summary>
        public static async Task<IAuthResult> SignInAsync(string username, string password, string otp)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.SignInAsync(username, password, otp);
            });
        }

        /// <summary>
        /// Forwards the token as given and returns whatever IAuthResult the client produces.
        /// </summary>
        public static async Task<IAuthResult> RefreshTokenAsync(string token)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.RefreshTokenAsync(token);
            });
        }

        /// <summary>
        /// No result is returned; completion only means the client's DeleteTokenAsync finished
        /// without throwing.
        /// </summary>
        public static async Task DeleteTokenAsync(string token)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.DeleteTokenAsync(token);
            });
        }

        /// <summary>
        /// caidOrUsername is passed through as one string; this layer does not decide whether it
        /// holds an id or a user name.
        /// </summary>
        public static async Task<UserDetails> GetUserAsync(string caidOrUsername, string accessToken, string credential)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.GetUserAsync(caidOrUsername, accessToken, credential);
            });
        }

        /// <summary>
        /// userDetails is passed as the same object reference the caller supplied; this layer makes
        /// no copy.
        /// </summary>
        public static async Task PutUserAsync(UserDetails userDetails, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.PutUserAsync(userDetails, accessToken, credential);
            });
        }

        /// <summary>
        /// Returns the client's array as is; whether an absent result comes back empty or null
        /// depends on the client.
        /// </summary>
        public static async Task<IdentityDetails[]> GetUserIdentitiesAsync(string caidOrUsername, string accessToken, string credential)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.GetUserIdentitiesAsync(caidOrUsername, accessToken, credential);
            });
        }

        /// <summary>
        /// Forwards the given IdentityDetails object, such as one returned by
        /// GetUserIdentitiesAsync, along with the same user key and tokens.
        /// </summary>
        public static async Task DeleteUserIdentityAsync(string caidOrUsername, IdentityDetails identity, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.DeleteUserIdentityAsync(caidOrUsername, identity, accessToken, credential);
            });
        }

        /// <summary>
        /// This method and the next two share one signature and return type and differ only in
        /// which client method they call. Calling the wrong one therefore compiles without
        /// complaint.
        /// </summary>
        public static async Task<UserFollowingFollowersDetail[]> GetUserFollowingAsync(string caidOrUsername, string accessToken, string credential)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.GetUserFollowingAsync(caidOrUsername, accessToken, credential);
            });
        }

        public static async Task<UserFollowingFollowersDetail[]> GetUserFollowersAsync(string caidOrUsername, string accessToken, string credential)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.GetUserFollowersAsync(caidOrUsername, accessToken, credential);
            });
        }

        public static async Task<UserFollowingFollowersDetail[]> GetUserIgnoresAsync(string caidOrUsername, string accessToken, string credential)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.GetUserIgnoresAsync(caidOrUsername, accessToken, credential);
            });
        }

        /// <summary>
        /// Both byte arrays go to the client by reference; this layer checks neither their content
        /// nor their length.
        /// </summary>
        public static async Task PutBroadcastJpegsAsync(string broadcastId, byte[] gameJpegBytes, byte[] webcamJpegBytes, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.PutBroadcastJpegsAsync(broadcastId, gameJpegBytes, webcamJpegBytes, accessToken, credential);
            });
        }

        /// <summary>
        /// Takes the same arguments as PutBroadcastJpegsAsync but routes them to the client's
        /// UpdateBroadcastJpegsAsync; any difference between the two lies in the client.
        /// </summary>
        public static async Task UpdateBroadcastJpegsAsync(string broadcastId, byte[] gameJpegBytes, byte[] webcamJpegBytes, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.UpdateBroadcastJpegsAsync(broadcastId, gameJpegBytes, webcamJpegBytes, accessToken, credential);
            });
        }

        /// <summary>
        /// Sends only the game image; unlike the two methods above, there is no webcam parameter.
        /// </summary>
        public static async Task UpdateLobbyCardJpegAsync(string broadcastId, byte[] gameJpegBytes, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.UpdateLobbyCardJpegAsync(broadcastId, gameJpegBytes, accessToken, credential);
            });
        }

        /// <summary>
        /// The update container is forwarded whole; any choice of which fields change depends on
        /// how updateDetails was filled.
        /// </summary>
        public static async Task UpdateBroadcastDataAsync(string broadcastId, BroadcastUpdateContainerDetails updateDetails, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.UpdateBroadcastDataAsync(broadcastId, updateDetails, accessToken, credential);
            });
        }

        /// <summary>
        /// message is forwarded verbatim with the broadcast id; no length or content limits are
        /// applied at this level.
        /// </summary>
        public static async Task PostBroadcastTweetAsync(string broadcastId, string message, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.PostBroadcastTweetAsync(broadcastId, message, accessToken, credential);
            });
        }

        /// <summary>
        /// includeUnsupportedGames is passed straight to the client, which decides how the flag
        /// affects the returned array.
        /// </summary>
        public static async Task<GameDetails[]> GetGamesAsync(bool includeUnsupportedGames, string accessToken, string credential)
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client?.GetGamesAsync(includeUnsupportedGames, accessToken, credential);
            });
        }

        /// <summary>
        /// Returns the client's SignedFieldsResultDetails for the given path and fileName without
        /// inspecting it.
        /// </summary>
        public static async Task<SignedFieldsResultDetails> PostSignedFieldsAsync(string path, string fileName, string accessToken, string credential)
        {
            return await Api.CheckInstAsync(async () =>
            {
               return await client?.PostSignedFieldsAsync(path, fileName, accessToken, credential);
            });
        }

        /// <summary>
        /// The stream goes to the client as is. This wrapper does not read, rewind or dispose it,
        /// so its position and lifetime stay the caller's concern.
        /// </summary>
        public static async Task PostLargeFileUploadAsync(string path, string fileName, System.IO.Stream fileData, string fileContentType, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.PostLargeFileUploadAsync(path, fileName, fileData, fileContentType, accessToken, credential);
            });
        }

        /// <summary>
        /// T is given explicitly in the client call, so the client receives the same type argument
        /// the caller's T resolved to.
        /// </summary>
        public static async Task PostLargeJsonUploadAsync<T>(string path, string fileName, T fileData, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client?.PostLargeJsonUploadAsync<T>(path, fileName, fileData, accessToken, credential);
            });
        }

        public static async Task PostAccountResendVerificationAsync(string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                // From here on the wrappers call client directly instead of using the
                // null-conditional. This relies on CheckInstAsync having already rejected a null
                // field before the lambda runs.
                await client.PostAccountResendVerificationAsync(accessToken, credential);
            });
        }

        /// <summary>
        /// Both user ids are plain strings and are forwarded in the order given, so swapping them
        /// compiles without error.
        /// </summary>
        public static async Task FollowUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client.FollowUserAsync(requestingUserCAID, subjectUserCAID, accessToken, credential);
            });
        }

        /// <summary>
        /// Same argument order as FollowUserAsync, forwarded to the client's UnfollowUserAsync.
        /// </summary>
        public static async Task UnfollowUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client.UnfollowUserAsync(requestingUserCAID, subjectUserCAID, accessToken, credential);
            });
        }

        /// <summary>
        /// Same shape again, forwarded to the client's IgnoreUserAsync.
        /// </summary>
        public static async Task IgnoreUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client.IgnoreUserAsync(requestingUserCAID, subjectUserCAID, accessToken, credential);
            });
        }

        /// <summary>
        /// Even the health check requires Init. With no client it throws InvalidOperationException
        /// instead of returning false.
        /// </summary>
        public static async Task<bool> HealthCheckAsync()
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client.HealthCheckAsync();
            });
        }
        
        /// <summary>
        /// sourceVersion and whatHappened are forwarded as free text along with the caller's
        /// tokens.
        /// </summary>
        public static async Task PostProblemsAsync(string sourceVersion, string whatHappened, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client.PostProblemsAsync(sourceVersion, whatHappened, accessToken, credential);
            });
        }

        /// <summary>
        /// Needs no tokens, only an initialized client; the response object comes straight from the
        /// client.
        /// </summary>
        public static async Task<OAuthProviderUrlResponseDetails> GetOAuthTwitterUrlAsync()
        {
            return await Api.CheckInstAsync(async () =>
            {
                return await client.GetOAuthTwitterUrlAsync();
            });
        }

        /// <summary>
        /// All six strings are forwarded in the order given; stageUrl, reason and description are
        /// not checked here.
        /// </summary>
        public static async Task PostUserReportAsync(string userCAID, string stageUrl, string reason, string description, string accessToken, string credential)
        {
            await Api.CheckInstAsync(async () =>
            {
                await client.PostUserReportAsync(userCAID, stageUrl, reason, description, accessToken, credential);
            });
        }
    }
}
