/*
 * Defines a payload holding a version string with primary and secondary WebRTC stats, and the
 * concrete event that wraps it in the generic envelope with its type fixed to webrtc_stats.
 * Callers build the payload first, then pass it with source and environment to the event
 * constructor before serializing.
 */
namespace Solrarel.Net.RestApi
{
using System.ComponentModel;
using Newtonsoft.Json;

#region MegamanWebRtcStatsEventPayload

public class MegamanWebRtcStatsEventPayload : INotifyPropertyChanged
{
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Version

    [JsonProperty(PropertyName = "version")]
    public string Version
    {
        get => this.versionValue;
        set
        {
            if (!string.Equals(value, this.versionValue))
            {
                this.versionValue = value;
                this.NotifyPropertyChanged("Version");
            }
        }
    }

    private string versionValue;

    #endregion
    #region Primary

    [JsonProperty(PropertyName = "primary")]
    public WebRtcStatsDetails Primary
    {
        get => this.primaryValue;
        set
        {
            // Object-valued setters notify on every assignment, even of the same reference, unlike
            // Version, which notifies only when the string differs.
            this.primaryValue = value;
            this.NotifyPropertyChanged("Primary");
        }
    }

    private WebRtcStatsDetails primaryValue;

    #endregion
    #region Secondary

    [JsonProperty(PropertyName = "secondary")]
    public WebRtcStatsDetails Secondary
    {
        get => this.secondaryValue;
        set
        {
            this.secondaryValue = value;
            this.NotifyPropertyChanged("Secondary");
        }
    }

    private WebRtcStatsDetails secondaryValue;

    #endregion
    #region Private helper methods

    protected void NotifyPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}

#endregion
#region MegamanWebRtcStatsEvent

public class MegamanWebRtcStatsEvent : MegamanEventBase<MegamanWebRtcStatsEventPayload>
{
    /// <summary>
    /// The constructor fixes event_type to webrtc_stats; Type stays publicly settable afterwards
    /// through the base class.
    /// </summary>
    public MegamanWebRtcStatsEvent(string source, string environment, MegamanWebRtcStatsEventPayload data) : base("webrtc_stats", source, environment, data)
    {
    }
}

#endregion
}
