using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solrarel.Configuration;
using Solrarel.Net.Http;

namespace Solrarel.Net.RestApi {
    /// <summary>
    /// The main REST client: sign-in and tokens, users and their lists, broadcasts, games, uploads
    /// and reports. Reads are retried on connection failures; writes are sent once.
    /// </summary>
    public class ApiClient : ApiClientBase, IApiClient {
        #region URL

        private const string HealthUrl = "/v1/health";
        private const string SignInUrl = "/v1/auth/signin";
        private const string RefreshUrl = "/v1/auth/refresh";
        private const string TokenUrl = "/v1/auth/token";
        private const string UsersUrl = "/v1/users/";
        private const string BroadcastsUrl = "/v1/broadcasts/";
        private const string GamesUrl = "/v1/games";
        private const string SignedFieldsUrl = "/v1/uploads/signed-fields";
        private const string ResendVerificationUrl = "/v1/account/resend-verification";
        private const string ProblemsUrl = "/v1/problems";
        private const string OAuthTwitterUrl = "/v1/oauth/twitter/url";
        private const string AnonymousCredentialsUrl = "/v1/credentials/anonymous";

        private const int ReadAttempts = 3;

        #endregion URL

        #region CONSTRUCTOR

        public ApiClient(string baseUrl) : base("api", baseUrl, LucioConfig.Profiles.Active.Net.Environment) {}

        #endregion // CONSTRUCTOR

        #region Authentication

        public async Task<AnonymousCredentialsResultDetails> GetAnonymousCredentialsAsync() {
            return await WithRetryAsync(async () => await GetJsonAsync<AnonymousCredentialsResultDetails>(BaseUrl + AnonymousCredentialsUrl), ReadAttempts);
        }

        /// <summary>
        /// A refused sign-in surfaces as ApiRequestFailedException; when the service throttles
        /// sign-ins its message is the reason phrase "Too Many Requests".
        /// </summary>
        public async Task<IAuthResult> SignInAsync(string username, string password, string otp) {
            return ToAuthResult(await PostJsonAsync<SignInRequest, JObject>(BaseUrl + SignInUrl, SignInRequest.Create(username, password, otp)));
        }

        public async Task<IAuthResult> RefreshTokenAsync(string token) {
            return ToAuthResult(await PostJsonAsync<RefreshTokenDetails, JObject>(BaseUrl + RefreshUrl, new RefreshTokenDetails { RefreshToken = token }));
        }

        public async Task DeleteTokenAsync(string token) {
            await DeleteJsonAsync(BaseUrl + TokenUrl, new RefreshTokenDetails { RefreshToken = token });
        }

        /// <summary>
        /// A reply names either the reason the sign-in is held up ("held_up", e.g.
        /// "MFA_OTP_REQUIRED") or the new tokens ("access_token", "refresh_token", "caid",
        /// "credential"); anything else is unexpected.
        /// </summary>
        private static IAuthResult ToAuthResult(JObject reply) {
            string heldUp = (string)reply?["held_up"];
            AuthHeldUpReasons reason;
            if (!string.IsNullOrEmpty(heldUp) && Enum.TryParse(heldUp.Replace("_", ""), true, out reason)) {
                return new AuthHeldUpResult { Reason = reason };
            }
            if (string.IsNullOrEmpty(heldUp) && !string.IsNullOrEmpty((string)reply?["access_token"])) {
                return new AuthOkResult {
                    AccessToken = (string)reply["access_token"],
                    RefreshToken = (string)reply["refresh_token"],
                    CAID = (string)reply["caid"],
                    Credential = (string)reply["credential"]
                };
            }
            throw new AuthResponseUnexpectedException("Unexpected authentication response") { ResponseJson = reply?.ToString(Formatting.None) };
        }

        public async Task PostAccountResendVerificationAsync(string accessToken, string credential) {
            await PostAsync(BaseUrl + ResendVerificationUrl, accessToken, credential);
        }

        public async Task<OAuthProviderUrlResponseDetails> GetOAuthTwitterUrlAsync() {
            return await WithRetryAsync(async () => await GetJsonAsync<OAuthProviderUrlResponseDetails>(BaseUrl + OAuthTwitterUrl), ReadAttempts);
        }

        #endregion // Authentication

        #region Users

        private string UserUrl(string caidOrUsername, string rest = "") {
            return BaseUrl + UsersUrl + Uri.EscapeDataString(caidOrUsername) + rest;
        }

