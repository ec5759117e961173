using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;
using solrarel;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The gate before the main window may open: ApplicationMonitor.InitializationTask, which
    /// completes with whether the supported games list could be had (App.InitializeClient creates the
    /// monitor after sign-in; UIWindowController.CheckGamesList awaits the task).
    /// </summary>
    public class ApplicationMonitorTests : IClassFixture<ServiceStandIn>, IDisposable
    {
        private static readonly string LocalGamesFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solrarel", "localgames.json");

        private readonly IDisposable config;
        private readonly IDisposable log;

        public ApplicationMonitorTests(ServiceStandIn service)
        {
            config = LucioConfig.Init(new LucioConfigProvider());
            log = Log.Init(new Solrarel.Testing.TestLog());
            Api.Init(new ApiClient(service.Url));
            SolrarelUser.ProcessCredential(null, null, null);
        }

        public void Dispose()
        {
            File.Delete(LocalGamesFile);
            SolrarelUser.ProcessCredential(null, null, null);
            log.Dispose();
            config.Dispose();
        }

        [Fact]
        public async Task TheGamesListOpensTheGateWithLocalGamesPreferred()
        {
            var auth = (AuthOkResult)await Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null);
            SolrarelUser.ProcessCredential(auth.AccessToken, auth.RefreshToken, auth.Credential);
            File.WriteAllText(LocalGamesFile, "[{\"id\":\"g-racer\",\"name\":\"Racer (local build)\",\"process_names\":[\"racer-dev.exe\"],\"supported\":true}]");

            new ApplicationMonitor();

            Assert.True(await ApplicationMonitor.InitializationTask);
            var games = await Game.GetGamesListAsync();
            GameDetails racer = Assert.Single(games, g => g.Id == "g-racer");
            Assert.Equal("Racer (local build)", racer.Name);
            Assert.Equal(new[] { "racer-dev.exe" }, racer.ProcessNames);
            Assert.Contains(games, g => g.Id == "g-tactics");
        }

        [Fact]
        public async Task WithoutTheGamesListTheGateStaysShut()
        {
            // Not signed in: the service refuses the list.
            new ApplicationMonitor();

            Assert.False(await ApplicationMonitor.InitializationTask);
        }
    }
}
