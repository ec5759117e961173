using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Solrarel.Net.RestApi;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// The rules the REST and realtime models keep on the wire and in the stages' own copies.
    /// </summary>
    public class RestModelTests
    {
        [Fact]
        public async Task AFailureWithAnEmptyBodyIsReportedWithItsStatus()
        {
            var response = new HttpResponseMessage(HttpStatusCode.BadGateway) { Content = new ByteArrayContent(new byte[0]) };

            var failure = await ApiRequestFailedException.FromHttpResponseMessageAsync(response);

            Assert.Equal(HttpStatusCode.BadGateway, failure.HttpStatusCode);
            Assert.Null(failure.ResponseJson);
        }

        [Fact]
        public void ANewPrimaryFeedDemotesOneMarkedPrimaryByEitherHelper()
        {
            var stage = new RealtimeV4StageDetails();
            stage.ClearFeeds();
            string first = stage.AddFeed("client", "lucio", false);
            stage.MarkFeedAsPrimaryV5(first);

            string second = stage.AddFeed("client", "lucio", true);

            Assert.Equal("secondary", stage.Payload.Feeds[first].Role);
            Assert.Equal("primary", stage.Payload.Feeds[second].Role);
        }

        [Fact]
        public void AFeedReadsItsLiveHostAndComesBackFromWhatItWrites()
        {
            var feed = JsonConvert.DeserializeObject<RealtimeV5Feed>(
                "{\"id\":\"f\",\"liveHost\":" + JsonConvert.ToString("{\"__typename\":\"LiveHosting\",\"address\":\"host\"}") + "}");
            Assert.Equal("host", Assert.IsType<RealtimeV5LiveHosting>(feed.LiveHost).Address);

            var copy = JsonConvert.DeserializeObject<RealtimeV5Feed>(JsonConvert.SerializeObject(
                new RealtimeV5Feed { ID = "f", Role = RealtimeV5Role.Unknown, Stream = new RealtimeV5BroadcasterStream { ID = "stream", Url = "url" } }));

            Assert.Equal("stream", copy.Stream.ID);
            Assert.Equal(RealtimeV5Role.Unknown, copy.Role);
        }
    }
}