        public async Task<UserDetails> GetUserAsync(string caidOrUsername, string accessToken, string credential) {
            return await WithRetryAsync(async () => await GetJsonAsync<UserDetails>(UserUrl(caidOrUsername), accessToken, credential), ReadAttempts);
        }

        public async Task PutUserAsync(UserDetails userDetails, string accessToken, string credential) {
            await PutJsonAsync(UserUrl(userDetails.User.CAID), userDetails, accessToken, credential);
        }

        public async Task<IdentityDetails[]> GetUserIdentitiesAsync(string caidOrUsername, string accessToken, string credential) {
            return await WithRetryAsync(async () => await GetJsonAsync<IdentityDetails[]>(UserUrl(caidOrUsername, "/identities"), accessToken, credential), ReadAttempts);
        }

        public async Task DeleteUserIdentityAsync(string caidOrUsername, IdentityDetails identity, string accessToken, string credential) {
            await DeleteAsync(UserUrl(caidOrUsername, "/identities/" + Uri.EscapeDataString(identity.Provider) + "/" + Uri.EscapeDataString(identity.Uid)), accessToken, credential);
        }

        public async Task<UserFollowingFollowersDetail[]> GetUserFollowingAsync(string caidOrUsername, string accessToken, string credential) {
            return await WithRetryAsync(async () => await GetJsonAsync<UserFollowingFollowersDetail[]>(UserUrl(caidOrUsername, "/following"), accessToken, credential), ReadAttempts);
        }

        public async Task<UserFollowingFollowersDetail[]> GetUserFollowersAsync(string caidOrUsername, string accessToken, string credential) {
            return await WithRetryAsync(async () => await GetJsonAsync<UserFollowingFollowersDetail[]>(UserUrl(caidOrUsername, "/followers"), accessToken, credential), ReadAttempts);
        }

        public async Task<UserFollowingFollowersDetail[]> GetUserIgnoresAsync(string caidOrUsername, string accessToken, string credential) {
            return await WithRetryAsync(async () => await GetJsonAsync<UserFollowingFollowersDetail[]>(UserUrl(caidOrUsername, "/ignores"), accessToken, credential), ReadAttempts);
        }

        public async Task FollowUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential) {
            await PutAsync(UserUrl(requestingUserCAID, "/following/" + Uri.EscapeDataString(subjectUserCAID)), accessToken, credential);
        }

