using System;
using System.Collections.Generic;
using Solrarel.Helpers;
using Solrarel.Net.RestApi;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// StageV5 keys its feeds by NewRealtimeV5Uuid ids and finds them again by passing every id it is
    /// handed through RealtimeV4ToRealtimeV5; V4 ids come from the V4 stage records.
    /// </summary>
    public class UuidHelpersTests
    {
        [Fact]
        public void AFeedIsFoundByItsV5IdAndByTheV4FormOfTheSameId()
        {
            var feeds = new Dictionary<string, string>();
            string feedID = UuidHelpers.NewRealtimeV5Uuid();
            feeds.Add(feedID, "camera");

            Assert.Equal("camera", feeds[UuidHelpers.RealtimeV4ToRealtimeV5(feedID)]);
            Assert.Equal("camera", feeds[UuidHelpers.RealtimeV4ToRealtimeV5(Guid.Parse(feedID).ToString("N"))]);
        }

        [Fact]
        public void AV4ClientIdConvertsToOneV5IdOfTheSameGuid()
        {
            string v4 = new RealtimeV4StageClientDetails().ID;
            string v5 = UuidHelpers.RealtimeV4ToRealtimeV5(v4);

            Assert.NotEqual(v4, v5);
            Assert.Equal(v5, UuidHelpers.RealtimeV4ToRealtimeV5(v4));
            Assert.Equal(Guid.Parse(v4), Guid.Parse(v5));
            Assert.NotEqual(v4, new RealtimeV4StageClientDetails().ID);
        }
    }
}
