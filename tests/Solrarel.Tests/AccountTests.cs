using System;
using System.Net;
using System.Threading.Tasks;
using Solrarel.Configuration;
using Solrarel.Net.RestApi;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// Signing in and out against the service stand-in, through the Api facade as Program.Main sets
    /// it up.
    /// </summary>
    public class AccountTests : IClassFixture<ServiceStandIn>
    {
        public AccountTests(ServiceStandIn service)
        {
            LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
        }

        private static async Task<AuthOkResult> SignInAsync()
        {
            return Assert.IsType<AuthOkResult>(await Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null));
        }

        [Fact]
        public async Task SignInWithAPasswordGivesTokensAndTheUsersId()
        {
            Assert.True(await Api.HealthCheckAsync());
            var auth = await SignInAsync();

            Assert.False(string.IsNullOrEmpty(auth.AccessToken));
            Assert.False(string.IsNullOrEmpty(auth.RefreshToken));
            Assert.False(string.IsNullOrEmpty(auth.Credential));
            var user = await Api.GetUserAsync(auth.CAID, auth.AccessToken, auth.Credential);
            Assert.Equal(ServiceStandIn.Username, user.User.Username);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var e = await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.SignInAsync(ServiceStandIn.Username, "wrong", null));
            Assert.Equal(HttpStatusCode.Unauthorized, e.HttpStatusCode);
        }

        [Fact]
        public async Task TheStoredRefreshTokenSignsInAgainOnce()
        {
            var first = await SignInAsync();

            var again = Assert.IsType<AuthOkResult>(await Api.RefreshTokenAsync(first.RefreshToken));

            Assert.Equal(first.CAID, again.CAID);
            Assert.NotEqual(first.AccessToken, again.AccessToken);
            await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.RefreshTokenAsync(first.RefreshToken));
        }

        [Fact]
        public async Task SigningOutEndsTheRefreshToken()
        {
            var auth = await SignInAsync();

            await Api.DeleteTokenAsync(auth.RefreshToken);

            await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.RefreshTokenAsync(auth.RefreshToken));
        }
    }

    /// <summary>An account that needs a one-time code after its password.</summary>
    public class OneTimeCodeTests : IClassFixture<OtpServiceStandIn>
    {
        public OneTimeCodeTests(OtpServiceStandIn service)
        {
            LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
        }

        [Fact]
        public async Task SignInIsHeldUpForTheCodeThenCompletedWithIt()
        {
            var heldUp = Assert.IsType<AuthHeldUpResult>(await Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null));
            Assert.Equal(AuthHeldUpReasons.MfaOtpRequired, heldUp.Reason);

            var auth = Assert.IsType<AuthOkResult>(await Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, ServiceStandIn.Otp));
            Assert.False(string.IsNullOrEmpty(auth.AccessToken));
        }

        [Fact]
        public async Task AWrongCodeIsRefused()
        {
            await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, "000000"));
        }
    }

    /// <summary>Repeated failed sign-ins throttle the account, even for the right password.</summary>
    public class ThrottledSignInTests : IClassFixture<ServiceStandIn>
    {
        public ThrottledSignInTests(ServiceStandIn service)
        {
            LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
        }

        [Fact]
        public async Task AfterRepeatedFailuresSignInIsTooManyRequests()
        {
            ApiRequestFailedException e;
            do
            {
                e = await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.SignInAsync(ServiceStandIn.Username, "wrong", null));
            }
            while (e.HttpStatusCode == HttpStatusCode.Unauthorized);

            e = await Assert.ThrowsAsync<ApiRequestFailedException>(() => Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null));
            Assert.Equal("Too Many Requests", e.Message);
        }
    }
}