        public async Task UnfollowUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential) {
            await DeleteAsync(UserUrl(requestingUserCAID, "/following/" + Uri.EscapeDataString(subjectUserCAID)), accessToken, credential);
        }

        public async Task IgnoreUserAsync(string requestingUserCAID, string subjectUserCAID, string accessToken, string credential) {
            await PutAsync(UserUrl(requestingUserCAID, "/ignores/" + Uri.EscapeDataString(subjectUserCAID)), accessToken, credential);
        }

        public async Task PostUserReportAsync(string userCAID, string stageUrl, string reason, string description, string accessToken, string credential) {
            await PostJsonAsync(UserUrl(userCAID, "/reports"), new UserReportDetails { ReportLocation = stageUrl, Reason = reason, Description = description }, accessToken, credential);
        }

        #endregion // Users

        #region Broadcasts

        private string BroadcastUrl(string broadcastId, string rest = "") {
            return BaseUrl + BroadcastsUrl + Uri.EscapeDataString(broadcastId) + rest;
        }

        /// <summary>
        /// A multipart/form-data body of the parts that hold data; a part without data is left out.
        /// </summary>
        private static Action<HttpRequestMessage> WithParts(params MultipartFormDataContentData[] parts) {
            return request => {
                var content = new MultipartFormDataContent();
                foreach (var part in parts.Where(p => p.Data != null)) {
                    var partContent = new ByteArrayContent(part.Data);
                    partContent.Headers.ContentType = new MediaTypeHeaderValue(part.ContentType);
                    content.Add(partContent, part.Name, part.FileName);
                }
                request.Content = content;
            };
        }

        private static MultipartFormDataContentData[] BroadcastJpegs(byte[] gameJpeg, byte[] webcamJpeg) {
            return new[] {
                new MultipartFormDataContentData("game", "game.jpg", HttpContentTypes.Jpeg, gameJpeg),
                new MultipartFormDataContentData("webcam", "webcam.jpg", HttpContentTypes.Jpeg, webcamJpeg)
            };
        }

        public async Task PutBroadcastJpegsAsync(string broadcastId, byte[] gameJpeg, byte[] webcamJpeg, string accessToken, string credential) {
            await PutAsync(BroadcastUrl(broadcastId, "/images"), accessToken, credential, configureRequest: WithParts(BroadcastJpegs(gameJpeg, webcamJpeg)));
        }

        public async Task UpdateBroadcastJpegsAsync(string broadcastId, byte[] gameJpeg, byte[] webcamJpeg, string accessToken, string credential) {
            await PostAsync(BroadcastUrl(broadcastId, "/images"), accessToken, credential, configureRequest: WithParts(BroadcastJpegs(gameJpeg, webcamJpeg)));
        }

        public async Task UpdateLobbyCardJpegAsync(string broadcastId, byte[] gameJpegBytes, string accessToken, string credential) {
            string url = BroadcastUrl(broadcastId, "/lobbycard");
            try {
                await PutAsync(url, accessToken, credential,
                    configureRequest: WithParts(new MultipartFormDataContentData("lobbycard", "lobbycard.jpg", HttpContentTypes.Jpeg, gameJpegBytes)));
            } catch (Exception ex) {
                solrarel.Diagnostics.LogLobbyCardFailure(ex.Message);
                throw;
            }
            solrarel.Diagnostics.LogLobbyCardSuccess(url, gameJpegBytes);
        }

        public async Task UpdateBroadcastDataAsync(string broadcastId, BroadcastUpdateContainerDetails updateDetails, string accessToken, string credential) {
            await PutJsonAsync(BroadcastUrl(broadcastId), updateDetails, accessToken, credential);
        }

        public async Task PostBroadcastTweetAsync(string broadcastId, string message, string accessToken, string credential) {
            await PostJsonAsync(BroadcastUrl(broadcastId, "/tweet"), new { message = message }, accessToken, credential);
        }

        #endregion // Broadcasts

        #region Games

        public async Task<GameDetails[]> GetGamesAsync(bool includeUnsupportedGames, string accessToken, string credential) {
            return await WithRetryAsync(async () => await GetJsonAsync<GameDetails[]>(BaseUrl + GamesUrl + "?include_unsupported=" + (includeUnsupportedGames ? "true" : "false"), accessToken, credential), ReadAttempts);
        }

        #endregion // Games

        #region Uploads

        public async Task<SignedFieldsResultDetails> PostSignedFieldsAsync(string path, string fileName, string accessToken, string credential) {
            return await PostJsonAsync<object, SignedFieldsResultDetails>(BaseUrl + SignedFieldsUrl, new { path = path, file_name = fileName }, accessToken, credential);
        }

        /// <summary>
        /// Asks for the signed form fields of path/fileName, then posts them with the file, streamed
        /// as the "file" part, to the URL the service named. The upload itself carries no tokens:
        /// the signed fields authorise it.
        /// </summary>
        public async Task PostLargeFileUploadAsync(string path, string fileName, Stream fileData, string fileContentType, string accessToken, string credential) {
            SignedFieldsResultDetails signedFields = await PostSignedFieldsAsync(path, fileName, accessToken, credential);
            await PostAsync(signedFields.Url, configureRequest: request => {
                var content = new MultipartFormDataContent();
                foreach (KeyValuePair<string, string> field in signedFields.Fields ?? new Dictionary<string, string>()) {
                    content.Add(new StringContent(field.Value), field.Key);
                }
                var fileContent = new StreamContent(fileData);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(fileContentType);
                content.Add(fileContent, "file", fileName);
                request.Content = content;
            });
        }

        public async Task PostLargeJsonUploadAsync<T>(string path, string fileName, T fileData, string accessToken, string credential) {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(fileData, Formatting.None)))) {
                await PostLargeFileUploadAsync(path, fileName, stream, HttpContentTypes.Json, accessToken, credential);
            }
        }

        #endregion // Uploads

        #region Service

        /// <summary>
        /// Any failure to reach the service, or an unhealthy answer, gives false.
        /// </summary>
        public async Task<bool> HealthCheckAsync() {
            try {
                HealthCheckResultDetails result = await WithRetryAsync(async () => await GetJsonAsync<HealthCheckResultDetails>(BaseUrl + HealthUrl), ReadAttempts);
                return result != null && result.Healthy;
            }
            catch (Exception) {
                return false;
            }
        }

        public async Task PostProblemsAsync(string sourceVersion, string whatHappened, string accessToken, string credential) {
            await PostJsonAsync(BaseUrl + ProblemsUrl, new ProblemReportDetails { Version = sourceVersion, Report = whatHappened }, accessToken, credential);
        }

        #endregion // Service
    }
}
