using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using solrarel;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;
using Solrarel.Testing;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// Sets up the facades a sign-in goes through, pointed at the test class's service stand-in, with
    /// no one signed in and the account's User held (see AccountTests).
    /// </summary>
    public abstract class SignInTestBase : IDisposable
    {
        protected SignInTestBase(ServiceStandIn service)
        {
            LucioConfig.Init(new LucioConfigProvider());
            Log.Init(new TestLog());
            Api.Init(new ApiClient(service.Url));
            SolrarelUser.SignOut();
            SolrarelUser.User = Profile((Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, ServiceStandIn.Otp).Result as AuthOkResult)?.CAID);
        }

        /// <summary>
        /// A loaded profile of the account with this id. Its change notices need the WPF dispatcher,
        /// so setting its record throws here, after keeping it.
        /// </summary>
        protected static solrarel.User Profile(string caid)
        {
            var user = new solrarel.User();
            Record.Exception(() => user.ApiUser = new Solrarel.Net.RestApi.User { CAID = caid });
            return user;
        }

        public void Dispose()
        {
            SolrarelUser.SignOut();
            Api.Close();
            Log.Close();
            LucioConfig.Close();
        }
    }

    /// <summary>
    /// Signing in and out through SolrarelUser, as AuthenticationManager drives it, against the
    /// service stand-in. The user a first sign-in loads cannot poll under Mono: User.StartPolling's
    /// timer needs the WPF dispatcher. So each test starts holding the account's User, as
    /// SolrarelUser does after its first sign-in: AuthOk then stores the tokens and keeps it.
    /// </summary>
    public class AccountTests : SignInTestBase, IClassFixture<ServiceStandIn>
    {
        public AccountTests(ServiceStandIn service) : base(service) { }

        [Fact]
        public async Task SignInWithAPasswordStoresTheTokens()
        {
            Assert.Equal(AuthenticationResult.Success, await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password));

            Assert.True(await Api.HealthCheckAsync());
            Assert.NotNull(await Game.GetGamesListAsync());
            Assert.Equal(SolrarelUser.RefreshToken, LucioConfig.Persistent.RefreshToken);
            // The sign-in box is prefilled with it next time.
            Assert.Equal(ServiceStandIn.Username, LucioConfig.Persistent.Username);
        }

        [Fact]
        public async Task AWrongPasswordFailsAndStoresNothing()
        {
            Assert.Equal(AuthenticationResult.Failure, await SolrarelUser.SignIn(ServiceStandIn.Username, "wrong"));

            Assert.Null(SolrarelUser.AccessToken);
        }

        [Fact]
        public async Task TheStoredRefreshTokenSignsInAgainOnce()
        {
            await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password);
            string firstAccess = SolrarelUser.AccessToken, firstRefresh = SolrarelUser.RefreshToken;

            Assert.True(await SolrarelUser.RefreshTokens());

            Assert.NotEqual(firstAccess, SolrarelUser.AccessToken);
            Assert.Equal(SolrarelUser.RefreshToken, LucioConfig.Persistent.RefreshToken);
            await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.RefreshTokenAsync(firstRefresh));
        }

        [Fact]
        public async Task SigningInLoadsTheAccountsProfileOverAnotherAndARefreshKeepsIt()
        {
            SolrarelUser.User = Profile("another-account");
            try
            {
                // Under Mono the loaded profile's polling cannot start, so the sign-in reports a
                // failure after loading it.
                await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password);
                var loaded = SolrarelUser.User;
                Assert.Equal(ServiceStandIn.Username, loaded.Username);

                Assert.True(await SolrarelUser.RefreshTokens());
                Assert.Same(loaded, SolrarelUser.User);
            }
            finally
            {
                // The half-started poll would make every later StopPolling throw.
                typeof(solrarel.User).GetField("_pollCancelSource", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public async Task SigningOutForgetsAndEndsTheRefreshToken()
        {
            await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password);
            string refresh = SolrarelUser.RefreshToken;

            // The sign-in window it shows next needs WPF: that step throws here, after the sign-out.
            Record.Exception(() => AuthenticationManager.GetInstance().SignOut());

            Assert.Null(SolrarelUser.AccessToken);
            Assert.Null(SolrarelUser.Credential);
            Assert.Null(SolrarelUser.User);
            Assert.Empty(LucioConfig.Persistent.RefreshToken);
            Assert.False(await SolrarelUser.RefreshTokens());
            // The service is told in the background.
            for (int i = 0; i < 50 && await RefreshesAsync(refresh); i++) Thread.Sleep(100);
            Assert.False(await RefreshesAsync(refresh));
        }

        [Fact]
        public async Task OpeningFacebooksConnectPageConnectsFacebook()
        {
            await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password);
            // GetUser keeps the loaded details, though their change notices need the dispatcher.
            SolrarelUser.User = await SolrarelUser.GetUser(ServiceStandIn.Username);

            // Opened as the browser opens it, then polled as ConnectAccountControl polls.
            using (var browser = new System.Net.WebClient())
            {
                await browser.DownloadStringTaskAsync(await HttpUtilities.RedirectURL("facebook"));
            }
            await SolrarelUser.RefreshIdentities();

            Assert.True(SolrarelUser.User.IsFacebookConnected);
            Assert.Null(SolrarelUser.User.ConnectedAccounts.Twitter);
        }

        private static async Task<bool> RefreshesAsync(string refreshToken)
        {
            try { return await Api.RefreshTokenAsync(refreshToken) is AuthOkResult; }
            catch (ApiRequestFailedException) { return false; }
        }
    }

    /// <summary>An account that needs a one-time code after its password.</summary>
    public class OneTimeCodeTests : SignInTestBase, IClassFixture<OtpServiceStandIn>
    {
        public OneTimeCodeTests(OtpServiceStandIn service) : base(service) { }

        [Fact]
        public async Task SignInIsHeldUpForTheCodeThenCompletedWithIt()
        {
            Assert.Equal(AuthenticationResult.OTPRequired, await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password));
            Assert.Null(SolrarelUser.AccessToken);

            Assert.Equal(AuthenticationResult.Success, await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password, ServiceStandIn.Otp));
            Assert.False(string.IsNullOrEmpty(SolrarelUser.AccessToken));
        }
    }

    /// <summary>An account whose sign-in is held up until its email is verified.</summary>
    public class EmailVerificationTests : SignInTestBase, IClassFixture<HeldUpEmailServiceStandIn>
    {
        public EmailVerificationTests(HeldUpEmailServiceStandIn service) : base(service) { }

        [Fact]
        public async Task SignInIsHeldUpForEmailVerificationAndTheMailIsSentAgain()
        {
            Assert.Equal(AuthenticationResult.EmailVerificationRequired, await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password));
            Assert.Null(SolrarelUser.AccessToken);

            // As the sign-in window's resend link sends it.
            await Api.PostAccountResendVerificationAsync(SolrarelUser.AccessToken, SolrarelUser.Credential);
        }
    }

    /// <summary>Repeated failed sign-ins throttle the account, even for the right password.</summary>
    public class ThrottledSignInTests : SignInTestBase, IClassFixture<ServiceStandIn>
    {
        public ThrottledSignInTests(ServiceStandIn service) : base(service) { }

        [Fact]
        public async Task AfterRepeatedFailuresSignInIsTooManyRequests()
        {
            AuthenticationResult result = AuthenticationResult.Failure;
            for (int i = 0; i < 20 && result == AuthenticationResult.Failure; i++)
            {
                result = await SolrarelUser.SignIn(ServiceStandIn.Username, "wrong");
            }
            Assert.Equal(AuthenticationResult.TooManyRequests, result);

            Assert.Equal(AuthenticationResult.TooManyRequests, await SolrarelUser.SignIn(ServiceStandIn.Username, ServiceStandIn.Password));
        }
    }
}
