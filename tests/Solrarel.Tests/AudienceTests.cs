using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using solrarel;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Net;
using Solrarel.Net.RestApi;
using Solrarel.Testing;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// J42 (viewer list) and J46 (reaction feed) on the stage's realtime viewers and messages
    /// sockets. RealtimeClient cannot start under Mono (its start links UIApp.CurrentApp's token and
    /// it raises messages through the WPF dispatcher), so each test does its part on the wire: it
    /// connects to the profile's URL for the signed-in user's stage, sends the headers frame,
    /// reads each message with DataContractJsonSerializer into the client's own message type, and
    /// hands it on where RealtimeClient would.
    /// </summary>
    public class AudienceTests : IClassFixture<ServiceStandIn>, IDisposable
    {
        private readonly ServiceStandIn service;

        public AudienceTests(ServiceStandIn service)
        {
            this.service = service;
            Log.Init(new TestLog());
            LucioConfig.Init(new LucioConfigProvider());
            Api.Init(new ApiClient(service.Url));
            string ws = "ws" + service.Url.Substring("http".Length);
            LucioConfig.Profiles.Active.Net.Urls.RealtimeViewers = ws + "/v2/reaper/stages/{0}/viewers";
            LucioConfig.Profiles.Active.Net.Urls.RealtimeMessages = ws + "/v2/reaper/stages/{0}/messages";
        }

        public void Dispose()
        {
            SolrarelUser.User = null;
            LucioConfig.Close();
            Log.Close();
        }

        /// <summary>
        /// Signs in as AuthOk does, without the polling that needs the dispatcher.
        /// </summary>
        private static async Task SignInAsync()
        {
            var ok = (AuthOkResult)await Api.SignInAsync(ServiceStandIn.Username, ServiceStandIn.Password, null);
            SolrarelUser.ProcessCredential(ok.AccessToken, ok.RefreshToken, ok.Credential);
            SolrarelUser.User = await SolrarelUser.GetUser(ok.CAID);
        }

        /// <summary>
        /// RealtimeClient's connect and authorize steps: the URL built as its constructor builds it,
        /// then the headers frame, and the reply read as RealtimeAuthResponse.
        /// </summary>
        private static async Task<(ClientWebSocket, int)> ConnectAsync(string uriFormat, string bearer)
        {
            string uri = UrlHelper.AdjustUrlForEnvironment(string.Format(uriFormat, SolrarelUser.User.ApiUser.StageID), LucioConfig.Profiles.Active.Net.Environment);
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri(uri), CancellationToken.None);
            var headers = new Dictionary<string, Dictionary<string, string>> { { "Headers", new Dictionary<string, string> { { "Authorization", "Bearer " + bearer } } } };
            await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(headers))), WebSocketMessageType.Text, true, CancellationToken.None);
            RealtimeAuthResponse reply = await ReceiveAsync<RealtimeAuthResponse>(socket);
            return (socket, reply.Status);
        }

        private static async Task<T> ReceiveAsync<T>(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            using (var message = new MemoryStream())
            {
                var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                message.Position = 0;
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(message);
            }
        }

        /// <summary>
        /// What a viewer does on the stand-in's stage: join, leave, say something.
        /// </summary>
        private async Task<string> ViewerSide(string method, string path, string json = "")
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return await client.UploadStringTaskAsync(service.Url + "/__standin/stages/" + SolrarelUser.User.StageID + path, method, json);
            }
        }

        [Fact]
        public async Task TheViewerListFollowsWhoWatchesTheStage()
        {
            await SignInAsync();
            var viewerList = new ViewerList();
            var added = new List<string>();
            var removed = new List<string>();
            viewerList.ViewerAdded += (caid, userTask) => added.Add(caid);
            viewerList.ViewerRemoved += caid => removed.Add(caid);

            (ClientWebSocket socket, int status) = await ConnectAsync(LucioConfig.Profiles.Active.Net.Urls.RealtimeViewers, SolrarelUser.AccessToken);
            using (socket)
            {
                Assert.Equal(200, status);
                viewerList.ViewersReceived(await ReceiveAsync<ViewerList.ViewersMessage>(socket));
                Assert.Equal(0, viewerList.TotalViewerCount);

                // The streamer's own account watches, then someone anonymous.
                string caid = SolrarelUser.User.CAID;
                await ViewerSide("POST", "/viewers", "{\"caid\":\"" + caid + "\",\"username\":\"" + ServiceStandIn.Username + "\"}");
                viewerList.ViewersReceived(await ReceiveAsync<ViewerList.ViewersMessage>(socket));
                string anonymousId = (string)Newtonsoft.Json.Linq.JObject.Parse(await ViewerSide("POST", "/viewers"))["viewer_id"];
                viewerList.ViewersReceived(await ReceiveAsync<ViewerList.ViewersMessage>(socket));

                Assert.Equal(new[] { caid }, added);
                Assert.Equal(2, viewerList.TotalViewerCount);
                Assert.Equal(1, viewerList.AnonymousViewerCount);
                solrarel.User viewer = await viewerList.Viewers[caid];
                Assert.Equal(ServiceStandIn.Username, viewer.Username);

                await ViewerSide("DELETE", "/viewers/" + caid);
                viewerList.ViewersReceived(await ReceiveAsync<ViewerList.ViewersMessage>(socket));
                Assert.Equal(new[] { caid }, removed);
                Assert.Empty(viewerList.Viewers);
                Assert.Equal(1, viewerList.TotalViewerCount);

                await ViewerSide("DELETE", "/viewers/" + anonymousId);
                viewerList.ViewersReceived(await ReceiveAsync<ViewerList.ViewersMessage>(socket));
                Assert.Equal(0, viewerList.AnonymousViewerCount);
            }
        }

        [Fact]
        public async Task ViewersReactionsArriveAsReactions()
        {
            await SignInAsync();
            (ClientWebSocket socket, int status) = await ConnectAsync(LucioConfig.Profiles.Active.Net.Urls.RealtimeMessages, SolrarelUser.AccessToken);
            using (socket)
            {
                Assert.Equal(200, status);
                await ViewerSide("POST", "/messages", "{\"caid\":\"c-viewer\",\"username\":\"viewer\",\"badge\":\"VERIFIED\",\"text\":\"nice\",\"digital_item\":{\"count\":3,\"credits_per_item\":5,\"static_image_path\":\"/items/heart.png\"}}");
                Reaction reaction = await ReceiveAsync<Reaction>(socket);

                Assert.Equal(Reaction.ReactionTypeEnum.Message, reaction.ReactionType);
                Assert.Equal("c-viewer", reaction.Publisher.CAID);
                Assert.Equal("VERIFIED", reaction.Publisher.Badge);
                Assert.Equal("nice", reaction.Body.Text);
                Assert.Equal(15, reaction.Body.DigitalItem.TotalCredits);
                Assert.Equal("/items/heart.png", reaction.Body.DigitalItem.ImagePath);

                // A signed-in viewer's arrival comes on the same feed as a join.
                await ViewerSide("POST", "/viewers", "{\"caid\":\"c-viewer\",\"username\":\"viewer\"}");
                Reaction join = await ReceiveAsync<Reaction>(socket);
                Assert.Equal(Reaction.ReactionTypeEnum.Join, join.ReactionType);
                Assert.Equal("viewer", join.Publisher.Username);
            }
        }
    }
}
