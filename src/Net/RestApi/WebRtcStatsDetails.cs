namespace Solrarel.Net.RestApi
{
#region WebRtcStatsDetails

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// One entry of the stats JSON array the native WebRTC library reports for a peer connection.
/// Its fields are whatever the library reports; they are kept as read and written back out
/// unchanged.
/// </summary>
public class WebRtcStatsDetails
{
    #region Fields

    [JsonExtensionData]
    public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();

    #endregion
}

#endregion
}
