using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using solrarel;
using Solrarel.Configuration;
using Solrarel.Net.RestApi;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// What a signed-in user does with the account: profile and identities, follows and ignores,
    /// reports, games, broadcast data and tweets, log upload, and the other hosts Program.Main sets
    /// up, all against the service stand-in.
    /// </summary>
    public class ProfileTests : IClassFixture<ServiceStandIn>
    {
        private readonly ServiceStandIn service;
        private readonly AuthOkResult auth;

        public ProfileTests(ServiceStandIn service)
        {
            this.service = service;
            LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
            PaymentsApi.Init(new PaymentsApiClient(service.Url));
            ImagesApi.Init(new ImagesApiClient(service.Url));
            StaticApi.Init(new StaticApiClient(service.Url));
            auth = (AuthOkResult)Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null).Result;
        }

        /// <summary>Opens the page the service names for connecting Twitter, as the browser would.</summary>
        private static async Task ConnectTwitterAsync()
        {
            using (var browser = new WebClient())
            {
                await browser.DownloadStringTaskAsync((await Api.GetOAuthTwitterUrlAsync()).AuthUrl);
            }
        }

        [Fact]
        public async Task TheUserAndConnectedAccountsLoadAfterSignIn()
        {
            var user = (await Api.GetUserAsync(auth.CAID, auth.AccessToken, auth.Credential)).User;
            Assert.Equal(auth.CAID, user.CAID);
            Assert.True(user.EmailVerified && user.CanBroadcast);
            Assert.NotEmpty(await ImagesApi.GetUserAvatarAsync(user.AvatarImagePath));

            await ConnectTwitterAsync();
            var accounts = UserIdentitiesDetail.FromIdentities(await Api.GetUserIdentitiesAsync(user.CAID, auth.AccessToken, auth.Credential));

            Assert.False(accounts.Twitter.Reauthorize);
            Assert.Null(accounts.Facebook);
        }

        [Fact]
        public async Task FollowUnfollowAndIgnore()
        {
            Func<Task<string[]>> following = async () => (await Api.GetUserFollowingAsync(auth.CAID, auth.AccessToken, auth.Credential)).Select(x => x.CAID).ToArray();

            await Api.FollowUserAsync(auth.CAID, "viewer-1", auth.AccessToken, auth.Credential);
            Assert.Contains("viewer-1", await following());
            await Api.UnfollowUserAsync(auth.CAID, "viewer-1", auth.AccessToken, auth.Credential);
            Assert.DoesNotContain("viewer-1", await following());

            await Api.FollowUserAsync(auth.CAID, "viewer-2", auth.AccessToken, auth.Credential);
            await Api.IgnoreUserAsync(auth.CAID, "viewer-2", auth.AccessToken, auth.Credential);
            Assert.DoesNotContain("viewer-2", await following());
            Assert.Contains("viewer-2", (await Api.GetUserIgnoresAsync(auth.CAID, auth.AccessToken, auth.Credential)).Select(x => x.CAID));
        }

        [Fact]
        public async Task AReportNeedsOneOfTheKnownReasons()
        {
            string stageUrl = service.Url + "/" + ServiceStandIn.Username;
            await Api.PostUserReportAsync("viewer-3", stageUrl, "SPAM", "links in every message", auth.AccessToken, auth.Credential);

            var e = await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.PostUserReportAsync("viewer-3", stageUrl, "BORING", "", auth.AccessToken, auth.Credential));
            Assert.Equal(HttpStatusCode.BadRequest, e.HttpStatusCode);
        }

        [Fact]
        public async Task UnsupportedGamesAreListedOnlyWhenTheProfileAllowsThem()
        {
            SolrarelUser.ProcessCredential(auth.AccessToken, auth.RefreshToken, auth.Credential);
            var supported = await Game.GetGamesListAsync();
            LucioConfig.Profiles.Active.Sources.AllowUnsupportedGames = true;
            try
            {
                Assert.Contains(await Game.GetGamesListAsync(), g => !g.Supported);
            }
            finally
            {
                LucioConfig.Profiles.Active.Sources.AllowUnsupportedGames = false;
                SolrarelUser.SignOut();
            }
            Assert.All(supported, g => Assert.True(g.Supported));
        }

        [Fact]
        public async Task BroadcastDataIsStoredAndTweetedAboutOnceTwitterIsConnected()
        {
            var update = new BroadcastUpdateContainerDetails { Broadcast = new BroadcastUpdateDetails { Name = "Evening run", ContentRating = "PG", Platform = "PC", State = "ONLINE" } };
            await Api.UpdateBroadcastDataAsync("bc-1", update, auth.AccessToken, auth.Credential);

            await ConnectTwitterAsync();
            await Api.PostBroadcastTweetAsync("bc-1", "Live now", auth.AccessToken, auth.Credential);

            var e = await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.PostBroadcastTweetAsync("bc-unknown", "Live now", auth.AccessToken, auth.Credential));
            Assert.Equal(HttpStatusCode.NotFound, e.HttpStatusCode);
        }

        /// <summary>
        /// The only lobby-card upload of the test run: solrarel.Diagnostics reads the command line once,
        /// at its first use, as it does after Program.Main has parsed it.
        /// </summary>
        [Fact]
        public async Task LobbyCardUploadsAreRecordedWithDiagnosticsOn()
        {
            string dir = Path.Combine(service.UploadsDir, "diagnostics");
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xD9 };
            AppArgs.Parse(new[] { "--diagnostics", dir });
            try
            {
                await Api.UpdateLobbyCardJpegAsync("bc-1", jpeg, auth.AccessToken, auth.Credential);
                await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.UpdateLobbyCardJpegAsync("bc-1", jpeg, "not-a-token", auth.Credential));
            }
            finally
            {
                AppArgs.Parse(new string[0]);
            }

            Assert.Equal(jpeg, File.ReadAllBytes(Path.Combine(service.UploadsDir, "broadcasts", "bc-1", "lobbycard.jpg")));
            string[] rows = File.ReadAllLines(Directory.GetFiles(dir, "*-lobbycard-log.csv").Single()).Skip(1).ToArray();
            Assert.Equal(2, rows.Length);
            Assert.Contains(",Sent,,\"" + service.Url + "/v1/broadcasts/bc-1/lobbycard\",", rows[0]);
            Assert.Contains(",Error,", rows[1]);
            Assert.Equal(jpeg, File.ReadAllBytes(Directory.GetFiles(dir, "*-lobbycard-0001.jpg").Single()));
        }

        [Fact]
        public async Task TheWalletNeedsTheSignedInUsersTokens()
        {
            var wallet = await PaymentsApi.GetStoreWalletAsync(auth.AccessToken, auth.Credential);
            Assert.False(wallet.MaintenanceMode);

            await Assert.ThrowsAsync<ApiRequestFailedException>(() => PaymentsApi.GetStoreWalletAsync("not-a-token", auth.Credential));
        }

        [Fact]
        public async Task TheUpdateCheckReadsTheServicesVersion()
        {
            var version = await StaticApi.GetProductVersionAsync("lucio/version.json");

            // Major.Minor.Revision.Build, the order SoftwareUpdate compares them with this file's version in.
            Assert.Equal(ServiceStandIn.NewestVersion, version.ToString());
            using (var browser = new WebClient())
            {
                Assert.Equal(ServiceStandIn.UpdateFile, await browser.DownloadDataTaskAsync(version.Location));
            }
        }
    }
}
