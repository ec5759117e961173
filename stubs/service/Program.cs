// Stand-in for the online service: one small web program that answers the paths of every client
// of the project (see README.md in this folder). Each area adds its routes in a static class whose
// name ends in "Endpoints", with a method Map(WebApplication, ServiceState).
using System.Reflection;
using ServiceStandIn;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    options[args[i].TrimStart('-')] = args[i + 1];
}

var state = new ServiceState(
    options.GetValueOrDefault("username", "user"),
    options.GetValueOrDefault("password", "password"),
    options.GetValueOrDefault("otp"),
    options.GetValueOrDefault("uploads", Path.Combine(Path.GetTempPath(), "solrarel-service-uploads")));
state.EmailVerified = options.GetValueOrDefault("email-verified", "true");
state.CanBroadcast = bool.Parse(options.GetValueOrDefault("can-broadcast", "true"));
state.WalletCredits = long.Parse(options.GetValueOrDefault("credits", "0"));
state.MaintenanceMode = bool.Parse(options.GetValueOrDefault("maintenance", "false"));
state.Version = Version.Parse(options.GetValueOrDefault("version", "1.0.0.0"));
state.Download = options.GetValueOrDefault("download");

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{options.GetValueOrDefault("port", "0")}");
var app = builder.Build();
app.UseWebSockets();

foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.Name.EndsWith("Endpoints")))
{
    type.GetMethod("Map", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, new object[] { app, state });
}

await app.StartAsync();
state.BaseUrl = app.Urls.First();
Console.WriteLine($"Listening on {state.BaseUrl}");
await app.WaitForShutdownAsync();
